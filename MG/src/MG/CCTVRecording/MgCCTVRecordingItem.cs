/*
 * Controls one tile of the CCTV recording puzzle: a base image that fades in or out, plus a
 * highlight image that fades in on hover or on selection. SetVisible and SetInteractive both gate
 * input by toggling the image's raycast target and the hover handler. While the tile is selected,
 * pointer enter and exit leave the highlight as it is. Every highlight change first kills the fade
 * still running, which is held in _selectionAddTween.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MG.CCTVRecording
{
    public class MgCCTVRecordingItem : PointerEventsHandler
    {
        [SerializeField] private Image _image;
        [SerializeField] private PointerEnterHandler _pointerEnterHandler;
        [SerializeField] private Image _selectionAdd;
        [SerializeField] private AudioClip _selectOnHoverSfx;

        /// <summary>
        /// Killed before each new change, so an older fade-out cannot finish later and deactivate a
        /// highlight that should now stay shown.
        /// </summary>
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
                return;
            }

            if (_selectionAddTween != null && _selectionAddTween.IsActive())
            {
                _selectionAddTween.Kill();
                _selectionAddTween = null;
            }

            // The instant path sets the active flag directly, since no tween completion will do
            // it.
            _selectionAdd.color = isSelected ? Color.white : new Color(1, 1, 1, 0);
            _selectionAdd.gameObject.SetActive(isSelected);
        }

        private void SetSelectionVisible(bool isVisible)
        {
            if (_selectionAddTween != null && _selectionAddTween.IsActive())
            {
                _selectionAddTween.Kill();
                _selectionAddTween = null;
            }

            _selectionAddTween = _selectionAdd.DOFade(isVisible ? 1 : 0, 0.5f);
            if (isVisible)
            {
                _selectionAdd.gameObject.SetActive(true);
            }

            // DOTween's Kill does not run OnComplete by default, so a killed fade-out never hides
            // the object; only a finished one does.
            _selectionAddTween.OnComplete(() =>
            {
                if (isVisible == false)
                {
                    _selectionAdd.gameObject.SetActive(false);
                }
            });
        }

        public override void OnPointerEnter(PointerEventData eventData)
        {
            base.OnPointerEnter(eventData);
            if (_isSelected)
            {
                return;
            }

            StaticInstance<AudioSystem>.Instance.PlayEffectSound(_selectOnHoverSfx);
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
