/*
 * Draws a sagging wire between _point0 and _point2 as a quadratic Bezier sampled into a
 * LineRenderer, using _point1 as the control point. While a redraw coroutine runs, the curve is
 * recomputed every frame. UpdateLine(false) stops it and draws once. Update re-tints the line by
 * the inherited canvas alpha and restarts the redraw loop whenever that alpha changes.
 */
using System.Collections;
using UnityEngine;

namespace InteractivesLibrary.InteractiveDragWithWires
{
    public class InteractiveDragWithWiresLine : MonoBehaviour
    {
        [SerializeField]
        private Transform _point0;
        [SerializeField]
        private Transform _point1;
        [SerializeField]
        private Transform _point2;
        [SerializeField]
        private LineRenderer _lineRenderer;
        [SerializeField]
        private CanvasRenderer _canvasRenderer;
        [SerializeField]
        private float _maxDistance = 500;
        [SerializeField]
        private float _maxBend = 100;
        [SerializeField]
        private int _numPoints = 15;

        private Vector3[] _positions;
        private Color _currentColor;
        private float _previousCanvasAlpha;
        private Coroutine _redrawCoroutine;

        private void Start()
        {
            _lineRenderer = GetComponent<LineRenderer>();
            // The base color is captured once, so each frame scales the original color by alpha
            // instead of compounding the scaling.
            _currentColor = _lineRenderer.startColor;
            Draw();
            _lineRenderer.positionCount = _numPoints;
            // Sets the control point once before the redraw loop starts, so the first drawn curve
            // already has its sag.
            _point1.position = CalculateMiddlePoint();
            UpdateLine(true);
        }
        
        private void Update()
        {
            Draw();
        }

        private void OnDisable()
        {
            // Deactivation stops coroutines, so the redraw loop can be started again later.
            _redrawCoroutine = null;
        }

        private void Draw()
        {
            float canvasAlpha = _canvasRenderer.GetInheritedAlpha();
            Color startColor = _currentColor * canvasAlpha;
            _lineRenderer.startColor = startColor;
            _lineRenderer.endColor = startColor;

            // A change in canvas alpha (a fade) starts the per-frame redraw coroutine if it is not
            // already running.
            if (_previousCanvasAlpha != canvasAlpha)
            {
                UpdateLine(true);
            }
            
            _previousCanvasAlpha = canvasAlpha;
        }

        /// <summary>
        /// Allocates the point buffer on first use, since the controller can call this before
        /// Start. Passing true starts at most one redraw loop, and false freezes the wire at its
        /// current shape.
        /// </summary>
        public void UpdateLine(bool toUpdate)
        {
            if (_positions == null)
            {
                _positions = new Vector3[_numPoints];
            }
            
            if (toUpdate)
            {
                if (_redrawCoroutine == null)
                {
                    _redrawCoroutine = StartCoroutine(CalculateAndDraw());
                }
            }
            else
            {
                StopAllCoroutines();
                _redrawCoroutine = null;
                _point1.position = CalculateMiddlePoint();
                DrawQuadraticCurve();
            }
        }

        private IEnumerator CalculateAndDraw()
        {
            while (true)
            {
                _point1.position = CalculateMiddlePoint();
                DrawQuadraticCurve();
                yield return null;
            }
        }
        
        /// <summary>
        /// Example: if _point0 is at (0,100) and _point2 at (200,0), x = 100 + (100-0)/10 = 110,
        /// which is kept within [0,200]. The distance is about 223.6, so with the defaults the bend
        /// is (1-223.6/500)*100 ≈ 55.3. The result is (110, -55.3), below the lower endpoint.
        /// </summary>
        private Vector2 CalculateMiddlePoint()
        {
            float x1 = _point0.position.x;
            float y1 = _point0.position.y;
            float x2 = _point2.position.x;
            float y2 = _point2.position.y;
            
            float middleX = (x1 + x2) / 2;
            float middleY = (y1 - y2) / 10;

            middleX += middleY; // Влияние разницы у по х

            float minX = Mathf.Min(x1, x2);
            float maxX = Mathf.Max(x1, x2);

            if (middleX > maxX)
            {
                middleX = maxX;
            }
            else if (middleX < minX)
            {
                middleX = minX;
            }

            float distance = Vector2.Distance(_point0.position, _point2.position);
            // The sag shrinks linearly to zero as the endpoints approach _maxDistance.
            float bend = distance > _maxDistance
                             ? 0 // Если начальная и конечная точки находятся слишком далеко, не создаем изгиб
                             : (1 - (distance / _maxDistance)) * _maxBend;

            return new Vector2(middleX, Mathf.Min(y1, y2) - bend);
        }

        private void DrawQuadraticCurve()
        {
            // Samples t = i/_numPoints for i from 1 to _numPoints-1 into slots 0 to _numPoints-2.
            // The first and last slots are then pinned to the exact endpoints.
            for (int i = 1; i < _numPoints; i++)
            {
                float t = i / (float)_numPoints;
                _positions[i - 1] = CalculateQuadraticBezierPoint(t, _point0.position, _point1.position, _point2.position);
            }

            _positions[0] = _point0.position;
            _positions[_numPoints - 1] = _point2.position;

            _lineRenderer.SetPositions(_positions);
        }

        private Vector3 CalculateQuadraticBezierPoint(float t, Vector3 p0, Vector3 p1, Vector3 p2)
        {
            float u = 1 - t;
            float tt = t * t;
            return (u * u) * p0 + 2 * u * t * p1 + tt * p2;
        }
    }
}
