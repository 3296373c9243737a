/*
 * Controls one chess piece in a move-the-piece puzzle: a click raises OnSelect, and a move hops
 * the piece to a target cell and reports through OnMove whether that cell was the correct one.
 * _move is a list of lines of reachable cells, and each line is highlighted from its start up to
 * its first occupied cell. Occupancy lives in each cell's IsEmpty flag, which the piece updates on
 * its start cell and on the correct cell. Init must run first, since it caches the collider, start
 * position and sorting order used later.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using Utilities;

namespace MG.Chessburglaryplan
{
    public class ChessFigurine : MonoBehaviour, IPointerClickHandler
    {
        public event Action<ChessFigurine> OnSelect;
        public event Action<bool> OnMove;
        
        [SerializeField] private SpriteRenderer _sprite;
        [SerializeField] private SpriteRenderer _shadow;
        [SerializeField] private List<ListWrapper<Cell>> _move;
        [SerializeField] private Cell _startCell;
        [SerializeField] private Cell _rightMove;
        [SerializeField] private List<ActionStep> _onRightMove;
        
        private Collider2D _collider;
        private Vector3 _starPosition;
        private int _startSortingOrder;
        
        [SerializeField] private AudioClip _clickSound;
        [SerializeField] private AudioClip _moveSound;
        
        public void Init()
        {
            _collider = GetComponent<Collider2D>();
            _starPosition = new Vector3(transform.position.x, transform.position.y, transform.position.z);
            _startSortingOrder = _sprite.sortingOrder;

            foreach (var level in _move)
            {
                for (var i = 0; i < level.Count; i++)
                {
                    level[i].Init();
                }
            }

            if (_startCell != null)
            {
                _startCell.IsEmpty = false;
            }
          
        }

        public void SetInput(bool state)
        {
            _collider.enabled = state;
        }
        
        
        public void SetVisible(bool state, Action onComplete = null)
        {
            _shadow.DOFade(state ? 1 : 0, 0.5f);
            _sprite.DOFade(state ? 1 : 0, 0.5f).OnComplete(() => onComplete?.Invoke());
        }

        public void SetVisiblePossibleMoves(bool state, Action onComplete = null)
        {
            LockController.Instance.Lock(this);
            
            // Position of the blocking cell: in the last line, scanning backwards, whose first
            // occupied cell is not at index 0, that occupied cell.
            var maxLayerIndex = -1;
            var maxCellIndex = -1;
            var hasEmptyCell = false;
            var hasFilledCell = false;
            var hasCompletionCell = false;

            foreach (var maxLayer in _move)
            {
                if (maxLayer[0].IsEmpty)
                {
                    hasEmptyCell = true;
                    break;
                }
            }

            for (var j = _move.Count - 1; j > -1; j--)
            {
                for (var i = 0; i < _move[j].Count; i++)
                {
                    // A line blocked at its first cell counts as filled but records nothing, so
                    // the scan goes on to the previous line.
                    if (!_move[j][i].IsEmpty && i == 0)
                    {
                        hasFilledCell = true;
                        break;
                    }
                    if (!_move[j][i].IsEmpty)
                    {
                        hasFilledCell = true;
                        maxLayerIndex = j;
                        maxCellIndex = i;
                        break;
                    }
                }

                if (maxLayerIndex > -1 && maxCellIndex > -1)
                {
                    break;
                }
            }

            // With no blocking cell recorded, the last cell of the last line becomes the reference
            // for the completion check.
            if (maxLayerIndex == -1 && maxCellIndex == -1 && hasEmptyCell)
            {
                maxLayerIndex = _move.Count - 1;
                maxCellIndex = _move[maxLayerIndex].Count - 1;
            }
            
            
            // Example: lines A = [a0, a1, a2] with a2 occupied and B = [b0, b1] empty give a
            // reference at A index 2; a0 and a1 are shown, a1 carrying the callback since its next
            // index is 2, and b0 and b1 are shown without it.
            for (var j = 0; j < _move.Count; j++)
            {
                for (var i = 0; i < _move[j].Count; i++)
                {
                    // Cells after the first occupied one in a line are left untouched.
                    if (!_move[j][i].IsEmpty)
                    {
                        break;
                    }

                    // Picks the single cell whose ShowAdd callback unlocks the piece and calls
                    // onComplete. When none of these conditions match, onComplete runs at the end.
                    if ((j == maxLayerIndex && i + 1== maxCellIndex) && hasFilledCell 
                        || (j + 1== maxLayerIndex && maxCellIndex == 0) && hasFilledCell
                        || (j == maxLayerIndex && i == maxCellIndex && !hasFilledCell))
                    {
                        hasCompletionCell = true;
                        _move[j][i].ShowAdd(state, () =>
                        {
                            LockController.Instance.UnLock(this);
                            onComplete?.Invoke();
                        });
                    }
                    else
                    {
                        _move[j][i].ShowAdd(state);
                    }
                }
            }

            // Without a callback cell nothing else would release the lock or call onComplete, so
            // both happen here at once.
            if (!hasCompletionCell)
            {
                LockController.Instance.UnLock(this);
                onComplete?.Invoke();
            }
        }

        /// <summary>
        /// Places the piece on the correct cell without animation: frees the start cell, clears
        /// highlights, draws the piece above that cell's Add, marks the cell occupied, runs the
        /// right-move steps and turns input off.
        /// </summary>
        public void SetWinPosition()
        {
            if (_startCell != null)
            {
                _startCell.IsEmpty = true;
            }
           
            SetVisiblePossibleMoves(false);

            transform.position = _rightMove.transform.position;
            _sprite.sortingOrder = _rightMove.Add.sortingOrder + 1;
            _rightMove.IsEmpty = false;

            Executor.Execute(_onRightMove);

            SetInput(false);
        }

        /// <summary>
        /// Undoes SetWinPosition: occupies the start cell again, frees the correct cell, restores
        /// the cached position and sorting order and turns input back on.
        /// </summary>
        public void SetStartPosition()
        {
            if (_startCell != null)
            {
                _startCell.IsEmpty = false;
            }
            
            SetVisiblePossibleMoves(false);

            transform.position = _starPosition;
            _sprite.sortingOrder = _startSortingOrder;
            _rightMove.IsEmpty = true;

            SetInput(true);
        }
        
        public void MakeAMove(Transform position, Cell target)
        {
            foreach (var level in _move)
            {
                // Targets outside every line of _move are ignored.
                if (level.Contains(target))
                {
                    Move(position, target);
                    break;
                }
            }
        }

        private void Move(Transform position, Cell target, Action onComplete = null)
        {
            if (_startCell != null)
            {
                _startCell.IsEmpty = true;
            }
  
            SetInput(false);

            // Path: up 100 units from the current position, across to 100 units above the target,
            // then down onto it.
            var point = transform.position + new Vector3(0, 100, 0);
            var pointTwo = position.position + new Vector3(0, 100, 0);
            var pointThree = position.position;

            StaticInstance<AudioSystem>.Instance.PlayEffectSound(_moveSound);
            
            // SetVisiblePossibleMoves releases its lock before calling back, so the lock is taken
            // again here for the hop.
            SetVisiblePossibleMoves(false, () =>
            {
                LockController.Instance.Lock(this);
                _shadow.DOFade(0, 0.2f);

                transform.DOMove(point, 0.2f, true).OnComplete(() =>
                {
                    // Raised before the sideways leg only when the piece would draw below the
                    // target's Add; on landing it is set one above in every case.
                    if (_sprite.sortingOrder < target.Add.sortingOrder)
                    {
                        _sprite.sortingOrder = target.Add.sortingOrder + 1;
                    }
          
                    transform.DOMove(pointTwo, 0.5f, true).OnComplete(() =>
                    {
                        _sprite.sortingOrder = target.Add.sortingOrder + 1;
                        _shadow.DOFade(1, 0.2f);
                        transform.DOMove(pointThree, 0.2f, true).OnComplete(() =>
                        {
                            if (target == _rightMove)
                            {
                                _rightMove.IsEmpty = false;
                            }
                            else
                            {
                                // A wrong target ends the move here, with input still off and the
                                // piece left on that cell.
                                OnMove?.Invoke(false);
                                LockController.Instance.UnLock(this);
                                onComplete?.Invoke();
                                return;
                            }

                            // _onRightMove runs only after a correct move.
                            // OnMove reports whether the move was correct.
                            Executor.Execute(_onRightMove, onComplete: () =>
                            {
                                OnMove?.Invoke(target == _rightMove);
                                LockController.Instance.UnLock(this);
                                onComplete?.Invoke();
                            });
                        });
                    });
                });
            });
        }

        public void Skip(Action onComplete)
        {
            // OnSelect is raised first, as a click would do, before the piece moves straight to
            // the correct cell.
            OnSelect?.Invoke(this);
            // On skip the right-move steps run once, inside Move.
            Move(_rightMove.transform, _rightMove, onComplete);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // Clicks arrive only while the collider is enabled, which SetInput controls.
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(_clickSound);
            
            OnSelect?.Invoke(this);
        }
    }
}
