/*
 * Runs a pick-the-safe-hole stage. Clicking the correct hole marks the stage won, disables all
 * holes and fires completion at once. A wrong hole raises spikes in every hole, flashes a danger
 * screen with its sound, and then fires OnStageFailed, with input locked throughout. MoveBack
 * animates a background image to a target and records in State that it moved, so a later call only
 * snaps it into place. Skip takes the same path as a correct click.
 */
using MG.Base;
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace DorvaFen.mmg_bypasstrap.Scripts
{
    public class MmgBypassTrapStage : AMgStageController<MmgBypassTrapStage.State>
    {
        public class State : IMgStageState
        {
            public bool IsWon { get; set; }
            public bool IsBackMoved { get; set; }
        }

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed;

        /// <summary>
        /// Shared duration: the back image's move, each spike leg and the danger-screen display all
        /// use it.
        /// </summary>
        [SerializeField] private float TWEEN_TIME = 0.6f;
        [SerializeField] private MmgBypassTrapItem[] _clickItems = null;
        [SerializeField] private Image _dangerScreen = null;
        [SerializeField] private AudioClip _dangerScreenSound = null;
        [SerializeField] private Image _back = null;

        public override void Init()
        {
            foreach (MmgBypassTrapItem item in _clickItems)
            {
                // All holes report to the same handler, which tells right from wrong through
                // IsCorrect.
                item.OnClick += CheckClick;
            }
        }

        public override IMgStageState GetDefaultState()
        {
            return new State();
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            onComplete?.Invoke();
        }
        
        public override bool CheckWin()
        {
            return _state.IsWon;
        }

        public override System.Collections.IEnumerator Skip(bool isChained)
        {
            // Produces the same result as clicking the correct hole.
            _state.IsWon = true;
            SetItemsState(false);
            OnStateUpdate?.Invoke(_state);
            OnStageCompleted?.Invoke();
            yield return null;
        }

        public override void UpdateState(State state)
        {
            _state = state;
            // Holes are re-enabled only while the stage is still unsolved; a won state leaves them
            // as they are.
            if (!_state.IsWon)
            {
                SetItemsState(true);
            }
        }

        public void MoveBack(Transform endPosition)
        {
            // Already moved once, so it is placed at the end point without a tween or a second
            // state update.
            if (_state.IsBackMoved)
            {
                _back.transform.localPosition = endPosition.localPosition;
                return;
            }
            // Input is locked only for the tween and released once the moved flag is saved and
            // published.
            LockController.Instance.Lock(this);
            _back.transform.DOLocalMove(endPosition.localPosition, TWEEN_TIME).OnComplete(() =>
            {
                _state.IsBackMoved = true;
                OnStateUpdate?.Invoke(_state);
                LockController.Instance.UnLock(this);
            });
        }

        public void SetItemsState(bool isActive)
        {
            foreach(MmgBypassTrapItem item in _clickItems)
            {
                item.SetState(isActive);
            }
        }

        private void CheckClick(MmgBypassTrapItem item)
        {
            if(item.IsCorrect)
            {
                _state.IsWon = true;
                SetItemsState(false);
                OnStateUpdate?.Invoke(_state);
                OnStageCompleted?.Invoke();
                return;
            }
            // A wrong pick fails the stage only after the spikes and the danger screen finish in
            // turn.
            MakeSpikeAnimations(()=> 
            {
                ShowDangerScreenAnimation(()=> 
                {
                    OnStageFailed?.Invoke();
                });
            });
        }

        private void ShowDangerScreenAnimation(Action onComplete = null)
        {
            LockController.Instance.Lock(this);
            _dangerScreen.gameObject.SetActive(true);
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(_dangerScreenSound);
            // The danger screen stays up for TWEEN_TIME; after it hides, the lock is released and
            // the failure callback runs.
            DOVirtual.DelayedCall(TWEEN_TIME, () => 
            {
                _dangerScreen.gameObject.SetActive(false);
            }).OnComplete(() => 
            {
                LockController.Instance.UnLock(this);
                onComplete?.Invoke();
            });
        }

        private void MakeSpikeAnimations(Action onComplete = null)
        {
            LockController.Instance.Lock(this);
            // Counts finished spike animations; the lock is released and onComplete runs once
            // every hole reports, about 2 × TWEEN_TIME later.
            int movedItems = 0;
            foreach (MmgBypassTrapItem item in _clickItems)
            {
                item.MakeSpikeAnimation(TWEEN_TIME, ()=> 
                {
                    movedItems++;
                    if (movedItems == _clickItems.Length)
                    {
                        LockController.Instance.UnLock(this);
                        onComplete?.Invoke();
                    }
                });
            }              
        }
    }
}
