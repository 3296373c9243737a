/*
 * Swap-phase card that stores its current and correct positions and marks itself placed when they
 * match. SetUpPosition fills the text background, moves the item to its end point, shows the text
 * and then hops once. SetSwapItemWithoutAnimation sets that final look at once for a reload.
 * ReturnToStartPosition hides the text, empties the background and moves the item back before
 * hiding it.
 */
using System;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace InteractivesLibrary.InteractiveThinkingOver.Scripts
{
    public class InteractiveThinkingOverSwapItem : PointerEventsHandler
    {
        [SerializeField] private EmptyGraphic _emptyGraphic;
        [SerializeField] private TMP_Text _text;
        [SerializeField] private RectTransform _itemOnBack;
        [SerializeField] private Transform _item;
        [SerializeField] private Transform _itemEndPosition;
        [SerializeField] private Image _textBack;
        
        /// <summary>
        /// Position in the owner's dependency array; the owner swaps it directly through
        /// CurrentIndex.
        /// </summary>
        private int _currentIndex;
        private int _correctIndex;
        
        private const float JUMP_POWER = 30;
        private const int JUMPS_COUNT = 1;
        
        public bool IsPlaced { get; private set; }
        public event Action<InteractiveThinkingOverSwapItem> OnMouseClick;

        public RectTransform GetItemOnBack => _itemOnBack;

        public int CurrentIndex
        {
            get => _currentIndex;
            set => _currentIndex = value;
        }

        public override void OnPointerClick(PointerEventData eventData)
        {
            OnMouseClick?.Invoke(this);
        }

        /// <summary>
        /// Clears the text background and checks the index at once, so an item that starts at its
        /// correct position is already placed.
        /// </summary>
        public void Init(int correctIndex, int currentIndex)
        {
            _textBack.fillAmount = 0;
            _correctIndex = correctIndex;
            _currentIndex = currentIndex;
            CheckCurrentIndex();
        }

        public void SetSwapItemWithoutAnimation()
        {
            _text.raycastTarget = false;
            _textBack.fillAmount = 1;
            _text.gameObject.SetActive(true);
            // Moves to the end position without the hop that the animated version plays.
            _item.position = _itemEndPosition.position;
        }

        public void SetUpPosition(float tweenTime, Action onComplete)
        {
            _textBack.DOFillAmount(1, tweenTime);
            _item.DOMove(_itemEndPosition.position, tweenTime)
                .OnComplete(() =>
                {
                    _text.gameObject.SetActive(true);
                    _text.raycastTarget = false;

                    // The jump targets the item's own current position, so it hops once in place
                    // with power 30.
                    _item.DOJump(_item.position, JUMP_POWER, JUMPS_COUNT, tweenTime)
                        .SetEase(Ease.OutQuad)
                        .OnComplete(() => { onComplete?.Invoke(); });
                });
        }

        public void ReturnToStartPosition(float tweenTime, Action onComplete)
        {
            _text.gameObject.SetActive(false);
            _textBack.DOFillAmount(0, tweenTime);
            // Moves in local space back to the back image's local position.
            _item.DOLocalMove(_itemOnBack.localPosition, tweenTime)
                .OnComplete(() =>
                {
                    _item.gameObject.SetActive(false);
                    
                    onComplete?.Invoke();
                });
        }

        public void CheckCurrentIndex()
        {
            // IsPlaced is only ever set to true here, and the empty graphic stops taking raycasts.
            if (_currentIndex == _correctIndex)
            {
                IsPlaced = true;
                _emptyGraphic.raycastTarget = false;
            }
        }
    }
}
