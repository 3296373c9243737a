/*
 * Fades a message panel in and out through a canvas group, holding a lock while it is shown and
 * running a close callback after it is dismissed. A click anywhere on the panel hides it.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

namespace MG.PastTwo
{
    public class MessageWindowController : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField] private CanvasGroup _alpha;

        private Action _onClose;

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            Hide(_onClose);
        }

        public void Show(bool isLock, Action callBackFunc)
        {
            _onClose = callBackFunc;

            _alpha.DOFade(1, 0.3f).OnComplete(() =>
            {
                _alpha.interactable = true;
                _alpha.blocksRaycasts = true;
                // The lock's key is an int, 1 or 0 as isLock picks; Hide releases it.
                LockController.Instance.Lock(isLock ? 1 : 0);
            });
        }
        public void Hide(Action onComplete = null)
        {
            _alpha.interactable = false;
            _alpha.blocksRaycasts = false;
            _alpha.DOFade(0, 0.3f).OnComplete(() =>
            {
                // Both possible keys are released, so Hide works whichever value Show locked with;
                // an explicit onComplete replaces the stored close callback rather than running
                // alongside it.
                LockController.Instance.UnLock(1);
                LockController.Instance.UnLock(0);
                if (onComplete != null)
                {
                    onComplete();
                }
                else
                {
                    _onClose?.Invoke();
                }
            });
        }
    }
}
