/*
 * Runs a placement puzzle. When a drop zone accepts a piece, the piece is parented into that zone
 * and the zone's entry in the state becomes true. The stage is won when every entry is true. State
 * changes are published through OnStateUpdate and applied back by marking each drop zone complete.
 * The whole stage fades in and out through one CanvasGroup.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using MG.Base;
using System;
using System.Collections;
using System.Linq;
using Utilities;

namespace MG.SnatchyNote
{
    public class MmgSnatchyNotesStage : AMgStageController<MmgSnatchyNotesStage.State>
    {
        [SerializeField] internal List<DragObjectPuzzleMG> PuzzlePieces;
        
        [SerializeField] internal List<DropZonePuzzleMG> PuzzleSlots;
        [SerializeField] internal CanvasGroup canvasGroup;

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed;

        public override void Init()
        {
            // Init must run before pieces can report completion to this stage.
            foreach (var item in PuzzlePieces)
            {
                item.Init();
                item.OnPuzzlePieceComplete += OnPuzzlePieceComplete;
            }
        }
        
        private void OnPuzzlePieceComplete(DragObjectPuzzleMG obj, DropZonePuzzleMG zone)
        {
            // Disables both components and snaps the piece to the zone's centre at unit scale.
            obj.enabled = false;
            zone.enabled = false;
            obj.transform.SetParent(zone.transform);
            obj.transform.localScale = new Vector3(1f, 1f, 1f);
            obj.transform.localPosition = Vector3.zero;
            
            // The zone's index in PuzzleSlots selects the state entry, so every zone that can
            // accept a piece must be in that list.
            _state.completionPuzzleSLots[PuzzleSlots.IndexOf(zone)] = true;
            
            OnStateUpdate?.Invoke(_state);
            
            if (CheckWin())
            {
                OnStageCompleted?.Invoke();
            }
        }
        
        public override IMgStageState GetDefaultState()
        {
            // One false entry per drop zone.
            return new State()
            {
                completionPuzzleSLots = new bool[PuzzleSlots.Count],
            };
        }

        public override void BeginStage(Action onComplete)
        {
            // Input is enabled before the fade starts, and base.BeginStage runs only after the 0.5
            // s fade-in finishes.
            canvasGroup.blocksRaycasts = true;
            canvasGroup.DOFade(1, 0.5f).OnComplete(() => base.BeginStage(onComplete));
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            canvasGroup.DOFade(isVisible ? 1 : 0, 0.5f).OnComplete(() =>
            {
                onComplete?.Invoke();
            });
        }

        public override void EndStage(Action onComplete)
        {
            // Input is blocked at once, and base.EndStage waits for the 1 s fade-out.
            canvasGroup.blocksRaycasts = false;
            canvasGroup.DOFade(0, 1f).OnComplete(() => base.EndStage(onComplete));
        }

        public override bool CheckWin()
        {
            // With no slots, All returns true.
            return _state.completionPuzzleSLots.All(x => x);
        }

        public override IEnumerator Skip(bool isChained)
        {
            // Marks every zone complete without moving any piece into it.
            foreach (var slot in PuzzleSlots)
            {
                slot.IsComplete = true;
                _state.completionPuzzleSLots[PuzzleSlots.IndexOf(slot)] = true;
            }

            yield return new WaitForSeconds(0.5f);
            OnStateUpdate?.Invoke(_state);
            UpdateState(_state);

            if (CheckWin())
            {
                OnStageCompleted?.Invoke();
            }
        }

        public override void UpdateState(State state)
        {
            _state = state;

            // The loop runs to the length of the state array, so that array must not be longer
            // than PuzzleSlots.
            for (int i = 0; i < state.completionPuzzleSLots.Length; i++)
            {
                PuzzleSlots[i].IsComplete = state.completionPuzzleSLots[i];
            }
        }

        public class State : IMgStageState
        {
            public bool[] completionPuzzleSLots;
        }
    }
}
