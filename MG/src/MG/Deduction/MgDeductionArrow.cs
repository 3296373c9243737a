/*
 * Wraps a UI arrow's RectTransform and CanvasGroup. Init must run first to cache both components.
 * After that, SetSize changes the width while keeping a fixed height, and ChangeAlpha sets the
 * opacity either at once or through a tween that holds a LockController lock.
 */
using DG.Tweening;
using UnityEngine;

namespace MG.Deduction
{
    [RequireComponent(typeof(CanvasGroup), typeof(RectTransform))]
    public class MgDeductionArrow : MonoBehaviour
    {
        #region Privates

        private RectTransform _rectTransform;
        private CanvasGroup _canvasGroup;

        /// <summary>
        /// Fixed height used by SetSize; callers set only the width.
        /// </summary>
        [SerializeField] private float _sizeDeltaY = 50f;

        private const float TWEEN_TIME = 0.3f;

        #endregion

        #region Public Functions

        public void Init()
        {
            _rectTransform = GetComponent<RectTransform>();
            _canvasGroup = GetComponent<CanvasGroup>();
        }

        public void SetSize(float sizeDeltaX)
        {
            _rectTransform.sizeDelta = new Vector2(sizeDeltaX, _sizeDeltaY);
        }

        public void ChangeAlpha(float newValue, bool isAnimated, System.Action onComplete = null)
        {
            if (isAnimated)
            {
                // The lock is taken before the 0.3 second fade and released in its completion
                // callback, just before onComplete runs.
                LockController.Instance.Lock(this);
                _canvasGroup.DOFade(newValue, TWEEN_TIME).OnComplete(delegate
                {
                    LockController.Instance.UnLock(this);
                    onComplete?.Invoke();
                });
            }
            else
            {
                _canvasGroup.alpha = newValue;
                onComplete?.Invoke();
            }
        }

        #endregion
    }
}
