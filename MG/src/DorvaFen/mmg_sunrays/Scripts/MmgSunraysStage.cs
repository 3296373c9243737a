/*
 * Stage wrapper for the lens puzzle that stores each lens's info and the reached turn. The stage
 * is won when the turn equals the number of turn sequences. UpdateState copies saved angles and
 * blocked flags into the lenses, then hands the lenses and turn to the controller's Init. Each
 * rotation fires OnRotation, which SaveRotations answers by playing a click and taking a snapshot
 * of the state. On a win it raises completion after one flower fade. Skip lights any unlit flowers
 * one at a time and then marks every turn done.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MG.Base;
using UnityEngine;

namespace DorvaFen.mmg_sunrays.Scripts
{
    public class MmgSunraysStage : AMgStageController<MmgSunraysStage.State>
    {
        [SerializeField] private MmgSunraysLensRotationController _rotationController;

        [SerializeField] private List<MmgSunraysLens> _lenses;

        [SerializeField] private AudioClip _lensClick;
        
        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed;
        
        public override void Init()
        {
            _rotationController.OnRotation += SaveRotations;
        }
        
        public override IMgStageState GetDefaultState()
        {
            var state = new State();
            
            state.LensInfos = new List<MmgSunraysLensInfo>();
            for (int i = 0; i < _lenses.Count; i++)
            {
                // Entries are the lens info objects themselves, so resetting CurrentAngle here
                // also resets the live lens info.
                state.LensInfos.Add(_lenses[i].GetLensInfo);
                state.LensInfos[i].CurrentAngle = state.LensInfos[i].StartAngle;
            }

            return state;
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            // Nothing is hidden or shown for a reset; the callback runs at once.
            onComplete?.Invoke();
        }

        public override bool CheckWin()
        {
            return _state.CurrentTurn == _rotationController.GetTurnSequences.Count;
        }

        public override IEnumerator Skip(bool isChained)
        {
            foreach (var sequence in _rotationController.GetTurnSequences)
            {
                // An inactive lit group means its flower is not lit yet; waiting one fade time
                // each lights the flowers in order.
                if (sequence.FlowerLit.isActiveAndEnabled == false)
                {
                    _rotationController.ActivateFlower(sequence);
                    yield return new WaitForSeconds(_rotationController.GetFlowerFadeTime);
                }
            }

            // Only the turn count changes; lens angles stay as they are.
            _state.CurrentTurn = _rotationController.GetTurnSequences.Count;
            OnStateUpdate?.Invoke(_state);
            OnStageCompleted?.Invoke();
        }

        public override void UpdateState(State state)
        {
            _state = state;
            
            SetLenses();
            
            _rotationController.Init(_lenses, _state.CurrentTurn);
        }

        private void SaveRotations()
        {
            AudioSystem.Instance.PlayEffectSound(_lensClick);
            
            // Rebuilt from the live lens infos in _lenses order, which SetLenses relies on when
            // reading back.
            _state.LensInfos.Clear();
            
            foreach (var lens in _lenses)
            {
                _state.LensInfos.Add(lens.GetLensInfo);
            }

            _state.CurrentTurn = _rotationController.GetCurrentTurn;
            OnStateUpdate?.Invoke(_state);
            StartCoroutine(WaitForTheAnimationEnd());
        }

        private IEnumerator WaitForTheAnimationEnd()
        {
            // Nothing happens until all turns are passed; the wait lets the last flower's fade
            // finish before completion.
            if (!CheckWin()) yield break;
            yield return new WaitForSeconds(_rotationController.GetFlowerFadeTime);
            OnStageCompleted?.Invoke();
        }
        
        private void SetLenses()
        {
            for (var i = 0; i < _lenses.Count; i++)
            {
                // Values are copied into the existing lens infos rather than replacing them;
                // LensInfos must have at least as many entries as _lenses.
                _lenses[i].GetLensInfo.CurrentAngle = _state.LensInfos[i].CurrentAngle;
                _lenses[i].GetLensInfo.IsBlocked = _state.LensInfos[i].IsBlocked;
            }
        }
        
        public class State : IMgStageState
        {
            public List<MmgSunraysLensInfo> LensInfos { get; set; }
            public int CurrentTurn { get; set; }
        }
    }
}
