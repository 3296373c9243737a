/*
 * Drives the investigation board stage in which the player swaps notes and photos between
 * containers until each sits in its correct one. Init wires the swap controller's events: every
 * swap rewrites the saved item positions, and each correct placement raises the count, completing
 * the stage once the count equals the number of items. UpdateState restores a saved layout by
 * reparenting items into their recorded containers. During a reset, UpdateState only stores the
 * state, and a later visible call tweens the items back to their start containers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using MG.Base;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DorvaFen.mg_investigationboard.Scripts
{
    public class MgInvestigationBoardSecondStage : AMgStageController<MgInvestigationBoardSecondStage.State>
    {
        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed;

        [SerializeField] private MgInvestigationBoardSwapController _swapController;
        [SerializeField] private GameObject _bottleAssy;
        [SerializeField] private Transform _bottleAssyPosition;

        private List<MgInvestigationBoardSwapItem> _items;
        private float TWEEN_TIME = .8f;
        private bool _reset;

       
        public override void Init()
        {
            _swapController.Init();
            _swapController.OnCorrectSwap += UpdateCorrectChoicesCount;
            _swapController.OnSwap += SetSwapPositions;
        }

       
        /// <summary>
        /// Entries are the items' own SwapItemInfo objects, not copies, listed in the same order as
        /// the controller's items.
        /// </summary>
        public override IMgStageState GetDefaultState()
        {
            State state = new State();
            state.SwapItemPositions = new List<SwapItemInfo>();
            foreach (MgInvestigationBoardSwapItem item in _swapController.GetItems)
            {
                state.SwapItemPositions.Add(item.GetSwapItemInfo);
            }
            return state;
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            // While _reset is set, UpdateState only stores the incoming state and skips
            // repositioning; showing the stage clears the flag again.
            _reset = true;
            if (isVisible)
            {
                _reset = false;
                _swapController.MoveToStartPositions(() =>
                {
                    onComplete?.Invoke();
                });
                
            }
            else
            {
                onComplete?.Invoke();
            }
        }

        
        public override void EndStage(Action onComplete)
        {
            _bottleAssy.transform.DOMove(_bottleAssyPosition.position,TWEEN_TIME).OnComplete(() => { base.EndStage(onComplete); });
        }

        public override bool CheckWin()
        {
            // Example: with six items the stage is won once six placements have been counted
            // correct.
            return _state.CorrectChoicesCount == _state.SwapItemPositions.Count;
        }

         public override IEnumerator Skip(bool isChained)
        {
            // Moves every item into its correct container, then forces the count to the item total
            // so the saved state and CheckWin agree.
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
            {
                return;
            }

            gameObject.SetActive(true);

            // Index i in the saved list matches item i because both lists were built by walking
            // GetItems in order.
            for (int i = 0; i < _swapController.GetItems.Count; i++)
            {
                SetPosition(_swapController.GetItems[i], _swapController.GetContainers, i);
            }
            
        }

        private void UpdateCorrectChoicesCount()
        {
            _state.CorrectChoicesCount++;
            OnStateUpdate?.Invoke(_state);
            if (CheckWin())
            {
                OnStageCompleted?.Invoke();
            }
        }
        
         private void SetSwapPositions()
        {
            _state.SwapItemPositions.Clear();
            foreach (var item in _swapController.GetItems)
            {
                _state.SwapItemPositions.Add(item.GetSwapItemInfo);
            }
            OnStateUpdate?.Invoke(_state);
        }

        private void SetPosition(MgInvestigationBoardSwapItem item, List<MgInvestigationBoardContainer> containers,
            int index)
        {
            int containerIndex = _state.SwapItemPositions[index].CurrentContainerNumber;
            item.transform.SetParent(containers[containerIndex].transform);
            item.SetCurrentContainer(containerIndex);
            // Zeroing the local position snaps the item onto its new parent container.
            item.transform.localPosition = Vector3.zero;
        }
        
        
        public class State : IMgStageState
        {
            public int CorrectChoicesCount { get; set; }
            public List<SwapItemInfo> SwapItemPositions { get; set; }
        }
    }

}
