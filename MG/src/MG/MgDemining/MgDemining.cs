/*
 * Runs a puzzle stage where pieces are dragged between holders grouped under listeners, and the
 * stage is won once every listener reports that its holders sum to its target. The stage state is
 * a flat list of holder values, read and written in the same listener-then-holder order, plus the
 * value of the piece being dragged. A player move flows from a piece click into StartDrag, then
 * CheckStopDrag on release, then holder changes that reach Check, which rewrites and publishes the
 * state. UpdateState goes the other way and rebuilds piece placement from a state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using MG.Base;
using UnityEngine;

namespace MG.MgDemining
{
    [RequireComponent(typeof(CanvasGroup))]
    public class MgDemining : AMgStageController<MgDemining.State>
    {
        public class State : IMgStageState
        {
            public List<int> StageMap;
            /// <summary>
            /// Value of the piece being dragged; 0 means nothing is dragged.
            /// </summary>
            public int Drag;
        }

        public override event Action OnStageCompleted;
        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageFailed = () => { };

        [SerializeField] private List<int> _winPosition = new List<int>();
        [SerializeField] private List<Listener> _listeners = new List<Listener>();
        [SerializeField] private CanvasGroup _canvasGroup;
        [SerializeField] private Transform _dragLayer;

        private Coroutine _dragCoroutine;
        private Piece _dragObject;
        private List<Piece> _pieces = new List<Piece>();
        private List<int> _startPosition = new List<int>();

        /// <summary>
        /// Builds the start map and the piece list from the holders as set up in the scene, so it
        /// must run before GetDefaultState and UpdateState.
        /// </summary>
        public override void Init()
        {
            foreach (var item in _listeners)
            {
                item.Init();
                item.OnValueChanged += Check;

                foreach (var holder in item.Holders)
                {
                    // Values already seen are skipped, so two holders with the same value add one
                    // entry and the map can be shorter than the holder count, which is why both
                    // readers guard their index.
                    if (!_startPosition.Contains(holder.Value))
                    {
                        _startPosition.Add(holder.Value);
                    }

                    if (holder.ContainedPiece != null)
                    {
                        _pieces.Add(holder.ContainedPiece);
                        holder.ContainedPiece.OnClick += DragListener;
                    }
                }

                item.UpdateValues();
            }
        }

        public override IMgStageState GetDefaultState()
        {
            // Copies the start list so that Check's writes into StageMap leave it unchanged.
            return new State
            {
                StageMap = new List<int>(_startPosition),
                Drag = 0
            };
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete = null)
        {
            _canvasGroup.DOFade(isVisible ? 1 : 0, 0.3f)
                .OnComplete(() => { onComplete?.Invoke(); });
        }

        public override bool CheckWin()
        {
            foreach (var item in _listeners)
            {
                if (!item.IsCorrectValue)
                {
                    return false;
                }
            }

            return true;
        }

        public override IEnumerator Skip(bool isChained)
        {
            // Waits a frame, then fades out, swaps in the winning map with no drag, publishes and
            // applies it, and fades back in.
            yield return null;
            _canvasGroup.DOFade(0, 0.3f).OnComplete(() =>
            {
                _state.StageMap = _winPosition;
                _state.Drag = 0;
                OnStateUpdate?.Invoke(_state);
                UpdateState(_state);
                _canvasGroup.DOFade(1, 0.3f);
            });
        }

        /// <summary>
        /// An active drag is stopped first so the held piece is not still following the pointer
        /// while the map is applied.
        /// </summary>
        public override void UpdateState(State state)
        {
            if (_dragObject != null)
            {
                StopDrag();
                _dragObject = null;
            }

            _state = state;
            var i = 0;
            // Holder number i pairs with StageMap[i]; each entry is matched to the piece with that
            // value, which is reparented to the holder and centred on it. Holders past the end of
            // the map are left untouched.
            foreach (var item in _listeners)
            {
                foreach (var holder in item.Holders)
                {
                    if (i < _state.StageMap.Count)
                    {
                        var piece = _pieces.Find(x => x.Value == _state.StageMap[i]);
                        if (piece != null)
                        {
                            holder.ContainedPiece = piece;
                            piece.transform.SetParent(holder.transform);
                            piece.Parent = holder.transform;
                            piece.transform.localPosition = Vector3.zero;
                        }

                        i++;
                    }
                }

                item.UpdateValues();
            }

            // A nonzero Drag puts that piece back under the pointer.
            if (_state.Drag != 0)
            {
                var piece = _pieces.Find(x => x.Value == _state.Drag);
                if (piece != null)
                {
                    StartDrag(piece);
                }
            }

            // On a win every piece stops taking raycasts, so nothing can be moved after
            // completion.
            if (CheckWin())
            {
                foreach (var item in _pieces)
                {
                    item.SetInteractible(false);
                }

                OnStageCompleted?.Invoke();
            }
        }

        private void DragListener(Piece dragObject)
        {
            StartDrag(dragObject);
        }

        /// <summary>
        /// Only one piece drags at a time. memorizeParent is false when a drop hands back another
        /// piece to carry, so that piece neither re-records its parent nor empties its holder.
        /// </summary>
        private void StartDrag(Piece dragObject, bool memorizeParent = true)
        {
            if (_dragObject == null && dragObject != null)
            {
                _dragObject = dragObject;
                _dragObject.OnStartDrag(memorizeParent);
                _dragObject.transform.SetParent(_dragLayer);
                foreach (var item in _listeners)
                {
                    foreach (var holder in item.Holders)
                    {
                        if (holder.ContainedPiece == dragObject)
                        {
                            holder.ContainedPiece = null;
                        }
                    }
                }

                _dragCoroutine = StartCoroutine(DragDropHelpMethods.DragCoroutine(UpdateObjectPosition, CheckStopDrag,
                    DRAGTYPE.DEFAULT));
            }
        }

        /// <summary>
        /// Skipped while paused. Over interface elements the piece is hidden and the system cursor
        /// shown, otherwise the reverse, and the piece follows the pointer.
        /// </summary>
        private void UpdateObjectPosition(DRAGTYPE dragType)
        {
            if (TimeManager.Pause)
            {
                return;
            }

            var isOverInterface = CursorManager.Instance.IsOverInterface;
            if (isOverInterface && _dragObject.gameObject.activeSelf)
            {
                _dragObject.gameObject.SetActive(false);
            }
            else if (!isOverInterface && !_dragObject.gameObject.activeSelf)
            {
                _dragObject.gameObject.SetActive(true);
            }

            Cursor.visible = isOverInterface;

            _dragObject.transform.position = DragDropHelpMethods.GetPointerPosition();
        }

        private void CheckStopDrag(DRAGTYPE dragType)
        {
            // The reference is kept because StopDrag and the null assignment clear the field, yet
            // CheckBehavior still has to drop this piece; any piece it returns is carried next.
            var tempObject = _dragObject;
            StopDrag();
            _dragObject = null;
            var tempPiece = tempObject.CheckBehavior();
            if (tempPiece != null)
            {
                StartDrag(tempPiece, false);
            }
        }

        private void StopDrag()
        {
            if (_dragCoroutine != null)
            {
                StopCoroutine(_dragCoroutine);
                _dragCoroutine = null;
                Cursor.visible = true;
            }
        }

        /// <summary>
        /// Called through each listener's OnValueChanged; writes holder values back in the order
        /// UpdateState reads them, so a published state rebuilds the same layout.
        /// </summary>
        private void Check()
        {
            var i = 0;

            foreach (var item in _listeners)
            {
                foreach (var holder in item.Holders)
                {
                    if (i < _state.StageMap.Count)
                    {
                        _state.StageMap[i] = holder.Value;
                        i++;
                    }
                }
            }

            _state.Drag = _dragObject == null ? 0 : _dragObject.Value;
            OnStateUpdate?.Invoke(_state);
            if (CheckWin())
            {
                foreach (var item in _pieces)
                {
                    item.SetInteractible(false);
                }

                OnStageCompleted?.Invoke();
            }
        }
    }
}
