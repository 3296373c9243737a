/*
 * A puzzle of cells, each cycling through a list of localized text ids. Clicking a cell advances
 * it and also every cell listed in its Relations. The stage is won when every cell's value equals
 * the matching winState entry. Each cell shows the text for its value, plus a win or loss book
 * chosen by whether that value matches. Every change animates the text with a vertical squash
 * while the lock controller blocks input.
 */
namespace MG.Friendsfears
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Base;
    using DG.Tweening;
    using UnityEngine;
    using UnityEngine.UI;

    public class MgFriendsfearsStage : AMgStageController<MgFriendsfearsStage.State>
    {
        [SerializeField] private CanvasGroup          _canvasGroup;
        [SerializeField] private CellVariables[]      cellInfos;
        /// <summary>
        /// startState and winState are indexed together with cellInfos, so their lengths must match
        /// it. Each value is an index into _textsIds.
        /// </summary>
        [SerializeField] private int[]                startState;
        [SerializeField] private int[]                winState;
        [SerializeField] private float                updateCellTime = 0.2f;
        [SerializeField] private AudioClip            _clickSound;
        [SerializeField] private List<string>         _textsIds;
        [SerializeField] private List<ActionStep>     _beforeDisappearActionSteps;

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action                OnStageCompleted;
        public override event Action                OnStageFailed = () => { };

        public override bool CheckWin()
        {
            var result = true;
            // Stops at the first mismatch. With no cells the result is true.
            for (var i = 0; i < this._state.CellsState.Length; i++)
            {
                if (this._state.CellsState[i] != this.winState[i])
                {
                    result = false;
                    break;
                }
            }

            return result;
        }

        public override IMgStageState GetDefaultState()
        {
            var state = new State();
            // The state gets its own copy of startState, so clicks never change the serialized
            // start values.
            state.CellsState = new int[this.startState.Length];
            for (var i = 0; i < state.CellsState.Length; i++)
            {
                state.CellsState[i] = this.startState[i];
            }

            return state;
        }

        public override void Init()
        {
            for (var i = 0; i < this.cellInfos.Length; i++)
            {
                // n copies the loop index, so each handler advances its own cell by one.
                var n = i;
                this.cellInfos[i].Zone.OnMouseClick +=
                    _ => this.OnZoneClick(n, 1);
            }
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            this._canvasGroup.DOFade(isVisible ? 1 : 0, 0.5f).OnComplete(() => { onComplete?.Invoke(); });
        }

        public override System.Collections.IEnumerator Skip(bool isChained)
        {
            // Each cell gets its own animation. Only the last cell's animation runs the win check,
            // so OnStageCompleted is raised once.
            for (var i = 0; i < this._state.CellsState.Length; i++)
            {
                this._state.CellsState[i] = this.winState[i];
                var isLast = i == this._state.CellsState.Length - 1;
                StartCoroutine(this.AnimUpdateCell(i, () => { if (isLast && this.CheckWin()) { OnStageCompleted?.Invoke(); } }));
            }

            yield return null;
        }

        public override void UpdateState(State state)
        {
            this._state = state;

            for (int i = 0; i < this.cellInfos.Length; i++)
            {
                bool isWin = this._state.CellsState[i] == this.winState[i];
                // Values are applied directly without animation, as when a state is loaded or
                // reset.
                this.cellInfos[i].WinBookGO.GetComponent<CanvasGroup>().alpha = isWin ? 1 : 0;
                this.cellInfos[i].LossBookGO.GetComponent<CanvasGroup>().alpha = isWin ? 0 : 1;
                this.cellInfos[i].TextGO.GetComponent<TMPro.TextMeshProUGUI>()
                    .text = LocalizationController.GetLocalizedString("Mg_info", this._textsIds[this._state.CellsState[i]]);
            }
        }

        private void OnZoneClick(int buttonId, int changeValue, bool recurced = true)
        {
            // Values wrap around the text list. With three text ids, adding 1 to 2 gives 0, and a
            // value below zero becomes 2.
            this._state.CellsState[buttonId] += changeValue;
            if (this._state.CellsState[buttonId] < 0)
            {
                this._state.CellsState[buttonId] = this._textsIds.Count - 1;
            }
            else if (this._state.CellsState[buttonId] >= this._textsIds.Count)
            {
                this._state.CellsState[buttonId] = 0;
            }

            OnStateUpdate?.Invoke(this._state);
            // Related cells are updated with recurced false, so the chain stops after one level.
            // Only the clicked cell's animation runs the win check, so it runs once per click.
            StartCoroutine(this.AnimUpdateCell(buttonId, () => { if (recurced && this.CheckWin()) { OnStageCompleted?.Invoke(); } }));
            if (recurced)
            {
                foreach (var i in this.cellInfos[buttonId].Relations)
                {
                    this.OnZoneClick(i, 1, false);
                }

                // The click sound plays once per click, not once for each related cell.
                if (this._clickSound)
                {
                    AudioSystem.Instance.PlayEffectSound(this._clickSound);
                }
            }
        }

        private System.Collections.IEnumerator AnimUpdateCell(int n, Action onComplete)
        {
            LockController.Instance.Lock(this);
            // The text shrinks to zero height, swaps to its new string while flat, then grows
            // back, so the change is hidden mid-animation.
            this.cellInfos[n].TextGO.transform.DOScaleY(0, this.updateCellTime).OnComplete(() =>
            {
                this.cellInfos[n].TextGO.GetComponent<TMPro.TextMeshProUGUI>()
                    .text = LocalizationController.GetLocalizedString("Mg_info", this._textsIds[this._state.CellsState[n]]);
                this.cellInfos[n].TextGO.transform.DOScaleY(1, this.updateCellTime);
            });
            bool isWin = this._state.CellsState[n] == this.winState[n];
            this.cellInfos[n].WinBookGO.GetComponent<CanvasGroup>().DOFade(isWin ? 1 : 0, this.updateCellTime);
            this.cellInfos[n].LossBookGO.GetComponent<CanvasGroup>().DOFade(isWin ? 0 : 1, this.updateCellTime);
            // The lock is released after updateCellTime, when the book fades finish, and only then
            // is onComplete called.
            yield return new WaitForSeconds(this.updateCellTime);

            LockController.Instance.UnLock(this);
            onComplete?.Invoke();
        }

        [Serializable]
        private class CellVariables
        {
            public PointerEventsHandler Zone;
            public GameObject           TextGO;
            public GameObject           WinBookGO;
            public GameObject           LossBookGO;
            public int[]                Relations;
        }

        public class State: IMgStageState
        {
            public int[] CellsState;
        }
    }
}
