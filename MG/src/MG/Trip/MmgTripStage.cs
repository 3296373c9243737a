/*
 * Stage controller for a grid puzzle in which a piece slides from the Start cell to the Finish
 * cell. FillInCoordinates reads the board's scheme and corners to work out each cell's local
 * centre and to find start and finish; the state is the piece's cell and angle. Whenever the piece
 * stops, GetAvailableMoves fills _directions with the four neighbours and shows arrows only for
 * the open ones. Clicking an arrow slides the piece in that direction until the next cell is off
 * the board or Unavailable, at TWEEN_TIME per cell, while holding the lock. AfterMovement then
 * reports the state and completes the stage once the piece rests on Finish.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using MG.Base;
using MG.Base.Tasks;
using UnityEngine;


namespace MG.Trip
{
    public class MmgTripStage : AMgStageController<MmgTripStage.State>
    {
        [SerializeField] private MmgTripObject _movingObject;
        [SerializeField] private MmgTripScheme _board;
        [SerializeField] private bool _isRotationEnabled;

        /// <summary>
        /// Angle given to the piece when Skip jumps it to Finish.
        /// </summary>
        [Tooltip("For skip")] [SerializeField] private int _finishAngleOfMovingObject;

        [Tooltip("Arrows' parent must be a child object to the moving object's transform")]
        [SerializeField]
        private Transform _arrowsParent;

        /// <summary>
        /// Local positions of cell centres, indexed [column, row].
        /// </summary>
        private Vector2[,] _coordinates;

        private int[] _startPosition;
        private int[] _finishPosition;
        private float _cellHeight;
        private float _cellWidth;
        private int _columnsCount;
        private int _rowsCount;
        /// <summary>
        /// One target cell per direction: 0 up (row - 1), 1 right, 2 down, 3 left.
        /// GetNumberOfAvailableMoves extends the chosen entry to the farthest reachable cell.
        /// </summary>
        private int[][] _directions;

        /// <summary>
        /// Indexed by the same directions: up 90, right 0, down -90, left 180 degrees.
        /// </summary>
        private readonly int[] _angles = {90, 0, -90, 180};
        private const float TWEEN_TIME = 0.3f;

        public override event Action<IMgStageState> OnStateUpdate;

        public override event Action OnStageCompleted;
        public override event Action OnStageFailed = () => { };

        public override void Init()
        {
            FillInCoordinates();
            _movingObject.Init(this);
        }

        private void FillInCoordinates()
        {
            // The first dimension of the scheme is the column and the second is the row.
            _columnsCount = _board.Scheme.GetLength(0);
            _rowsCount = _board.Scheme.GetLength(1);

            _coordinates = new Vector2[_board.Scheme.GetLength(0), _board.Scheme.GetLength(1)];

            // Row height comes from the left edge's vertical span. For example, corners at y = 300
            // and y = -300 with 6 rows give 100.
            _cellHeight = (_board.UpperLeftCorner.localPosition.y - _board.BottomLeftCorner.localPosition.y) /
                          _board.Scheme.GetLength(1);
            _cellWidth = (_board.UpperRightCorner.localPosition.x - _board.UpperLeftCorner.localPosition.x) /
                         _board.Scheme.GetLength(0);
            for (int i = 0; i < _columnsCount; i++)
            {
                for (int j = 0; j < _rowsCount; j++)
                {
                    // If there are several Start or Finish cells, the last one in this
                    // column-by-column scan wins.
                    if (_board.Scheme[i, j] == CellType.Start)
                    {
                        _startPosition = new int[] {i, j};
                    }
                    else if (_board.Scheme[i, j] == CellType.Finish)
                    {
                        _finishPosition = new int[] {i, j};
                    }

                    // The [0, 0] centre is set on the first pass, and every other cell is offset
                    // from it. For example, corner (-300, 300) with 100-unit cells gives (-250,
                    // 250), and cell [2, 1] gives (-50, 150).
                    if (i == 0 && j == 0)
                    {
                        _coordinates[0, 0] = new Vector2(_board.UpperLeftCorner.localPosition.x + _cellWidth / 2f,
                            _board.UpperLeftCorner.localPosition.y - _cellHeight / 2f);
                    }
                    else
                    {
                        _coordinates[i, j] = new Vector2(_coordinates[0, 0].x + _cellWidth * i,
                            _coordinates[0, 0].y - _cellHeight * j);
                    }
                }
            }
        }

        public override IMgStageState GetDefaultState()
        {
            var state = new State();
            // A fresh array, so moves made in the state never change _startPosition.
            state.Position = new int[2] {_startPosition[0], _startPosition[1]};
            state.Angle = 0;
            return state;
        }

        public override void UpdateState(State state)
        {
            _state = state;
            var isCompleted = CheckWin();
            if (!isCompleted)
            {
                // Recomputes _directions for the restored cell so that an arrow click uses this
                // position.
                GetAvailableMoves();
            }
            else
            {
                _movingObject.HideAllArrows();
            }

            SetRaycast(!isCompleted);

            _movingObject.transform.localPosition =
                _coordinates[_state.Position[0], _state.Position[1]];
            if (_isRotationEnabled)
            {
                _movingObject.transform.localEulerAngles = new Vector3(0, 0, _state.Angle);
                // Counter-rotating the arrows' parent against the piece keeps the arrows pointing
                // in screen directions.
                _arrowsParent.localEulerAngles = new Vector3(0, 0, -_state.Angle);
            }
        }
        
        private void SetRaycast(bool newValue)
        {
            _movingObject.SetRaycast(newValue);
        }

        public override void SetVisibleForReset(bool isVisible, System.Action onComplete = null)
        {
            if (isVisible)
            {
                // Traces are hidden before fading back in, so the restored piece shows no leftover
                // trail.
                _movingObject.HideTraces();
            }
            
            var finalValue = isVisible ? 1f : 0f;
            _movingObject.AnimateAlpha(finalValue, () => { onComplete?.Invoke(); });
        }

        public override bool CheckWin()
        {
            return _state.Position[0] == _finishPosition[0] && _state.Position[1] == _finishPosition[1];
        }

        public override IEnumerator Skip(bool isChained)
        {
            // The finish position and angle are reported first. Then the piece fades out, jumps
            // there, fades back in, and the stage completes.
            _state.Position = new int[] {_finishPosition[0], _finishPosition[1]};
            _state.Angle = _finishAngleOfMovingObject;
            OnStateUpdate?.Invoke(_state);

            var nextStep = false;
            SetVisibleForReset(false, () => { nextStep = true; });
            // Waits until the fade callback sets nextStep.
            yield return new WaitWhile(() => !nextStep);
            
            UpdateState(_state);

            nextStep = false;
            SetVisibleForReset(true, () => { nextStep = true; });
            yield return new WaitWhile(() => !nextStep);

            if (CheckWin())
            {
                SetGameWon();
            }
        }


        private void GetAvailableMoves()
        {
            var availableDirections = new List<int>();
            _directions = new int[4][];

            // Row 0 is the top row, so moving up lowers the row index.
            _directions[0] = new int[2] {_state.Position[0], _state.Position[1] - 1};
            _directions[1] = new int[2] {_state.Position[0] + 1, _state.Position[1]};
            _directions[2] = new int[2] {_state.Position[0], _state.Position[1] + 1};
            _directions[3] = new int[2] {_state.Position[0] - 1, _state.Position[1]};

            for (int i = 0; i < _directions.Length; i++)
            {
                if (IsDirectionAvailable(_directions[i][0], _directions[i][1]))
                {
                    availableDirections.Add(i);
                }
            }

            _movingObject.ShowArrows(availableDirections);
        }

        private bool IsDirectionAvailable(int column, int row)
        {
            // Off-board and Unavailable cells are blocked; Empty, Start and Finish cells are
            // passable.
            return column > -1 && column < _columnsCount &&
                   row > -1 && row < _rowsCount
                            && _board.Scheme[column, row] != CellType.Unavailable;
        }

        public void OnArrowClick(int direction)
        {
            // The lock is held from the click until AfterMovement, which blocks new input during
            // the slide.
            LockController.Instance.Lock(this);

            // Must run before Position is read, because it moves _directions[direction] on to the
            // last reachable cell.
            var numberOfMoves = GetNumberOfAvailableMoves(direction);

            _state.Position = _directions[direction];
            _state.Angle = _angles[direction];
            _movingObject.HideAllArrows();
            // Delay so the traces finish fading just as the slide ends.
            _movingObject.HideAndShowTraces((numberOfMoves - 1) * TWEEN_TIME);

            if (_isRotationEnabled)
            {
                _movingObject.transform.localEulerAngles = new Vector3(0, 0, _state.Angle);
                _arrowsParent.localEulerAngles = new Vector3(0, 0, -_state.Angle);
            }

            _movingObject.transform
                .DOLocalMove(_coordinates[_directions[direction][0], _directions[direction][1]], TWEEN_TIME * numberOfMoves)
                .OnComplete(() => { AfterMovement(); });
        }

        private int GetNumberOfAvailableMoves(int direction)
        {
            // Starts at 1 because an arrow is shown only when the adjacent cell is open. The slide
            // does not stop on a Finish cell in its path; only the resting cell is checked for a
            // win. For example, from [1, 2] moving right with columns 2 and 3 open and column 4
            // Unavailable: [2, 2] counts 1, [3, 2] is open so the count becomes 2, [4, 2] is
            // blocked, so the method returns 2 and the target is [3, 2].
            var count = 1;
            var column = _directions[direction][0];
            var row = _directions[direction][1];

            void RenewColumnAndRow()
            {
                switch (direction)
                {
                    case 0:
                        row--;
                        break;
                    case 1:
                        column++;
                        break;
                    case 2:
                        row++;
                        break;
                    case 3:
                        column--;
                        break;
                }
            }

            RenewColumnAndRow();
            while (IsDirectionAvailable(column, row))
            {
                _directions[direction] = new int[2] {column, row};
                count++;
                RenewColumnAndRow();
            }

            return count;
        }

        private void AfterMovement()
        {
            // Listeners see the new position only after the slide has finished.
            OnStateUpdate?.Invoke(_state);

            GetAvailableMoves();
            // Arrows for the new cell are shown before input opens again; on a win, SetGameWon
            // hides them.
            LockController.Instance.UnLock(this);
            if (CheckWin())
            {
                SetGameWon();
            }
        }

        private void SetGameWon()
        {
            // Raycasts off and arrows hidden, so the piece cannot move after finishing.
            SetRaycast(false);
            _movingObject.HideAllArrows();
            OnStageCompleted?.Invoke();
        }

        public class State : IMgStageState
        {
            public int[] Position;
            public int Angle;
        }
    }
}
