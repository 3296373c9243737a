/*
 * Drives one on-screen direction arrow for the figurine puzzle: it starts faded out with its
 * collider off, can be shown or hidden with a half-second fade that also toggles the collider, and
 * on click plays a sound and raises OnMouseClick.
 */
using UnityEngine;
using System;
using UnityEngine.EventSystems;
using DG.Tweening;
using Utilities;

namespace MG.Criminalsymbols
{
    public class DirectionButton : MonoBehaviour, IPointerClickHandler
    {
        public event Action OnMouseClick;

        [SerializeField] private AudioClip _clickSound;

        private SpriteRenderer _sprite;
        private Collider2D _collider;

        public void Init()
        {
            _collider = GetComponent<Collider2D>();
            _sprite = GetComponent<SpriteRenderer>();
            _collider.enabled = false;
            _sprite.DOFade(0f, 0.1f);
        }

        public void SetVisible(bool isVisible)
        {
            _collider.enabled = isVisible;
            _sprite.DOFade(isVisible ? 1f : 0f, 0.5f);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(_clickSound);
            OnMouseClick?.Invoke();
        }
    }
}
