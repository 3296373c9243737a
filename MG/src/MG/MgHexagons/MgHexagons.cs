/*
 * Runs a hexagon linking puzzle on a grid of cells, where each cell needs a given number of links
 * to neighbouring cells. The state is a flat row-major list of per-cell counts. Dragging a count
 * onto an empty cell rewrites two entries. Every state change rebuilds the board: it
 * re-initialises the cells, clears all links, then greedily links neighbours that both still need
 * links. The stage is won when every cell has exactly its required number of links. Cells are
 * subscribed in Init and unsubscribed on disable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using MG.Base;
using UnityEngine;
using Utilities;

namespace MG.MgHexagons
{
    public class MgHexagons : AMgStageController<MgHexagons.State>
    {
        public class State : IMgStageState
        {
            /// <summary>
            /// One count per grid slot in row-major order, including slots that hold no cell.
            /// </summary>
            public List<int> StageMap;
        }

        [SerializeField]
        private List<int> _startPosition;
        [SerializeField]
        private List<int> _winPosition;
        [SerializeField]
        private List<ConnectionsRelation> _relations;
        /// <summary>
        /// Rows of cells; a null entry is a gap in the grid.
        /// </summary>
        [SerializeField]
        private List<ListWrapper<HexagonElementController>> _map;
        [SerializeField]
        private CanvasGroup _canvasGroup;

        /// <summary>
        /// Neighbour offsets as row and column deltas, chosen by the parity of the cell's row. For
        /// a cell in even row 2, column 3, the even table yields the neighbours (1,2), (0,3),
        /// (1,3), (3,2), (4,3) and (3,3).
        /// </summary>
        private List<int[]> _oddOrder;
        private List<int[]> _evenOrder;

        /// <summary>
        /// Coordinates of the cell being dragged, or -1, -1 when no drag is active.
        /// </summary>
        private int[] _currentDragCoordinates;

        public MgHexagons()
        {
            _startPosition = new List<int>();
            _winPosition = new List<int>();
            _relations = new List<ConnectionsRelation>();
            _map = new List<ListWrapper<HexagonElementController>>();

            _oddOrder = new List<int[]>
            {
                new int[] {-1, 0}, new int[] {-2, 0},
                new int[] {-1, 1}, new int[] {1, 0},
                new int[] {2, 0}, new int[] {1, 1},
            };

            _evenOrder = new List<int[]>
            {
                new int[] {-1, -1}, new int[] {-2, 0},
                new int[] {-1, 0}, new int[] {1, -1},
                new int[] {2, 0}, new int[] {1, 0},
            };

            _currentDragCoordinates = new int[] {-1, -1};
        }

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed = () => { };

        public override void Init()
        {
            int i = 0;
            for (int row = 0; row < _map.Count; row++)
            {
                for (int col = 0; col < _map[row].Count; col++)
                {
                    var cell = _map[row][col];
                    if (cell != null)
                    {
                        cell.StartOfTurn += OnStartOfTurn;
                        cell.EndOfTurn += OnEndOfTurn;
                        cell.IsSubscribed = true;
                        // The counter i advances for null slots too, so _startPosition needs one
                        // entry per slot, not one per cell.
                        cell.Init(_startPosition[i], row, col);
                    }
                    i++;
                }
            }
        }

        public override IMgStageState GetDefaultState()
        {
            return new State { StageMap = new List<int>(_startPosition) };
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete = null)
        {
            _canvasGroup.DOFade(isVisible ? 1 : 0, 0.3f).OnComplete(() => {
                onComplete?.Invoke();
            });
        }

        public override bool CheckWin()
        {
            for (int row = 0; row < _map.Count; row++)
            {
                for (int col = 0; col < _map[row].Count; col++)
                {
                    var cell = _map[row][col];
                    // Empty cells need zero links, so after a reset they pass this check.
                    if (cell && !cell.HasEnoughConnections())
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        public override IEnumerator Skip(bool isChained)
        {
            bool isAnimationPlaying = true;
            // The win layout is applied while the board is faded out. UpdateState does not raise
            // OnStateUpdate here.
            _canvasGroup.DOFade(0, 0.3f).OnComplete(() =>
                {
                    var state = new State { StageMap = new List<int>(_winPosition) };
                    UpdateState(state);
                    _canvasGroup.DOFade(1, 0.3f).OnComplete(() => isAnimationPlaying = false);
                });

            yield return new WaitWhile(() => isAnimationPlaying);

            if (CheckWin())
            {
                OnStageCompleted?.Invoke();
            }
        }

        public override void UpdateState(State state)
        {
            _state = state;
            UpdateConnections();
        }

        private void IterateMapWith(Action<HexagonElementController> method)
        {
            for (int row = 0; row < _map.Count; row++)
            {
                for (int col = 0; col < _map[row].Count; col++)
                {
                    HexagonElementController cell = _map[row][col];
                    if (cell != null)
                    {
                        method.Invoke(cell);
                    }
                }
            }
        }

        private void OnStartOfTurn(int row, int column)
        {
            _currentDragCoordinates[0] = row;
            _currentDragCoordinates[1] = column;
        }

        private void OnEndOfTurn(int row, int column, int connections)
        {
            // Matching coordinates mean the drop found no empty cell, so the state is left alone.
            if (_currentDragCoordinates[0] != row || _currentDragCoordinates[1] != column)
            {
                // The index is row times the first row's length plus column, which equals the Init
                // order only while all rows have the same length. For example, with width 4,
                // dragging a count of 3 from (1,2) onto (2,0) sets entry 8 to 3 and entry 6 to 0.
                _state.StageMap[row * _map[0].Count + column] = connections;
                _state.StageMap[_currentDragCoordinates[0] * _map[0].Count + _currentDragCoordinates[1]] = 0;
                
                OnStateUpdate?.Invoke(_state);
            }

            _currentDragCoordinates[0] = -1;
            _currentDragCoordinates[1] = -1;
            UpdateConnections();
            if (CheckWin())
            {
                OnStageCompleted?.Invoke();
            }
        }

        private void UpdateConnections()
        {
            int i = 0;
            for (int row = 0; row < _map.Count; row++)
            {
                for (int col = 0; col < _map[row].Count; col++)
                {
                    // Re-initialising applies the state's counts and the grid coordinates to the
                    // cells before any linking.
                    if (_map[row][col] != null)
                    {
                        _map[row][col].Init(_state.StageMap[i], row, col);
                    }
                    i++;
                }
            }

            // All cells are reset before any are linked, because linking also writes to the
            // neighbour; interleaving the two would erase links made earlier.
            IterateMapWith(ResetCells);
            IterateMapWith(AddConnection);
        }

        private void HideCells(HexagonElementController target)
        {
            target.TransitionTo(false);
        }

        private void ShowCells(HexagonElementController target)
        {
            target.TransitionTo(true);
        }

        private void ResetCells(HexagonElementController target)
        {
            target.Reset();
        }

        private void Unsubscribe(HexagonElementController target)
        {
            // IsSubscribed keeps a cell from being unsubscribed twice.
            if (target.IsSubscribed)
            {
                target.StartOfTurn -= OnStartOfTurn;
                target.EndOfTurn -= OnEndOfTurn;
                target.IsSubscribed = false;
            }
        }

        private void AddConnection(HexagonElementController target)
        {
            var isEven = target.Row % 2 == 0;
            var order = isEven ? _evenOrder : _oddOrder;
            // Linking is greedy in table order. A neighbour is taken whenever both sides still
            // lack links, so an earlier direction can use up a cell's count before a later one is
            // tried.
            foreach (var direction in order)
            {
                if (ExistCheck(target, direction))
                {
                    var connectTarget = _map[target.Row + direction[0]][target.Column + direction[1]];

                    if (connectTarget && target && !target.HasEnoughConnections() &&
                        connectTarget && !connectTarget.HasEnoughConnections())
                    {
                        // The relation for this offset and parity gives the connector slot on this
                        // cell (Index) and the matching slot on the neighbour (Revers).
                        var relation = _relations.Find(x => x.Connection[0] == direction[0] && x.Connection[1] == direction[1] && x.IsEven == isEven);
                        target.AddConnection(relation.Index);
                        connectTarget.AddConnection(relation.Revers);
                    }
                }
            }

            // Still-open slots are shown so the player sees how many links are missing.
            if (!target.HasEnoughConnections())
            {
                target.ShowRemainingConnections();
            }
        }

        private bool ExistCheck(HexagonElementController target, int[] direction)
        {
            int row = target.Row + direction[0];
            int col = target.Column + direction[1];
            // Bounds are checked against the target row's own length, so rows of different lengths
            // are handled.
            if (row < 0 || col < 0 || _map.Count <= row || _map[row].Count <= col)
            {
                return false;
            }
            return true;
        }

        private void OnDisable()
        {
            IterateMapWith(Unsubscribe);
        }
    }
}
