/*
 * Drives a pairing stage built from the serialized list of Pick/Patch pairs. Each pair's index
 * becomes both items' correct number, and the pick controller reports correct matches. This class
 * counts those matches, keeps every item's isPicked flag in State, and completes the stage once
 * all pairs are matched. UpdateState copies the flags back into the items by position, so the
 * lists in State must follow the order of _itemsInfo. While a reset fade runs, _reset makes
 * UpdateState skip item setup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using MG.Base;
using UnityEngine;

namespace DorvaFen.mg_roadfrombranches.Scripts
{
    public class MgRoadFromBranchesStage : AMgStageController<MgRoadFromBranchesStage.State>
    {
        /// <summary>
        /// ItemsCount is the number of pairs; CorrectChoicesCount reaching it starts the win
        /// sequence.
        /// </summary>
        public class State : IMgStageState
        {
            public int CorrectChoicesCount { get; set; }
            public List<MgRoadFromBranchesItemInfo> PatchItemsInfo { get; set; }
            public List<MgRoadFromBranchesItemInfo> PickItemsInfo { get; set; }
            public int ItemsCount { get; set; }
            public bool IsWin { get; set; }
        }

        [SerializeField]
        private CanvasGroup _canvasGroup;
        [SerializeField]
        private List<ItemsInfo> _itemsInfo;
        [SerializeField]
        private MgRoadFromBranchesPickController _pickController;

        private List<MgRoadFromBranchesItem> _patchItems;
        private List<MgRoadFromBranchesItem> _pickItems;
        private bool _reset;

        public override event Action<IMgStageState> OnStateUpdate;

        public override event Action OnStageCompleted;

        public override event Action OnStageFailed;

        public override void Init()
        {
            _pickController.OnCorrectPick += UpdateCorrectChoicesCount;
        }

        public override IMgStageState GetDefaultState()
        {
            State state = new State();
            state.PatchItemsInfo = new List<MgRoadFromBranchesItemInfo>();
            state.PickItemsInfo = new List<MgRoadFromBranchesItemInfo>();
            // The item lists are built first because the default state stores their info objects
            // and counts them.
            InitiatePatchAndPickItems();
            state.ItemsCount = _patchItems.Count;
            foreach (var itemInfo in _patchItems)
            {
                state.PatchItemsInfo.Add(itemInfo.GetItemInfo);
            }
            foreach (var itemInfo in _pickItems)
            {
                state.PickItemsInfo.Add(itemInfo.GetItemInfo);
            }
            return state;
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            // _reset stays true after a fade-out and is cleared only when a fade-in finishes.
            _reset = true;
            _canvasGroup.DOFade(isVisible ? 1 : 0, 0.5f).OnComplete(() =>
            {
                if (isVisible)
                {
                    _reset = false;
                }
                // After either fade, the items are made available again and their flags are saved
                // into the state.
                _pickController.ResetItems();
                SavePickState();
                onComplete?.Invoke();
            });
        }

        public override bool CheckWin()
        {
            return _state.IsWin;
        }

        public override IEnumerator Skip(bool isChained)
        {
            // Marks every Pick item picked, then runs the staggered deactivation, which also
            // completes the stage.
            _state.IsWin = true;
            OnStateUpdate?.Invoke(_state);
            foreach (var item in _pickItems)
            {
                item.SetPickState(false);
            }
            DeactivateAllItems();
            yield return null;
        }

        public override void UpdateState(State state)
        {
            _state = state;
            // During a reset fade only the state is stored; the items are left as they are.
            if (_reset)
            {
                return;
            }
            SetUpPatchAndPickItems();
            // A won state is restored with every item hidden.
            if (CheckWin())
            {
                foreach (MgRoadFromBranchesItem item in _pickItems)
                {
                    item.gameObject.SetActive(false);
                }

                foreach (MgRoadFromBranchesItem item in _patchItems)
                {
                    item.gameObject.SetActive(false);
                }
            }
        }

        private void UpdateCorrectChoicesCount()
        {
            // Called once per correct match; e.g. with four pairs the fourth match starts the
            // deactivation.
            _state.CorrectChoicesCount += 1;
            SavePickState();
            if (_state.CorrectChoicesCount == _state.ItemsCount)
            {
                DeactivateAllItems();
            }
        }

        private void SavePickState()
        {
            // Rebuilt from the live items so the saved lists stay in _itemsInfo order before being
            // published.
            _state.PickItemsInfo.Clear();
            _state.PatchItemsInfo.Clear();
            foreach (MgRoadFromBranchesItem item in _pickItems)
            {
                _state.PickItemsInfo.Add(item.GetItemInfo);
            }
            foreach (MgRoadFromBranchesItem item in _patchItems)
            {
                _state.PatchItemsInfo.Add(item.GetItemInfo);
            }
            OnStateUpdate?.Invoke(_state);
        }

        private void SetUpPatchAndPickItems()
        {
            InitiatePatchAndPickItems();
            _pickController.Init(_pickItems,_patchItems);
            // Copies saved flags into items by index, so each state list needs at least as many
            // entries as there are pairs.
            for (int i = 0; i < _pickItems.Count; i++)
            {
                _pickItems[i].GetItemInfo.isPicked = _state.PickItemsInfo[i].isPicked;
            }
            for (int i = 0; i < _patchItems.Count; i++)
            {
                _patchItems[i].GetItemInfo.isPicked = _state.PatchItemsInfo[i].isPicked;
            }
        }

        private void InitiatePatchAndPickItems()
        {
            _patchItems = new List<MgRoadFromBranchesItem>();
            _pickItems = new List<MgRoadFromBranchesItem>();
            _patchItems = new List<MgRoadFromBranchesItem>();
            // Each pair's position becomes both items' correct number, which is what the pick
            // controller compares.
            for (int i = 0; i < _itemsInfo.Count; i++)
            {
                _patchItems.Add(_itemsInfo[i].PatchItem);
                _pickItems.Add(_itemsInfo[i].PickItem);
                _pickItems[i].SetCorrectItemNumber(i);
                _patchItems[i].SetCorrectItemNumber(i);
            }
        }

        private void DeactivateAllItems()
        {
            StartCoroutine(DeactivateAllItemsWithDelay());
        }

        private IEnumerator DeactivateAllItemsWithDelay()
        {
            // Hides one pair every 0.1 seconds, e.g. five pairs take half a second before the win
            // is saved and the stage completes.
            foreach (var item in _itemsInfo)
            {
                item.PickItem.gameObject.SetActive(false);
                item.PatchItem.gameObject.SetActive(false);
                yield return new WaitForSeconds(0.1f);
            }
            _state.IsWin = true;
            OnStateUpdate?.Invoke(_state);
            OnStageCompleted?.Invoke();
        }
    }
}
