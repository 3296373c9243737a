/*
 * A clickable answer option that passes itself to click subscribers, shows or hides its own
 * object, and toggles a hint overlay held in a CanvasGroup. SetCanvasGroupVisible sets raycast
 * blocking first. It then fades alpha over half a second, activating the object before a fade-in
 * and deactivating it after a fade-out, or it applies the end state instantly. Only the animated
 * path returns a tween, so callers that chain on the result must pass needAnim true.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MG.Negotiations
{
    public class MgNegotiationsAnswer : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField] public CanvasGroup _hintCanvasGroup;

        public event Action<MgNegotiationsAnswer> OnClick;

        public void OnPointerClick(PointerEventData eventData)
        {
            OnClick?.Invoke(this);
        }

        public void SetVisible(bool isVisible)
        {
            gameObject.SetActive(isVisible);
        }

        public Tweener SetHintVisible(bool isVisible, bool isRaycastable, bool needAnim)
        {
            return SetCanvasGroupVisible(_hintCanvasGroup, isVisible, isRaycastable, needAnim);
        }

        public static Tweener SetCanvasGroupVisible(CanvasGroup canvasGroup, bool isVisible, bool isRaycastable,
            bool needAnim)
        {
            canvasGroup.blocksRaycasts = isRaycastable;
            if (needAnim)
            {
                if (isVisible)
                {
                    canvasGroup.gameObject.SetActive(true);
                }

                var tween = canvasGroup.DOFade(isVisible ? 1 : 0, 0.5f);
                if (!isVisible)
                {
                    tween.OnComplete(() => { canvasGroup.gameObject.SetActive(false); });
                }

                return tween;
            }
            else
            {
                canvasGroup.gameObject.SetActive(isVisible);
                canvasGroup.alpha = isVisible ? 1 : 0;
            }

            return null;
        }
    }
}
