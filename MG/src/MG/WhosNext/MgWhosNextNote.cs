/*
 * A note that fades in on its first click and, once fully shown, activates a completion object on
 * the next click. The first click also disables the hover handler and resets the cursor.
 * _isVisible becomes true only when the fade ends, so a click during the fade takes the first
 * branch again.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

namespace MG.WhosNext
{
    public class MgWhosNextNote : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField] private CanvasGroup _canvasGroup;
        [SerializeField] private GameObject _completeStepObject;
        [SerializeField] private PointerEnterHandler _pointerEnterHandler;

        private bool _isVisible;
        
        public void SetClickable(bool isClickable)
        {
            _canvasGroup.blocksRaycasts = isClickable;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (!_isVisible)
            {
                _pointerEnterHandler.enabled = false;
                
                CursorManager.Instance.ShowCursor(CURSORTYPE.DEFAULT);

                LockController.Instance.Lock(this);
                _canvasGroup
                    .DOFade(1, 0.5f)
                    .OnComplete(() =>
                    {
                        _isVisible = true;
                        LockController.Instance.UnLock(this);
                    });

                return;
            }

            SetClickable(false);
            _completeStepObject.SetActive(true);
        }
    }
}
