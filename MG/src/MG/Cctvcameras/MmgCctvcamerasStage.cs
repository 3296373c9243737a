/*
 * Runs a puzzle of cells, each showing one of several variants. Clicking a cell's increment or
 * decrement zone steps its value with wraparound, and the stage is won when every value matches
 * winState. Init wires the click zones, and GetDefaultState copies startState into a fresh state.
 * Each click publishes the state at once, then fades the cell while locked and checks for a win
 * when the fade ends. Skip writes winState directly and redraws without animation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using MG.Base;

namespace MG.Cctvcameras
{
    public class MmgCctvcamerasStage : AMgStageController<MmgCctvcamerasStage.State>
    {
        public class State : IMgStageState
        {
            public int[] CellsState;
        }

        /// <summary>
        /// winState needs at least as many entries as startState, because CheckWin indexes it
        /// across the whole state. The state also needs one value for each entry of
        /// cellVariablesInfos.
        /// </summary>
        [SerializeField] private int[] startState = new int[4];
        [SerializeField] private int[] winState = new int[4] { 1, 1, 1, 1 };
        [SerializeField] private CanvasGroup _canvasGroup;

        [Serializable]
        private class CellVariables
        {
            public PointerEventsHandler IncrementClickZone;
            public PointerEventsHandler DecrementClickZone;
            public CanvasGroup[] Variables;
        }

        [SerializeField] private CellVariables[] cellVariablesInfos;
        [SerializeField] private float updateCellTime = 0.2f;
        [SerializeField] private AudioClip _clickSound;

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageFailed = () => { };
        public override event Action OnStageCompleted;

        public override void BeginStage(Action onComplete) {
            base.BeginStage(onComplete);
        }

        public override bool CheckWin() {
            bool isWin = true;
            for (int i = 0; i < _state.CellsState.Length; i++)
                if (_state.CellsState[i] != winState[i])
                {
                    isWin = false;
                    break;
                }
            return isWin;
        }


        public override void EndStage(Action onComplete) {
            base.EndStage(onComplete);
        }

        public override IMgStageState GetDefaultState() {
            var state = new State();
            // The array is copied element by element, so clicks change the state's own array and
            // never the serialized startState.
            state.CellsState = new int[startState.Length];
            for (int i = 0; i < state.CellsState.Length; i++)
                state.CellsState[i] = startState[i];
            return state;
        }

        public override void Init() {
            for (int i = 0; i < cellVariablesInfos.Length; i++)
            {
                // buf holds a per-iteration copy of i. Lambdas closing over i itself would all
                // share the for loop's single variable and see its final value.
                int buf = i;
                if (cellVariablesInfos[i].IncrementClickZone != null)
                    cellVariablesInfos[i].IncrementClickZone.OnMouseClick += a => OnZoneClick(buf, 1);
                if (cellVariablesInfos[i].DecrementClickZone != null)
                    cellVariablesInfos[i].DecrementClickZone.OnMouseClick += a => OnZoneClick(buf, -1);
            }
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete) {
            // Fades the whole group over half a second and calls onComplete when the tween ends.
            _canvasGroup.DOFade(isVisible ? 1 : 0, 0.5f).OnComplete(() => {
                onComplete?.Invoke();
            });
        }

        public override IEnumerator Skip(bool isChained)
        {
            // Copies winState into the state, publishes it and redraws instantly. It then waits
            // one frame before confirming the win and raising completion.
            for (int i = 0; i < _state.CellsState.Length; i++)
                _state.CellsState[i] = winState[i];
            OnStateUpdate?.Invoke(_state);
            UpdateCells();
            yield return null;
            if (CheckWin())
            {
                OnStageCompleted?.Invoke();
            }
        }

        public override void UpdateState(State state) {
            _state = state;
            UpdateCells();
        }
        private void UpdateCells()
        {
            for (int i = 0; i < cellVariablesInfos.Length; i++)
                for (int j = 0; j < cellVariablesInfos[i].Variables.Length; j++)
                    cellVariablesInfos[i].Variables[j].alpha = (_state.CellsState[i] == j ? 1 : 0);
        }

        private void OnZoneClick(int n, int changeValue)
        {
            _state.CellsState[n] += changeValue;
            // Wraparound example with three variants: decrementing 0 gives -1, which becomes 2;
            // incrementing 2 gives 3, which becomes 0.
            if (_state.CellsState[n] < 0)
                _state.CellsState[n] = cellVariablesInfos[n].Variables.Length - 1;
            else if (_state.CellsState[n] >= cellVariablesInfos[n].Variables.Length)
                _state.CellsState[n] = 0;

            // The state is published before the fade, while the win check waits until the
            // animation finishes.
            OnStateUpdate?.Invoke(_state);

            StartCoroutine(AnimUpdateCell(n, () => {
                if (CheckWin())
                {
                    OnStageCompleted?.Invoke();
                }
            }));

            if (_clickSound != null)
                AudioSystem.Instance.PlayEffectSound(_clickSound);
        }

        private IEnumerator AnimUpdateCell(int n, Action onComplete)
        {
            // The LockController lock lasts for the length of the fade and is released before the
            // completion callback runs the win check.
            LockController.Instance.Lock(this);
            for (int i = 0; i < cellVariablesInfos[n].Variables.Length; i++)
                DOTweenModuleUI.DOFade(cellVariablesInfos[n].Variables[i], _state.CellsState[n] == i ? 1 : 0, updateCellTime);
            yield return new WaitForSeconds(updateCellTime);
            LockController.Instance.UnLock(this);
            onComplete?.Invoke();
        }

    }
}
