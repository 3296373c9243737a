/*
 * A clickable tile with a fading image and a selection overlay that fades in on hover and stays on
 * while the tile is selected. SetVisible and SetInteractive gate pointer input through the image's
 * raycast target and the hover handler. SetSelected either animates the overlay through
 * SetSelectionVisible or snaps it. Each overlay change kills the previous overlay tween, so only
 * one runs at a time.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace MG.Videochronicle
{
    public class MgVideochronicleItem : PointerEventsHandler
    {
        public int Index => _index;

        [SerializeField] private int _index;
        [SerializeField] private Image _selectionAdd;
        [SerializeField] private AudioClip _selectOnHoverSfx;
        [SerializeField] private Image _image;
        [SerializeField] private PointerEnterHandler _pointerEnterHandler;
        
        private Tween _selectionAddTween;
        private bool _isSelected;
        
        public void SetVisible(bool isVisible, bool useAnim = true)
        {
            if (useAnim)
            {
                _image.DOFade(isVisible ? 1 : 0, 0.5f);
            }
            else
            {
                _image.color = isVisible ? Color.white : new Color(1, 1, 1, 0);
            }

            // Hiding also turns off raycasts and hover, so a faded-out tile can be neither clicked
            // nor highlighted.
            _image.raycastTarget = isVisible;
            _pointerEnterHandler.enabled = isVisible;
        }

        public void SetInteractive(bool isInteractive)
        {
            _image.raycastTarget = isInteractive;
            _pointerEnterHandler.enabled = isInteractive;
        }

        public void SetSelected(bool isSelected, bool useAnim = true)
        {
            _isSelected = isSelected;

            if (useAnim)
            {
                SetSelectionVisible(_isSelected);

            }
            else
            {
                // Killing the running fade first keeps it from overriding the snapped colour.
                if (_selectionAddTween != null && _selectionAddTween.IsActive())
                {
                    _selectionAddTween.Kill();
                    _selectionAddTween = null;
                }
                
                _selectionAdd.color = isSelected ? Color.white : new Color(1, 1, 1, 0);
                _selectionAdd.gameObject.SetActive(isSelected);
            }
        }

        private void SetSelectionVisible(bool isVisible)
        {
            if (_selectionAddTween != null && _selectionAddTween.IsActive())
            {
                _selectionAddTween.Kill();
                _selectionAddTween = null;
            }

            _selectionAddTween = _selectionAdd
                .DOFade(isVisible ? 1 : 0, 0.5f);

            // The overlay is activated before a fade-in so it can be seen, and deactivated only in
            // OnComplete after a fade-out. A killed fade never runs that callback, so an
            // interrupted fade-out leaves the overlay active.
            if (isVisible)
            {
                _selectionAdd.gameObject.SetActive(true);
            }
                
            _selectionAddTween.OnComplete(() =>
            {
                if(!isVisible)
                {
                    _selectionAdd.gameObject.SetActive(false);
                }
            });
        }

        public override void OnPointerEnter(PointerEventData eventData)
        {
            base.OnPointerEnter(eventData);

            // A selected tile keeps its overlay, so hover enter and exit leave it alone.
            if (_isSelected)
            {
                return;
            }

            AudioSystem.Instance.PlayEffectSound(_selectOnHoverSfx);
            SetSelectionVisible(true);
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
            base.OnPointerExit(eventData);

            if (_isSelected)
            {
                return;
            }

            SetSelectionVisible(false);
        }
    }
}
