/*
 * Runs the gas-trap stage. The player drops shaped pieces onto a grid to clear its filled cells.
 * State.Map[column][row] is true for each cell still holding a tile; a drop is accepted only if
 * every destroying cell of the piece lies over a true cell, and then those cells become false and
 * their tiles fade out. The stage is won when no true cell remains. It fails when no piece fits
 * anywhere, and a piece dropped outside the board returns to its start position. While one piece
 * is dragged, the others stop receiving raycasts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using MG.Base;
using UnityEngine;
using UnityEngine.UI;

namespace MG.Gastrap
{
    public class MgGastrapStage : AMgStageController<MgGastrapStage.State>
    {
        public class State : IMgStageState
        {
            /// <summary>
            /// Map[column][row]: true while that board cell still has a visible tile to clear.
            /// </summary>
            public List<List<bool>> Map;
        }
        
        [SerializeField] 
        private MgGastrapBoard _board;
        [SerializeField]
        private List<MgGastrapDragObject> _dragables;
        [SerializeField]
        private List<ActionStep> _failSteps;
        
        private List<MgGastrapTile> _tiles;
        [SerializeField]
        private AudioClip _startDragDotAudio;
        [SerializeField]
        private AudioClip _dropDotAudio;
        
        private const float TWEEN_DURATION = 0.3f;
        
        private CanvasGroup _canvasGroup;
        
        /// <summary>
        /// Built by GetDefaultState and handed to the state as the same list object.
        /// </summary>
        private List<List<bool>> _defaultMap;
        /// <summary>
        /// Start positions, stored at the same index as the matching entry in _dragables.
        /// </summary>
        private List<Vector3> _startPositions;
        
        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed;

        /// <summary>
        /// Caches the board's tile list and each piece's start position, then subscribes to the
        /// drag events; EndStage removes these subscriptions.
        /// </summary>
        public override void Init()
        {
            _canvasGroup = GetComponent<CanvasGroup>();
            _tiles = _board.Tiles;
            _startPositions = new List<Vector3>();
            foreach (var draggable in _dragables)
            {
                _startPositions.Add(draggable.transform.position);
                draggable.OnStartDrag += OnStartDrag;
                draggable.OnDrop += OnDrop;
            }
        }
        
        /// <summary>
        /// Makes a columns-by-rows all-false map, then sets true the cell named by each tile's X
        /// and Y, so the map covers exactly the tiles that exist.
        /// </summary>
        public override IMgStageState GetDefaultState()
        {
            _defaultMap = new List<List<bool>>();
            for (var i = 0; i < _board.ColumnsCount; i++)
            {
                _defaultMap.Add(new List<bool>());
                for (var j = 0; j < _board.RowsCount; j++)
                {
                    _defaultMap[i].Add(false);
                }
            }
            foreach (var tile in _board.Tiles)
            {
                _defaultMap[tile.X][tile.Y] = true;
            }
            return new State{Map = _defaultMap};
        }

        /// <summary>
        /// Shows each tile opaque white if its cell is still filled, otherwise fully transparent.
        /// </summary>
        public override void UpdateState(State state)
        {
            _state = state;
            foreach (var tile in _tiles)
            {
                if (state.Map[tile.X][tile.Y])
                {
                    tile.GetComponent<Image>().color = new Color(1, 1, 1, 1);
                    continue;
                }
                
                tile.GetComponent<Image>().color = new Color(0, 0, 0, 0);
            }
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            _canvasGroup.DOFade(isVisible ? 1 : 0, TWEEN_DURATION)
                .OnComplete(()=> onComplete?.Invoke());
        }

        /// <summary>
        /// The lock is held until the fade finishes, and only after that does the base EndStage
        /// run.
        /// </summary>
        public override void EndStage(Action onComplete)
        {
            LockController.Instance.Lock(this);
            foreach (var draggable  in _dragables)
            {
                draggable.OnStartDrag -= OnStartDrag;
                draggable.OnDrop -= OnDrop;
            }
            _canvasGroup.DOFade(0, TWEEN_DURATION).OnComplete(() =>
            {
                LockController.Instance.UnLock(this);
                base.EndStage(onComplete);
            });
        }

        /// <summary>
        /// Won when no column list contains true; an empty map also counts as a win.
        /// </summary>
        public override bool CheckWin()
        {
            for (var i = 0; i < _state.Map.Count; i++)
            {
                if (_state.Map[i].Contains(true))
                {
                   return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Clears every cell, publishes the state, waits one tween length, then completes; with
        /// every cell false, CheckWin always succeeds here.
        /// </summary>
        public override IEnumerator Skip(bool isChained)
        {
            for (var i = 0; i < _state.Map.Count; i++)
            {
                for (var j = 0; j < _state.Map[i].Count; j++)
                {
                    _state.Map[i][j] = false;
                }
            }
            OnStateUpdate?.Invoke(_state);
            yield return new WaitForSeconds(TWEEN_DURATION);
            
            if (CheckWin())
            {
                EnableDragables(false);
                OnStageCompleted?.Invoke();
            }
        }

        /// <summary>
        /// Disables raycasts on every other piece so that nothing else can be picked up mid-drag,
        /// then makes the dragged piece follow the pointer.
        /// </summary>
        public void OnStartDrag(MgGastrapDragObject dragged)
        {
            if (_startDragDotAudio)
            {
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(_startDragDotAudio);
            }
            EnableDragables(false, dragged);
            StartCoroutine(Drag(dragged));
        }

        /// <summary>
        /// Moves the piece to the pointer once per frame until IsDragging turns false.
        /// </summary>
        private IEnumerator Drag(MgGastrapDragObject dragged)
        {
            while (dragged.IsDragging)
            {
                dragged.transform.position = DragDropHelpMethods.GetPointerPosition();
                yield return null;
            }
        }
        
        /// <summary>
        /// Converts the piece's pivot to a board cell. If the whole piece fits on the board, it
        /// tries to clear cells and then checks for a win and for failure; otherwise it sends the
        /// piece back.
        /// </summary>
        public void OnDrop(MgGastrapDragObject dragged)
        {
            var indexes = GetIndexesOfDraggable(dragged);
            // The origin must leave room for the piece. For example, on a 5-column board a
            // 2-column piece may start at columns 0 through 3.
            if (0 <= indexes[0] && indexes[0] <= _board.ColumnsCount - dragged.ColumnsCount
                && 0 <= indexes[1] && indexes[1] <= _board.RowsCount - dragged.RowsCount)
            {
                var background = dragged.GetComponent<Image>();

                // Green blink for an accepted drop and red blink for a rejected one; a rejected
                // drop changes no cells.
                if (IsZoneAvaliableToDrop(dragged, indexes[0], indexes[1]))
                {
                    BlinkWithColor(background, new Color(0, 1, 0, 0.5f));
                    for (var i = 0; i < dragged.ColumnsCount; i++)
                    {
                        for (var j = 0; j < dragged.RowsCount; j++)
                        {
                            // Only destroying cells are cleared, each at the origin plus its
                            // offset within the piece.
                            if (dragged.DestroyingTiles[i][j])
                            {
                                var mapIds = new[] { indexes[0] + i, indexes[1] + j };
                                _state.Map[mapIds[0]][mapIds[1]] = false;
                                var tile = _tiles.Find(x => x.X == mapIds[0] && x.Y == mapIds[1]);
                                
                                if (tile != null)
                                {
                                    tile.GetComponent<Image>().DOFade(0, TWEEN_DURATION);
                                }
                                
                            }
                        }
                    }
                }
                else
                {
                    BlinkWithColor(background, new Color(1, 0, 0, 0.5f));
                }
                dragged.StartStopDrag();
                OnStateUpdate?.Invoke(_state);
                
                // The win check runs before the fail check, because a cleared board also leaves no
                // place where a piece fits.
                if (CheckWin())
                {
                    OnStageCompleted?.Invoke();
                    EnableDragables(false);
                    dragged.IsDragging = false;
                    return;
                }

                // Failure means no piece fits at any position; the fail steps run first, and only
                // after they finish is OnStageFailed raised and the piece returned.
                if (CheckFail())
                {
                    Executor.Execute(_failSteps, gameObject, () =>
                    {
                        OnStageFailed?.Invoke();
                        dragged.IsDragging = false;
                        StartCoroutine(MoveDraggableToStart(dragged));
                    });
                }
            }
            else // if dragged is outside of range
            {
                // The piece was released with part of it off the board, so it goes straight back
                // to its start.
                StartCoroutine(MoveDraggableToStart(dragged));
            }
        }

        /// <summary>
        /// Re-enables all pieces and holds the lock while the piece slides home at 500 units per
        /// second, then snaps it onto the exact spot.
        /// </summary>
        private IEnumerator MoveDraggableToStart(MgGastrapDragObject draggable)
        {
            EnableDragables(true);
            LockController.Instance.Lock(this);
            // Casting to Vector2 drops z, so after the move the piece's z is 0.
            var destination = (Vector2)_startPositions[_dragables.IndexOf(draggable)];
            while (!DragDropHelpMethods.AreVectorsEqual(draggable.transform.position, destination))
            {
                draggable.transform.position = Vector2.MoveTowards(draggable.transform.position, destination, 500f * Time.deltaTime);
                yield return null;
            }
            draggable.transform.position = destination;
            LockController.Instance.UnLock(this);
        }

        /// <summary>
        /// When current is given, that piece keeps its raycast setting; with null, all pieces
        /// change.
        /// </summary>
        private void EnableDragables(bool toEnable, MgGastrapDragObject current = null)
        {
            foreach (var draggable in _dragables)
            {
                if (current == null || draggable != current)
                {
                    draggable.GetComponent<Image>().raycastTarget = toEnable;
                }
            }
        }

        /// <summary>
        /// Returns [column, row] of the piece's pivot on the board. Rows grow downward, so y is
        /// measured from the board pivot down. For example, with offset 100, a dx of 210 gives 2.1,
        /// which rounds to column 2, and a drop of 95 below gives 0.95, which rounds to row 1.
        /// </summary>
        private List<int> GetIndexesOfDraggable(MgGastrapDragObject draggable)
        {
            var indexes = new List<int>();
            var offsetX = draggable.Pivot.position.x;
            var offsetY = draggable.Pivot.position.y;
            var boardPosX = (offsetX - _board.Pivot.position.x) / _board.Offset;
            var boardPosY = (_board.Pivot.position.y - offsetY) / _board.Offset;
            indexes.Add(Mathf.RoundToInt(boardPosX));
            indexes.Add(Mathf.RoundToInt(boardPosY));

            return indexes;
        }

        /// <summary>
        /// Tries every piece at every origin that keeps it on the map; a single fit is enough to
        /// rule out failure.
        /// </summary>
        private bool CheckFail()
        {
            for (var i = 0; i < _dragables.Count; i++)
            {
                // The upper bound keeps the piece in range. For example, with 5 columns and a
                // 2-wide piece, z runs from 0 to 3.
                for (var z = 0; z <= _state.Map.Count - _dragables[i].ColumnsCount; z++)
                {
                    for (var j = 0; j <= _state.Map[z].Count - _dragables[i].RowsCount; j++)
                    {
                        if (IsZoneAvaliableToDrop(_dragables[i], z, j))
                        {
                            return false;
                        }
                    }
                }
            }
            
            return true;
        }

        /// <summary>
        /// True when each destroying cell of the piece sits on a still-filled map cell. The caller
        /// must keep id1 and id2 within range so that id1 + i and id2 + j stay inside the map.
        /// </summary>
        private bool IsZoneAvaliableToDrop(MgGastrapDragObject draggable, int id1, int id2)
        {
            var result = true;

            for (var i = 0; i < draggable.ColumnsCount; i++)
            {
                for (var j = 0; j < draggable.RowsCount; j++)
                {
                    // break only leaves the row loop, but once result is false it can never become
                    // true again.
                    if (draggable.DestroyingTiles[i][j] && !_state.Map[id1 + i][id2 + j])
                    {
                        result = false;
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Tweens to the given color, then back to opaque white, for 0.6 seconds in total.
        /// </summary>
        private void BlinkWithColor(Image image, Color color)
        {
            image.DOColor(color, TWEEN_DURATION).OnComplete(() =>
            {
                image.DOColor(new Color(1, 1, 1, 1), TWEEN_DURATION);
            });
        }
    }
}
