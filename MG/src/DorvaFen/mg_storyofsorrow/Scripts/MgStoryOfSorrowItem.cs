/*
 * A draggable item whose ItemInfo holds its saved slot and its position in local coordinates, so
 * Init can put it back. A click only raises OnDragStart. The stage then calls StartDrag, moves the
 * transform while dragging, and calls one of the SetPosition overloads to drop or restore the
 * item. Raycasts on _emptyGraphic are off while dragging and whenever UpdateRaycastTargetState
 * finds the item in its correct slot, so a correctly placed item cannot be picked up again.
 */
using DG.Tweening;
using System;
using UnityEngine;

namespace DorvaFen.mg_storyofsorrow.Scripts
{

    public class MgStoryOfSorrowItem : PointerEventsHandler
    {
        [SerializeField] private EmptyGraphic _emptyGraphic;
        public ItemInfo ItemInfo { get; private set; } = new ItemInfo();
        private Coroutine _dragCoroutine;
        public Action OnDragStart { get; set; }
        public void Init(ItemInfo itemInfo)
        {
            ItemInfo = itemInfo;
            transform.localPosition = new Vector2(ItemInfo.X, ItemInfo.Y);
            UpdateRaycastTargetState();
        }
        public void UpdateRaycastTargetState()
        {
            _emptyGraphic.raycastTarget = !(ItemInfo.CurrentSlotId == ItemInfo.CorrectSlotId);
        }
        public void MoveToPosition(float tweenTime, Vector2 position, Action onComplete = null)
        {
            transform.DOMove(position, tweenTime)
                .OnComplete(() =>
                {
                    onComplete?.Invoke();
                });
        }
        public override void OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData)
        {
            OnDragStart?.Invoke();
        }
        public void StartDrag()
        {
            _emptyGraphic.raycastTarget = false;
            // Moving the parent to the last sibling draws the dragged item above the others.
            transform.parent.SetAsLastSibling();
           
        }
        public void SetPosition(Vector2 position, int slotId)
        {
            transform.position = position;
            // The world drop position is saved in local space to match Init.
            ItemInfo.X = transform.localPosition.x;
            ItemInfo.Y = transform.localPosition.y;
            ItemInfo.CurrentSlotId = slotId;
            _emptyGraphic.raycastTarget = true;
        }
        /// <summary>
        /// With true the item goes back to the base zone at local zero with slot -1. With false it
        /// returns to its last saved position, which cancels a drag.
        /// </summary>
        public void SetPosition(bool isBaseZone = false)
        {
            _emptyGraphic.raycastTarget = true;
            if (isBaseZone)
            {
                transform.localPosition = Vector2.zero;
                ItemInfo.X = transform.localPosition.x;
                ItemInfo.Y = transform.localPosition.y;
                ItemInfo.CurrentSlotId = -1;
                return;
            }
            transform.localPosition = new Vector2(ItemInfo.X, ItemInfo.Y);
        }
    }
}
