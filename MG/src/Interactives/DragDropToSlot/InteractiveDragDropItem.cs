/*
 * Shows highlight feedback for one draggable item and holds the data the drag-drop controller
 * reads: its rect, the rect it must reach, the start position captured by Init and whether it has
 * been placed correctly. The correct and incorrect effects share one Image; each effect sets its
 * own sprite and then fades the Image.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Interactives.DragDropToSlot
{
    public class InteractiveDragDropItem : MonoBehaviour
    {
        [SerializeField] private Image _highlightFx;
        [SerializeField] private Sprite _correctHighlightSprite;
        [SerializeField] private Sprite _incorrectHighlightSprite;
        
        [SerializeField] private RectTransform _itemRect;
        [SerializeField] private RectTransform _targetRect;

        private bool _isCorrect;
        private Vector2 _startPosition;

        public bool IsCorrect => _isCorrect;
        public Vector2 StartPosition => _startPosition;
        public RectTransform ItemRect => _itemRect;
        public RectTransform TargetRect => _targetRect;

        public void Init()
        {
            // The world position is stored as a Vector2, so its z component is dropped.
            _startPosition = _itemRect.position;
        }

        public void SetCorrectEffect(bool isCorrect)
        {
            _isCorrect = isCorrect;

            _highlightFx.sprite = _correctHighlightSprite;
            // The highlight fades to 1 when the item is marked correct and to 0 otherwise, over
            // 0.2 s.
            _highlightFx.DOFade(isCorrect ? 1 : 0, 0.2f);
        }

        public void SetIncorrectEffect(bool isVisible, Action onComplete = null)
        {
            _highlightFx.sprite = _incorrectHighlightSprite;

            if (isVisible)
            {
                // The fade in takes 0.2 s and the fade out 0.5 s. onComplete fires only after the
                // fade ends, which is what lets the controller chain the return and the unlock.
                _highlightFx.DOFade(1, 0.2f).OnComplete(() => onComplete?.Invoke());
            }
            else
            {
                _highlightFx.DOFade(0, 0.5f).OnComplete(() => onComplete?.Invoke());
            }
        }
    }
}
