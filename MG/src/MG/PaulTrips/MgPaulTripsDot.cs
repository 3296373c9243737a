/*
 * A clickable map dot that reports its own index through OnDotClick and covers itself with a
 * disabled overlay while it can't be clicked. Init must run before SetDotState, since it stores
 * the index and the tween duration and caches the CanvasGroup.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MG.PaulTrips
{
    public class MgPaulTripsDot : MonoBehaviour, IPointerDownHandler
    {
        [SerializeField]
        private Image _disabledDotImage;

        private int _id;
        private CanvasGroup _canvasGroup;
        private float _tweenDuration;

        public event Action<int> OnDotClick;

        public void Init(int id, float tweeDuration)
        {
            _id = id;
            _canvasGroup = GetComponent<CanvasGroup>();
            _tweenDuration = tweeDuration;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            OnDotClick?.Invoke(_id);
        }

        /// <summary>
        /// Raycast blocking switches at once and only the overlay fade is animated. In the animated
        /// case the lock is released and onComplete runs when the fade ends; otherwise onComplete
        /// runs before the method returns.
        /// </summary>
        public void SetDotState(bool isInteractable, bool isAnimated, Action onComplete = null)
        {
            _canvasGroup.blocksRaycasts = isInteractable;
            if (isAnimated)
            {
                LockController.Instance.Lock(this);
                _disabledDotImage.DOFade(isInteractable ? 0f : 1f, _tweenDuration)
                    .OnComplete(() =>
                    {
                        LockController.Instance.UnLock(this);
                        onComplete?.Invoke();
                    });
            }
            else
            {
                _disabledDotImage.color = new Color(1, 1, 1, isInteractable ? 0 : 1);
                onComplete?.Invoke();
            }
        }
    }
}
