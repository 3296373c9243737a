/*
 * Runs a drag-and-drop matching stage in which each item has a start position and may own a target
 * slot. Init counts the items that have a target slot, which is how many correct placements a win
 * needs, and wires up a DragDropHandler's snap and drag events. For each item, the state stores
 * the index of the item whose slot it sits in, or -1 when it is at its start. UpdateState rebuilds
 * the handler and the item positions from that state, and OnItemSnapped writes each drop back into
 * it. Skip resets the state, blocks input and then asks the handler to snap every item to its
 * target.
 */
using System;
using DG.Tweening;
using MG.Base;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using Utilities;

namespace MG.TracesExamination
{
    [RequireComponent(typeof(Graphics))]
    public class MgTracesExaminationStage2Controller : AMgStageController<MgTracesExaminationStageState>,
        IPointerDownHandler
    {
        [SerializeField] private CanvasGroup _stageCanvasGroup;
        /// <summary>
        /// When false, a drop on the wrong slot sends the item back and records nothing.
        /// </summary>
        [SerializeField] private bool _allowIncorrectDrop = true;
        [SerializeField] private MgTracesExaminationStage2Item [] _items;
        [SerializeField] private AudioClip _beginDragSFX;
        [SerializeField] private AudioClip _endDragSFX;

        private DragDropHandler<MgTracesExaminationStage2Item> _dragDropHandler;

        /// <summary>
        /// Only items with a TargetRect are counted, so items without a slot are not needed for the
        /// win.
        /// </summary>
        private int _slotsCount;
        private int _snappedItems;

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageFailed=delegate {};
        public override event Action OnStageCompleted;

        private bool _isSkipped;

        public override void Init()
        {
            _dragDropHandler = new DragDropHandler<MgTracesExaminationStage2Item>(true);
            _dragDropHandler.OnItemSnappedToSlot += OnItemSnapped;
            _dragDropHandler.OnDragBegin += OnDragBegin;
            _dragDropHandler.OnDragEnd += OnDragEnd;
            _slotsCount = 0;
            foreach (var item in _items)
            {
                item.Init();
                if (item.TargetRect != null)
                {
                    ++_slotsCount;
                }
            }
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

        public override IMgStageState GetDefaultState()
        {
            var state = new MgTracesExaminationStageState();
            state.TraceStates = new int[_items.Length];
            for (var i = 0; i < state.TraceStates.Length; ++i)
            {
                // -1 means the item is in no slot and stands at its start position.
                state.TraceStates[i] = -1;
            }
            return state;
        }

        public override void UpdateState(MgTracesExaminationStageState state)
        {
            _state = state;
            _dragDropHandler.Clear();
            _snappedItems = 0;
            for (var i = 0; i < _items.Length; ++i)
            {
                // An item is correct when its recorded slot index equals its own index, which
                // means it sits on its own slot.
                var isCorrect = _state.TraceStates[i] == i;
                var item = _items[i];
                _dragDropHandler.AddItem(item, item.ItemRect, item.TargetRect, item.StartPosition, !isCorrect);
                if (isCorrect)
                {
                    ++_snappedItems;
                }
                item.SetCorrectEffect(isCorrect);
            }
            
            // All items are added to the handler before any slot is marked as used, so a slot
            // owned by a later item is already known to the handler.
            for (var i = 0; i < _items.Length; ++i)
            {
                var item = _items[i];
                var stateTargetIndex = _state.TraceStates[i];
                // The stored index points at the item that owns the slot; for example,
                // TraceStates[2] = 0 places item 2 on item 0's slot.
                if (stateTargetIndex != -1)
                {
                    var targetItem = _items[stateTargetIndex];
                    _dragDropHandler.SetUsedSlot(item, targetItem.TargetRect);
                    item.ItemRect.position = targetItem.TargetRect.position;
                }
                else
                {
                    item.ItemRect.position = item.StartPosition;
                }
            }

            _isSkipped = false;
        }

        private void SetVisible(bool isVisible, Action onComplete)
        {
            // Raycasts follow the new visibility at once, so a stage that is hidden or fading out
            // takes no input.
            _stageCanvasGroup.blocksRaycasts = isVisible;
            _stageCanvasGroup.DOFade(isVisible ? 1 : 0, 1).OnComplete(()=>
            {
                if(onComplete != null)
                    onComplete();
            });
        }

        /// <summary>
        /// On show, onComplete runs while the fade is still going; on hide, it waits for the fade
        /// to finish.
        /// </summary>
        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            if (isVisible)
            {
                SetVisible(true, null);
                onComplete?.Invoke();
            }
            else
            {
                SetVisible(false, onComplete);
            }
            
        }
        private void DisableInteractions()
        {
            _stageCanvasGroup.blocksRaycasts = false;
        }

        public override bool CheckWin()
        {
            return _snappedItems == _slotsCount;
        }

        public override System.Collections.IEnumerator Skip(bool isChained)
        {   
            // Only a skip that is not chained fades the stage out and waits a second first.
            if (!isChained)
            {
                SetVisible(false, null);
                yield return new WaitForSeconds(1f);
            }
            // The state is reset to all -1, so every item starts at its start position before the
            // snap animation.
            _state = GetDefaultState() as MgTracesExaminationStageState;
            OnStateUpdate?.Invoke(_state);
            UpdateState(_state);
            SetVisible(true, null);
            // SetVisible has just turned raycasts back on, so input is blocked again here while
            // the items animate.
            DisableInteractions();
            yield return new WaitForSeconds(1f);
            // This is set before snapping, so the completion delay in OnItemSnapped becomes 2
            // seconds instead of 0.5.
            _isSkipped = true;
            _dragDropHandler.SnapAllToTargets(1f);
        }


        private void OnItemSnapped(RectTransform slot, MgTracesExaminationStage2Item item)
        {
            // A drop is correct only when the slot is the item's own target.
            var isCorrect = slot == item.TargetRect;

            if (!isCorrect && !_allowIncorrectDrop)
            {
                _dragDropHandler.SnapItemToOriginalPosition(item, 0.25f);
                return;
            }
            
            var itemIndex = Array.IndexOf(_items, item);
            // The recorded value is the index of the item that owns this slot, which is the form
            // UpdateState reads.
            var slotIndex = Array.FindIndex(_items, i => i.TargetRect == slot);
            _state.TraceStates[itemIndex] = slotIndex;
            OnStateUpdate?.Invoke(_state);
            item.SetCorrectEffect(isCorrect);

            // A wrong drop is still recorded and shown through the effect, but it doesn't count
            // towards the win.
            if (!isCorrect)
            {
                return;
            }

            ++_snappedItems;

            if (CheckWin() && OnStageCompleted != null)
            {
                StartCoroutine(DoAfterSecondsCoroutine(OnStageCompleted, _isSkipped ? 2f : 0.5f));
            }
        }

        private System.Collections.IEnumerator DoAfterSecondsCoroutine(Action callback, float time)
        {
            // The lock is held for the whole delay and released just before the callback runs.
            LockController.Instance.Lock(this);
            yield return new WaitForSeconds(time);
            LockController.Instance.UnLock(this);
            callback?.Invoke();
        }

        void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
        {
            _dragDropHandler.OnPointerDown(eventData);
        }
    }
}
