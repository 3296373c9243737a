/*
 * Draws a wire as a quadratic Bezier curve from _point0 to _point2, with _point1 moved to a
 * computed control point below the lower end. UpdateLine(true) starts a coroutine that recomputes
 * and redraws every frame while an end moves, and UpdateLine(false) stops it and draws once.
 * Update tints the line by the canvas's inherited alpha and starts the redraw loop whenever that
 * alpha changes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using CanvasRenderer = UnityEngine.CanvasRenderer;

namespace MG.DragWithWires
{
    public class MmgDragWithWiresLine : MonoBehaviour
    {
        [SerializeField]
        private Transform _point0, _point1, _point2;
        [SerializeField]
        private LineRenderer _lineRenderer;
        [SerializeField]
        private float _maxDistance = 500f;
        [SerializeField]
        private float _maxBend = 100f;
        [SerializeField]
        private int _numPoints = 15;
        [SerializeField]
        private CanvasRenderer _canvasRenderer;

        private Vector3[] _positions;
        private Color _currentColor;
        private float _previousCanvasAlpha;
        private Coroutine _redrawCoroutine;
        private void Start()
        {
            // The LineRenderer on this object replaces the serialized one, and its start color
            // becomes the base tint that Draw scales by alpha.
            _lineRenderer = GetComponent<LineRenderer>();
            _currentColor = _lineRenderer.startColor;
            Draw();
            // positionCount must equal _numPoints, the length of _positions, so SetPositions fills
            // the whole line.
            _lineRenderer.positionCount = _numPoints;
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
            float alpha = _canvasRenderer.GetInheritedAlpha();
            // Multiplying scales all four channels, so at alpha 0.5 the tint becomes half as
            // bright and half as opaque.
            var color = _currentColor * alpha;
            _lineRenderer.startColor = color;
            _lineRenderer.endColor = color;
            if (_previousCanvasAlpha != alpha)
            {
                // Starts the endless redraw coroutine if it is not already running; it stops only
                // on UpdateLine(false).
                UpdateLine(true);
            }

            _previousCanvasAlpha = alpha;
        }
        public void UpdateLine(bool toUpdate)
        {
            // Allocated on first use by any caller, sized once by _numPoints.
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
                // Stops every coroutine on this component, which here is only the redraw loop.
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
        /// Sets x to the endpoints' mean shifted by a tenth of their height difference, clamped
        /// between their x values. Sets y below the lower endpoint by a bend that shrinks linearly
        /// to zero at _maxDistance. Example with ends (0,100) and (200,0) and defaults: x = 100 +
        /// 10 = 110, distance ≈ 223.6, bend = (1 − 0.447) × 100 ≈ 55.3, giving (110, −55.3).
        /// </summary>
        private Vector2 CalculateMiddlePoint()
        {
            float x0 = _point0.position.x;
            float y0 = _point0.position.y;
            float x2 = _point2.position.x;
            float y2 = _point2.position.y;

            float midX = (x0 + x2) / 2;
            float midY = (y0 - y2)/ 10;
            midX = midX + midY;

            float minX = Mathf.Min(x0, x2);
            float maxX = Mathf.Max(x0, x2);
            if (midX > maxX)
            {
                midX = maxX;
            }else if (midX < minX)
            {
                midX = minX;
            }

            float distance = Vector2.Distance(_point0.position, _point2.position);
            float offset = distance > _maxDistance ? 0 : (1 - distance / (_maxDistance)) * _maxBend;
            
            return new Vector2(midX, Mathf.Min(y0, y2) - offset);
        }
        private void DrawQuadraticCurve()
        {
            // Puts t = i/_numPoints in slot i-1, then forces the first and last slots to the
            // endpoints; with 15 points, t runs 1/15 to 14/15 in slots 0 to 13, then slot 0
            // becomes _point0 and slot 14 _point2.
            for (int i = 1; i < _numPoints; i++)
            {
                float t = i / (float)_numPoints;
                _positions[i - 1] = CalculateQuadraticBezierPoint(t, _point0.position, _point1.position, _point2.position);
            }

            _positions[0] = _point0.position;
            _positions[_numPoints-1] = _point2.position;
            _lineRenderer.SetPositions(_positions);
        }
        private Vector3 CalculateQuadraticBezierPoint(float t, Vector3 p0, Vector3 p1, Vector3 p2)
        {
            float u = 1 - t;
            float tt = t * t;
            float uu = u * u;

            return (uu * p0) + (2 * u * t * p1) + (tt * p2);
        }
    }
}
