/*
 * Runs a toggle puzzle of cells. Clicking a cell flips its own on/off flag and the flag of every
 * cell listed in its relationIDs. UpdateCells cross-fades each cell between its active and
 * inactive images, and the stage is won when the flags match winState. Init wires button clicks
 * and hover events by cell index, and hovering lights the cell and its related cells. Clicks and
 * skips lock LockController for _changeTime while the fades run, then unlock, report state and
 * check for a win.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MG.Base;
using UnityEngine;
using UnityEngine.UI;

namespace MG.Secretsigns
{
    public class MmgSecretsignsStage : AMgStageController<MmgSecretsignsStage.State>
    {
        [Serializable]
        public class Cell
        {
            public Button Button;
            public GameObject ActiveObject;
            public GameObject InactiveObject;
            public GameObject Light;
            /// <summary>
            /// Indices into Cells of the cells flipped and lit along with this one.
            /// </summary>
            public int[] relationIDs;
        }
        
        public class State : IMgStageState
        {
            /// <summary>
            /// One flag per cell, indexed like Cells; true means the active look is shown.
            /// </summary>
            public bool[] SecretsignsState;
        }
        
        [SerializeField] private float _changeTime = 0.2f;
        /// <summary>
        /// startState and winState are matched to the cell list by index; CheckWin walks the length
        /// of the state, which GetDefaultState takes from startState.
        /// </summary>
        [SerializeField] private bool[] startState = new bool[9] { false, false, false, false, false, false, false, false, false };
        [SerializeField] private bool[] winState = new bool[9] { true, true, true, true, true, true, true, true, true };
        /// <summary>
        /// When false, ordinary clicks are not reported through OnStateUpdate; only a winning click
        /// is.
        /// </summary>
        [SerializeField] private bool isSavedStage = true;
        [SerializeField] private List<Cell> Cells;
        [SerializeField] private AudioClip[] ClickSounds;

        public override event Action<IMgStageState> OnStateUpdate;

        public override void BeginStage(Action onComplete)
        {
            base.BeginStage(onComplete);
        }

        public override event Action OnStageCompleted;
        public override event Action OnStageFailed = () => { };

        public override bool CheckWin()
        {
            bool isWin = true;
            // Stops at the first mismatch; for example, state {true, false, ...} against an
            // all-true winState fails at index 1.
            for (int i = 0; i < _state.SecretsignsState.Length; i++)
            {
                if (_state.SecretsignsState[i] != winState[i])
                {
                    isWin = false;
                    break;
                }
            }

            return isWin;
        }

        public override IMgStageState GetDefaultState()
        {
            State temp = new State();
            // Copies startState element by element so later toggles on the state do not change the
            // serialized array.
            temp.SecretsignsState = new bool[startState.Length];
            for (int i = 0; i < temp.SecretsignsState.Length; i++)
            {
                temp.SecretsignsState[i] = startState[i];
            }

            return temp;
        }

        public override void Init()
        {
            for (int i = 0; i < Cells.Count; i++)
            {
                // A per-iteration copy, because lambdas capturing i itself would all see its final
                // value after the loop.
                int tempI = i;
                // Removing listeners first keeps repeated Init calls from stacking handlers; each
                // Button must carry an MmgSecretsignsPointerEnterExit component.
                Cells[i].Button.onClick.RemoveAllListeners();
                Cells[i].Button.onClick.AddListener(()=>ClickCell(tempI));

                MmgSecretsignsPointerEnterExit button = Cells[i].Button.GetComponent<MmgSecretsignsPointerEnterExit>();
                button.onPointerEnter.RemoveAllListeners();
                button.onPointerEnter.AddListener(()=>OnCellPointerEnter(tempI));
                button.onPointerExit.RemoveAllListeners();
                button.onPointerExit.AddListener(()=>OnCellPointerExit(tempI));
                Cells[i].Light.SetActive(false);
            }
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            if (isVisible)
            {
                onComplete?.Invoke();
            }
            else
            {
                // Hiding resets to the default state and fades every cell to it, then calls
                // onComplete once _changeTime has passed.
                _state = (State)GetDefaultState();
                for (int i = 0; i < Cells.Count; i++)
                {
                    UpdateCells(i, true);
                }
                
                ProgramAnimationsManager.StartTimer(_changeTime, onComplete);
            }
        }

        public override IEnumerator Skip(bool isChained)
        {
            // Forces the winning flags and reports them right away; completion is raised from the
            // timer after the fades, not when this coroutine ends.
            for (int i = 0; i < _state.SecretsignsState.Length; i++)
            {
                _state.SecretsignsState[i] = winState[i];
            }

            OnStateUpdate?.Invoke(_state);
            LockController.Instance.Lock(this);
            
            for (int i = 0; i < _state.SecretsignsState.Length; i++)
            {
                UpdateCells(i, true);
            }
            
            ProgramAnimationsManager.StartTimer(_changeTime, () =>
                {
                    LockController.Instance.UnLock(this);
                    if (CheckWin())
                    {
                        OnStageCompleted?.Invoke();
                    }
                }
            );
            
            yield return null;
        }

        public override void UpdateState(State state)
        {
            _state = state;
            for (int i = 0; i < Cells.Count; i++)
            {
                UpdateCells(i, false);
            }
        }

        public void ClickCell(int n)
        {
            if (ClickSounds != null && ClickSounds.Length > 0)
            {
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(ClickSounds[UnityEngine.Random.Range(0, ClickSounds.Length)]);
            }
            
            // Flips n and then each related index: for relationIDs {1,3,5,7} on cell 4, five cells
            // change. An index listed twice, or n listed in its own relations, is flipped back.
            _state.SecretsignsState[n] = !_state.SecretsignsState[n];
            UpdateCells(n, true);
            for (int i = 0; i < Cells[n].relationIDs.Length; i++)
            {
                _state.SecretsignsState[Cells[n].relationIDs[i]] = !_state.SecretsignsState[Cells[n].relationIDs[i]];
                UpdateCells(Cells[n].relationIDs[i], true);
            }

            // Input stays locked until the fades finish; only then is state reported and the win
            // checked.
            LockController.Instance.Lock(this);

            ProgramAnimationsManager.StartTimer(_changeTime, () =>
                {
                    LockController.Instance.UnLock(this);
                    
                    if (isSavedStage)
                    {
                        OnStateUpdate?.Invoke(_state);
                    }
                    
                    if (CheckWin())
                    {
                        // A winning click reports state here even when isSavedStage is false, so
                        // with it true the state is reported twice.
                        OnStateUpdate?.Invoke(_state);
                        OnStageCompleted?.Invoke();
                    }
                }
            );
        }

        public void OnCellPointerEnter(int n)
        {
            // Hover preview: lights the cell and every cell a click on it would flip, and
            // OnCellPointerExit turns the same set off.
            Cells[n].Light.SetActive(true);
            for (int i = 0; i < Cells[n].relationIDs.Length; i++)
            {
                Cells[Cells[n].relationIDs[i]].Light.SetActive(true);
            }
        }

        public void OnCellPointerExit(int n)
        {
            Cells[n].Light.SetActive(false);
            for (int i = 0; i < Cells[n].relationIDs.Length; i++)
            {
                Cells[Cells[n].relationIDs[i]].Light.SetActive(false);
            }
        }

        public void UpdateCells(int n, bool isWithAnim = false)
        {
            // An on cell shows its ActiveObject images at alpha 1 and hides its InactiveObject
            // images at alpha 0, while an off cell does the reverse. With isWithAnim the alpha
            // tweens from its current value over _changeTime; otherwise it is set at once.
            if (_state.SecretsignsState[n])
            {
                Image[] active = Cells[n].ActiveObject.GetComponentsInChildren<Image>();
                foreach (var a in active)
                {
                    if (isWithAnim)
                    {
                        ProgramAnimationsManager.AnimateImageAlpha(a, a.color.a, 1, _changeTime);
                    }
                    else
                    {
                        Color temp = a.color;
                        temp.a = 1;
                        a.color = temp;
                    }
                }

                Image[] inactive = Cells[n].InactiveObject.GetComponentsInChildren<Image>();
                foreach (var a in inactive)
                {
                    if (isWithAnim)
                    {
                        ProgramAnimationsManager.AnimateImageAlpha(a, a.color.a, 0, _changeTime);
                    }
                    else
                    {
                        Color temp = a.color;
                        temp.a = 0;
                        a.color = temp;
                    }
                }
            }
            else
            {
                Image[] active = Cells[n].ActiveObject.GetComponentsInChildren<Image>();
                foreach (var a in active)
                {
                    if (isWithAnim)
                    {
                        ProgramAnimationsManager.AnimateImageAlpha(a, a.color.a, 0, _changeTime);
                    }
                    else
                    {
                        Color temp = a.color;
                        temp.a = 0;
                        a.color = temp;
                    }
                }

                Image[] inactive = Cells[n].InactiveObject.GetComponentsInChildren<Image>();
                foreach (var a in inactive)
                {
                    if (isWithAnim)
                    {
                        ProgramAnimationsManager.AnimateImageAlpha(a, a.color.a, 1, _changeTime);
                    }
                    else
                    {
                        Color temp = a.color;
                        temp.a = 1;
                        a.color = temp;
                    }
                }
            }
        }
    }
}
