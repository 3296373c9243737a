/*
 * Controls a stage whose pieces must all be turned to the correct angle of 0. The default state
 * gives each piece a random start angle of 90, 180 or 270. After each finished rotation,
 * CheckPieceRotation unblocks the piece, optionally locks it once it is correct, copies every
 * piece's info into the state and reports it, and raises completion one rotation duration later
 * when every angle matches. UpdateState writes saved info back into the pieces and sets their z
 * rotation, except while the stage is hidden for a reset. The rotate sound plays on the static
 * rotation-start event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using MG.Base;
using UnityEngine;

namespace DorvaFen.mg_listmatching.Scripts
{
    public class MgListMatchingStage : AMgStageController<MgListMatchingStage.State>
    {
        [SerializeField] private List<MgListMatchingPuzzlePiece> _puzzlePieces;
        [SerializeField] private CanvasGroup _puzzle;
        /// <summary>
        /// When true, a piece that reaches the correct angle stays blocked and can no longer be
        /// turned.
        /// </summary>
        [SerializeField] private bool _isCorrectAnglePieceBlocked;
        [SerializeField] private AudioClip _rotateSound;

        private const float TWEEN_TIME = 0.5f;

        /// <summary>
        /// True while the stage is hidden for a reset, during which UpdateState only stores the
        /// state.
        /// </summary>
        private bool _reset;

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed;

        public override void Init()
        {
            foreach (var p in _puzzlePieces)
                p.OnMouseClick += CheckPieceRotation;
            
            // Static event, so OnDestroy removes the handler again.
            MgListMatchingPuzzlePiece.OnRotationStart += PlayRotateSound;
        }

        public override IMgStageState GetDefaultState()
        {
            var state = new State();
            state.PuzzlePieceInfo = new List<PuzzlePieceInfo>();
            // 0 is left out, so no piece starts at the correct angle.
            var angleValues = new[] {90, 180, 270};
            var random = new System.Random();

            for (int i = 0; i < _puzzlePieces.Count; i++)
            {
                state.PuzzlePieceInfo.Add(new PuzzlePieceInfo
                    {StartAngle = angleValues[random.Next(angleValues.Length)], RotationBlockState = false});
                state.PuzzlePieceInfo[i].CurrentAngle = state.PuzzlePieceInfo[i].StartAngle;
            }

            return state;
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            _reset = true;

            // Showing again resets every piece to its start angle, unblocks it and saves the
            // result before the fade starts.
            if (isVisible)
            {
                _reset = false;
                ReturnToStartAngles();
                SavePuzzlePiecesInfo();
            }

            _puzzle.DOFade(isVisible ? 1 : 0, TWEEN_TIME).OnComplete(() => { onComplete?.Invoke(); });
        }
        
        public override bool CheckWin()
        {
            // Example: angles [0, 0, 90] fail, and the third piece needs three more clicks (180,
            // 270, then 360 stored as 0).
            return _state.PuzzlePieceInfo.All(x => x.CurrentAngle == x.GetCorrectAngle);
        }
        

        public override IEnumerator Skip(bool isChained)
        {
            // Completion is raised only after every piece has reached 0.
            RotateToCorrectAngles(() => OnStageCompleted?.Invoke());
            yield return null;
        }

        public override void UpdateState(State state)
        {
            _state = state;
            
            if (_reset)
                return;

            // Saved entry i applies to piece i.
            for (var i = 0; i < _puzzlePieces.Count; i++)
                SetRotation(_puzzlePieces[i], i);
        }

        private void CheckPieceRotation(MgListMatchingPuzzlePiece piece)
        {
            // Unblocks the piece that just finished turning; a piece that lands on the correct
            // angle is blocked again when _isCorrectAnglePieceBlocked is set.
            piece.GetPuzzlePieceInfo.RotationBlockState = false;
            if (piece.GetPuzzlePieceInfo.CurrentAngle == piece.GetPuzzlePieceInfo.GetCorrectAngle)
            {
                if (_isCorrectAnglePieceBlocked)
                    piece.SetBlockRotationState(true);
                OnStateUpdate?.Invoke(_state);
            }

            SavePuzzlePiecesInfo();

            // Completion is delayed by one rotation duration.
            if (CheckWin())
                DOVirtual.DelayedCall(piece.GetRotationDuration, () => OnStageCompleted?.Invoke());
        }

        private void SavePuzzlePiecesInfo()
        {
            // The state list receives the pieces' own PuzzlePieceInfo objects rather than copies,
            // so later changes to a piece also show up in the state.
            _state.PuzzlePieceInfo.Clear();
            foreach (var p in _puzzlePieces)
                _state.PuzzlePieceInfo.Add(p.GetPuzzlePieceInfo);
            
            OnStateUpdate?.Invoke(_state);
        }

        private void SetRotation(MgListMatchingPuzzlePiece piece, int index)
        {
            piece.GetPuzzlePieceInfo.CurrentAngle = _state.PuzzlePieceInfo[index].CurrentAngle;
            piece.GetPuzzlePieceInfo.StartAngle = _state.PuzzlePieceInfo[index].StartAngle;
            piece.GetPuzzlePieceInfo.RotationBlockState = _state.PuzzlePieceInfo[index].RotationBlockState;
            // Applies the angle directly, with no tween, and keeps the x and y angles.
            var targetPotation = piece.transform.eulerAngles;
            targetPotation.z = piece.GetPuzzlePieceInfo.CurrentAngle;
            piece.transform.eulerAngles = targetPotation;
        }

        private void ReturnToStartAngles()
        {
            foreach (var p in _puzzlePieces)
            {
                p.RotateToStartAngle();
            }
        }

        private void RotateToCorrectAngles(Action onComplete = null)
        {
            // All completion callbacks share this counter. onComplete runs when it reaches the
            // piece count, whether the last piece was already correct or has just finished its
            // tween. With no pieces the callback never runs.
            var rotatedItems = 0;

            foreach (var p in _puzzlePieces)
            {
                if (p.GetPuzzlePieceInfo.CurrentAngle == p.GetPuzzlePieceInfo.GetCorrectAngle)
                {
                    rotatedItems++;
                    if (rotatedItems == _puzzlePieces.Count)
                        onComplete?.Invoke();
                }
                else
                {
                    p.RotateToCorrectAngle(() =>
                    {
                        rotatedItems++;
                        if (rotatedItems == _puzzlePieces.Count)
                            onComplete?.Invoke();
                    });
                }
            }
        }

        private void PlayRotateSound()
        {
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(_rotateSound);
        }

        private void OnDestroy()
        {
            // Removes the static handler so that rotations after this stage is destroyed don't
            // call into it.
            MgListMatchingPuzzlePiece.OnRotationStart -= PlayRotateSound;
        }

        public class State : IMgStageState
        {
            public List<PuzzlePieceInfo> PuzzlePieceInfo = new();
        }
    }
}
