/*
 * Runs a drag-and-drop stage in which each Group's item must be dropped into its correct slot.
 * Progress is a State holding one ItemInfo per group, in _groups order. Clicking an item calls
 * CheckStartMovement, which lifts it and starts DragDropHelpMethods.DragCoroutine. That coroutine
 * drives UpdateDragPosition to follow the pointer and EndDrag to drop the item. A drop on a slot
 * saves state, marks the slot and, once no item is left at slot -1, raises OnStageCompleted or
 * OnStageFailed depending on CheckWin. UpdateState restores a saved state, and Skip moves wrong
 * items to their slots and reports the solved state.
 */
using DG.Tweening;
using MG.Base;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
namespace  DorvaFen.mg_storyofsorrow.Scripts
{
   

    [Serializable]
    public class Group
    {
        /// <summary>
        /// The item and the index into _slots where it belongs.
        /// </summary>
        [SerializeField] private MgStoryOfSorrowItem _item;
        [SerializeField] private int _correctSlotId;
        public MgStoryOfSorrowItem GetItem { get { return _item; } }
        public int GetCorrectSlotId { get { return _correctSlotId; } }
    }

    public class MgStoryOfSorrowStage : AMgStageController<MgStoryOfSorrowStage.State>
    {
        /// <summary>
        /// Index i here matches ItemInfos[i] in the state everywhere below.
        /// </summary>
        [SerializeField] private Group[] _groups;
        [SerializeField] private MgStoryOfSorrowSlot[] _slots;
        [SerializeField] private AudioClip _firstClick;
        [SerializeField] private AudioClip _secondClick;
        [SerializeField] private CanvasGroup _items;
        [SerializeField] private List<ActionStep> _wrongPlacement;
        /// <summary>
        /// Dropping an item here returns it to slot -1.
        /// </summary>
        [SerializeField] private MgStoryOfSorrowSlot _baseZone;
        const float TWEEN_TIME = 0.6f;
        public class State : IMgStageState
        {
            public List<ItemInfo> ItemInfos { get; set; }
        }
        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed;

        /// <summary>
        /// Handle of the running drag, stopped on drop, pause, hide, skip and state restore.
        /// </summary>
        private Coroutine _dragCoroutine;
        /// <summary>
        /// Null when nothing is being dragged; the drag callbacks then do nothing.
        /// </summary>
        private MgStoryOfSorrowItem _currentItem;
        public override void Init()
        {
            
        }

        public override void BeginStage(Action onComplete)
        {
            SubscribeAllItems();
            gameObject.SetActive(true);
            base.BeginStage(onComplete);
        }

        public override void EndStage(Action onComplete)
        {
            UnSubscribeAllItems();
            gameObject.SetActive(false);
            base.EndStage(onComplete);
        }

        public override IMgStageState GetDefaultState()
        {
            State state = new State();
            state.ItemInfos = new List<ItemInfo>();
            for (int i = 0; i < _groups.Length; i++)
            {
                // Every item starts unplaced, with its correct slot taken from its group.
                state.ItemInfos.Add(new ItemInfo { CurrentSlotId = -1, CorrectSlotId = _groups[i].GetCorrectSlotId });
            }
            return state;
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            // The drag is only stopped when hiding.
            if (!isVisible&&_dragCoroutine != null)
            {
                StopCoroutine(_dragCoroutine);
            }
            _items.DOFade(isVisible? 1f : 0f, TWEEN_TIME)
                .OnComplete(() => 
                {
                    onComplete?.Invoke(); 
                });
        }

        public override bool CheckWin()
        {
         // True when every item is in its correct slot, including when the list is empty.
         return !_state.ItemInfos.Exists(x => x.CurrentSlotId != x.CorrectSlotId);  
        }

        public override IEnumerator Skip(bool isChained)
        {
            if (_dragCoroutine != null)
            {
                StopCoroutine(_dragCoroutine);
            }
            // Starts tweens only; the state entries are set directly below.
            MoveToCorrectPositions();
            for (int i = 0; i < _groups.Length; i++)
            {
                var item = _state.ItemInfos[i];
                item.CurrentSlotId = item.CorrectSlotId;        
                // Saved in the item's local space, as SetPosition saves it and Init restores it.
                var position = _groups[i].GetItem.transform.parent.InverseTransformPoint(_slots[item.CorrectSlotId].transform.position);
                item.X = position.x;
                item.Y = position.y;
            }
            OnStateUpdate?.Invoke(_state);
            yield return null;    
        }

        public override void UpdateState(State state)
        {
            // The new state replaces the old one, and SetAllGroups re-inits each item from it.
            _state = state;
            if (_dragCoroutine != null)
            {
                StopCoroutine(_dragCoroutine);
            }
            // Drops any drag in progress so later callbacks are ignored.
            _currentItem = null;
            SetAllGroups();
        }

        private void EndDrag(DRAGTYPE obj)
        {
            if (_currentItem == null)
            {
                return;
            }
            // -1 when the pointer is over no slot.
            int slotIndex = Array.FindIndex(_slots, x => x.IsOverZone);
            // Outside every slot and the base zone, nothing is stopped or saved here and
            // _currentItem stays set.
            if(slotIndex == -1)
            {
                if (_baseZone.IsOverZone)
                {
                    // A base-zone drop saves state but does not call CheckPosition, so no win
                    // check runs.
                    _currentItem.SetPosition(true);
                    SaveState();
                    StopCoroutine(_dragCoroutine);
                    _currentItem = null;
                }
                return;
            }
            CursorManager.Instance.ShowCursor(CURSORTYPE.DEFAULT, false);
            StopCoroutine(_dragCoroutine);
            // Snaps to the slot's world position and records the slot index.
            _currentItem.SetPosition(_slots[slotIndex].transform.position, slotIndex);
            CheckPosition(slotIndex);
            _currentItem = null;
        }
        private void UpdateDragPosition(DRAGTYPE obj)
        {
            if(_currentItem==null)
            {
                return;
            }
            // Pausing cancels the drag. The item goes back to its saved position, and the slot
            // that was freed when the drag started is marked busy again, because CurrentSlotId was
            // kept.
            if (TimeManager.Pause)
            {
                StopCoroutine(_dragCoroutine);
                _currentItem.SetPosition(false);
                if (_currentItem.ItemInfo.CurrentSlotId != -1)
                {
                    _slots[_currentItem.ItemInfo.CurrentSlotId].SetState(true, _currentItem.ItemInfo.CurrentSlotId == _currentItem.ItemInfo.CorrectSlotId);
                }
                _currentItem = null;
                return;
            }
            CursorManager.Instance.ShowCursor(CURSORTYPE.GET, false);
            Vector2 pointer = DragDropHelpMethods.GetPointerPosition();
            _currentItem.transform.position = pointer;
        }

        private void SubscribeAllItems()
        {
            foreach (var group in _groups)
            {
                group.GetItem.gameObject.SetActive(true);
                // The lambda captures this iteration's group, so each item reports itself.
                group.GetItem.OnDragStart += () => { CheckStartMovement(group.GetItem); };
            }
        }
        
        private void UnSubscribeAllItems()
        {
            foreach (var group in _groups)
            {
                // Assigning null removes every OnDragStart handler, not only the one added above.
                group.GetItem.OnDragStart = null;
                group.GetItem.gameObject.SetActive(false);
            }
        }

        private void CheckStartMovement(MgStoryOfSorrowItem item)
        {
            // Clicking a placed item while another is dragged swaps them. For example, while A is
            // dragged, clicking B in slot 2 puts A in slot 2, marks B unplaced, checks A, and then
            // B starts dragging. Clicking an unplaced item does nothing.
            if(_currentItem!=null)
            {
                if(item.ItemInfo.CurrentSlotId == -1)
                {
                    return;
                }
                _currentItem.SetPosition(_slots[item.ItemInfo.CurrentSlotId].transform.position, item.ItemInfo.CurrentSlotId);
                item.ItemInfo.X = 0;
                item.ItemInfo.Y = 0;
                item.ItemInfo.CurrentSlotId = -1;
               
                CheckPosition(_currentItem.ItemInfo.CurrentSlotId);
            }
            // Frees the slot while its item is lifted; CurrentSlotId stays so a pause can restore
            // it.
            if (item.ItemInfo.CurrentSlotId!=-1)
            {
                _slots[item.ItemInfo.CurrentSlotId].SetState(false,false);
            }
            _currentItem = item;
            _currentItem.StartDrag();
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(_firstClick, false, 1f, 1f);
            // DragCoroutine receives UpdateDragPosition and EndDrag as its callbacks.
            _dragCoroutine = StartCoroutine(DragDropHelpMethods.DragCoroutine(UpdateDragPosition, EndDrag));
        }

        private void SetAllGroups()
        {
            // All slots are cleared first so only occupied ones end up marked.
            foreach (var slot in _slots)
            {
                slot.SetState(false,false);
            }
            for (int i = 0; i < _groups.Length; i++)
            {
                _groups[i].GetItem.Init(_state.ItemInfos[i]);
                if(_groups[i].GetItem.ItemInfo.CurrentSlotId!=-1)
                _slots[_groups[i].GetItem.ItemInfo.CurrentSlotId].SetState(true, _groups[i].GetItem.ItemInfo.CurrentSlotId == _groups[i].GetItem.ItemInfo.CorrectSlotId);
            }

        }
        private void CheckPosition(int currentSlotId)
        {
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(_secondClick, false, 1f, 1f);
            // Saving first lets CheckWin see the new placement.
            SaveState();
            if(currentSlotId == _currentItem.ItemInfo.CorrectSlotId)
            {
                // A correct item stops taking raycasts, so it stays in place.
                _currentItem.UpdateRaycastTargetState();
                _slots[currentSlotId].SetState(true, true);   
            }
            else
            {
                Executor.Execute(_wrongPlacement);
                _slots[currentSlotId].SetState(true);
            }
            // Decides the outcome only once no item is left unplaced.
            CheckItemsPositions();
        }

        private void SaveState()
        {
            // Rebuilt from the items' own ItemInfo objects, in _groups order.
            _state.ItemInfos.Clear();
            foreach (var group in _groups)
            {
                _state.ItemInfos.Add(group.GetItem.ItemInfo);
            }
            OnStateUpdate?.Invoke(_state);
        }

        private void CheckItemsPositions()
        {
            if(_state.ItemInfos.Exists(x=>x.CurrentSlotId==-1))
            {
                return;
            }
            if (CheckWin())
            {
                PlayEndStageAnimation();
            }
            else
            {
                OnStageFailed?.Invoke();
            }
        }
        private void PlayEndStageAnimation()
        {
            OnStageCompleted?.Invoke();
        }
        private void MoveToCorrectPositions()
        {
            // Counts items already correct plus finished tweens. The stage completes when the
            // count reaches _groups.Length, but only from a tween callback, so completion is
            // raised here only if at least one item had to move.
            int movedDolls = 0;
            foreach (var group in _groups)
            {
                if (group.GetItem.ItemInfo.CurrentSlotId == group.GetItem.ItemInfo.CorrectSlotId)
                {
                    movedDolls++;
                }
                else
                {
                    group.GetItem.MoveToPosition(TWEEN_TIME, _slots[group.GetCorrectSlotId].transform.position,()=> 
                    {
                        movedDolls++;
                        if(movedDolls == _groups.Length)
                        {
                            PlayEndStageAnimation();
                        }
                    });
                }
            }
        }
    }
}
