/*
 * A clickable trace item that passes pointer clicks on as OnMouseClick and fades a highlight
 * sprite in on hover and out on exit. The controller can switch its 2D collider on or off and show
 * or hide the revealed trace sprite.
 */
using System;
using DG.Tweening;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.EventSystems;
using Utilities;

namespace MG.TracesExamination
{
    [RequireComponent(typeof(Collider2D))]
    public class MgTracesExaminationStage1Item : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private SpriteRenderer _revealableTrace;
        [SerializeField] private SpriteRenderer _addEffect;

        private Collider2D _cachedCollider;
        private Tween _focusTween;

        /// <summary>
        /// The revealed sprite's transform, which the controller uses as the parent for reveal
        /// effects.
        /// </summary>
        public Transform RevealableTrace => _revealableTrace.transform;
        public event Action OnMouseClick;

        public void OnPointerClick(PointerEventData eventData)
        {
            OnMouseClick?.Invoke();
        }

        public void SetColliderEnabled(bool isEnabled)
        {
            // The collider is fetched on first use, so this works even when it is called before
            // any other setup.
            if (_cachedCollider == null)
            {
                _cachedCollider = GetComponent<Collider2D>();
            }
            
            _cachedCollider.enabled = isEnabled;
        }

        public void SetOriginalTraceVisible(bool isVisible)
        {
            _revealableTrace.SetVisibleAnim(isVisible, 0.5f);
        }

        public void ClearListeners()
        {
            // Removes all subscribers at once.
            OnMouseClick = null;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // A fade that is still running is killed before the opposite fade starts, so two
            // tweens don't fight over the alpha.
            if (_focusTween != null && _focusTween.IsActive())
            {
                _focusTween.Kill();
            }
            _focusTween =_addEffect.DOFade(1, 0.5f);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (_focusTween != null && _focusTween.IsActive())
            {
                _focusTween.Kill();
            }
            _focusTween =_addEffect.DOFade(0, 0.5f);
        }
    }
}
