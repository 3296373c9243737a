/*
 * Moves a UI mirror along a cubic Bezier curve set by four control transforms, storing its place
 * as a curve parameter T from 0 to 1. Init records the starting T and places the mirror. Pointer
 * down starts a per-frame drag that maps the pointer to T, and pointer up stops it. Each drag
 * frame, each release and the end of the win animation raise OnMirrorMove, so a listener can save
 * T and recast the ray. MoveTtoWin animates T to the win position while holding the global lock.
 */
using System;
using System.Collections;
using DorvaFen.mg_fightwithghosts.Scripts;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MG.Directray
{
    [ExecuteAlways]
    public class MirrorController : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        [SerializeField] private Transform point0;
        [SerializeField] private Transform point1;
        [SerializeField] private Transform point2;
        [SerializeField] private Transform point3;
        /// <summary>
        /// Curve parameter of the mirror's current place: 0 is point0 and 1 is point3.
        /// </summary>
        [SerializeField, Range(0,1)] private float _t;
        [SerializeField, Range(0,1)] private float _winPositionT;

        /// <summary>
        /// Value of _t at Init, which MmgDirectray uses as this mirror's coordinate in its default
        /// state.
        /// </summary>
        private float _startT;
        /// <summary>
        /// Chord length between the end points; Init stores it in local space, but each drag frame
        /// overwrites it in world space.
        /// </summary>
        private float _p0top3dist;
        private Image _image;
        private Coroutine _moveRoutine;
        public float T { get => _t; set => _t = value; }
        public float WinPositionT { get => _winPositionT; set => _winPositionT = value; }
        public float StartT { get => _startT; set => _startT = value; }

        public event Action<MirrorController> OnMirrorMove = null;

        public void Init()
        {
            _startT = _t;
            _image = GetComponent<Image>();
            _p0top3dist = Vector2.Distance(point0.transform.localPosition, point3.transform.localPosition);

            transform.localPosition = Bezier.CalculateBezierPoint(point0.transform.localPosition, point1.transform.localPosition, point2.transform.localPosition, point3.transform.localPosition, _t);
        }

        public void SetInput(bool state)
        {
            if (_moveRoutine != null)
            {
                StopCoroutine(_moveRoutine);
                // The drag routine hides the cursor, so stopping it must show the cursor again.
                Cursor.visible = true;
            }

            // Turns hit-testing of the mirror's Image on or off, which decides whether it gets
            // pointer events at all.
            _image.raycastTarget = state;
        }

        public void SetVisible(bool state, Action onComplete = null)
        {
            // Only runs the callback, at once and within this call.
            onComplete?.Invoke();
        }

        public void OnPointerDown(PointerEventData pointerEventData)
        {
            OnMirrorMove?.Invoke(this);
            _moveRoutine = StartCoroutine(MoveRoutine());
        }

        public void OnPointerUp(PointerEventData pointerEventData)
        {
            // Reports the T left by the last drag frame before the routine stops.
            OnMirrorMove?.Invoke(this);

            if (_moveRoutine != null)
            {
                StopCoroutine(_moveRoutine);
                Cursor.visible = true;
            }
        }

        private IEnumerator MoveRoutine()
        {
            while (true)
            {
                Cursor.visible = false;
                OnMirrorMove?.Invoke(this);
                var pointerPos = DragDropHelpMethods.GetPointerPosition();
                // Distances use world positions while the curve is evaluated with local positions,
                // so T comes from the pointer's distance ratio to the two end points, not from
                // projecting the pointer onto the curve.
                var p0ToPoint = Vector2.Distance(point0.transform.position, pointerPos);
                var p3ToPoint = Vector2.Distance(point3.transform.position, pointerPos);
                _p0top3dist = Vector2.Distance(point0.transform.position, point3.transform.position);

                // The pointer is farther from point0 than the chord length and closer to point3
                // than to point0, so it lies past point3 and T clamps to 1.
                if (p0ToPoint > _p0top3dist && p0ToPoint > p3ToPoint)
                {
                    _t = 1;
                }
                else if (p3ToPoint > _p0top3dist)
                {
                    // The pointer is farther from point3 than the chord length, so it lies past
                    // point0 and T clamps to 0.
                    _t = 0;
                }
                else
                {
                    // Distance ratio: for example, 3 units from point0 and 1 from point3 gives T =
                    // 3 / (3 + 1) = 0.75.
                    _t = p0ToPoint / (p0ToPoint + p3ToPoint);
                }

                transform.localPosition = Bezier.CalculateBezierPoint(point0.transform.localPosition, point1.transform.localPosition, point2.transform.localPosition, point3.transform.localPosition, _t);

                yield return null;
            }
        }

        /// <summary>
        /// Sets T and places the mirror without raising OnMirrorMove; MmgDirectray.UpdateState uses
        /// this to restore saved positions.
        /// </summary>
        public void SetT(float t)
        {
            _t = t;
            transform.localPosition = Bezier.CalculateBezierPoint(point0.transform.localPosition, point1.transform.localPosition, point2.transform.localPosition, point3.transform.localPosition, _t);
        }

        public void MoveTtoWin()
        {
            StartCoroutine(MoveT());
        }

        /// <summary>
        /// Steps T by Time.deltaTime per frame, so a full move from 0 to 1 takes about one second.
        /// The first loop can overshoot the target, and the second then steps back until T is at or
        /// below it, which leaves T within one frame's step under _winPositionT. OnMirrorMove at
        /// the end reports the final T.
        /// </summary>
        private IEnumerator MoveT()
        {
            LockController.Instance.Lock(this);

            while (_t < _winPositionT)
            {
                _t += Time.deltaTime;
                SetT(_t);
                yield return null;
            }

            while (_t > _winPositionT)
            {
                _t -= Time.deltaTime;
                SetT(_t);
                yield return null;
            }

            OnMirrorMove?.Invoke(this);

            LockController.Instance.UnLock(this);
        }

        private void OnDrawGizmos()
        {
            // Sketches the curve in the scene view as straight segments between samples taken at t
            // = i / 20.
            int resolution = 20;

            Vector3 p0 = point0.transform.position;

            for (int i = 0; i < resolution; i++)
            {
                float t = (float)i / resolution;
                Vector3 p1 = Bezier.CalculateBezierPoint(point0.transform.position, point1.transform.position, point2.transform.position, point3.transform.position, t);

                Gizmos.DrawLine(p0, p1);
                p0 = p1;
            }
        }
    }
}
