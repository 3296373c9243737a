/*
 * A UI button with a collider hit area that plays a click sound and raises OnMouseClick with
 * itself. Init must run before SetInput because it caches the collider and image. After that, both
 * are always switched together, so the button either accepts or ignores the pointer as a whole.
 */
using System;
using Utilities;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MG.MgTraps
{
    [RequireComponent(typeof(Image), typeof(PolygonCollider2D))]
    [RequireComponent(typeof(UIRaycastHandlerCollider2D), typeof(PointerEnterHandler))]
    public class DirectionButton : MonoBehaviour, IPointerClickHandler
    {
        public event Action<DirectionButton> OnMouseClick;
   
        [SerializeField] private bool _enableOnStart;
        [SerializeField] private AudioClip _clickSound;

        private Collider2D _collider;
        private PointerEnterHandler _pointerHendler;
        private Image _image;

        public void Init()
        {
            _collider = GetComponent<Collider2D>();
            _image = GetComponent<Image>();
            // _enableOnStart decides whether the button is clickable right after Init.
            _collider.enabled = _enableOnStart;
            _image.raycastTarget = _enableOnStart;
        }

        public void SetInput(bool state)
        {
            _collider.enabled = state;
            _image.raycastTarget = state;
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // The sound plays before listeners run, whatever they do with the click.
            AudioSystem.Instance.PlayEffectSound(_clickSound);
            OnMouseClick?.Invoke(this);
        }
    }
}
