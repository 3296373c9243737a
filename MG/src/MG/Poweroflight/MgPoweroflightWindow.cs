/*
 * Failure popup that fades a CanvasGroup in and, on a click, fades it out and then calls the
 * callback given to Show. Each fade holds the lock while it runs. Interaction is enabled only
 * after fading in and is disabled before fading out, so a second click does not reach it.
 */
using System;
using DG.Tweening;
using MG.Base;
using UnityEngine;
using UnityEngine.EventSystems;

namespace MG.Poweroflight
{
    [RequireComponent(typeof(CanvasGroup))]
    public class MgPoweroflightWindow : MonoBehaviour, IPointerClickHandler
    {
        private CanvasGroup _canvasGroup;
        private Action _onClose;

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            Hide();
        }

        public void Show(Action callBackFunc)
        {
            LockController.Instance.Lock(this);
            // Hide uses the group cached here, so Show must come first.
            _canvasGroup = GetComponent<CanvasGroup>();
            _onClose = callBackFunc;
            _canvasGroup.DOFade(1f, 0.3f).OnComplete(() =>
            {
                _canvasGroup.interactable = true;
                _canvasGroup.blocksRaycasts = true;
                LockController.Instance.UnLock(this);
            });
        }

        public void Hide()
        {
            LockController.Instance.Lock(this);
            _canvasGroup.interactable = false;
            _canvasGroup.blocksRaycasts = false;
            _canvasGroup.DOFade(0f, 0.3f).OnComplete(() =>
            {
                LockController.Instance.UnLock(this);
                _onClose?.Invoke();
            });
        }
    }
}
