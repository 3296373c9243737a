/*
 * Runs a swap stage on top of a swap controller. Init subscribes to the controller's events. After
 * that, every swap rebuilds the saved list of item positions and every correct swap raises the
 * correct-choice count, and both changes are reported through OnStateUpdate. UpdateState restores
 * a saved state by moving each item into the container its saved entry names, unless a reset is in
 * progress. The stage is won when the correct count equals the number of saved positions, and Skip
 * reaches that by letting the controller place every item.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MG.Base;
using UnityEngine;

namespace DorvaFen.mg_investigationboard.Scripts
{
    public class MgInvestigationBoardFirstStage : AMgStageController<MgInvestigationBoardFirstStage.State>
    {
        [SerializeField] private MgInvestigationBoardSwapController _swapController;

        private List<MgInvestigationBoardSwapItem> _items;

        /// <summary>
        /// True while the stage is hidden for a reset, so UpdateState only stores the state and
        /// leaves item transforms alone; showing the stage clears it.
        /// </summary>
        private bool _reset;

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed;

        public override void Init()
        {
            _swapController.Init();
            // Both handlers write into _state, so it must already hold a state when the first swap
            // happens.
            _swapController.OnCorrectSwap += UpdateCorrectChoicesCount;
            _swapController.OnSwap += SetSwapPositions;
        }

        public override IMgStageState GetDefaultState()
        {
            // Records each item's SwapItemInfo in controller order, and that order is the index
            // UpdateState uses to match saved entries to items.
            var state = new State();
            state.SwapItemPositions = new List<SwapItemInfo>();
            foreach (var item in _swapController.GetItems)
                state.SwapItemPositions.Add(item.GetSwapItemInfo);

            return state;
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            // Hiding only marks the reset and reports at once; showing clears the mark and waits
            // until every item is back in its start container.
            _reset = true;

            if (isVisible)
            {
                _reset = false;
                _swapController.MoveToStartPositions(() => { onComplete?.Invoke(); });
            }
            else
                onComplete?.Invoke();
        }

        public override bool CheckWin()
        {
            // Example: with four saved positions the stage is won once four correct swaps have
            // been counted.
            return _state.CorrectChoicesCount == _state.SwapItemPositions.Count;
        }

        public override IEnumerator Skip(bool isChained)
        {
            // After the controller has moved every misplaced item, the count is set to the full
            // total so that CheckWin holds, then the state and completion are reported.
            _swapController.CorrectSwap(() =>
            {
                _state.CorrectChoicesCount = _state.SwapItemPositions.Count;
                OnStateUpdate?.Invoke(_state);
                OnStageCompleted?.Invoke();
            });
            yield return null;
        }

        public override void UpdateState(State state)
        {
            _state = state;

            if (_reset)
                return;

            gameObject.SetActive(true);

            // Saved entry i belongs to item i, so the saved list needs at least as many entries as
            // the controller has items.
            for (var i = 0; i < _swapController.GetItems.Count; i++)
                SetPosition(_swapController.GetItems[i], _swapController.GetContainers, i);
        }

        private void UpdateCorrectChoicesCount()
        {
            _state.CorrectChoicesCount++;
            OnStateUpdate?.Invoke(_state);
            OnStageCompleted?.Invoke();
        }

        private void SetSwapPositions()
        {
            // Rebuilt from scratch so the list order keeps matching the controller's item order.
            _state.SwapItemPositions.Clear();
            foreach (var item in _swapController.GetItems)
                _state.SwapItemPositions.Add(item.GetSwapItemInfo);

            OnStateUpdate?.Invoke(_state);
        }

        private void SetPosition(MgInvestigationBoardSwapItem item, List<MgInvestigationBoardContainer> containers,
            int index)
        {
            // The saved container number indexes the controller's container list. The item is
            // reparented there, told its new container, and centred on the container's origin.
            var swapItemCurrentContainer = _state.SwapItemPositions[index].CurrentContainerNumber;
            item.transform.SetParent(containers[swapItemCurrentContainer].transform);
            item.SetCurrentContainer(swapItemCurrentContainer);
            item.transform.localPosition = Vector3.zero;
        }

        public class State : IMgStageState
        {
            public int CorrectChoicesCount { get; set; }
            public List<SwapItemInfo> SwapItemPositions { get; set; }
        }
    }
}
