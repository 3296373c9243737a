/*
 * Shows a hover and selection highlight by fading an overlay image. The mouse handlers fade it in
 * and out only while the object is not selected. SetSelected stores the flag and shows it either
 * with a 0.5 second fade or instantly. One fade tween is kept at a time, and a new fade kills the
 * running one. The overlay is activated before fading in and deactivated only after fading out.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace MG {
    public class SelectionController : MonoBehaviour {
        [SerializeField] private Image _selectionAdd;

        private Tween _selectionAddTween;
        private bool _isSelected;

        public bool IsSelected => _isSelected;

        private void OnEnable() {
            // Reapplies the remembered selection with a fade whenever the component is enabled.
            SetSelected(_isSelected, true);
        }

        private void OnDisable() {
            // Hides the highlight on disable but restores the flag afterwards, so the next
            // OnEnable can show the selection again.
            bool wasSelected = _isSelected;
            SetSelected(false, true);
            _isSelected = wasSelected;
        }

        private void OnMouseEnter() {
            // Hover is ignored while selected, so moving the mouse away does not hide the
            // selection.
            if (_isSelected || !enabled) {
                return;
            }
            SetSelectionVisible(true);
        }

        private void OnMouseExit() {
            if (_isSelected || !enabled) {
                return;
            }
            SetSelectionVisible(false);
        }

        public void SetSelected(bool isSelected, bool useAnim = true) {
            _isSelected = isSelected;

            if (useAnim) {
                SetSelectionVisible(_isSelected);
            } else {
                // The running fade is killed first; otherwise its OnComplete could later
                // deactivate an overlay that was just shown instantly.
                if (_selectionAddTween != null && _selectionAddTween.IsActive()) {
                    _selectionAddTween.Kill();
                    _selectionAddTween = null;
                }

                // Instant path: alpha 1 and active when selected, alpha 0 and inactive otherwise.
                _selectionAdd.color = isSelected ? Color.white : new Color(1f, 1f, 1f, 0f);
                _selectionAdd.gameObject.SetActive(isSelected);
            }
        }

        private void SetSelectionVisible(bool isVisible) {
            // Killing the old tween drops its OnComplete, so a fade-out that was cut short cannot
            // deactivate an overlay that is fading back in.
            if (_selectionAddTween != null && _selectionAddTween.IsActive()) {
                _selectionAddTween.Kill();
                _selectionAddTween = null;
            }

            // The fade starts from the current alpha, so reversing halfway continues from the
            // current value instead of jumping.
            _selectionAddTween = _selectionAdd.DOFade(isVisible ? 1f : 0f, 0.5f);

            if (isVisible) {
                _selectionAdd.gameObject.SetActive(true);
            }

            _selectionAddTween.OnComplete(() => {
                if (!isVisible) {
                    _selectionAdd.gameObject.SetActive(false);
                }
            });
        }
    }
}
