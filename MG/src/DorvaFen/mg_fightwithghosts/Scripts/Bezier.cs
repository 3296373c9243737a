/*
 * Builds a polyline through chained cubic Bezier curves. GetBezierPath splits the control
 * transforms into groups of four, GetSingleBezierPath samples each group at evenly spaced t
 * values, and CalculateBezierPoint evaluates one point for a given t. Points from all groups are
 * appended in order into one list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DorvaFen.mg_fightwithghosts.Scripts
{
    public static class Bezier
    {
        public static List<Vector3> GetBezierPath(List<Transform> controlPoints, int segmentsPerCurve)
        {
            // A bad count is only logged, and the loop below still runs. Trailing points that do
            // not fill a group of four are dropped, so six points give one curve and the last two
            // are ignored.
            if (controlPoints.Count < 4 || controlPoints.Count % 4 != 0)
            {
                Debug.Log("Check Bezier control points. Should be minimum 4 and divisible by 4");
            }

            List<Vector3> bezierPath = new List<Vector3>();
            for (int i = 0; i < controlPoints.Count - 3; i += 4)
            {
                List<Vector3> path = GetSingleBezierPath(i, controlPoints, segmentsPerCurve);
                bezierPath.AddRange(path);
            }

            return bezierPath;
        }

        private static List<Vector3> GetSingleBezierPath(int currentIndex, List<Transform> controlPoints,
            int segmentsPerCurve)
        {
            Vector3 p0 = controlPoints[currentIndex].position;
            Vector3 p1 = controlPoints[currentIndex + 1].position;
            Vector3 p2 = controlPoints[currentIndex + 2].position;
            Vector3 p3 = controlPoints[currentIndex + 3].position;

            List<Vector3> bezierPath = new List<Vector3>();
            // The inclusive bound yields segmentsPerCurve + 1 points, including both endpoints.
            // For example, 10 segments give 11 points, so two groups give 22 and the shared
            // endpoint appears twice.
            for (int i = 0; i <= segmentsPerCurve; i++)
            {
                float t = i / (float)segmentsPerCurve;
                bezierPath.Add(CalculateBezierPoint(p0, p1, p2, p3, t));
            }

            return bezierPath;
        }

        public static Vector3 CalculateBezierPoint(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
        {
            // At t = 0.5, u = 0.5, so p0 to p3 are weighted 0.125, 0.375, 0.375 and 0.125, which
            // sum to 1.
            float u = 1 - t;
            float tt = t * t;
            float uu = u * u;
            float uuu = uu * u;
            float ttt = tt * t;

            Vector3 p = uuu * p0; //first term
            p += 3 * uu * t * p1; //second term
            p += 3 * u * tt * p2; //third term
            p += ttt * p3; //fourth term

            return p;
        }
    }
}
