/*
 * Runs a rotate-and-drop puzzle that reassembles a dog: each BoneDependency pairs a draggable
 * piece with a bone image and a drop zone, and entry i of the state's PuzzlePieceInfo list belongs
 * to entry i of _boneDependencies. UpdateState applies saved angles and placements, first running
 * a timed intro if the state says it hasn't played. Arrow buttons turn every active piece by 60
 * degrees, and a drop over the piece's own zone fades its bone in and counts it. The stage
 * completes when that count equals the number of dependencies, and Skip reaches the same end
 * automatically.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using MG.Base;
using Spine;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using Random = System.Random;

namespace DorvaFen.mg_dogassembling.Scripts
{
    public class MgDogAssemblingStage : AMgStageController<MgDogAssemblingStage.State>
    {
        [SerializeField] private CanvasGroup _puzzleGroup;
        [SerializeField] private CanvasGroup _dog;
        [SerializeField] private Image _collar;
        [SerializeField] private BoneDependency[] _boneDependencies;
        [SerializeField] private Button _leftButton;
        [SerializeField] private Button _rightButton;
        [SerializeField] private SkeletonAnimation _main;
        [SerializeField] private string _startAnim;
        [SerializeField] private AudioClip _arrowClickSound;
        [SerializeField] private AudioClip _pieceClickSound;
        [SerializeField] private AudioClip _piecePlacedSound;

        /// <summary>
        /// Looked up by name from the skeleton data in UpdateState; only its Duration is used, as
        /// the delay before the pieces appear.
        /// </summary>
        private Spine.Animation _startAnimation;
        
        private const float TWEEN_TIME_LONG = 0.5f;
        private const float TWEEN_TIME_SHORT = 0.2f;
        private const int ROTATION_ANGLE = 60;
        
        /// <summary>
        /// Kept on the component across state swaps; SetVisibleForReset copies it into the current
        /// state so the intro flag stays set once the intro has run here.
        /// </summary>
        private bool _isStartAnimationPlayed;
        /// <summary>
        /// True while a reset is hiding or showing the stage; UpdateState then only stores the
        /// state and skips all layout.
        /// </summary>
        private bool _reset;

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed;
        
        /// <summary>
        /// Both arrows play the click sound and then rotate every active piece by ROTATION_ANGLE,
        /// in opposite directions.
        /// </summary>
        public override void Init()
        {
            _leftButton.onClick.AddListener(() =>
            {
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(_arrowClickSound, false, 1f, 1f);
                RotateAllParts(-ROTATION_ANGLE);
            });
            
            _rightButton.onClick.AddListener(() =>
            {
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(_arrowClickSound, false, 1f, 1f);
                RotateAllParts(ROTATION_ANGLE);
            });
        }

        public override IMgStageState GetDefaultState()
        {
            var state = new State();
            
            state.PuzzlePieceInfo = new List<PuzzlePieceInfo>();
            
            // Zero is left out, so every piece starts turned by 60, 120, 180, 240 or 300 degrees,
            // each picked independently; three dependencies give three random entries.
            var angles = new[] { ROTATION_ANGLE, 120, 180, 240, 300 };

            for (var i = 0; i < _boneDependencies.Length; i++)
            {
                state.PuzzlePieceInfo.Add(new PuzzlePieceInfo { CurrentAngle = angles[new Random().Next(angles.Length)] });
            }

            return state;
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            _reset = true;
            _state.IsStartAnimationPlayed =  _isStartAnimationPlayed;
            
            _dog.DOFade(isVisible ? 1 : 0, TWEEN_TIME_LONG);
            
            // Showing re-applies the stored angles and placements to each piece, then activates it
            // and makes its image opaque with a zero-length fade.
            if (isVisible)
            {
                for (var i = 0; i < _boneDependencies.Length; i++)
                {
                    SetPuzzlePiece(_boneDependencies[i].PuzzlePiece, i);
                    
                    _boneDependencies[i].PuzzlePiece.gameObject.SetActive(true);
                    _boneDependencies[i].PuzzlePiece.GetImage.DOFade(1, 0);
                }
                
                // Cleared only on the showing path, so UpdateState stays inert for as long as the
                // stage is hidden.
                _reset = false;
            }
            else
            {
                // Hiding clears the board at once: bones become transparent and pieces return to
                // start with zero duration.
                foreach (var item in _boneDependencies)
                {
                    item.Bone.DOFade(0, 0);
                    item.PuzzlePiece.ReturnToStart(0);
                }
            }
            
            // onComplete fires when the puzzle group's fade ends; the dog fade runs in parallel
            // for the same duration.
            _puzzleGroup.DOFade(isVisible ? 1 : 0, TWEEN_TIME_LONG).OnComplete(() => onComplete?.Invoke());
        }

        public override void EndStage(Action onComplete)
        {
            _collar.DOFade(0, TWEEN_TIME_SHORT);
            
            base.EndStage(onComplete);
        }

        public override bool CheckWin()
        {
            // CorrectChoicesCount grows by one per successful drop and is set to the full count by
            // Skip; with five dependencies the stage is won on the fifth placement.
            return _state.CorrectChoicesCount == _boneDependencies.Length;
        }

        public override IEnumerator Skip(bool isChained)
        {
            // Rotation finishes before the move starts, so pieces reach their bones already
            // turned; the count is then forced to the total and the pieces' info is saved before
            // completion is raised.
            RotateToCorrectAngles(() => MoveToCorrectPart(() =>
                {
                    _state.CorrectChoicesCount = _boneDependencies.Length;
                    SavePuzzlePiecesInfo();
                    
                    OnStateUpdate?.Invoke(_state);
                    OnStageCompleted?.Invoke();
                }));

            // The coroutine ends after one frame; the tweens finish and raise completion on their
            // own.
            yield return null;
        }

        public override void UpdateState(State state)
        {
            _state = state;

            if (_reset)
            {
                return;
            }

            // Without a skeleton the intro is skipped and the board is laid out immediately.
            if (!_state.IsStartAnimationPlayed)
            {
                if (_main == null)
                {
                    _state.IsStartAnimationPlayed = true;
                    _isStartAnimationPlayed = true;
                    
                    for (var i = 0; i < _boneDependencies.Length; i++)
                    {
                        SetPuzzlePiece(_boneDependencies[i].PuzzlePiece, i);
                    }
                    
                    _puzzleGroup.gameObject.SetActive(true);
                    
                    return;
                }
                
                // Input stays locked until the delayed call below, which waits the intro
                // animation's length before revealing the pieces and unlocking.
                LockController.Instance.Lock(this);
                _main.gameObject.SetActive(true);
                _startAnimation = _main.Skeleton.Data.FindAnimation(_startAnim);
                
                foreach (var item in _boneDependencies)
                {
                    // Bones fade out so the board starts empty; SetPuzzlePiece later restores only
                    // the placed ones.
                    item.Bone.DOFade(0, TWEEN_TIME_LONG);
                }
                
                DOVirtual.DelayedCall(_startAnimation.Duration, () =>
                {
                    for (var i = 0; i < _boneDependencies.Length; i++)
                    {
                        SetPuzzlePiece(_boneDependencies[i].PuzzlePiece, i);
                    }
                    
                    _main.gameObject.SetActive(false);
                    _puzzleGroup.gameObject.SetActive(true);
                    
                    _state.IsStartAnimationPlayed = true;
                    _isStartAnimationPlayed = true;
                    
                    // The updated intro flag is reported here; the branch without a skeleton sets
                    // it without raising OnStateUpdate.
                    OnStateUpdate?.Invoke(_state);
                    
                    LockController.Instance.UnLock(this);
                }, true);
            }
            else
            {
                for (var i = 0; i < _boneDependencies.Length; i++)
                {
                    SetPuzzlePiece(_boneDependencies[i].PuzzlePiece, i);
                }
                
                _puzzleGroup.gameObject.SetActive(true);
            }
        }

        private void SetPuzzlePiece(MgDogAssemblingPuzzlePiece piece, int index)
        {
            // Placed pieces are hidden and their bone is shown at once; unplaced ones get the
            // stored angle and, on the first call, the drag handlers.
            piece.GetPuzzlePieceInfo.IsPlaced = _state.PuzzlePieceInfo[index].IsPlaced;
            
            if (piece.GetPuzzlePieceInfo.IsPlaced)
            {
                piece.gameObject.SetActive(false);
                Array.Find(_boneDependencies, x => x.PuzzlePiece == piece).Bone.DOFade(1, 0);
            }
            else
            {
                SetRotation(piece, index);
                
                // The null check keeps repeated UpdateState or reset calls from subscribing the
                // same handlers again.
                if (piece.OnDragStart == null)
                {
                    // Dragging disables the arrow buttons; CheckPiecePlacement turns them back on
                    // when the drag ends.
                    piece.OnDragStart += () => SetButtonsState(false);
                    piece.OnDragEnd += CheckPiecePlacement;
                } 
            }
        }

        private void SetRotation(MgDogAssemblingPuzzlePiece piece, int index)
        {
            piece.GetPuzzlePieceInfo.CurrentAngle = _state.PuzzlePieceInfo[index].CurrentAngle;

            // Only z is replaced, so the piece keeps its other euler angles.
            var angles = piece.transform.eulerAngles;
            angles.z = piece.GetPuzzlePieceInfo.CurrentAngle;
            piece.transform.eulerAngles = angles;
        }
        
        private void RotateAllParts(int zAngle)
        {
            foreach (var item in _boneDependencies)
            {
                // Deactivated pieces, such as placed ones, are left unrotated.
                if (item.PuzzlePiece.isActiveAndEnabled)
                {
                    // The target is not wrapped (300 + 60 turns to 360); the piece stores it as 0.
                    item.PuzzlePiece.Rotate(item.PuzzlePiece.GetPuzzlePieceInfo.CurrentAngle + zAngle, TWEEN_TIME_LONG);
                }
            }
            
            // Saving waits the same TWEEN_TIME_LONG as the rotation tweens and ignores time scale.
            DOVirtual.DelayedCall(TWEEN_TIME_LONG, SavePuzzlePiecesInfo, true);
        }
        
        private void CheckPiecePlacement(MgDogAssemblingPuzzlePiece piece)
        {
            // A match needs the dependency that owns this piece and a zone that currently reports
            // the pointer above it; dropping on another piece's zone counts as a miss.
            var currentBoneDependency = Array.Find(_boneDependencies, x => x.PuzzlePiece == piece && x.Zone.IsAboveZone);
            SetButtonsState(true);
            
            if (currentBoneDependency == null)
            {
                piece.ReturnToStart(TWEEN_TIME_LONG);
            }
            else
            {
                // Input stays locked until the bone's fade-in completes; the piece fades out over
                // the same time and is then deactivated.
                LockController.Instance.Lock(this);
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(_piecePlacedSound, false, 1f, 1f);
                
                piece.GetImage.DOFade(0, TWEEN_TIME_SHORT).OnComplete(() => { piece.gameObject.SetActive(false); });
                currentBoneDependency.Bone.DOFade(1, TWEEN_TIME_SHORT)
                    .OnComplete(() => { LockController.Instance.UnLock(this); });
                
                // Placement is saved before counting, so the state raised by CountCorrectChoices
                // already marks this piece placed.
                SavePuzzlePieceState(piece);
                CountCorrectChoices();
            }
        }
        
        private void CountCorrectChoices()
        {
            // Each successful drop adds one, and the updated state is reported before the win
            // check can raise completion.
            _state.CorrectChoicesCount += 1;
            OnStateUpdate?.Invoke(_state);

            if (CheckWin())
            {
                OnStageCompleted?.Invoke();
            }
        }
        
        private void SavePuzzlePiecesInfo()
        {
            // The list is rebuilt in _boneDependencies order from the pieces' own info objects, so
            // index i keeps matching dependency i for SetPuzzlePiece.
            _state.PuzzlePieceInfo.Clear();
            foreach (var item in _boneDependencies)
            {
                _state.PuzzlePieceInfo.Add(item.PuzzlePiece.GetPuzzlePieceInfo);
            }
            
            OnStateUpdate?.Invoke(_state);
        }
        
        private void SavePuzzlePieceState(MgDogAssemblingPuzzlePiece piece)
        {
            // The index in _boneDependencies is also the index in the state's list; the piece's
            // info and that entry are both marked placed.
            var index = Array.FindIndex(_boneDependencies, x => x.PuzzlePiece == piece);
            piece.GetPuzzlePieceInfo.IsPlaced = true;
            _state.PuzzlePieceInfo[index].IsPlaced = true;
            
            OnStateUpdate?.Invoke(_state);
        }

        private void RotateToCorrectAngles(Action onComplete = null)
        {
            // Counts finished pieces, with inactive ones counted up front. With four dependencies
            // and one inactive, the counter starts at one, and the third rotation callback brings
            // it to four and calls onComplete.
            var completedRotation = 0;
            
            foreach (var item in _boneDependencies)
            {
                if (!item.PuzzlePiece.isActiveAndEnabled)
                {
                    completedRotation++;
                }
                else
                {
                    item.PuzzlePiece.RotateToCorrectAngle(TWEEN_TIME_LONG, () =>
                        {
                            completedRotation++;

                            if (completedRotation == _boneDependencies.Length)
                            {
                                onComplete ?.Invoke();
                            }
                        });
                }
            }
        }

        private void MoveToCorrectPart(Action onComplete = null)
        {
            var completedMovement = 0;

            LockController.Instance.Lock(this);
            
            foreach (var item in _boneDependencies)
            {
                // Already placed pieces count as done without moving; the rest tween to their
                // bone's world position, then hide and reveal the bone instantly.
                if (item.PuzzlePiece.GetPuzzlePieceInfo.IsPlaced)
                {
                    completedMovement++;
                    continue;
                }
                
                item.PuzzlePiece.transform.DOMove(item.Bone.transform.position, TWEEN_TIME_LONG).OnComplete(() =>
                {
                    item.PuzzlePiece.gameObject.SetActive(false);
                    item.Bone.DOFade(1, 0);
                    
                    completedMovement++;
                    item.PuzzlePiece.GetPuzzlePieceInfo.IsPlaced = true;

                    // onComplete runs from the last move to finish, before that move's unlock.
                    if (completedMovement == _boneDependencies.Length)
                    {
                        onComplete?.Invoke();
                    }
                    
                    LockController.Instance.UnLock(this);
                });
            }
        }

        private void SetButtonsState(bool state)
        {
            // The piece click sound plays on every call, both when a drag starts and when it ends.
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(_pieceClickSound, false, 1f, 1f);
            
            _leftButton.enabled = state;
            _rightButton.enabled = state;
        }

        /// <summary>
        /// Saved stage progress: whether the intro has run, how many pieces are placed, and each
        /// dependency's angle and placement in _boneDependencies order.
        /// </summary>
        public class State : IMgStageState
        {
            public bool IsStartAnimationPlayed { get; set; }
            public int CorrectChoicesCount { get; set; }
            public List<PuzzlePieceInfo> PuzzlePieceInfo { get; set; }
        }
    }
}
