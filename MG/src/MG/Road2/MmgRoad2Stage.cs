/*
 * Runs the Road2 placement puzzle: a list of drop zones, a list of draggable pieces and one int
 * array that records which piece sits in which zone. Pieces read and change that array through the
 * public helpers here, each write through SetDragObjectOnDropZone is announced through
 * OnStateUpdate, and most writes end with a win check against winState. UpdatePanel keeps the
 * panel slots filled by moving unplaced pieces into any that are empty. Init must run before the
 * pieces are used, because it hands each piece this stage.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using MG.Base;
using UnityEngine;

namespace MG.Road2
{
    public class MmgRoad2Stage : AMgStageController<MmgRoad2Stage.State>
    {
        public class State : IMgStageState
        {
            /// <summary>
            /// Indexed by position in dropZoneRoad2s; each entry is the index in dragObjectRoad2s
            /// of the piece placed there, or -1 when the zone is empty.
            /// </summary>
            public int[] Road2State;
        }

        [SerializeField] private CanvasGroup _canvasGroup;
        /// <summary>
        /// The -1 entries mean every zone starts empty; the array length sets how many zones the
        /// state tracks.
        /// </summary>
        [SerializeField] private int[] startState = new int[] { -1, -1, -1 };
        /// <summary>
        /// Correct piece index for each zone; it must be at least as long as the state array,
        /// because CheckWin and IsDragZoneHaveCorrectObject index it with zone ids.
        /// </summary>
        [SerializeField] private int[] winState = new int[] { 0, 1, 2 };
        [SerializeField] private List<DragObjectRoad2> dragObjectRoad2s;
        [SerializeField] private List<DropZoneRoad2> dropZoneRoad2s;
        /// <summary>
        /// Panel slots are looked up through GetIdForDragZone, so they only count as free when they
        /// also appear in dropZoneRoad2s.
        /// </summary>
        [SerializeField] private List<DropZoneRoad2> panelPositions;


        #region  delegate

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed = () => { };

        #endregion

        public override void BeginStage(Action onComplete)
        {
            base.BeginStage(onComplete);
        }
        /// <summary>
        /// Compares zone by zone and stops at the first mismatch: with winState {0,1,2}, state
        /// {0,1,2} wins and {1,0,2} fails at zone 0.
        /// </summary>
        public override bool CheckWin()
        {
            bool isWin = true;
            for (int i = 0; i < _state.Road2State.Length; i++)
            {
                if (_state.Road2State[i] != winState[i])
                {
                    isWin = false;
                    break;
                }
            }
            return isWin;
        }
        public override void EndStage(Action onComplete)
        {
            // Disables every collider under the canvas group so no piece can be hit once the stage
            // ends.
            var colliders = _canvasGroup.GetComponentsInChildren<Collider2D>();
            foreach (var collider in colliders)
            {
                collider.enabled = false;
            }
            base.EndStage(onComplete);
        }
        public override IMgStageState GetDefaultState()
        {
            // Copies startState element by element, so later moves change the new array and not
            // the serialized one.
            State state = new State();
            state.Road2State = new int[startState.Length];
            for (int i = 0; i < state.Road2State.Length; i++)
            {
                state.Road2State[i] = startState[i];
            }
            return state;
        }
        public override void Init()
        {
            for (int i = 0; i < dragObjectRoad2s.Count; i++)
            {
                dragObjectRoad2s[i].Init(this);
            }
        }
        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            _canvasGroup.DOFade((isVisible ? 1 : 0), 0.5f).OnComplete(() =>
            {
                // Once the fade-out finishes, pieces without a zone are deactivated.
                if (!isVisible)
                {
                    for (int i = 0; i < dragObjectRoad2s.Count; i++)
                    {
                        if (GetDropZoneForDragObject(dragObjectRoad2s[i]) == null)
                        {
                            dragObjectRoad2s[i].gameObject.SetActive(false);
                        }
                    }
                }
                onComplete?.Invoke();
            });
        }
        public override IEnumerator Skip(bool isChained)
        {
            _canvasGroup.DOFade(0, 0.5f);
            yield return new WaitForSeconds(0.5f);

            // Writes the winning layout directly, then activates and redraws every piece so each
            // appears in its correct zone with input off.
            for (int i = 0; i < _state.Road2State.Length; i++)
            {
                _state.Road2State[i] = winState[i];
            }
            OnStateUpdate?.Invoke(_state);

            for (int i = 0; i < dragObjectRoad2s.Count; i++)
            {
                dragObjectRoad2s[i].gameObject.SetActive(true);
                dragObjectRoad2s[i].UpdateState();
            }
            _canvasGroup.DOFade(1, 0.5f);
            yield return new WaitForSeconds(0.5f);
            if (CheckWin())
            {
                OnStageCompleted?.Invoke();
            }
        }
        public override void UpdateState(State state)
        {
            _state = state;
            // UpdatePanel runs right after the state is replaced, so empty panel slots are
            // refilled from the restored state.
            UpdatePanel();
            for (int i = 0; i < dragObjectRoad2s.Count; i++)
            {
                // Only placed pieces are activated here; each piece's own UpdateState deactivates
                // it when it has no zone.
                if (GetDropZoneForDragObject(dragObjectRoad2s[i]) != null)
                    dragObjectRoad2s[i].gameObject.SetActive(true);
                dragObjectRoad2s[i].UpdateState();
            }
        }
        public int GetIdForDragObject(DragObjectRoad2 dragObjectRoad2)
        {
            for (int i = 0; i < dragObjectRoad2s.Count; i++)
            {
                if (dragObjectRoad2s[i] == dragObjectRoad2)
                {
                    return i;
                }
            }
            return -1;
        }
        public int GetIdForDragZone(DropZoneRoad2 dropZoneRoad2)
        {
            for (int i = 0; i < dropZoneRoad2s.Count; i++)
            {
                if (dropZoneRoad2s[i] == dropZoneRoad2)
                {
                    return i;
                }
            }
            return -1;
        }

        public bool IsDragZoneFree(DropZoneRoad2 dropZoneRoad2)
        {
            // The -1 check comes first so an unknown zone returns false instead of indexing the
            // array at -1.
            return GetIdForDragZone(dropZoneRoad2) != -1 && _state.Road2State[GetIdForDragZone(dropZoneRoad2)] == -1;
        }
        public bool IsDragZoneHaveCorrectObject(DropZoneRoad2 dropZoneRoad2)
        {
            var zoneId = GetIdForDragZone(dropZoneRoad2);
            return zoneId != -1 && _state.Road2State[zoneId] == winState[zoneId];
        }
        public void SetDragObjectOnDropZone(DragObjectRoad2 dragObjectRoad2, DropZoneRoad2 dropZoneRoad2, bool isWithoutCheckWin = false)
        {
            // Only the target slot is written; the piece's previous slot is not cleared, so
            // callers must clear or overwrite it themselves.
            _state.Road2State[GetIdForDragZone(dropZoneRoad2)] = GetIdForDragObject(dragObjectRoad2);
            OnStateUpdate?.Invoke(_state);
            if (!isWithoutCheckWin)
            {
                if (CheckWin())
                {
                    OnStageCompleted?.Invoke();
                }
            }
        }
        public void RemoveDragObjectFromCurrentDropZone(DragObjectRoad2 dragObjectRoad2)
        {
            int objectId = GetIdForDragObject(dragObjectRoad2);
            // Clears only the first slot that holds this piece.
            for (int i = 0; i < _state.Road2State.Length; i++)
            {
                if (_state.Road2State[i] == objectId)
                {
                    _state.Road2State[i] = -1;
                    return;
                }
            }
            OnStateUpdate?.Invoke(_state);
        }
        public DropZoneRoad2 GetDropZoneForDragObject(DragObjectRoad2 dragObjectRoad2)
        {
            int dragObject = GetIdForDragObject(dragObjectRoad2);
            // Returns the zone of the first slot holding this piece, or null when no slot holds
            // it.
            for (int i = 0; i < _state.Road2State.Length; i++)
            {
                if (_state.Road2State[i] == dragObject)
                {
                    return dropZoneRoad2s[i];
                }
            }
            return null;
        }
        public DragObjectRoad2 GetDragObjectForDropZone(DropZoneRoad2 dropZoneRoad2)
        {
            int dropZone = GetIdForDragZone(dropZoneRoad2);
            if (dropZone != -1)
            {
                return dragObjectRoad2s[_state.Road2State[dropZone]];
            }
            return null;
        }
        /// <summary>
        /// For each empty panel slot, takes the first piece with no zone and places it there, which
        /// also runs a win check. Example: slots A and B are empty and pieces 2 and 4 are unplaced;
        /// A gets piece 2, then B gets piece 4 because piece 2 now has a zone.
        /// </summary>
        public void UpdatePanel()
        {
            for (int i = 0; i < panelPositions.Count; i++)
            {
                if (IsDragZoneFree(panelPositions[i]))
                {
                    for (int j = 0; j < dragObjectRoad2s.Count; j++)
                    {
                        if (GetDropZoneForDragObject(dragObjectRoad2s[j]) == null)
                        {
                            SetDragObjectOnDropZone(dragObjectRoad2s[j], panelPositions[i], false);
                            dragObjectRoad2s[j].UpdateState();
                            break;
                        }
                    }
                }
            }
        }
    }
}
