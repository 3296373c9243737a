/*
 * A clickable swap item that reports clicks, holds its start and current container numbers and its
 * correct container index, and decides whether it is a text or a photo item. Start sets the type
 * by whether a TextMeshProUGUI child exists, then disables the item if it already sits in its
 * correct container. Disabling shows the highlight and sets the default cursor; enabling hides the
 * highlight and restores the finger cursor.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace DorvaFen.mg_londoncriminals.Scripts
{
    [Serializable]
    public class SwapItem : PointerEventsHandler
    {
        [SerializeField] private PointerEnterHandler _pointerEnterHandler;

        [SerializeField] private SwapItemInfo _swapItemInfo;
        /// <summary>
        /// Shown while the item is selected.
        /// </summary>
        [SerializeField] private GameObject _back;
        [SerializeField] private GameObject _highLight;

        public event Action<SwapItem> OnMouseClick;
        /// <summary>
        /// Only items of the same type can be swapped with each other.
        /// </summary>
        private SwapItemType _itemType;
        public int _correctContainerNumber;

        public SwapItemType GetSwapItemType()
        {
            return _itemType;
        }

        public int GetCorrectContainerNumber()
        {
            return _correctContainerNumber;
        }

        public void SetStartContainerNumber(int container)
        {
            _swapItemInfo.StartContainerNumber = container;
        }

        public void SetCorrectContainerNumber(int container)
        {
            _correctContainerNumber = container;
        }

        public void SetItemBackState(bool state)
        {
            _back.SetActive(state);
        }

        public SwapItemInfo GetSwapItemInfo => _swapItemInfo;

        private void Start()
        {
            if (GetComponentInChildren<TextMeshProUGUI>())
                _itemType = SwapItemType.Text;
            else
                _itemType = SwapItemType.Photo;

            // Start runs after the scene's Awake calls, so the correct index set in
            // SwapController.Awake is already in place for this check.
            CheckContainer(_swapItemInfo.CurrentContainerNumber);
        }

        public void SetCurrentContainer(int container)
        {
            // Checks the new container before storing it, so an item moved into its correct
            // container is disabled.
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
                _highLight.SetActive(false);
            }
            else
            {
                OnMouseClick -= OnMouseClick;
                _highLight.SetActive(true);
                _pointerEnterHandler.CursorType = CURSORTYPE.DEFAULT;
            }
        }

        private void CheckContainer(int container)
        {
            if (container == _correctContainerNumber)
                SetSwapState(false);
        }
    }
}
