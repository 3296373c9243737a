/*
 * Runs a swap puzzle in which each item sits in one slot and clicking two different items swaps
 * their slots. State.Slots maps each item index to a slot index. UpdateState and SwapItems place
 * items from that mapping, and after each swap the state is published through OnStateUpdate and
 * the chains of every slot are checked for a win. Clicks take the global lock while the swap fades
 * run. Selection is shown by activating an item's focus child and is undone by handing that child
 * back to the item's PointerEnterHandler.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using MG.Base;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

namespace MG.SkeletonArms
{
    public class MmgSkeletonarmsStage : AMgStageController<MmgSkeletonarmsStage.State>
    {
        [SerializeField] private Image[] _items;
        [SerializeField] private MmgSkeletonarmsSlot[] _slots;
        [SerializeField] private AudioClip _clickAudio;
        [SerializeField] private AudioClip _swapAudio;
        
        /// <summary>
        /// Holds the item picked by the first click, or null when no item is selected. It is
        /// cleared by clicking that item again, after a swap, and on reset.
        /// </summary>
        private Image _previouslySelectedItem;
        /// <summary>
        /// Identity mapping built in Init, so item i starts in slot i. For example, three slots
        /// give {0, 1, 2}.
        /// </summary>
        private int[] _defaultSlotsState;

        private const float TILES_SWAP_DURATION = 0.5f;

        public override event System.Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed = () => { };

        public override void Init()
        {
            _defaultSlotsState = new int[_slots.Length];

            for (var i = 0; i < _slots.Length; i++)
            {
                _defaultSlotsState[i] = i;
            }
        }

        public override IMgStageState GetDefaultState()
        {
            // Returns a copy, so swaps made on a state never change the default mapping.
            return new State()
            {
                Slots = _defaultSlotsState.ToArray()
            };
        }

        public override void UpdateState(State state)
        {
            _state = state;

            for (var i = 0; i < _state.Slots.Length; i++)
            {
                // Slots[i] names the slot for item i. Each entry must be a valid slot index, and
                // Slots must not be longer than _items.
                _slots[_state.Slots[i]].PlaceNewItem(_items[i]);
            }
        }
        
        public override void BeginStage(Action onComplete)
        {
            foreach (var item in _items)
            {
                item.raycastTarget = true;
            }
            
            base.BeginStage(onComplete);
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            // Drops any pending selection and hides its highlight, so a reset does not leave a
            // half-made swap.
            if (_previouslySelectedItem != null)
            {
                SetFocusObject(_previouslySelectedItem.transform);
                _previouslySelectedItem = null;
            }
            
            var targetValue = isVisible ? 1f : 0f;
            
            // Only the fade of the last item calls onComplete, which relies on all fades sharing
            // one duration. At least one item is required.
            for (var i = 0; i < _items.Length - 1; i++)
            {
                _items[i].DOFade(targetValue, TILES_SWAP_DURATION);
            }
            
            _items[_items.Length - 1].DOFade(targetValue, TILES_SWAP_DURATION).OnComplete(() =>
            {
                onComplete?.Invoke();
            });
        }
        
        public override void EndStage(Action onComplete)
        {
            foreach (var item in _items)
            {
                item.raycastTarget = false;
            }
            
            base.EndStage(onComplete);
        }

        public override bool CheckWin()
        {
            // Returns true only when every slot's chains all hold target items.
            foreach (var slot in _slots)
            {
                if (!slot.IsRightItemPlaced())
                {
                    return false;
                }
            }

            return true;
        }

        public override IEnumerator Skip(bool isChained)
        {
            // When not chained, the items fade out first so they are rearranged while hidden.
            if (!isChained)
            {
                SetVisibleForReset(false, null);
                yield return new WaitForSeconds(TILES_SWAP_DURATION);
            }
            
            // Moves each slot's winning item into that slot. For example, if the winning item of
            // slot 2 is _items[0], Slots[0] becomes 2.
            for (var i = 0; i < _slots.Length; i++)
            {
                var itemInd = Array.IndexOf(_items, _slots[i].GetWinItem());
                _state.Slots[itemInd] = i;
            }
            // The solved state is published before it is applied to the scene.
            OnStateUpdate?.Invoke(_state);
            
            UpdateState(_state);
            
            SetVisibleForReset(true, null);
            yield return new WaitForSeconds(TILES_SWAP_DURATION);
            
            if (CheckWin())
            {
                OnStageCompleted?.Invoke();
            }
        }

        public void OnItemClick(Image item)
        {
            // Each branch either unlocks right away or, for a swap, leaves unlocking to the final
            // fade callback in SwapItems.
            LockController.Instance.Lock(this);
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(_clickAudio, false, 1f, 1f);
            
            // Clicking the selected item again deselects it.
            if (item == _previouslySelectedItem)
            {
                SetFocusObject(item.transform);
                _previouslySelectedItem = null;

                LockController.Instance.UnLock(this);
                return;
            }
            
            if (_previouslySelectedItem == null)
            {
                _previouslySelectedItem = item;

                // Shows the item's focus object fully opaque and clears the handler's reference to
                // it. SetFocusObject later restores that reference.
                var pointerEnterHandler = item.GetComponent<PointerEnterHandler>();
                var focusObject = pointerEnterHandler.FocusObject;
                
                focusObject.GetComponent<Image>().color = new Color(1, 1, 1, 1);
                focusObject.SetActive(true);

                pointerEnterHandler.FocusObject = null;
                
                LockController.Instance.UnLock(this);
                return;
            }
            
            // A second, different item clears the first item's highlight, and then the two items
            // swap.
            SetFocusObject(_previouslySelectedItem.transform);
            SwapItems(item, _previouslySelectedItem);
        }

        private void SetFocusObject(Transform item)
        {
            // Expects the focus object to be the item's first child. It is hidden, made
            // transparent and given back to the item's PointerEnterHandler.
            var focusObject = item.GetChild(0).gameObject;
            focusObject.GetComponent<Image>().color = new Color(1, 1, 1, 0);
            item.GetComponent<PointerEnterHandler>().FocusObject = focusObject;
            focusObject.SetActive(false);
        }
        
        private void SwapItems(Image item1, Image item2)
        {
            LockController.Instance.Lock(this);

            var item1Image = item1.GetComponent<Image>();
            var item2Image = item2.GetComponent<Image>();
            
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(_swapAudio, false, 1f, 1f);
            
            item1Image.DOFade(0f, TILES_SWAP_DURATION);
            // The slots are exchanged only after both items have fully faded out, so the move is
            // not visible.
            item2Image.DOFade(0f, TILES_SWAP_DURATION).OnComplete(() =>
            {
                var item1Index = Array.IndexOf(_items, item1);
                var item2Index = Array.IndexOf(_items, item2);
                
                // Swaps the two items' slot entries. For example, swapping items 0 and 2 in {0, 1,
                // 2} gives {2, 1, 0}.
                var temp = _state.Slots[item1Index];
                
                _state.Slots[item1Index] = _state.Slots[item2Index];
                _state.Slots[item2Index] = temp;
                OnStateUpdate?.Invoke(_state);
                
                // Reparenting each item into its new slot also updates that slot's chains.
                _slots[_state.Slots[item1Index]].PlaceNewItem(item1);
                _slots[_state.Slots[item2Index]].PlaceNewItem(item2);
                
                item1Image.DOFade(1f, TILES_SWAP_DURATION);
                item2Image.DOFade(1f, TILES_SWAP_DURATION).OnComplete(() =>
                {
                    // Selection is cleared and input unlocked only after both items have faded
                    // back in, and the win check runs last.
                    _previouslySelectedItem = null;
                    LockController.Instance.UnLock(this);
                    if (CheckWin())
                    {
                        OnStageCompleted?.Invoke();
                    }
                });
            });
        }

        public class State : IMgStageState
        {
            /// <summary>
            /// Slots[i] is the index of the slot that holds item i.
            /// </summary>
            public int[] Slots;
        }
    }
}
