/*
 * Runs a stage whose progress is a set of ICondition objects, with one bool per condition in
 * State.Cells, in the order they are found on _cellsObjects. Each condition's OnComplete feeds
 * TryEndEvent, which marks that condition's slot, publishes the state and completes the stage once
 * every condition reports true. UpdateState pushes saved flags back onto the conditions, and Skip
 * finishes the rest one at a time. Init has to run before GetDefaultState, because the array
 * length comes from the collected conditions.
 */
using System;
using MG.Base;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MG.Studylegends
{
    [RequireComponent(typeof(CanvasGroup))]
    public class StudylegendsController : AMgStageController<StudylegendsController.State>
    {
        public class State : IMgStageState
        {
            public bool[] Cells;
        }
        [SerializeField] private List<MonoBehaviour> _cellsObjects = new List<MonoBehaviour>();
        [SerializeField] private float _waitBeforeNextStageAfterSkip;
        private List<ICondition> _cells = new List<ICondition>();
        private CanvasGroup _cGroup;
        
        
        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;

        public override event Action OnStageFailed = () => { };

        public override void Init()
        {
            _cGroup = GetComponent<CanvasGroup>();
            foreach (var monoBehaviour in _cellsObjects)
            {
                // Objects without an ICondition component are dropped, so indices in State.Cells
                // follow _cells and not _cellsObjects.
                if (monoBehaviour.TryGetComponent(out ICondition condition))
                {
                    _cells.Add(condition);
                }
            }

            foreach (var cell in _cells)
            {
                cell.Init();
                cell.OnComplete += TryEndEvent;
            }
        }

        public override IMgStageState GetDefaultState()
        {
            var defaultState = new State {Cells = new bool[_cells.Count]};
            for (int i = 0; i < defaultState.Cells.Length; i++)
            {
                defaultState.Cells[i] = false;
            }
            return defaultState;
        }

        public override void BeginStage(Action onComplete)
        {
            // Puzzle pieces become draggable only after the base stage start has finished, and the
            // caller's callback runs after that.
            base.BeginStage(() =>
            {
                foreach (var cell in _cells)
                {
                    if (cell is PuzzleCell)
                    {
                        (cell as PuzzleCell).SetPieceInput(true);
                    }
                }
                onComplete?.Invoke();
            });
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            onComplete?.Invoke();
        }

        public override bool CheckWin()
        {
            // The stage is won when no condition has State false; with no conditions Find returns
            // null, so an empty list counts as won.
            return _cells.Find(x => !x.State) == null;
        }

        public override IEnumerator Skip(bool isChained)
        {
            for (int i = 0; i < _cells.Count; i++)
            {
                // Each unfinished condition is skipped and waited on in turn, so the next one
                // starts only after the previous one's callback has fired.
                if (!_state.Cells[i])
                {
                    bool isInProgress = true;
                    
                    _state.Cells[i] = true;
                    _cells[i].Skip(() =>
                    {
                        isInProgress = false;
                    });
                    
                    yield return new WaitWhile(() => isInProgress);
                }
            }
            
            OnStateUpdate?.Invoke(_state);
            
            yield return new WaitForSeconds(_waitBeforeNextStageAfterSkip);
            yield return null;
            
            if (CheckWin())
            {
                OnStageCompleted?.Invoke();
            }
        }

        public override void UpdateState(State state)
        {
            _state = state;
            for (int i = 0; i < _cells.Count; i++)
            {
                // For a PuzzleCell, assigning true raises OnComplete, which reaches TryEndEvent
                // and publishes the state again.
                _cells[i].State = _state.Cells[i];
                _cells[i].SetInput(!_state.Cells[i]);
            }
        }

        private void TryEndEvent(ICondition completed)
        {
            int index = _cells.FindIndex(x => x == completed);
            // A completion from an object not in _cells gives -1 and is ignored.
            if (index > -1)
            {
                _state.Cells[index] = true;
                OnStateUpdate?.Invoke(_state);
                if (CheckWin())
                {
					OnStageCompleted?.Invoke();
                }
            }
        }
    }
}
