/*
 * Runs a sorting stage in which each piece must be dropped near its own target spot under
 * _winParent. The pieces report drops to HandlePieceDrop. An accepted drop marks the piece Correct
 * in the state array, reparents it, and completes the stage once no entry is Wrong. UpdateState
 * rebuilds the layout from that array, and Skip tweens every unsolved piece to its spot.
 * _isStageActive, set between BeginStage and EndStage, decides whether drops can be accepted at
 * all.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using MG.Base;
using UnityEngine;

namespace MG.Holmesarchive
{
    public class MmgHolmesarchiveStage : AMgStageController<MmgHolmesarchiveStage.State>
    {
        public class State : IMgStageState
        {
            /// <summary>
            /// Holds one Side value per piece, indexed the same way as _pieces.
            /// </summary>
            public int[] Pieces;
        }

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed = () => { };


        [SerializeField] private MmgHolmesarchivePiece[] _pieces;
        [SerializeField] private Transform _winParent;
        /// <summary>
        /// Targets stored in _winParent's local space and matched to _pieces by index. Every lookup
        /// goes through _winParent.TransformPoint.
        /// </summary>
        [SerializeField] private Vector2[] _winCoordinates;
        [SerializeField] private Transform _dragLayer;
        [SerializeField] [Tooltip("Min distance between dropped piece and its win position for success.")] private float _pieceDropDistance = 80f;
        [Header("Sounds")]
        [SerializeField] private AudioClip _startDragAudio;
        [SerializeField] private AudioClip _correctDropAudio;
        [SerializeField] private AudioClip _wrongDropAudio;

        private const float SKIP_DURATION = 1f;
        private bool _isStageActive;

        public Transform DragLayer => _dragLayer;


        /// <summary>
        /// Copies each piece's current local position into the targets. The copied values are only
        /// right if the pieces currently sit under _winParent in their solved layout.
        /// </summary>
        public void WriteWinCoords()
        {
            _winCoordinates = new Vector2[_pieces.Length];
            for (int i = 0; i < _pieces.Length; i++)
                _winCoordinates[i] = _pieces[i].transform.localPosition;
        }

        public override void Init()
        {

            // Needs at least as many targets as pieces, or indexing _winCoordinates throws.
            for (var i = 0; i < _pieces.Length; i++)
                _pieces[i].Init(_winCoordinates[i], this, _startDragAudio);

        }

        public override IMgStageState GetDefaultState() => new State
        {
            Pieces = new int[_pieces.Length],
        };

        public override void UpdateState(State state)
        {
            _state = state;
            // SetParent moves a piece to the end of its new parent's children. Walking backward
            // therefore leaves lower-index pieces later in sibling order.
            for (int i = _state.Pieces.Length - 1; i > -1; i--)
            {
                if (_state.Pieces[i] == (int)Side.Correct)
                {
                    _pieces[i].transform.SetParent(_winParent);
                    _pieces[i].SetPosition(true);
                    _pieces[i].SetRaycast(false);
                }
                else
                {
                    _pieces[i].SetInitialParent();
                    _pieces[i].SetPosition(false);
                    _pieces[i].SetRaycast(true);
                }

                // Scale is reset after every reparent, whichever branch ran.
                _pieces[i].transform.localScale = Vector3.one;
            }
        }

        public override void BeginStage(Action onComplete)
        {
            _isStageActive = true;
            base.BeginStage(onComplete);
        }

        public override void EndStage(Action onComplete)
        {
            _isStageActive = false;
            base.EndStage(onComplete);
        }

        /// <summary>
        /// Restores the default layout and also deactivates the stage, so drops are refused until
        /// BeginStage runs again.
        /// </summary>
        public void GetAndSetDefaultState()
        {
            UpdateState(GetDefaultState() as State);
            _isStageActive = false;
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete = null)
        {
            onComplete?.Invoke();
        }

        public override bool CheckWin()
        {
            // Only Side.Wrong entries block the win, so an empty array wins.
            return !Array.Exists(_state.Pieces, (p) => p == (int)Side.Wrong);
        }

        public override IEnumerator Skip(bool isChained)
        {
            // Unsolved pieces are marked Correct and reported before any animation starts, so the
            // saved state is already final.
            List<int> indexes = new List<int>();
            for (var i = 0; i < _state.Pieces.Length; i++)
                if (_state.Pieces[i] == (int)Side.Wrong)
                {
                    indexes.Add(i);
                    _state.Pieces[i] = (int)Side.Correct;
                }

            OnStateUpdate?.Invoke(_state);
            
            foreach (var pieceIndex in indexes)
            {
                // The piece moves to the drag layer while its world-space tween runs, then lands
                // under _winParent when the tween ends.
                _pieces[pieceIndex].transform.SetParent(_dragLayer);
                _pieces[pieceIndex].transform.DOMove(_winParent.TransformPoint(_winCoordinates[pieceIndex]), SKIP_DURATION)
                    .OnComplete(() =>
                    {
                        _pieces[pieceIndex].transform.SetParent(_winParent);
                    });
            }
            
            // The wait matches the tween length, so the pieces have arrived before the win check.
            yield return new WaitForSeconds(SKIP_DURATION);
            
            if (CheckWin())
                OnStageCompleted?.Invoke();
        }
        /// <summary>
        /// Returns true only for an accepted drop. Unknown pieces, inactive stages and drops that
        /// are too far away play the wrong sound and return false.
        /// </summary>
        public bool HandlePieceDrop(Transform piece)
        {
            int index = Array.FindIndex(_pieces, p => p.transform == piece);
            // Distance is measured between world positions in 2D, and index != -1 is tested first
            // so an unknown piece never indexes the targets. Example: a drop 79 units from its
            // target passes at the default 80, while one at 81 fails.
            if (_isStageActive && index != -1 && Vector2.Distance(piece.position, _winParent.TransformPoint(_winCoordinates[index])) <= _pieceDropDistance)
            {
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(_correctDropAudio);
                _state.Pieces[index] = (int)Side.Correct;
                OnStateUpdate?.Invoke(_state);
                piece.SetParent(_winParent);
                _pieces[index].SetPosition(true);
                if (CheckWin())
                    OnStageCompleted?.Invoke();
                return true;
            }
            else
            {
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(_wrongDropAudio);
                return false;
            }
        }
    }
}
