/*
 * Wraps one clickable item of either the Pick or Patch type. Clicks are forwarded through
 * OnMouseClick, and SetPickState switches the item between available and picked, updating the
 * cursor, the isPicked flag in the info object and the type-specific visuals. On Start, an item
 * whose info is already marked picked goes straight into the picked state.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace DorvaFen.mg_roadfrombranches.Scripts
{
    public class MgRoadFromBranchesItem : PointerEventsHandler
    {
        [SerializeField]
        private PointerEnterHandler _pointerEnterHandler;
        [SerializeField]
        private MgRoadFromBranchesItemInfo _itemInfo;
        [SerializeField]
        private GameObject _fade;
        [SerializeField]
        private GameObject _outline;
        [SerializeField]
        private GameObject _pickImage;
        [SerializeField]
        private ItemType _itemType;

        private int _correctItemNumber;

        public event Action<MgRoadFromBranchesItem> OnMouseClick;

        public int GetCorrectItemNumber()
        {
            return _correctItemNumber;
        }

        public void SetCorrectItemNumber(int itemNumber) { _correctItemNumber = itemNumber; }

        public MgRoadFromBranchesItemInfo GetItemInfo => _itemInfo;

        public ItemType GetItemType => _itemType;

        public void SetOutlineState(bool state)
        {
            _outline.SetActive(state);
        }

        public override void OnPointerClick(PointerEventData eventData)
        {
            OnMouseClick?.Invoke(this);
        }

        public void SetPickState(bool state)
        {
            if (state)
            {
                _pointerEnterHandler.CursorType = CURSORTYPE.FINGER;
            }
            else
            {
                // Removing the event's whole invocation list from itself leaves it empty, so a
                // picked item drops every click handler; ResetItems re-subscribes them.
                OnMouseClick -= OnMouseClick;
                _pointerEnterHandler.CursorType = CURSORTYPE.DEFAULT;
            }
            // isPicked is the inverse of state: passing false marks the item picked.
            _itemInfo.isPicked = !state;
            SetPickAndPatchItemsState(state);
        }

        private void Start()
        {
            CheckPickState();
        }

        private void CheckPickState()
        {
            if (_itemInfo.isPicked)
            {
                SetPickState(false);
            }
        }

        private void SetPickAndPatchItemsState(bool state)
        {
            // Pick items lose their outline and show the pick image only while available; Patch
            // items show the fade once picked.
            if (_itemType == ItemType.Pick)
            {
                _outline.SetActive(false);
                _pickImage.SetActive(state);
            }
            else
            {
                _fade.SetActive(!state);
            }
        }
    }

    [Serializable]
    public class MgRoadFromBranchesItemInfo
    {
        public bool isPicked;
    }
}
