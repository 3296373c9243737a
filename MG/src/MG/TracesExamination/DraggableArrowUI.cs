/*
 * Draws a UI arrow that runs from a start transform to either the pointer or a snapped end
 * transform, and fades a CanvasGroup in and out. Init must run first, because it fetches the
 * CanvasGroup that Show, Hide and ForceHide fade. Show then starts a per-frame coroutine that
 * moves, stretches and rotates the arrow until Hide or ForceHide stops it. SnapTo and Unsnap only
 * swap the end target and trim offset, which the coroutine reads again every frame.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using Utilities;

namespace MG.TracesExamination
{
    [RequireComponent(typeof(CanvasGroup))]
    public class DraggableArrowUI : MonoBehaviour
    {
        [SerializeField] private AudioClip _removeArrowAudio;
        private CanvasGroup _canvasGroup;
        private Coroutine _updateArrowCoroutine;
        private Camera _cachedCamera;

        private RectTransform _selfRect;
        private Transform _startTarget;
        private Transform _endTarget;
        private float _offset;

        /// <summary>
        /// Snapped means an end target is set, and the update loop then aims at it instead of at
        /// the pointer.
        /// </summary>
        public bool IsSnapped => _endTarget != null;

        public void Init()
        {
            _canvasGroup = GetComponent<CanvasGroup>();
            // Starts fully transparent, so nothing shows until Show fades it in.
            _canvasGroup.alpha = 0;
        }

        public void Show(Transform startTarget)
        {
            _canvasGroup.DOFade(1, 0.25f);
            _startTarget = startTarget;
            // The handle is kept so that Hide and ForceHide can stop this loop.
            _updateArrowCoroutine = StartCoroutine(UpdateArrowCoroutine());
        }

        public void SnapTo(Transform endTarget, float offset = 0)
        {
            _endTarget = endTarget;
            _offset = offset;
        }

        public void Unsnap()
        {
            _endTarget = null;
            _offset = 0;
        }

        public void Hide(System.Action onComplete = null)
        {
            if (_removeArrowAudio != null)
            {
                AudioSystem.Instance.PlayEffectSound(_removeArrowAudio);
            }
    
            // The loop is stopped right after this fade starts, so the arrow holds its last shape
            // while it fades out.
            var tween = _canvasGroup.DOFade(0, 0.25f);
            if (onComplete != null)
            {
                tween.OnComplete(()=> onComplete());
            }

            if (_updateArrowCoroutine != null)
            {
                StopCoroutine(_updateArrowCoroutine);
            }
        }

        public void ForceHide()
        {
            _canvasGroup.alpha = 0;
            if (_updateArrowCoroutine != null)
            {
                StopCoroutine(_updateArrowCoroutine);
            }
            // Besides zeroing the alpha at once, ForceHide also clears the snap target and offset,
            // which Hide leaves as they are.
            Unsnap();
        }

        private IEnumerator UpdateArrowCoroutine()
        {
            _selfRect = GetComponent<RectTransform>();
            _cachedCamera = CameraController.Instance.Camera;

            //In a while-loop to update arrow rotation and sizes
            while (true)
            {
                //Get end position
                Vector2 endPos = IsSnapped ? _endTarget.position : _cachedCamera.ScreenToWorldPoint(Helpers.GetPointerPosition());

                //Get start position, which may be also called a pivot point
                Vector2 pivotPos = _startTarget.position;
                // The arrow is placed at the start point, so its width reaches from there towards
                // the end point.
                transform.position = pivotPos;

                //Get the difference between those positions (direction vector)
                var diff = endPos - pivotPos;

                //Set the arm's size like a ranged attack radius
                var lenght = diff.magnitude;
                // The width is the distance minus the snap offset, so a snapped arrow stops short
                // of its target by that much; for example, a distance of 5 with an offset of 1
                // gives a width of 4.
                _selfRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, lenght - _offset);

                diff = diff.normalized;
                // Atan2 gives the direction's angle from +x in degrees; for example, a direction
                // of (0,1) gives 90, so the arrow points up.
                var rotMod = Mathf.Atan2(diff.y, diff.x) * Mathf.Rad2Deg;

                //Rotate arm towards angle
                _selfRect.transform.rotation = Quaternion.Euler(0, 0, rotMod);

                //Yield for the next frame
                yield return null;
            }
        }
    }
}
