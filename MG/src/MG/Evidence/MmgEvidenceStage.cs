/*
 * Runs one evidence-matching stage, won when each zone holds the object winState names for it.
 * State.EvidenceState has one entry per zone holding the index of the object placed there, or -1
 * when free, using positions in dragObjectEvidences and dropZoneEvidences. Drag objects call
 * RemoveDragObjectFromCurrentDropZone on press and SetDragObjectOnDropZone on a drop, then read
 * placement back through the query methods. UpdateState, Skip and LoadInLastState replace or fill
 * the state, then refresh every object and zone.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using MG.Base;

namespace MG.Evidence
{
    public class MmgEvidenceStage : AMgStageController<MmgEvidenceStage.State>
    {
        /// <summary>
        /// Read by DragObjectEvidence.UpdateState: sit beside the zone under its parent, or become
        /// the zone's child at its origin.
        /// </summary>
        public enum ObjectDropType
        {
            AttachToParentOfDropZone,
            AttachToDropZone,
        }

        public class State : IMgStageState
        {
            public int[] EvidenceState;
        }
        
        [SerializeField]
        private CanvasGroup _canvasGroup;
        [SerializeField]
        private CanvasGroup _canvasGroupZone;
        
        [SerializeField]
        private List<DragObjectEvidence> dragObjectEvidences;
        [SerializeField]
        private List<DropZoneEvidence> dropZoneEvidences;
        [SerializeField]
        private ObjectDropType _dragObjectDropType;

        /// <summary>
        /// Per-zone starting contents; the default leaves three zones free.
        /// </summary>
        [SerializeField]
        private int[] startState = new int[] { -1, -1, -1 };

        /// <summary>
        /// Per-zone expected object index: by default zone 0 wants object 0, zone 1 object 1, zone
        /// 2 object 2.
        /// </summary>
        [SerializeField]
        private int[] winState = new int[] { 0, 1, 2 };
        [SerializeField]
        private GameObject _progressBarObject;

        public ObjectDropType DragObjectDropType => _dragObjectDropType;
        
        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed = () => { };

        public override void BeginStage(Action onComplete)
        {
            base.BeginStage(onComplete);
        }


        /// <summary>
        /// Compares entry by entry over the state's length and stops at the first mismatch; with
        /// winState {0,1,2}, a state {0,2,-1} fails at zone 1.
        /// </summary>
        public override bool CheckWin()
        {
            bool result = true;

            for (int i = 0; i < _state.EvidenceState.Length; i++)
            {
                if (_state.EvidenceState[i] != winState[i])
                {
                    result = false;
                    break;
                }
            }

            return result;
        }
        public override void EndStage(Action onComplete)
        {
            base.EndStage(onComplete);
        }

        public override IMgStageState GetDefaultState()
        {
            State defaultState = new State();
            // Copies startState so later in-place writes to the state leave the serialized array
            // intact for the next reset.
            defaultState.EvidenceState = new int[startState.Length];
            for (int i = 0; i < defaultState.EvidenceState.Length; i++)
            {
                defaultState.EvidenceState[i] = startState[i];
            }

            return defaultState;
        }

        public override void Init()
        {
            for (int i = 0; i < dragObjectEvidences.Count; i++)
            {
                dragObjectEvidences[i].Init(this);
            }

            for (int i = 0; i < dropZoneEvidences.Count; i++)
            {
                dropZoneEvidences[i].Init(this);
            }
        }

        /// <summary>
        /// Fades the whole stage in or out over half a second and calls onComplete when the tween
        /// ends.
        /// </summary>
        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            _canvasGroup.DOFade(isVisible ? 1f : 0f, 0.5f).OnComplete(() =>
            {
                onComplete?.Invoke();
            });
        }

        /// <summary>
        /// Fades out, writes winState into each entry while hidden, raises OnStateUpdate, refreshes
        /// objects then zones, fades back in, and only then checks the win.
        /// </summary>
        public override IEnumerator Skip(bool isChained)
        {
            _canvasGroup.DOFade(0f, 0.5f);
            yield return new WaitForSeconds(0.5f);
            
            for (int i = 0; i < _state.EvidenceState.Length; i++)
            {
                _state.EvidenceState[i] = winState[i];
            }
            OnStateUpdate?.Invoke(_state);
            for (int i = 0; i < dragObjectEvidences.Count; i++)
            {
                dragObjectEvidences[i].UpdateState();
            }
            for (int i = 0; i < dropZoneEvidences.Count; i++)
            {
                dropZoneEvidences[i].UpdateState();
            }

            _canvasGroup.DOFade(1f, 0.5f);
            yield return new WaitForSeconds(0.5f);
            if (CheckWin())
            {
                OnStageCompleted?.Invoke();
            }  
        }
        

        /// <summary>
        /// Objects are refreshed first, each also refreshing the zone it occupies; the second pass
        /// updates every zone, free ones included.
        /// </summary>
        public override void UpdateState(State state)
        {
            _state = state;
            OnStateUpdate?.Invoke(_state);
            for (int i = 0; i < dragObjectEvidences.Count; i++)
            {
                dragObjectEvidences[i].UpdateState();
            }

            for (int i = 0; i < dropZoneEvidences.Count; i++)
            {
                dropZoneEvidences[i].UpdateState();
            }
        }

        public int GetIdForDragObject(DragObjectEvidence dragObjectEvidence)
        {
            for (int i = 0; i < dragObjectEvidences.Count; i++)
            {
                if (dragObjectEvidences[i] == dragObjectEvidence)
                {
                    return i;
                }
            }

            return -1;
        }

        public int GetIdForDragZone(DropZoneEvidence dropZoneEvidence)
        {
            for (int i = 0; i < dropZoneEvidences.Count; i++)
            {
                if (dropZoneEvidences[i] == dropZoneEvidence)
                {
                    return i;
                }
            }

            return -1;
        }

        public bool IsDragZoneFree(DropZoneEvidence dropZoneEvidence)
        {
            int id = GetIdForDragZone(dropZoneEvidence);
            // False for a zone not in the list as well as for any occupied zone.
            return id != -1 && _state.EvidenceState[id] == -1;
        }

        public bool IsDragZoneHaveCorrectObject(DropZoneEvidence dropZoneEvidence)
        {
            int id = GetIdForDragZone(dropZoneEvidence);
            return id != -1 && _state.EvidenceState[id] == winState[id];
        }

        public void SetDragObjectOnDropZone(DragObjectEvidence dragObjectEvidence, DropZoneEvidence dropZoneEvidence)
        {
            // Leaves the object's earlier zone untouched; DragObjectEvidence clears it on press
            // through RemoveDragObjectFromCurrentDropZone before this runs.
            _state.EvidenceState[GetIdForDragZone(dropZoneEvidence)] = GetIdForDragObject(dragObjectEvidence);
            dropZoneEvidence.UpdateState();
            OnStateUpdate?.Invoke(_state);
            
            if (CheckWin())
            {
                OnStageCompleted?.Invoke();
            }
        }

        public void RemoveDragObjectFromCurrentDropZone(DragObjectEvidence dragObjectEvidence)
        {
            int idObject = GetIdForDragObject(dragObjectEvidence);
            // Frees only the first zone holding the object; OnStateUpdate is raised even when no
            // zone held it.
            for (int i = 0; i < _state.EvidenceState.Length; i++)
            {
                if (_state.EvidenceState[i] == idObject)
                {
                    _state.EvidenceState[i] = -1;
                    dropZoneEvidences[i].UpdateState();
                    break;
                }
            }
            OnStateUpdate?.Invoke(_state);
        }

        public DropZoneEvidence GetDropZoneForDragObject(DragObjectEvidence dragObjectEvidence)
        {
            int idObject = GetIdForDragObject(dragObjectEvidence);
            for (int i = 0; i < _state.EvidenceState.Length; i++)
            {
                if (_state.EvidenceState[i] == idObject)
                {
                    return dropZoneEvidences[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Builds a fresh solved state from winState and redraws objects and zones without raising
        /// OnStateUpdate or OnStageCompleted; MmgEvidenceManager calls it for stages before the
        /// current one.
        /// </summary>
        public void LoadInLastState()
        {
            if (_progressBarObject != null)
            {
                _progressBarObject.SetActive(true);
            }
            _state = new State();
            _state.EvidenceState = new int[winState.Length];
            for (int i = 0; i < winState.Length; i++)
            {
                _state.EvidenceState[i] = winState[i];
            }

            for (int i = 0; i < dragObjectEvidences.Count; i++)
            {
                dragObjectEvidences[i].UpdateState();
            }

            for (int i = 0; i < dropZoneEvidences.Count; i++)
            {
                dropZoneEvidences[i].UpdateState();
            }
        }
    }
}
