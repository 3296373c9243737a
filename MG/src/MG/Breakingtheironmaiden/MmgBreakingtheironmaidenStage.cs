/*
 * Runs a board puzzle: a piece moves over a grid of CellType cells. Clicking a number turns an
 * arrow and moves the piece that many cells. Init converts the board corners into a centre point
 * for each cell and finds the start and finish cells; this must happen before the default state or
 * any move. Each move follows the current direction, turns back at blocked cells, and after the
 * last step takes its new direction from the cell it landed on. The puzzle is won when the piece
 * reaches the finish. An optional chain graphic is stretched between the arrow and the piece every
 * frame while _isMoving is set.
 */
using System;
using DG.Tweening;
using MG.Base;
using UnityEngine;

namespace MG.Breakingtheironmaiden
{
    public class MmgBreakingtheironmaidenStage : AMgStageController<MmgBreakingtheironmaidenStage.State>
    {
        [SerializeField] private Number[] _numbers;
        [SerializeField] private Transform _arrow;
        [SerializeField] private RectTransform _chain;
        [SerializeField] private float _startingArrowAngle;

        [SerializeField] private Transform _movingObject;
        [SerializeField] private MmgBreakingtheironmaidenScheme _board;

        /// <summary>
        /// Local centre of each cell, indexed [column, row] like the board scheme.
        /// </summary>
        private Vector2[,] _coordinates;
        /// <summary>
        /// Start and finish cells stored as {column, row}.
        /// </summary>
        private int[] _startPosition;
        private int[] _finishPosition;
        private float _cellHeight;
        private float _cellWidth;

        private int _columnsCount;
        private int _rowsCount;
        
        /// <summary>
        /// Shared with ChainRoutine, which keeps redrawing the chain until this becomes false.
        /// </summary>
        private bool _isMoving;

        private const float TWEEN_TIME = 0.3f;

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed = () => { };

        public override void Init()
        {
            FillInCoordinatesAndCellInfo();

            for (var i = 0; i < _numbers.Length; i++)
            {
                _numbers[i].NumberObject.Init(this, _numbers[i].Value);
            }
        }
        
        private void FillInCoordinatesAndCellInfo()
        {
            // The scheme's first dimension is the column and its second is the row.
            _columnsCount = _board.Scheme.GetLength(0);
            _rowsCount = _board.Scheme.GetLength(1);

            _coordinates = new Vector2[_board.Scheme.GetLength(0), _board.Scheme.GetLength(1)];
            
            // Example: corners at x -300..300 and y 200..-200 on a 3 by 2 scheme give cells 200
            // wide and 200 high. Cell (0,0) is centred at (-200, 100) and cell (2,1) at (200,
            // -100).
            _cellHeight = (_board.UpperLeftCorner.localPosition.y - _board.BottomLeftCorner.localPosition.y) / 
                          _board.Scheme.GetLength(1);
            _cellWidth = (_board.UpperRightCorner.localPosition.x - _board.UpperLeftCorner.localPosition.x) / 
                         _board.Scheme.GetLength(0);
            
            for (var i = 0; i < _columnsCount; i++)
            {
                for (var j = 0; j < _rowsCount; j++)
                {
                    if (_board.Scheme[i, j] == CellType.Start)
                    {
                        _startPosition = new[] {i, j};
                        // The start cell is overwritten in the scheme with StartDirection, so a
                        // piece that later lands there reads a direction from it.
                        _board.Scheme[i, j] = _board.StartDirection;
                    }
                    
                    else if (_board.Scheme[i, j] == CellType.Finish)
                        _finishPosition = new[] {i, j};

                    // Cell (0,0) is always visited first because both loops start at 0, so every
                    // other cell can be offset from it. Rows go down as j grows.
                    if (i == 0 && j == 0)
                        _coordinates[0, 0] = new Vector2(_board.UpperLeftCorner.localPosition.x + _cellWidth / 2f,
                            _board.UpperLeftCorner.localPosition.y - _cellHeight / 2f);
                    
                    else
                        _coordinates[i, j] = new Vector2(_coordinates[0, 0].x + _cellWidth * i, 
                            _coordinates[0, 0].y - _cellHeight * j);
                }
            }
        }
        
        public override IMgStageState GetDefaultState()
        {
            var state = new State();
            state.Position = new[] {_startPosition[0], _startPosition[1]};
            state.CurrentSelectedNumber = -1;
            state.Direction = _board.StartDirection;
            
            return state;
        }

        public override void UpdateState(State state)
        {
            _state = state;
            
            // Number clicks are disabled when the loaded state is already won.
            SetRaycast(!CheckWin());
            
            // -1 means no number has been chosen yet, so the arrow shows its starting angle.
            var arrowAngle = _state.CurrentSelectedNumber == -1 ? _startingArrowAngle :
                Array.Find(_numbers, n => n.Value == _state.CurrentSelectedNumber).ArrowAngle;
            _arrow.localEulerAngles = new Vector3(0f, 0f, arrowAngle);
            
            _movingObject.localPosition = _coordinates[_state.Position[0], _state.Position[1]];

            if (_chain != null)
                CalculateChain();
        }

        private void SetRaycast(bool newValue)
        {
            for (var i = 0; i < _numbers.Length; i++)
            {
                _numbers[i].NumberObject.SetRaycast(newValue);
            }
        }
        
        #region Input Actions

        /// <summary>
        /// Animates only the arrow and the piece back toward their start; it does not change
        /// _state.
        /// </summary>
        public override void SetVisibleForReset(bool isVisible, Action onComplete = null)
        {
            if (!isVisible)
            {
                _arrow.DOLocalRotate(new Vector3(0f, 0f, _startingArrowAngle), TWEEN_TIME);
                MoveForSkipOrReset(true, () => { onComplete?.Invoke(); });
            }
            else
                onComplete?.Invoke();
        }

        private void MoveForSkipOrReset(bool isForReset, Action onComplete = null)
        {
            ScaleMovingObjectUpAndDown();

            var position = isForReset ? _coordinates[_startPosition[0], _startPosition[1]] :
                _coordinates[_finishPosition[0], _finishPosition[1]];

            // The chain is redrawn every frame until the move tween clears _isMoving.
            if (_chain != null)
            {
                _isMoving = true;
                StartCoroutine(ChainRoutine());
            }
            
            _movingObject.DOLocalMove(position, TWEEN_TIME).OnComplete(() =>
            {
                _isMoving = false;
                
                onComplete?.Invoke();
            });
        }
        
        #endregion

        public override bool CheckWin() => _state.Position[0] == _finishPosition[0] &&
                                           _state.Position[1] == _finishPosition[1];

        #region Coroutine Methods

        public override System.Collections.IEnumerator Skip(bool isChained)
        {
            // Skip jumps straight to the finish cell. The direction and the selected number stay
            // as they were.
            _state.Position[0] = _finishPosition[0];
            _state.Position[1] = _finishPosition[1];
            OnStateUpdate?.Invoke(_state);

            MoveForSkipOrReset(false);
            // Waits as long as the move tween, so the win is reported after the piece arrives.
            yield return new WaitForSeconds(TWEEN_TIME);

            if (CheckWin())
            {
                SetRaycast(false);
                OnStageCompleted?.Invoke();
            }
        }

        private void ScaleMovingObjectUpAndDown(Action onComplete = null)
        {
            // 0.15 seconds up plus 0.15 seconds down matches TWEEN_TIME.
            _movingObject.DOScale(1.5f, 0.15f).OnComplete(() =>
            {
                _movingObject.DOScale(1f, 0.15f);
            });
        }
        
        #endregion

        #region OnNumberClick

        public void OnNumberClick(int number)
        {
            // This lock is released by InvokeOnAction when MoveRoutine ends.
            LockController.Instance.Lock(this);

            if (_state.CurrentSelectedNumber != number)
            {
                var arrowAngle = Array.Find(_numbers, n => n.Value == number).ArrowAngle;
                
                _arrow.DOLocalRotate(new Vector3(0f, 0f, arrowAngle), TWEEN_TIME).OnComplete(() =>
                {
                    _state.CurrentSelectedNumber = number;
                    
                    StartCoroutine(MoveRoutine(number));
                });
            }
            else
            {
                _state.CurrentSelectedNumber = number;
                StartCoroutine(MoveRoutine(number));
            }
        }

        /// <summary>
        /// Moves the piece one cell per step, and the clicked number is the step count. Example:
        /// heading Right from (0,1) with 3 steps on an open row gives (1,1), (2,1) and (3,1), each
        /// step tweened and awaited.
        /// </summary>
        private System.Collections.IEnumerator MoveRoutine(int stepsNumber)
        {
            _isMoving = true;
            
            if (_chain != null)
                StartCoroutine(ChainRoutine());

            var currentDirection = _state.Direction;

            while (stepsNumber > 0)
            {
                // Turn-backs during the move change only this local direction. The saved direction
                // changes only after the move.
                currentDirection = SetNewPosition(currentDirection);
                
                var position = _coordinates[_state.Position[0], _state.Position[1]];

                yield return _movingObject.DOLocalMove(position, TWEEN_TIME).WaitForCompletion();
                
                stepsNumber--;
                

                // Reaching the finish ends the move at once, even if steps remain.
                if (CheckWin())
                {
                    _isMoving = false;

                    SetRaycast(false);
                    
                    InvokeOnAction();
                    OnStageCompleted?.Invoke();
                    yield break;
                }
            }
            
            _isMoving = false;

            // The cell where the piece lands sets the direction for the next move.
            if (_board.Scheme[_state.Position[0], _state.Position[1]] != CellType.Empty)
                _state.Direction = _board.Scheme[_state.Position[0], _state.Position[1]];
            
            InvokeOnAction();
        }

        private System.Collections.IEnumerator ChainRoutine()
        {
            while (_isMoving)
            {
                CalculateChain();
                
                yield return null;
            }
        }

        private void CalculateChain()
        {
            // Example: arrow at (0,0) and piece at (100,100) give length about 141.4, centre
            // (50,50), Atan 45°, then 225°. In both branches the chain's local x axis points from
            // the piece toward the arrow.
            var distance = Vector2.Distance(_movingObject.localPosition, _arrow.localPosition);
            _chain.sizeDelta = new Vector2(distance, _chain.sizeDelta.y);
            
            _chain.localPosition = (_movingObject.localPosition + _arrow.localPosition) / 2f;

            var y = _movingObject.localPosition.y - _arrow.localPosition.y;
            var x = _movingObject.localPosition.x - _arrow.localPosition.x;
            var angle = Mathf.Atan(y / x) * 180f / Mathf.PI;
            // Atan returns only -90° to 90°, so 180° is added when the piece is to the right of
            // the arrow.
            angle = _movingObject.localPosition.x > _arrow.localPosition.x ? angle + 180f : angle;
            _chain.rotation = Quaternion.Euler(0f, 0f, angle);
        }

        private CellType SetNewPosition(CellType direction)
        {
            // Moves one cell, or turns back if the cell ahead is blocked. Example: 5 columns,
            // heading Right at column 4: column 5 is out of range, so the direction becomes Left
            // and the piece moves to column 3. The returned direction is used for the remaining
            // steps.
            var newPosition = GetNewPosition(direction);
            if (IsNewPositionAvailable(newPosition))
            {
                _state.Position = new [] {newPosition[0], newPosition[1]};
                return direction;
            }
            
            direction = GetOppositeDirection(direction);
            newPosition = GetNewPosition(direction);
            if (!IsNewPositionAvailable(newPosition))
            {
                // The cells in both directions are blocked, so the piece stays where it is for
                // this step.
                Debug.LogWarning("Invalid board scheme! Check the current dead end!");
                return direction;
            }
            _state.Position = new [] {newPosition[0], newPosition[1]};
            return direction;
        }

        private int[] GetNewPosition(CellType direction)
        {
            int[] newPosition = null;

            switch (direction)
            {
                case CellType.Up:
                    // Up lowers the row index, because row 0 is the top row of the board.
                    newPosition = new[] {_state.Position[0], _state.Position[1] - 1};
                    break;
                
                case CellType.Right:
                    newPosition = new[] {_state.Position[0] + 1, _state.Position[1]};
                    break;
                
                case CellType.Down:
                    newPosition = new[] {_state.Position[0], _state.Position[1] + 1};
                    break;
                
                case CellType.Left:
                    newPosition = new[] {_state.Position[0] - 1, _state.Position[1]};
                    break;
            }

            return newPosition;
        }

        /// <summary>
        /// A cell can be entered only if it lies inside the grid and is not Empty.
        /// </summary>
        private bool IsNewPositionAvailable(int[] newPosition) =>
            newPosition[0] > -1 && newPosition[0] < _columnsCount &&
            newPosition[1] > -1 && newPosition[1] < _rowsCount &&
            _board.Scheme[newPosition[0], newPosition[1]] != CellType.Empty;

        /// <summary>
        /// Any CellType other than the four directions is returned unchanged.
        /// </summary>
        private CellType GetOppositeDirection(CellType direction)
        {
            switch (direction)
            {
                case CellType.Up:
                    direction = CellType.Down;
                    break;
                
                case CellType.Right:
                    direction = CellType.Left;
                    break;
                
                case CellType.Down:
                    direction = CellType.Up;
                    break;
                
                case CellType.Left:
                    direction = CellType.Right;
                    break;
            }

            return direction;
        }
        
        #endregion

        #region InvokeOnAction

        /// <summary>
        /// Ends every number-click move, publishing the state and releasing the lock taken in
        /// OnNumberClick.
        /// </summary>
        private void InvokeOnAction()
        {
            OnStateUpdate?.Invoke(_state);
            LockController.Instance.UnLock(this);
        }
        
        #endregion
        
        public class State: IMgStageState
        {
            /// <summary>
            /// The piece's cell as {column, row}.
            /// </summary>
            public int[] Position;
            /// <summary>
            /// -1 until a number is clicked.
            /// </summary>
            public int CurrentSelectedNumber;
            /// <summary>
            /// The direction the next move starts in.
            /// </summary>
            public CellType Direction;
        }

        [Serializable]
        public class Number
        {
            public MmgBreakingtheironmaidenNumber NumberObject;
            /// <summary>
            /// Both the number shown and the number of steps a click on it moves the piece.
            /// ArrowAngle is the arrow's z rotation when this number is chosen.
            /// </summary>
            public int Value;
            public float ArrowAngle;
        }
    }
}
