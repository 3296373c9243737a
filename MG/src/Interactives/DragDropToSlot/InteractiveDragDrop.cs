/*
 * Runs a drag-and-drop puzzle in which each item must be dropped onto the slot it is paired with.
 * Awake hides the canvas and records each item's start position. OnEnable subscribes to the
 * DragDropHandler's events, registers every item again and fades the canvas in; OnDisable
 * unsubscribes. When the handler reports a snap, OnItemSnapped looks the slot and item up in
 * _slots: a pair that isn't listed shows the incorrect effect and sends the item back while input
 * is locked, and a listed pair marks the item correct, stops drags onto that slot and counts
 * toward the win. Pointer-down events are passed straight to the handler.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using Utilities;

namespace Interactives.DragDropToSlot
{
    public class InteractiveDragDrop : InteractiveManager, IPointerDownHandler
    {
        /// <summary>
        /// Pairs a slot with the item that counts as correct there. OnItemSnapped matches on both
        /// fields, and GetHintObject reads the item's IsCorrect.
        /// </summary>
        [Serializable]
        public sealed class DropSlot
        {
            public RectTransform Slot;

            public InteractiveDragDropItem Item;
        }

        [SerializeField] private CanvasGroup _canvasGroup;

        [SerializeField] private InteractiveDragDropItem[] _items;
        [SerializeField] private DropSlot[] _slots;

        [SerializeField] private AudioClip _beginDragSFX;
        [SerializeField] private AudioClip _endDragSFX;

        private DragDropHandler<InteractiveDragDropItem> _dragDropHandler;

        /// <summary>
        /// Counts correct snaps. CheckWin compares it with _slots.Length, so the puzzle is won once
        /// there have been as many correct snaps as there are slots.
        /// </summary>
        private int _snappedItems;

        private void Awake()
        {
            _canvasGroup.alpha = 0;

            _dragDropHandler = new DragDropHandler<InteractiveDragDropItem>(false);

            foreach (InteractiveDragDropItem item in _items)
            {
                // Init must run before OnEnable passes StartPosition to the handler, and Unity
                // calls Awake before OnEnable on the same object.
                item.Init();
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            _dragDropHandler.OnItemSnappedToSlot += OnItemSnapped;

            _dragDropHandler.OnDragBegin += OnDragBegin;
            _dragDropHandler.OnDragEnd += OnDragEnd;

            // The handler is cleared and every item added again on each enable, using the position
            // captured in Awake as the return point.
            _dragDropHandler.Clear();

            foreach (InteractiveDragDropItem item in _items)
            {
                _dragDropHandler.AddItem(item,
                    item.ItemRect,
                    item.TargetRect,
                    item.StartPosition);
            }

            _canvasGroup.DOFade(1, 0.25f);
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            _dragDropHandler.OnItemSnappedToSlot -= OnItemSnapped;

            _dragDropHandler.OnDragBegin -= OnDragBegin;
            _dragDropHandler.OnDragEnd -= OnDragEnd;
        }

        public override List<GameObject> GetHintObject()
        {
            // The hint is the first slot whose paired item is not yet correct, returned together
            // with that item. When every pair is correct the method returns null.
            DropSlot item = Array.Find(_slots, slot => !slot.Item.IsCorrect);
            if (item != null)
            {
                List<GameObject> hintObjects = new List<GameObject>();
                hintObjects.Add(item.Slot.gameObject);
                hintObjects.Add(item.Item.gameObject);
                return hintObjects;
            }
            
            return null;
        }

        private void OnDragEnd()
        {
            if (_endDragSFX != null)
            {
                AudioSystem.Instance.PlayEffectSound(_endDragSFX);
            }
        }

        private void OnDragBegin()
        {
            if (_beginDragSFX != null)
            {
                AudioSystem.Instance.PlayEffectSound(_beginDragSFX);
            }
        }

        private void OnItemSnapped(RectTransform slot, InteractiveDragDropItem item)
        {
            DropSlot dropSlot = null;
            foreach (DropSlot pair in _slots)
            {
                // A snap counts only when this exact slot and item are listed together. An item
                // dropped on a slot listed for a different item is treated as wrong.
                if (pair.Slot == slot && pair.Item == item)
                {
                    dropSlot = pair;
                    break;
                }
            }

            if (dropSlot == null)
            {
                // Input stays locked while the red highlight fades in, the item slides back over
                // 0.25 s and the highlight fades out. Only then is it unlocked.
                LockController.Instance.Lock(this);
                item.SetIncorrectEffect(true, () =>
                {
                    _dragDropHandler.SnapItemToOriginalPosition(item, 0.25f);

                    item.SetIncorrectEffect(false, () =>
                    {
                        LockController.Instance.UnLock(this);
                    });
                });
                return;
            }

            item.SetCorrectEffect(true);

            // Drags are disabled for every item whose TargetRect is this slot, not only for the
            // item that was just snapped.
            foreach (InteractiveDragDropItem item1 in _items)
            {
                if (item1.TargetRect == dropSlot.Slot)
                {
                    _dragDropHandler.SetDraggable(item1, false);
                }
            }

            _snappedItems++;

            CheckWin();
        }

        private void CheckWin()
        {
            // For example, with three slots the win sequence starts on the third correct snap.
            if (_snappedItems != _slots.Length)
            {
                return;
            }

            // The wait locks input for 0.5 s. The canvas then fades out over 0.25 s, this object
            // is deactivated (which runs OnDisable), the handler is cleared and _winAction is
            // shown.
            StartCoroutine(DoAfterSecondsCoroutine(() =>
            {
                _canvasGroup.DOFade(0, 0.25f).OnComplete(() =>
                {
                    gameObject.SetActive(false);

                    _dragDropHandler.Clear();
                    
                    _winAction.SetActive(true);
                });
            }, 0.5f));
        }

        void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
        {
            _dragDropHandler.OnPointerDown(eventData);
        }

        /// <summary>
        /// The lock is released before the callback runs, so the callback itself runs unlocked.
        /// </summary>
        private IEnumerator DoAfterSecondsCoroutine(Action callback, float time)
        {
            LockController.Instance.Lock(this);
            yield return new WaitForSeconds(time);
            LockController.Instance.UnLock(this);
            callback?.Invoke();
        }
    }
}
