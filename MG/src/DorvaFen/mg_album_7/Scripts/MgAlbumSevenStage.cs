/*
 * Stage controller for the rotation puzzle. Init subscribes to each piece's click and rotation-end
 * events. The State list holds the pieces' own PuzzlePieceInfo objects rather than copies.
 * UpdateState copies saved angles and block flags onto the pieces, snaps their transforms, then
 * calls Init on each piece to refresh cursor and marker. After every rotation, CheckPieceRotation
 * unblocks the piece, locks it if it is at its correct angle, saves the state, and raises
 * OnStageCompleted once every piece is correct.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using MG.Base;
using UnityEngine;
using Utilities;

namespace DorvaFen.mg_album_7.Scripts
{
    public class MgAlbumSevenStage : AMgStageController<MgAlbumSevenStage.State>
    {
        [SerializeField] private List<MgAlbumSevenPuzzlePiece> _puzzlePieces;
        [SerializeField] private CanvasGroup _puzzle;
        [SerializeField] private AudioClip _clickSound;

        private const float TWEEN_TIME = 0.5f;

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed;

        public override void Init()
        {
            foreach (var piece in _puzzlePieces)
            {
                piece.OnMouseClick += PlayClickSound;
                piece.OnRotationEnd += CheckPieceRotation;
            }
        }

        public override IMgStageState GetDefaultState()
        {
            // Entries added below are references to the pieces' info objects, so resetting angle
            // and flag in the same loop also resets what the returned state holds.
            State state = new State
            {
                PuzzlePieceInfo = new List<PuzzlePieceInfo>()
            };

            foreach (var puzzlePiece in _puzzlePieces)
            {
                state.PuzzlePieceInfo.Add(puzzlePiece.GetPuzzlePieceInfo);
                puzzlePiece.GetPuzzlePieceInfo.CurrentAngle = puzzlePiece.GetPuzzlePieceInfo.GetStartAngle;
                puzzlePiece.GetPuzzlePieceInfo.RotationBlockState = false;
            }

            return state;
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            _puzzle.DOFade(isVisible ? 1f : 0f, TWEEN_TIME).OnComplete(() =>
            {
                onComplete?.Invoke();
            });
        }

        /// <summary>
        /// A win means no piece's stored angle differs from its correct angle; an empty piece list
        /// counts as a win.
        /// </summary>
        public override bool CheckWin() => !_puzzlePieces.Exists(x =>
            x.GetPuzzlePieceInfo.CurrentAngle != x.GetPuzzlePieceInfo.GetCorrectAngle);

        /// <summary>
        /// The rotations finish asynchronously, and each one goes through CheckPieceRotation, so
        /// the win path runs once every piece has reached angle 0.
        /// </summary>
        public override IEnumerator Skip(bool isChained)
        {
            RotateToCorrectAngles();
            yield return null;
        }

        public override void UpdateState(State state)
        {
            _state = state;
            
            // Entries are matched by index: state entry i belongs to piece i, so the state list
            // needs at least as many entries as there are pieces.
            for (int i = 0; i < _puzzlePieces.Count; i++)
            {
                SetRotation(_puzzlePieces[i], i);
                // Runs after SetRotation so cursor and marker reflect the flag that was just
                // restored.
                _puzzlePieces[i].Init();
            }
        }

        private void CheckPieceRotation(MgAlbumSevenPuzzlePiece piece)
        {
            // Clears the busy flag that Rotate set. A piece at the correct angle gets it set again
            // just below, which keeps solved pieces from being clicked.
            piece.GetPuzzlePieceInfo.RotationBlockState = false;

            if (piece.GetPuzzlePieceInfo.CurrentAngle == piece.GetPuzzlePieceInfo.GetCorrectAngle)
            {
                piece.SetBlockRotationState(true);
            }

            SavePuzzlePiecesInfo();

            if (CheckWin())
            {
                // Waits one rotation duration (0.5 s) before completing the stage.
                DOVirtual.DelayedCall(piece.GetRotationDuration, () =>
                {
                    OnStageCompleted?.Invoke();
                });
            }
        }

        private void SavePuzzlePiecesInfo()
        {
            // Rebuilt from the pieces each time, so the list order always matches _puzzlePieces
            // for the index matching in SetRotation.
            _state.PuzzlePieceInfo.Clear();

            foreach (var puzzlePiece in _puzzlePieces)
            {
                _state.PuzzlePieceInfo.Add(puzzlePiece.GetPuzzlePieceInfo);
            }

            OnStateUpdate?.Invoke(_state);
        }

        private void SetRotation(MgAlbumSevenPuzzlePiece piece, int index)
        {
            piece.GetPuzzlePieceInfo.CurrentAngle = _state.PuzzlePieceInfo[index].CurrentAngle;
            piece.GetPuzzlePieceInfo.RotationBlockState = _state.PuzzlePieceInfo[index].RotationBlockState;
            // Only z is overwritten; the existing x and y rotation are kept.
            var angles = piece.transform.eulerAngles;
            angles.z = piece.GetPuzzlePieceInfo.CurrentAngle;
            piece.transform.eulerAngles = angles;
        }

        private void RotateToCorrectAngles()
        {
            foreach (var piece in _puzzlePieces)
            {
                piece.RotateToCorrectAngle();
            }
        }

        private void PlayClickSound()
        {
            AudioSystem.Instance.PlayEffectSound(_clickSound);
        }

        /// <summary>
        /// Removes the handlers that Init added, so destroyed stages are not called back by pieces
        /// that outlive them.
        /// </summary>
        private void OnDestroy()
        {
            foreach (var piece in _puzzlePieces)
            {
                piece.OnMouseClick -= PlayClickSound;
                piece.OnRotationEnd -= CheckPieceRotation;
            }
        }

        public class State : IMgStageState
        {
            public List<PuzzlePieceInfo> PuzzlePieceInfo { get; set; }
        }
    }
}
