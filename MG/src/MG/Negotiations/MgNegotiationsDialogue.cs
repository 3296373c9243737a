/*
 * Holds the answers of one dialogue step and shows or hides it through CanvasGroup alpha and
 * raycast blocking, keeping the object active. Initialize must run first to cache the CanvasGroup,
 * and only animated calls return a tween.
 */
using DG.Tweening;
using UnityEngine;

namespace MG.Negotiations
{
    public sealed class MgNegotiationsDialogue : MonoBehaviour
    {
        [SerializeField] public MgNegotiationsAnswer[] answers;

        private CanvasGroup _canvasGroup;

        public void Initialize()
        {
            _canvasGroup = GetComponent<CanvasGroup>();
        }

        public Tweener SetVisible(bool isVisible, bool isRaycastable, bool needAnim)
        {
            _canvasGroup.blocksRaycasts = isRaycastable;

            if (needAnim)
            {
                return _canvasGroup.DOFade(isVisible ? 1 : 0, 0.5f);
            }

            _canvasGroup.alpha = isVisible ? 1 : 0;
            return null;
        }
    }
}
