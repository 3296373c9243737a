/*
 * Shows one card that flips between a face sprite and a shared back sprite and glows when hovered.
 * Init resets rotation, side and glow and kills any running flip, so the same card can be set up
 * again. FlipCard turns the card edge-on, swaps the sprite at that midpoint and turns it back,
 * returning the sequence so callers can wait on it. SetHighlighted fixes the glow to a given
 * colour and makes hovering ignore the card. A click clears the glow and raises OnClick with this
 * card.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MG.MayorsCatEscaped
{
    public class MgMayorsCatEscapedCardView : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler,
        IPointerClickHandler
    {
        public event Action<MgMayorsCatEscapedCardView> OnClick;

        [SerializeField] private Image _image;

        [SerializeField] private Image _addImage;

        [SerializeField] private Sprite _backSideSprite;

        [SerializeField] private Color _selectCardColor;

        private int _nominal;

        private Sprite _faceSprite;

        private bool _isBackSide;

        private Sequence _flipSequence;

        private Color _highlightColor;

        private Tweener _highlightTween;

        /// <summary>
        /// Once set by SetHighlighted it stays set until Init clears it, and it chooses
        /// _highlightColor over _selectCardColor.
        /// </summary>
        private bool _isHighlighted;

        public bool IsBackSide => _isBackSide;

        public void Init(int nominal, Sprite faceSprite, bool isBackSide)
        {
            // Kill(false) stops the flip where it is; the rotation and sprite are then set
            // directly.
            if (_flipSequence != null && _flipSequence.IsActive())
            {
                _flipSequence.Kill(false);
            }

            transform.localEulerAngles = Vector3.zero;
            _faceSprite = faceSprite;
            _nominal = nominal;
            _isBackSide = isBackSide;
            _image.sprite = _isBackSide ? _backSideSprite : _faceSprite;
            _isHighlighted = false;
            _addImage.color = Color.clear;
        }

        public Sequence FlipCard()
        {
            _flipSequence = DOTween.Sequence();

            _flipSequence.Append(transform.DOLocalRotate(new Vector3(0, 90, 0), 0.25f));
            // The sprite is swapped while the card is edge-on at 90 degrees, halfway through the
            // flip.
            _flipSequence.AppendCallback(() =>
            {
                _image.sprite = _isBackSide ? _faceSprite : _backSideSprite;
                _isBackSide = !_isBackSide;
            });
            _flipSequence.Append(transform.DOLocalRotate(new Vector3(0, 0, 0), 0.25f));

            return _flipSequence;
        }

        public Tweener SetHighlighted(Color color)
        {
            _isHighlighted = true;
            _highlightColor = color;
            return SetSelectionVisible(_isHighlighted);
        }

        private Tweener SetSelectionVisible(bool isVisible)
        {
            KillHighlightTween();

            // When visible, the glow uses the highlight colour if one is set and the hover colour
            // otherwise; when hidden it fades to clear.
            _highlightTween = _addImage.DOColor(isVisible
                ? _isHighlighted ? _highlightColor : _selectCardColor
                : Color.clear, 0.5f);
            if (isVisible)
                _addImage.gameObject.SetActive(true);
            // The extra image is deactivated only after the fade-out ends.
            if (!isVisible)
            {
                _highlightTween.OnComplete(() => { _addImage.gameObject.SetActive(false); });
            }

            return _highlightTween;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (_isHighlighted) return;
            SetSelectionVisible(true);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (_isHighlighted) return;
            SetSelectionVisible(false);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Kills the running glow tween and clears the colour at once, so the click leaves no
            // glow.
            KillHighlightTween();
            _addImage.color = Color.clear;
            OnClick?.Invoke(this);
        }

        private void KillHighlightTween()
        {
            if (_highlightTween != null && _highlightTween.IsActive())
            {
                // Kill(false) stops the tween without jumping to its end colour.
                _highlightTween.Kill(false);
                _highlightTween = null;
            }
        }
    }
}
