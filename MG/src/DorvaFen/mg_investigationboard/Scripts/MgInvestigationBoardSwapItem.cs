/*
 * Represents one swappable note or photo on the investigation board. On Start it classifies itself
 * as text when it has a text child, copying that text into an enlargeable note sized to the
 * canvas, and otherwise as a photo; the controller only swaps items of matching type. Clicks are
 * forwarded through OnMouseClick, and SetSwapState toggles between swappable and locked, where
 * locking shows the green light and clears every click subscriber.
 */
using System;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DorvaFen.mg_investigationboard.Scripts
{
    public class MgInvestigationBoardSwapItem : PointerEventsHandler
    {
        public event Action<MgInvestigationBoardSwapItem> OnMouseClick;
        [SerializeField] private PointerEnterHandler _pointerEnterHandler;
        /// <summary>
        /// Start and current container numbers; the stage state holds this same object, so changes
        /// here are saved.
        /// </summary>
        [SerializeField] [HideInInspector] private SwapItemInfo _swapItemInfo;
        [SerializeField] private GameObject _greenLight;
        [SerializeField] private GameObject _redLight;
        [SerializeField] private CanvasGroup _bigNoteGroup;
        
        private float TWEEN_TIME = .35f;
        private RectTransform _canvasRectTransform;
        private SwapItemType _itemType;
        /// <summary>
        /// Filled in by the swap controller's Init as an index into its container list.
        /// </summary>
        private int _correctContainerNumber;
        public bool HasOpenBigNote => _bigNoteGroup && _bigNoteGroup.gameObject.activeSelf;

        public SwapItemType GetSwapItemType()
        {
            return _itemType;
        }

        public int GetCorrectContainerNumber()
        {
            return _correctContainerNumber;
        }

        public void SetItemRedLightState(bool state)
        {
            _redLight.SetActive(state);
        }

        public void SetCorrectContainerNumber(int container)
        {
            _correctContainerNumber = container;
        }

        public SwapItemInfo GetSwapItemInfo => _swapItemInfo;

        private void Start()
        {
            var textMesh = GetComponentInChildren<TextMeshProUGUI>();
            if (textMesh)
            {
                _bigNoteGroup.GetComponentInChildren<TextMeshProUGUI>().text = textMesh.text;
                _itemType = SwapItemType.Text;
                var canvas = GetComponentInParent<Canvas>();
                _canvasRectTransform = canvas.GetComponent<RectTransform>();
                _bigNoteGroup.GetComponent<RectTransform>().sizeDelta = _canvasRectTransform.sizeDelta;
            }
            else
            {
                _itemType = SwapItemType.Photo;
            }

            // Locks the item at once if it already begins in its correct container.
            CheckContainer(_swapItemInfo.CurrentContainerNumber);
        }
        
        public void ShowBigNote()
        {
            // Reparenting to the canvas root and moving to the last sibling draws the note above
            // the rest of the board.
            _bigNoteGroup.transform.position = _canvasRectTransform.position;
            _bigNoteGroup.transform.SetParent(_canvasRectTransform);
            _bigNoteGroup.transform.SetAsLastSibling();
            _bigNoteGroup.gameObject.SetActive(true);
            _bigNoteGroup.DOFade(1, TWEEN_TIME);
        }

       public void CloseBigNote()
        {
            // After fading out, the note goes back under this item, hidden and ready for the next
            // ShowBigNote.
            _bigNoteGroup.DOFade(0, TWEEN_TIME).OnComplete(() =>
            { 
                _bigNoteGroup.gameObject.SetActive(false);
                _bigNoteGroup.gameObject.transform.SetParent(transform);
                _bigNoteGroup.gameObject.transform.SetAsLastSibling();
            });
        }

        public void SetCurrentContainer(int container)
        {
            // Checked before storing, and it can only lock: moving into a wrong container does not
            // unlock the item.
            CheckContainer(container);
            _swapItemInfo.CurrentContainerNumber = container;
        }

        public override void OnPointerClick(PointerEventData eventData)
        {
            OnMouseClick?.Invoke(this);
        }

        public void SetSwapState(bool state)
        {
            if (state)
            {
                _pointerEnterHandler.CursorType = CURSORTYPE.FINGER;
                _greenLight.SetActive(false);
            }
            else
            {
                // Subtracting the event from itself empties its invocation list, so no listener
                // hears this item's clicks until one subscribes again.
                OnMouseClick -= OnMouseClick;
                _greenLight.SetActive(true);
                _pointerEnterHandler.CursorType = CURSORTYPE.DEFAULT;
            }
        }

        private void CheckContainer(int container)
        {
            if (container == _correctContainerNumber)
            {
                SetSwapState(false); 
            }
        }
        
    }
}
