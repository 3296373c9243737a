/*
 * Stage controller for the pumpkin puzzle, whose saved state is one on/off flag per candle. Candle
 * toggles write into that state and report it to the manager for saving. Any pumpkin change
 * triggers a check that every pumpkin is completed, which raises stage completion. A CanvasGroup
 * fades the stage in before the begin tasks, out before the end tasks, and hides it during a
 * reset. Skipping marks every pumpkin completed and reports completion half a second later.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using MG.Base;
using UnityEngine;

#endregion

namespace MG {
    // ReSharper disable once InconsistentNaming
    public class MmgEvilPumpkinsStageController : AMgStageController<MmgEvilPumpkinsStageController.State> {
        public class State : IMgStageState {
            /// <summary>
            /// Indexed like Candles, so a saved array must match the candle order and count.
            /// </summary>
            public bool[] Toggles;
        }

        [SerializeField] private List<MmgEvilPumpkinsToggle> Candles;
        [SerializeField] private List<MmgEvilPumpkinsPumkin> Pumpkins;
        [SerializeField] private CanvasGroup canvasGroup;

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed = () => { };

        public override void Init() {
            foreach (var pumpkin in Pumpkins) {
                pumpkin.Init();
                pumpkin.OnPumpkinStateChanged += PumpkinOnPumpkinStateChanged;
            }

            foreach (var candlesToggle in Candles) {
                candlesToggle.OnStateChanged += OnCandleStateChanged;
            }
        }

        private void OnCandleStateChanged(MmgEvilPumpkinsToggle obj) {
            // The candle's position in Candles picks its slot in Toggles, and the whole state is
            // reported so the manager saves it.
            _state.Toggles[Candles.IndexOf(obj)] = obj.State;
            OnStateUpdate?.Invoke(_state);
        }

        private void PumpkinOnPumpkinStateChanged(MmgEvilPumpkinsPumkin obj) {
            if (CheckWin()) {
                OnStageCompleted?.Invoke();
            }
        }

        public override IMgStageState GetDefaultState() {
            return new State {
                Toggles = new bool[Candles.Count]
            };
        }

        public override void BeginStage(Action onComplete) {
            canvasGroup.blocksRaycasts = true;
            // base.BeginStage starts the begin tasks only after the 0.5 second fade-in completes.
            canvasGroup.DOFade(1, 0.5f).OnComplete(() => { base.BeginStage(onComplete); });
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete) {
            canvasGroup.DOFade(isVisible ? 1f : 0f, 0.5f).OnComplete(() => { onComplete?.Invoke(); });
        }

        public override void EndStage(Action onComplete) {
            // Raycasts are blocked off first, so no clicks land during the 1 second fade-out.
            canvasGroup.blocksRaycasts = false;
            canvasGroup.DOFade(0, 1f).OnComplete(() => { base.EndStage(onComplete); });
        }

        public override bool CheckWin() {
            return Pumpkins.All(x => x.IsCompleted);
        }

        public override IEnumerator Skip(bool isChained) {
            foreach (var mgEvilPumpkinsPumkin in Pumpkins) {
                // Pumpkin.SetState raises no event, so completion comes from the explicit invoke
                // after the wait rather than from PumpkinOnPumpkinStateChanged.
                mgEvilPumpkinsPumkin.SetState(true);
            }

            yield return new WaitForSeconds(0.5f);

            OnStageCompleted?.Invoke();
        }

        public override void UpdateState(State state) {
            // _state is set first because each candle's SetState below fires OnCandleStateChanged,
            // which writes into _state and reports the state for saving again.
            _state = state;
            for (var i = 0; i < state.Toggles.Length; i++) {
                Candles[i].SetState(state.Toggles[i]);
            }
        }
    }
}
