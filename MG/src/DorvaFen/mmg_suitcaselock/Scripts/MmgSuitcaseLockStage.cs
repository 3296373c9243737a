/*
 * Runs a swap puzzle in which a first click selects an item and a second click on another item
 * exchanges the two items' slots. The stage is won once every item's CurrentIndex equals its
 * CorrectIndex. Init wires CheckClick to each item's click event. GetDefaultState fills the state
 * with the items' own SwapItemInfo objects, so state entries and live items share the same
 * instances. SwapItems swaps the indices, reparents both items and tweens them into place, then
 * saves the state, reports it and raises completion on a win. UpdateState loads a saved,
 * unfinished state, and Skip fades out, places every item correctly and fades back in.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using MG.Base;
using UnityEngine;

namespace DorvaFen.mmg_suitcaselock.Scripts
{
    public class MmgSuitcaseLockStage : AMgStageController<MmgSuitcaseLockStage.State>
    {
        [SerializeField] private SwapItemContainer[] _swapItemContainers;
        
        [SerializeField] private CanvasGroup _swapItemsGroup;
        
        [SerializeField] private AudioClip _clickSound;
        
        [SerializeField] private AudioClip _swapSound;
                
        /// <summary>
        /// Item chosen by the first click, or null when nothing is selected; it is cleared by a
        /// repeat click, when the first item's swap tween ends, and in UpdateState.
        /// </summary>
        private MmgSuitcaseLockSwapItem _firstItem;
        
        /// <summary>
        /// Seconds used for every fade and swap move in this stage.
        /// </summary>
        private const float TWEEN_TIME = .8f;

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed;

        public override void Init()
        {
            // Each call adds another CheckClick handler, so Init is meant to run once.
            foreach (var container in _swapItemContainers)
            {
                container.GetSwapItem.OnMouseClick += CheckClick;
            }
        }

        public override IMgStageState GetDefaultState()
        {
            var state = new State();
            state.SwapItemsInfos = new List<SwapItemInfo>();
            // Item i begins in container i, so StartIndex and CurrentIndex both equal i;
            // CorrectIndex comes from the container's setup, e.g. container 2 with CorrectIndex 0
            // means item 2 must end in container 0.
            for (var i = 0; i < _swapItemContainers.Length; i++)
            {
                state.SwapItemsInfos.Add(_swapItemContainers[i].GetSwapItem.SwapItemInfo);
                state.SwapItemsInfos[i].StartIndex = i;
                state.SwapItemsInfos[i].CurrentIndex = i;
                state.SwapItemsInfos[i].CorrectIndex = _swapItemContainers[i].CorrectIndex;
            }
            
            return state;
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            // The fade starts first and onComplete runs only when it ends; hiding stops after
            // starting the fade, while showing also restores item placement and clickability.
            _swapItemsGroup.DOFade(isVisible ? 1f : 0f, TWEEN_TIME).OnComplete(() =>
            {
                onComplete?.Invoke();
            });
            
            if (!isVisible) return;
            
            for (var i = 0; i < _swapItemContainers.Length; i++)
            {
                // Item i goes under the container at its CurrentIndex, not under container i:
                // after swapping items 0 and 1, item 0 has CurrentIndex 1 and sits in container 1.
                _swapItemContainers[i].GetSwapItem.SetPosition(_swapItemContainers[_swapItemContainers[i].GetSwapItem.SwapItemInfo.CurrentIndex].Container.transform);
                _swapItemContainers[i].GetSwapItem.SetItemState(true);
            }
        }

        public override bool CheckWin()
        {
            // True when no entry is out of place; an empty list also counts as a win.
            return !_state.SwapItemsInfos.Exists(x => x.CurrentIndex != x.CorrectIndex);
        }
        
        public override IEnumerator Skip(bool isChained)
        {
            // Input stays locked from here until the final fade-in ends; the coroutine itself
            // yields once and returns before the tweens finish, so completion is raised from the
            // tween callback.
            LockController.Instance.Lock(this);
            _swapItemsGroup.DOFade(0, TWEEN_TIME).OnComplete(() =>
            {
                for (var i = 0; i < _swapItemContainers.Length; i++)
                {
                    _swapItemContainers[i].GetSwapItem.SwapItemInfo.CurrentIndex = _swapItemContainers[i].GetSwapItem.SwapItemInfo.CorrectIndex;
                    _swapItemContainers[i].GetSwapItem.SetPosition(_swapItemContainers[_swapItemContainers[i].GetSwapItem.SwapItemInfo.CurrentIndex].Container.transform);
                    // Passing false disables clicks and shows the correct light on every item.
                    _swapItemContainers[i].GetSwapItem.SetItemState(false);
                }
                
                SaveState();
                OnStateUpdate?.Invoke(_state);
                
                _swapItemsGroup.DOFade(1f, TWEEN_TIME).OnComplete(() =>
                {
                    OnStageCompleted?.Invoke();
                    LockController.Instance.UnLock(this);
                });
            });

            yield return null;
        }

        public override void UpdateState(State state)
        {
            _state = state;
            
            // A state that already wins is left unloaded and the item group is not activated.
            if (CheckWin()) return;
            
            // Drops any selection left from before the state change.
            _firstItem = null;
            LoadState();
            _swapItemsGroup.gameObject.SetActive(true);
        }

        private void CheckClick(MmgSuitcaseLockSwapItem item)
        {
            // First click: remember and highlight the item.
            if (_firstItem == null)
            {
                AudioSystem.Instance.PlayEffectSound(_clickSound);
                _firstItem = item;
                _firstItem.SetHighlightState(true);
                return;
            }
            
            // Clicking the selected item again deselects it without swapping.
            if (_firstItem == item)
            {
                AudioSystem.Instance.PlayEffectSound(_clickSound);
                _firstItem.SetHighlightState(false);
                _firstItem = null;
                return;
            }
            
            AudioSystem.Instance.PlayEffectSound(_swapSound);
            
            SwapItems(item);
        }

        private void SwapItems(MmgSuitcaseLockSwapItem secondItem)
        {
            // Held until the first item's move tween completes.
            LockController.Instance.Lock(this);
            
            // Exchange slot indices, e.g. first at 2 and second at 5 become 5 and 2.
            var firstIndex = _firstItem.SwapItemInfo.CurrentIndex;
            _firstItem.SwapItemInfo.CurrentIndex = secondItem.SwapItemInfo.CurrentIndex;
            secondItem.SwapItemInfo.CurrentIndex = firstIndex;

            // Reparenting keeps world position, so the DOLocalMove to zero below animates each
            // item from its old slot to its new one.
            _firstItem.transform.SetParent(_swapItemContainers[_firstItem.SwapItemInfo.CurrentIndex].Container.transform);
            secondItem.transform.SetParent(_swapItemContainers[secondItem.SwapItemInfo.CurrentIndex].Container.transform);
            
            // Later siblings draw on top, so both destination containers move to the end of the
            // order and the first item's container is drawn above all others during the move.
            _swapItemContainers[secondItem.SwapItemInfo.CurrentIndex].Container.transform.SetAsLastSibling();
            _swapItemContainers[_firstItem.SwapItemInfo.CurrentIndex].Container.transform.SetAsLastSibling();
            
            // Both tweens share TWEEN_TIME; this one clears the highlight and selection and
            // releases the lock.
            _firstItem.transform.DOLocalMove(Vector2.zero, TWEEN_TIME).OnComplete(() =>
            {
                _firstItem.SetHighlightState(false);
                _firstItem.CheckCurrentIndex();
                _firstItem = null;
                LockController.Instance.UnLock(this);
            });
            
            // This one saves, reports and checks for a win, so the state is saved once per swap.
            secondItem.transform.DOLocalMove(Vector2.zero, TWEEN_TIME).OnComplete(() =>
            {
                secondItem.CheckCurrentIndex();
                SaveState();
                OnStateUpdate?.Invoke(_state);
                if (CheckWin())
                {
                    OnStageCompleted?.Invoke();
                }
            });
        }
        
        private void SaveState()
        {
            // Rebuilt in container order from the live items' infos; LoadState reads it back in
            // the same order.
            _state.SwapItemsInfos.Clear();
            foreach (var container in _swapItemContainers)
            {
                _state.SwapItemsInfos.Add(container.GetSwapItem.SwapItemInfo);
            }
        }
        
        private void LoadState()
        {
            // Expects at least as many state entries as containers, indexed by container.
            for (int i = 0; i < _swapItemContainers.Length; i++)
            {
                _swapItemContainers[i].GetSwapItem.SwapItemInfo = _state.SwapItemsInfos[i];
                // Only marks items that are already correct; it never re-enables others.
                _swapItemContainers[i].GetSwapItem.CheckCurrentIndex();
                _swapItemContainers[i].GetSwapItem.SetPosition(_swapItemContainers[_swapItemContainers[i].GetSwapItem.SwapItemInfo.CurrentIndex].Container.transform);
            }
        }
        
        public class State : IMgStageState
        {
            public List<SwapItemInfo> SwapItemsInfos;
        }
    }
}
