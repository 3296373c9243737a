/*
 * Draws the selection path as a LineRenderer polyline. UpdateLine discards all points and rebuilds
 * them segment by segment between each pair of consecutive tiles, flattening every point to z = 0.
 */
using UnityEngine;

namespace Raldator.MergeDice
{
    public class SelectionLineRenderer : MonoBehaviour
    {
        [SerializeField]
        private LineRenderer lineRenderer;

        public void Clear()
        {
            lineRenderer.positionCount = 0;
        }

        public void UpdateLine(ISelection selection)
        {
            lineRenderer.positionCount = 0;

            for (int i = 0; i < selection.Count; i++)
            {
                if (i > 0)
                {
                    GameTile start = selection.Get(i - 1);
                    GameTile end = selection.Get(i);
                    AddLineSegment(start.transform.position, end.transform.position);
                }
            }
        }

        private void AddLineSegment(Vector3 start, Vector3 end)
        {
            float space = 20;

            // Sets the points per segment: a distance of 45 gives count 2 and three points, while
            // anything under 20 gives count 0 and a single point at start.
            int count = (int)(Vector3.Distance(start, end) / space);

            for (int i = 0; i <= count; i++)
            {
                // Vector3.Lerp clamps t, so with t = i * space the point for i = 0 lands at start
                // and every later point lands at end.
                Vector3 lerp = Vector3.Lerp(start, end, i * space);

                AddPoint(lerp);
            }
        }

        private void AddPoint(Vector3 position)
        {
            lineRenderer.positionCount++;
            lineRenderer.SetPosition(lineRenderer.positionCount - 1, new Vector2(position.x, position.y));
        }

        private void Reset()
        {
            lineRenderer = GetComponent<LineRenderer>();
        }
    }
}
