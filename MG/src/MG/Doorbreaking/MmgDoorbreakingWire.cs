/*
 * Draws a wire as a cubic Bezier curve through four transforms into a LineRenderer of 15 points.
 * When a parent ZoneControllerBase exists, its pre-close event starts redrawing every frame, and
 * its open event stops that and draws once. Enabling and disabling the object do the same. The
 * public methods call Init lazily, so they work even before Awake has run.
 */
using System.Collections;
using UnityEngine;

namespace MG.Doorbreaking
{
    [RequireComponent(typeof(LineRenderer))]
    public class MmgDoorbreakingWire : MonoBehaviour
    {
        [SerializeField] private Transform _point0;
        [SerializeField] private Transform _point1;
        [SerializeField] private Transform _point2;
        [SerializeField] private Transform _point3;

        /// <summary>
        /// Must match the length of _positions, since SetPositions writes the whole array into the
        /// line.
        /// </summary>
        private int _numPoints = 15;
        private LineRenderer _lineRenderer;
        private Vector3[] _positions = new Vector3[15];
        /// <summary>
        /// Sorting order read at Init; SetSortingOrder restores it when asked for the start order.
        /// </summary>
        private int _startSortingOrder;
        private ZoneControllerBase _parentZone;
        private bool _wasInited;

        /// <summary>
        /// The _wasInited guard is needed because a public method may already have run Init.
        /// </summary>
        private void Awake()
        {
            if (!_wasInited)
            {
                Init();
            }
        }
        private void OnPreclose()
        {
            UpdateLine(true);
        }

        private void OnOpen()
        {
            UpdateLine(false);
        }
        private void OnEnable()
        {
            // Keeps redrawing every frame only when a parent zone was found at Init.
            UpdateLine(_parentZone != null);
        }
        private void OnDisable()
        {
            UpdateLine(false);
        }

        /// <summary>
        /// Removes the listeners, so the zone stops calling this wire once it is destroyed.
        /// </summary>
        private void OnDestroy()
        {
            if (_parentZone != null)
            {
                _parentZone.OnPreClose.RemoveListener(OnPreclose);
                _parentZone.OnOpen.RemoveListener(OnOpen);
            }
        }

        public void Init()
        {
            // The true argument lets this find a parent zone that is inactive.
            _parentZone = GetComponentInParent<ZoneControllerBase>(true);

            if (_parentZone != null)
            {
                _parentZone.OnPreClose.AddListener(OnPreclose);
                _parentZone.OnOpen.AddListener(OnOpen);
            }

            _lineRenderer = GetComponent<LineRenderer>();
            _lineRenderer.positionCount = _numPoints;
            _startSortingOrder = _lineRenderer.sortingOrder;
            _wasInited = true;
        }

        public void SetSortingOrder(bool isStartSortingOrder, int newOrder)
        {
            if (!_wasInited)
            {
                Init();
            }

            _lineRenderer.sortingOrder = isStartSortingOrder ? _startSortingOrder : newOrder;
        }

        public void UpdateLine(bool toUpdate)
        {
            if (!_wasInited)
            {
                Init();
            }

            if (toUpdate)
            {
                StartCoroutine(CalculateAndDraw());
            }
            else
            {
                // Stops every coroutine on this component, including any redraw loops, then draws
                // the current shape once.
                StopAllCoroutines();
                DrawCubicCurve();
            }
        }

        private IEnumerator CalculateAndDraw()
        {
            while (true)
            {
                DrawCubicCurve();
                yield return null;
            }
        }

        private void DrawCubicCurve()
        {
            // Samples t = i / 15 for i from 1 to 14 into slots 0 to 13. The ends are then pinned
            // to point0 and point3, which overwrites the sample at t = 1/15.
            for (int i = 1; i < _numPoints; i++)
            {
                float t = i / (float)_numPoints;
                _positions[i - 1] = CalculateCubicBezierPoint(t, _point0.position, _point1.position, _point2.position, _point3.position);
            }

            _positions[0] = _point0.position;
            _positions[_numPoints - 1] = _point3.position;

            _lineRenderer.SetPositions(_positions);
        }

        private Vector3 CalculateCubicBezierPoint(float t, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
        {
            // Bernstein form of the cubic Bezier; at t = 0.5 the weights are 0.125, 0.375, 0.375
            // and 0.125, which sum to 1.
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
