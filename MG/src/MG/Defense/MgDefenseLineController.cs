/*
 * Draws a curved LineRenderer between two transforms as a quadratic Bezier whose control point is
 * recomputed from the endpoints. UpdateLine(true) redraws every frame while the endpoints move,
 * and UpdateLine(false) stops that and draws once more at the final positions.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MG.Defense
{
    [RequireComponent(typeof(LineRenderer))]
    public class MgDefenseLineController : MonoBehaviour
    {
        [SerializeField] private Transform point0;
        [SerializeField] private Transform point1;
        [SerializeField] private Transform point2;

        [SerializeField] private LineRenderer lineRenderer;
        [SerializeField] private float maxDistance = 500f;
        /// <summary>
        /// Largest sag in world units, reached when the endpoints coincide.
        /// </summary>
        private float maxBend = 100f;
        
        /// <summary>
        /// numPoints must equal the length of positions, because every slot is written and the
        /// whole array goes to the renderer.
        /// </summary>
        private int numPoints = 15;
        private Vector3[] positions = new Vector3[15];

        void Start()
        {
            lineRenderer.positionCount = numPoints;
            
            point1.position = CalculateMiddlePoint();

            DrawQuadraticCurve();
        }

        public void UpdateLine(bool toUpdate)
        {
            if (toUpdate)
            {
                StartCoroutine(CalculateAndDraw());
            }
            else
            {
                // Stops every coroutine on this component, including all running redraw loops.
                StopAllCoroutines();
                
                point1.position = CalculateMiddlePoint();
                DrawQuadraticCurve();
            }
        }

        private IEnumerator CalculateAndDraw()
        {
            while (true)
            {
                point1.position = CalculateMiddlePoint();
                DrawQuadraticCurve();
                yield return null;
            }
        }

        /// <summary>
        /// The control point's x is the midpoint shifted by a tenth of the height difference, then
        /// clamped between the endpoints' x values. Its y is the lower endpoint minus a sag that
        /// shrinks linearly with distance: endpoints 250 apart with maxDistance 500 give a sag of
        /// 50, and beyond maxDistance there is none.
        /// </summary>
        private Vector2 CalculateMiddlePoint()
        {
            var p0x = point0.position.x;
            var p0y = point0.position.y;
            var p2x = point2.position.x;
            var p2y = point2.position.y;

            var middleX = (p0x + p2x) / 2f;
            var middleY = (p0y - p2y) / 10f;
            middleX += middleY;

            var minX = Mathf.Min(p0x, p2x);
            var maxX = Mathf.Max(p0x, p2x);
            
            if (middleX > maxX)
            {
                middleX = maxX;
            } else if (middleX < minX)
            {
                middleX = minX;
            }

            var distance = Vector2.Distance(point0.position, point2.position);
            var curveStrength = distance > maxDistance ? 0f : ((1f - (distance / maxDistance)) * maxBend);  
                
            return new Vector2(
                middleX,
                Mathf.Min(point0.position.y, point2.position.y) - (curveStrength)
            );
        }

        private void DrawQuadraticCurve()
        {
            // Slot i - 1 gets t = i / 15. Once the first and last slots are overwritten with the
            // exact endpoints, the inner slots run from t = 2/15 to 14/15.
            for (int i = 1; i < numPoints; i++)
            {
                float t = (float)i / (float)numPoints;
                positions[i-1] = CalculateQuadraticBezierPoint(t, point0.position, point1.position, point2.position);
            }

            positions[0] = point0.position;
            positions[numPoints - 1] = point2.position;
            
            lineRenderer.SetPositions(positions);
        }

        /// <summary>
        /// Quadratic Bezier: (1 - t)^2 p0 + 2(1 - t)t p1 + t^2 p2, which gives p0 at t = 0 and p2
        /// at t = 1.
        /// </summary>
        Vector3 CalculateQuadraticBezierPoint(float t, Vector3 p0, Vector3 p1, Vector3 p2)
        {
            var u = 1f - t;
            var tt = t * t;
            
            return u * u * p0 + 2f * u * t * p1 + tt * p2;
        }
    }
}
