/*
 * Runs the corners puzzle: chips slide one cell at a time, and the stage is won when each 2x2
 * corner block holds four chips of one type. Init computes cell centers from the board corners and
 * initializes the chips, and the state maps each chip id to a [column, row] cell. Clicking a chip
 * selects it, and GetAvailableMoves fills _directions and shows arrows. An arrow click moves the
 * chip to the matching _directions entry under the LockController lock. AfterMovement then reports
 * the state, refreshes the arrows, unlocks and checks for a win.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using MG.Base;
namespace MG.Corners
{
    public class MmgCornersStage : AMgStageController<MmgCornersStage.State>
    {
        public class State : IMgStageState
        {
            /// <summary>
            /// Indexed by chip id; each entry is a [column, row] pair into both the scheme and
            /// _coordinates.
            /// </summary>
            public int[][] Positions;
        }

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed = () => { };

        [SerializeField] private MmgCornersChip[] _chips;
        [SerializeField] private MmgCornersScheme _board;

        /// <summary>
        /// Local center of each cell, indexed [column, row] like the scheme and filled once in
        /// Init.
        /// </summary>
        private Vector2[,] _coordinates;
        private float _cellHeight;
        private float _cellWidth;

        private MmgCornersChip _selectedChip;

        private int _columnsCount;
        private int _rowsCount;

        private const float TWEEN_TIME = .3f;

        //Directions
        private int[][] _directions;
        /// <summary>
        /// Four groups of four [column, row] cells, one group per 2x2 block in the grid corners
        /// (the first entry is the zeroed pair, i.e. (0,0)). With rows growing downward, the order
        /// is top-left, top-right, bottom-left, bottom-right. Skip fills the groups with types 1 to
        /// 4 in this order, and CheckWin reads them four at a time.
        /// </summary>
        private int[][] _checkWinPositions = new int[16][]
        {
        new int[2],
        new int[2] {0,1},
        new int[2] {1,0 },
        new int[2] {1,1 },

        new int[2] {3,0 },
        new int[2] {3,1 },
        new int[2] {4,0},
        new int[2] {4,1 },

        new int[2] {0,3 },
        new int[2] {0,4 },
        new int[2] {1,3 },
        new int[2] {1,4 },

        new int[2] {3,3 },
        new int[2] {3,4 },
        new int[2] {4,3},
        new int[2] {4,4}
        };

        public override void Init()
        {
            FillInCoordinates();
            for (int i = 0; i < _chips.Length; i++)
            {
                _chips[i].Init(this, i);
            }
        }

        private void FillInCoordinates()
        {
            _columnsCount = _board.Scheme.GetLength(0);
            _rowsCount = _board.Scheme.GetLength(1);
            _coordinates = new Vector2[_board.Scheme.GetLength(0), _board.Scheme.GetLength(1)];
            // Cell size is the board span divided by the cell count. For example, corners at x
            // -200 and 200 and y 200 and -200 with 5 by 5 cells give 80 by 80.
            _cellHeight = (_board.UpperLeftCorner.localPosition.y - _board.BottomLeftCorner.localPosition.y) / _board.Scheme.GetLength(1);
            _cellWidth = (_board.UpperRightCorner.localPosition.x - _board.UpperLeftCorner.localPosition.x) / _board.Scheme.GetLength(0);
            for (int i = 0; i < _columnsCount; i++)
            {
                for (int j = 0; j < _rowsCount; j++)
                {
                    if (i == 0 && j == 0)
                    {
                        _coordinates[0, 0] = new Vector2(_board.UpperLeftCorner.localPosition.x + _cellWidth / 2, _board.UpperLeftCorner.localPosition.y - _cellHeight / 2);
                    }
                    else
                    {

                        // Each center is offset from the first by whole cells, with rows going
                        // down. With the numbers above, cell [0,0] is at (-160, 160) and [2,3] at
                        // (-160 + 160, 160 - 240) = (0, -80).
                        _coordinates[i, j] = new Vector2(_coordinates[0, 0].x + _cellWidth * i, _coordinates[0, 0].y - _cellHeight * j);
                    }
                }
            }
        }

        /// <summary>
        /// Clears the Placed flags so the Array.Find searches in GetDefaultState and Skip hand out
        /// each chip once.
        /// </summary>
        private void RenewChipsPlacedValue()
        {
            for (int i = 0; i < _chips.Length; i++)
            {
                _chips[i].Placed = false;
            }
        }

        public override IMgStageState GetDefaultState()
        {
            State result = new State();
            result.Positions = new int[_chips.Length][];
            RenewChipsPlacedValue();

            for (int col = 0; col < _board.Scheme.GetLength(0); col++)
            {
                for (int row = 0; row < _board.Scheme.GetLength(1); row++)
                {
                    if (_board.Scheme[col, row] > 0)
                    {
                        // Takes the first unused chip of the cell's type, so the scheme needs no
                        // more cells of a type than there are chips of that type. UpdateState
                        // reads a position for every chip, so every chip needs a cell here.
                        MmgCornersChip tempChip = Array.Find(_chips, c => c.ChipType == _board.Scheme[col, row] && !c.Placed);
                        result.Positions[tempChip.Id] = new int[2] { col, row };
                        tempChip.Placed = true;
                    }
                }
            }

            return result;
        }

        public override void UpdateState(State state)
        {
            _state = state;
            _selectedChip = null;
            // A solved state turns off raycasts on every chip so the finished board ignores
            // clicks.
            SetRaycast(!CheckWin());
            for (int i = 0; i < _chips.Length; i++)
            {
                _chips[i].transform.localPosition = _coordinates[_state.Positions[i][0], _state.Positions[i][1]];
            }
        }

        private void SetRaycast(bool newValue)
        {
            for (int i = 0; i < _chips.Length; i++)
            {
                _chips[i].SetRaycast(newValue);
            }
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete = null)
        {
            UnfocusSelection();
            float value = isVisible == true ? 1f : 0f;
            // Only chip 0 carries onComplete. All fades share one duration, so its callback marks
            // the end of the whole fade. At least one chip is required.
            for (int i = 1; i < _chips.Length; i++)
            {
                _chips[i].AnimateAlpha(value);
            }
            _chips[0].AnimateAlpha(value, () => onComplete?.Invoke());
        }

        public override bool CheckWin()
        {
            // Each pass advances four entries (i++ plus the i += 3 below), so i is always the
            // first cell of a group. The chip in that cell sets the type the other three must
            // match, and any empty cell in a group means no win.
            for (int i = 0; i < _chips.Length; i++)
            {
                int indexPosition = Array.FindIndex(_state.Positions, p => p[0] == _checkWinPositions[i][0] && p[1] == _checkWinPositions[i][1]);
                if (indexPosition == -1)
                {
                    return false;
                }

                for (int j = 1; j < 4; j++)
                {
                    int indexNextPosition = Array.FindIndex(_state.Positions, p => p[0] == _checkWinPositions[i + j][0] && p[1] == _checkWinPositions[i + j][1]);
                    if (indexNextPosition == -1 || _chips[indexPosition].ChipType != _chips[indexNextPosition].ChipType)
                    {
                        return false;
                    }
                }
                // Skips the three cells just checked; with 16 chips the groups start at 0, 4, 8
                // and 12.
                i += 3;
            }

            return true;
        }

        public override IEnumerator Skip(bool isChained)
        {
            RenewChipsPlacedValue();

            int chipType = 0;
            // Type 1 goes to the first group, type 2 to the second, and so on. For example, i = 4
            // gives chipType 2 and fills cells (3,0), (3,1), (4,0), (4,1). This needs four chips
            // of each type.
            for (int i = 0; i < _chips.Length; i += 4)
            {
                chipType++;
                for (int j = 0; j < 4; j++)
                {
                    MmgCornersChip tempChip = Array.Find(_chips, c => c.ChipType == chipType && !c.Placed);
                    tempChip.Placed = true;
                    _state.Positions[tempChip.Id] = new int[2] { _checkWinPositions[i + j][0], _checkWinPositions[i + j][1] };
                }
            }
            // The new state is reported first. The chips then fade out, jump to their cells while
            // hidden and fade back in, each wait matching the 0.3 s tween.
            OnStateUpdate?.Invoke(_state);
            SetVisibleForReset(false);
            yield return new WaitForSeconds(TWEEN_TIME);

            UpdateState(_state);

            SetVisibleForReset(true);
            yield return new WaitForSeconds(TWEEN_TIME);

            if (CheckWin())
            {
                SetRaycast(false);
                OnStageCompleted?.Invoke();
            }
        }

        /// <summary>
        /// There are three cases. With nothing selected, the clicked chip becomes selected.
        /// Clicking the selected chip again deselects it and hides its arrows. Clicking another
        /// chip moves the selection and highlight to it. Arrows are then recomputed for whatever is
        /// still selected.
        /// </summary>
        public void OnChipClick(MmgCornersChip clickedChip)
        {
            if (_selectedChip == null)
            {
                _selectedChip = clickedChip;
                _selectedChip.SetFocusObject(false);
            }
            else
            {
                if (_selectedChip == clickedChip)
                {
                    _selectedChip = null;
                    clickedChip.SetFocusObject(true);
                    clickedChip.HideAllArrows();
                }
                else
                {
                    _selectedChip.SetFocusObject(true);
                    _selectedChip.HideAllArrows();

                    clickedChip.SetFocusObject(false);
                    _selectedChip = clickedChip;
                }
            }

            if (_selectedChip != null)
            {
                GetAvailableMoves();
            }
        }

        private void GetAvailableMoves()
        {
            List<int> availableDirections = new List<int>();
            int chipId = _selectedChip.Id;
            _directions = new int[4][];
            // Neighbors are stored in arrow order: 0 is row - 1 (up, since rows go down on
            // screen), 1 is column + 1, 2 is row + 1, and 3 is column - 1. OnArrowClick indexes
            // this array by arrow number, so it must belong to the selected chip.
            _directions[0] = new int[2] { _state.Positions[chipId][0], _state.Positions[chipId][1] - 1 };
            _directions[1] = new int[2] { _state.Positions[chipId][0] + 1, _state.Positions[chipId][1] };
            _directions[2] = new int[2] { _state.Positions[chipId][0], _state.Positions[chipId][1] + 1 };
            _directions[3] = new int[2] { _state.Positions[chipId][0] - 1, _state.Positions[chipId][1] };


            for (int i = 0; i < _directions.Length; i++)
            {
                // A direction is offered only if the cell is inside the grid, not blocked (-1) and
                // free of every chip. For a chip at (2,0), direction 0 gives (2,-1) and is
                // dropped.
                if (_directions[i][0] > -1 && _directions[i][0] < _columnsCount
                    && _directions[i][1] > -1 && _directions[i][1] < _rowsCount
                    && _board.Scheme[_directions[i][0], _directions[i][1]] != -1)
                {
                    if (Array.FindIndex(_state.Positions, p => p[0] == _directions[i][0] && p[1] == _directions[i][1]) == -1)
                    {
                        availableDirections.Add(i);
                    }
                }
            }

            _selectedChip.ShowArrows(availableDirections);
        }

        public void OnArrowClick(int direction)
        {
            LockController.Instance.Lock(this);
            Transform moveTransform = _selectedChip.transform;
            // The neighbor array itself becomes the chip's position. GetAvailableMoves allocates
            // new arrays on each call, so later calls do not alter it.
            _state.Positions[_selectedChip.Id] = _directions[direction];
            _selectedChip.SetFocusObject(true);
            _selectedChip.HideAllArrows();

            // The lock taken above is released in AfterMovement once this tween completes.
            moveTransform.DOLocalMove(_coordinates[_directions[direction][0], _directions[direction][1]], TWEEN_TIME).OnComplete(() => AfterMovement());
        }

        private void AfterMovement()
        {
            // The chip stays selected after a move. Its highlight returns and its arrows are
            // recomputed from the new cell before the stage unlocks.
            OnStateUpdate?.Invoke(_state);
            _selectedChip.SetFocusObject(false);
            GetAvailableMoves();
            LockController.Instance.UnLock(this);
            if (CheckWin())
            {
                SetRaycast(false);
                UnfocusSelection();
                OnStageCompleted?.Invoke();
            }
        }

        private void UnfocusSelection()
        {
            if (_selectedChip != null)
            {
                _selectedChip.SetFocusObject(true);
                _selectedChip.HideAllArrows();
                _selectedChip = null;
            }
        }

        /// <summary>
        /// Clears the selection and its arrows so a disabled stage is not left with a highlighted
        /// chip.
        /// </summary>
        private void OnDisable()
        {
            UnfocusSelection();
        }
    }
}
