/*
 * Runs a drag-and-drop stage in which each drag object must end up on its own drop zone.
 * State.FightingthedragonState has one entry per drag object, at that object's index in
 * dragObjectFightingthedragons. Each value is the index of its drop zone in
 * dropZoneFightingthedragons, or -1 when the object is not placed. Drag objects and drop zones
 * receive this controller in Init; its public methods answer placement queries, and
 * SetDragObjectOnDropZone writes the state and refreshes the zones involved. The stage is won when
 * every entry equals the matching entry of winState.
 */
using MG.Base;
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MG.Fightingthedragon
{
    public class MmgFightingthedragonStage : AMgStageController<MmgFightingthedragonStage.State>
    {
        /// <summary>
        /// Placement each drag object starts in; the default puts all three off any zone, and its
        /// length sets the length of the state array.
        /// </summary>
        [SerializeField] private int[] startState = { -1, -1, -1 };
        /// <summary>
        /// Target zone index for each drag object, so the default sends object 0 to zone 0, 1 to 1
        /// and 2 to 2. CheckWin indexes it with the state's indices, so it needs at least as many
        /// entries as startState.
        /// </summary>
        [SerializeField] private int[] winState = { 0, 1, 2 };
        [SerializeField] private CanvasGroup _canvasGroup;
        [SerializeField] private CanvasGroup _canvasGroupZone;
        /// <summary>
        /// Read by other code through IsBlockObjectOnCorrectZone; this class does not act on it.
        /// </summary>
        [SerializeField] private bool _isBlockObjectOnCorrectZone;
        [SerializeField] private List<DragObjectFightingthedragon> dragObjectFightingthedragons;
        [SerializeField] private List<DropZoneFightingthedragon> dropZoneFightingthedragons;
        /// <summary>
        /// Set while the completion delay runs, so repeated win checks and Skip do not raise
        /// completion twice.
        /// </summary>
        private bool _isCompleting;

        public bool IsBlockObjectOnCorrectZone => _isBlockObjectOnCorrectZone;

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed = () => { };

        public override void BeginStage(Action onComplete)
        {
            base.BeginStage(onComplete);
        }

        /// <summary>
        /// Stops at the first mismatch: state {0, 2, 1} against winState {0, 1, 2} fails at index
        /// 1.
        /// </summary>
        public override bool CheckWin()
        {
            bool isComplete = true;
            for (int i = 0; i < _state.FightingthedragonState.Length; i++)
            {
                if (_state.FightingthedragonState[i] != winState[i])
                {
                    isComplete = false;
                    break;
                }
            }

            return isComplete;
        }

        /// <summary>
        /// Locks input for one second before raising OnStageCompleted; the flag turns any further
        /// call during that second into a no-op.
        /// </summary>
        public void CheckWinAndComplete()
        {
            if (CheckWin() && !_isCompleting)
            {
                _isCompleting = true;
                LockController.Instance.Lock(this);
                ProgramAnimationsManager.StartTimer(1f, (() =>
                {
                    LockController.Instance.UnLock(this);
                    _isCompleting = false;
                    OnStageCompleted?.Invoke();
                }));
            }
        }

        public override void EndStage(Action onComplete)
        {
            base.EndStage(onComplete);
        }

        /// <summary>
        /// Copies startState element by element, so later changes to the state never alter the
        /// serialized array.
        /// </summary>
        public override IMgStageState GetDefaultState()
        {
            State state = new State();

            state.FightingthedragonState = new int[startState.Length];

            for (int i = 0; i < state.FightingthedragonState.Length; i++)
            {
                state.FightingthedragonState[i] = startState[i];
            }

            return state;
        }
        
        /// <summary>
        /// Passes this controller to every drag object and drop zone; their list indices become the
        /// ids used in the state.
        /// </summary>
        public override void Init()
        {
            for (int i = 0; i < dragObjectFightingthedragons.Count; i++)
            {
                dragObjectFightingthedragons[i].Init(this);
            }
            for (int i = 0; i < dropZoneFightingthedragons.Count; i++)
            {
                dropZoneFightingthedragons[i].Init(this);
            }
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            _canvasGroup.DOFade(isVisible ? 1 : 0, 0.5f).OnComplete((() => { onComplete?.Invoke(); }));
        }

        /// <summary>
        /// Fades out, sets every entry to its winState value, broadcasts, and refreshes all pieces
        /// while they are hidden. It then fades back in and completes, unless a CheckWinAndComplete
        /// delay is already running and will complete the stage itself.
        /// </summary>
        public override IEnumerator Skip(bool isChained)
        {
            _canvasGroup.DOFade(0f, 0.5f);
            yield return new WaitForSeconds(0.5f);
            for (int i = 0; i < _state.FightingthedragonState.Length; i++)
            {
                _state.FightingthedragonState[i] = winState[i];
            }
            OnStateUpdate?.Invoke(_state);
            for (int i = 0; i < dragObjectFightingthedragons.Count; i++)
            {
                dragObjectFightingthedragons[i].UpdateState(false);
            }
            for (int i = 0; i < dropZoneFightingthedragons.Count; i++)
            {
                dropZoneFightingthedragons[i].UpdateState(false);
            }
            _canvasGroup.DOFade(1f, 0.5f);
            yield return new WaitForSeconds(0.5f);
            if (CheckWin() && !_isCompleting)
            {
                OnStageCompleted?.Invoke();
            }
        }

        /// <summary>
        /// Adopts the given state object itself, not a copy, and refreshes every piece from it.
        /// </summary>
        public override void UpdateState(State state)
        {
            _state = state;
            OnStateUpdate?.Invoke(_state);
            for (int i = 0; i < dragObjectFightingthedragons.Count; i++)
            {
                dragObjectFightingthedragons[i].UpdateState(false);
            }
            for (int i = 0; i < dropZoneFightingthedragons.Count; i++)
            {
                dropZoneFightingthedragons[i].UpdateState(false);
            }
        }
        /// <summary>
        /// The id is the object's list index, found by reference comparison; -1 when the object is
        /// not in the list.
        /// </summary>
        public int GetIdForDragObject(DragObjectFightingthedragon dragObjectFightingthedragon)
        {
            for (int i = 0; i < dragObjectFightingthedragons.Count; i++)
            {
                if (dragObjectFightingthedragons[i] == dragObjectFightingthedragon)
                {
                    return i;
                }
            }

            return -1;
        }

        public int GetIdForDropZone(DropZoneFightingthedragon dropZoneFightingthedragon)
        {
            for (int i = 0; i < dropZoneFightingthedragons.Count; i++)
            {
                if (dropZoneFightingthedragons[i] == dropZoneFightingthedragon)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// True when no drag object points at this zone, and also when the zone is not in the list.
        /// With state {2, -1, 0}, zone 1 is free while zone 0 holds object 2.
        /// </summary>
        public bool IsDragZoneFree(DropZoneFightingthedragon dropZoneFightingthedragon)
        {
            int dropZoneId = GetIdForDropZone(dropZoneFightingthedragon);
            int dragObjectOnDropZone = -1;
            if (dropZoneId != -1)
            {
                for (int i = 0; i < _state.FightingthedragonState.Length; i++)
                {
                    if (_state.FightingthedragonState[i] == dropZoneId)
                    {
                        dragObjectOnDropZone = i;
                        break;
                    }
                }
            }

            return dragObjectOnDropZone == -1;
        }

        /// <summary>
        /// Compares the object's current zone with its winState entry; an object not in the list
        /// gives false.
        /// </summary>
        public bool IsDragObjectHaveCorrectDropZone(DragObjectFightingthedragon dragObjectFightingthedragon)
        {
            int dragObjectId = GetIdForDragObject(dragObjectFightingthedragon);

            if (dragObjectId == -1)
                return false;

            return _state.FightingthedragonState[dragObjectId] == winState[dragObjectId];
        }

        /// <summary>
        /// Finds the first drag object placed on this zone and checks that it belongs there. With
        /// winState {0, 1, 2} and state {1, -1, -1}, zone 1 holds object 0, whose target is 0, so
        /// the result is false; an empty zone also gives false.
        /// </summary>
        public bool IsDropZoneHaveCorrectDragObject(DropZoneFightingthedragon dropZoneFightingthedragon)
        {
            int dropZoneId = GetIdForDropZone(dropZoneFightingthedragon);
            int dragObjectOnDropZone = -1;
            if (dropZoneId != -1)
            {
                for (int i = 0; i < _state.FightingthedragonState.Length; i++)
                {
                    if (_state.FightingthedragonState[i] == dropZoneId)
                    {
                        dragObjectOnDropZone = i;
                        break;
                    }
                }
            }

            if (dragObjectOnDropZone == -1)
                return false;

            return _state.FightingthedragonState[dragObjectOnDropZone] == winState[dragObjectOnDropZone];
        }

        /// <summary>
        /// Moves an object onto a zone, or off every zone when the zone is null, since its id is
        /// then -1. The old zone, read before the write, is refreshed; the new zone is refreshed
        /// only when isUpdateNewDropZone is true. Moving object 1 from zone 2 to zone 0 sets entry
        /// 1 to 0 and refreshes zone 2.
        /// </summary>
        public void SetDragObjectOnDropZone(DragObjectFightingthedragon dragObjectFightingthedragon, DropZoneFightingthedragon dropZoneFightingthedragon, bool isUpdateNewDropZone)
        {
            int dragObjectId = GetIdForDragObject(dragObjectFightingthedragon);
            int oldDropZone = _state.FightingthedragonState[dragObjectId];
            int dropZoneId = GetIdForDropZone(dropZoneFightingthedragon);
            if (dragObjectId != -1)
            {
                _state.FightingthedragonState[dragObjectId] = dropZoneId;
                OnStateUpdate?.Invoke(_state);
            }

            if (oldDropZone != -1)
            {
                dropZoneFightingthedragons[oldDropZone].UpdateState(true);
            }
            
            if (dropZoneFightingthedragon != null)
            {
                if (isUpdateNewDropZone)
                {
                    dropZoneFightingthedragon.UpdateState(true);
                }
            }
        }

        /// <summary>
        /// Returns the zone the object sits on, or null when the object is unplaced or not in the
        /// list.
        /// </summary>
        public DropZoneFightingthedragon GetDropZoneForDragObject(DragObjectFightingthedragon dragObjectFightingthedragon)
        {
            int dragObjectId = GetIdForDragObject(dragObjectFightingthedragon);
            if (dragObjectId != -1)
            {
                int dropZoneId = _state.FightingthedragonState[dragObjectId];
                if (dropZoneId != -1)
                {
                    return dropZoneFightingthedragons[dropZoneId];
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first drag object whose entry equals this zone's id, or null when none does.
        /// </summary>
        public DragObjectFightingthedragon GetDragObjectForDropZone(DropZoneFightingthedragon dropZoneFightingthedragon)
        {
            int dropZoneId = GetIdForDropZone(dropZoneFightingthedragon);
            for (int i = 0; i < _state.FightingthedragonState.Length; i++)
            {
                if (_state.FightingthedragonState[i] == dropZoneId)
                {
                    return dragObjectFightingthedragons[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Saved placements: one zone index, or -1, per drag object.
        /// </summary>
        public class State : IMgStageState
        {
            public int[] FightingthedragonState;
        }
        
    }
}
