/*
 * Runs a grid puzzle in which buttons shoot a wire along a row or column, pushing gears ahead
 * until the board edge or a blocked gear stops them; the stage is won when every win cell holds a
 * gear. Init precomputes cell centres from two corner transforms. A click computes the whole move
 * on a copy of the state, then animates the wire out and back while PushGears starts each gear's
 * slide. The copy is committed, announced and checked for a win only once the wire is home.
 */
using MG.Base;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DG.Tweening;

namespace MG.Enigmadeciphering
{
    public class MgEnigmadecipheringStage : AMgStageController<MgEnigmadecipheringStage.State>
    {
        private const float MOVE_DURATION = 0.3f;
        private const float FADE_DURATION = 0.3f;
        
        [SerializeField] private float _speed;       
        [SerializeField] private MgEnigmadecipheringGear[] _gears;
        [SerializeField] private Transform _wire;
        [SerializeField] private Transform _topLeftCorner;
        [SerializeField] private Transform _bottomRightCorner;
        [SerializeField] private int _rowsCounter;
        [SerializeField] private int _columnsCounter;
        [SerializeField] private CanvasGroup _canvasGroupForResetAndSkip;
        /// <summary>
        /// Starting cell index for each gear, one entry per element of _gears in the same order.
        /// </summary>
        [SerializeField] private int[] _defaultState;
        /// <summary>
        /// These cells must each hold some gear for a win. Skip puts gear i on win cell i, so this
        /// array needs no more entries than there are gears.
        /// </summary>
        [SerializeField] private int[] _winCellIndexes;     

        private float _cellWidth;
        private float _cellHeight; 
        private List<int> _movableCells;
        /// <summary>
        /// Working copy of the gear positions that a click's move is computed on; it is committed
        /// to _state only after the wire returns.
        /// </summary>
        private int[] _tempState;
        private List<int> _gearIndexesToBeMoved;
        private Vector2[] _cellsPositions;

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageFailed = delegate { };
        public override event Action OnStageCompleted;

        public override void Init()
        {
            // Cells are indexed row by row from the top-left corner. For example, corners at x -2
            // and 2 with 4 columns give a cell width of 1.
            _cellWidth = (_bottomRightCorner.localPosition.x - _topLeftCorner.localPosition.x) / _columnsCounter;
            _cellHeight = (_topLeftCorner.localPosition.y - _bottomRightCorner.localPosition.y) / _rowsCounter;
            _cellsPositions = new Vector2[_rowsCounter * _columnsCounter];
            for (int i = 0; i < _cellsPositions.Length; i++)
            {
                _cellsPositions[i] = GetCellPosition(i);
            }
        }

        public override IMgStageState GetDefaultState() => new State { GearsPositions = _defaultState.ToArray() };
               
        public override void UpdateState(State state)
        {
            _state = state;
           
            // Places gears instantly and sets their highlight without a tween, so a loaded or
            // reset board shows its final look at once.
            for (int i = 0; i < _state.GearsPositions.Length; i++)
            {              
                _gears[i].transform.position = _cellsPositions[_state.GearsPositions[i]];              
                float alpha = Array.Exists(_winCellIndexes, w => w == _state.GearsPositions[i]) ? 1f : 0f;
                _gears[i].Fade(alpha, isLoading: true);              
            }
        }

        private Vector2 GetCellPosition(int cellIndex)
        {           
            // With 4 columns, cell 6 is row 1, column 2. Its centre is therefore 2.5 cell widths
            // right of and 1.5 cell heights below the top-left corner.
            int row = cellIndex / _columnsCounter;           
            int column = cellIndex - (_columnsCounter * row);             
            float x = _topLeftCorner.position.x + (column * _cellWidth) + (_cellWidth / 2);          
            float y = _topLeftCorner.position.y - (row * _cellHeight) - (_cellHeight / 2);

            return new Vector2(x, y);
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            if (isVisible == false)
            {
                _canvasGroupForResetAndSkip.DOFade(0, FADE_DURATION).OnComplete(() => onComplete?.Invoke());
                return;
            }

            _canvasGroupForResetAndSkip.DOFade(1, FADE_DURATION).OnComplete(() => onComplete?.Invoke());
        }

        public override bool CheckWin()
        {
            for (int i = 0; i < _winCellIndexes.Length; i++)
            {
                // Passes when each win cell is occupied by some gear; which gear sits there does
                // not matter.
                if (!Array.Exists(_state.GearsPositions, c => c == _winCellIndexes[i]))
                {
                    return false;
                }
            }

            return true;
        }

        public override IEnumerator Skip(bool isChained)
        {          
            _state = new State { GearsPositions = _winCellIndexes.ToArray() };          
            OnStateUpdate?.Invoke(_state);

            // Fades the board out, moves the gears while hidden, then fades back in. Each wait
            // matches FADE_DURATION because the fades are started without callbacks.
            SetVisibleForReset(false, null);
            yield return new WaitForSeconds(FADE_DURATION);

            UpdateState(_state);
            SetVisibleForReset(true, null);
            yield return new WaitForSeconds(FADE_DURATION);

            if (CheckWin())
            {
                OnStageCompleted?.Invoke();
            }
        }

        public void OnButtonClick(MgEnigmadecipheringButton data)
        {
            // Input stays locked until MoveWire finishes, so a second click cannot start while a
            // move is animating.
            LockController.Instance.Lock(this);
            _gearIndexesToBeMoved = new List<int>();
            _tempState = _state.GearsPositions.ToArray();
            _movableCells = new List<int>();

            // sign is +1 when the wire moves toward higher cell indexes (down or right) and -1
            // otherwise.
            int sign = data.MovementType == MovementType.TopToBottom || data.MovementType == MovementType.LeftToRight ? 1 : -1;

            for (int i = 0; i < data.Length; i++)
            {
                if (data.MovementType == MovementType.TopToBottom || data.MovementType == MovementType.BottomToTop)
                {
                    // Vertical moves step a whole row and horizontal moves step one cell. For
                    // example, adjacent cell 1 with length 3, top to bottom on 4 columns, gives
                    // cells 1, 5 and 9.
                    _movableCells.Add(data.AdjacentCellIndex + (sign * i * _columnsCounter));
                }
                else
                {
                    _movableCells.Add(data.AdjacentCellIndex + (sign * i));
                }
            }

            int counter = 0;
            // realLength ends as the number of cells the wire reaches, shortened whenever a gear
            // ahead cannot be pushed far enough.
            int realLength = data.Length;

            // Walks from the farthest cell back toward the button; a gear found at cell i would
            // travel realLength - i cells, up to the current reach.
            for (int i = _movableCells.Count - 1; i > -1; i--)
            {
                counter++;
                var gearIndex = Array.IndexOf(_tempState, _movableCells[i]);
                if (gearIndex != -1)
                {
                    // Example with 4 columns, left to right from cell 0, length 3: gear A at cell
                    // 2 moves 1 to cell 3. Gear B at cell 0 cannot go 3 cells to cell 3, because A
                    // could not go on to cell 4 in the next row. B therefore settles at cell 2,
                    // and the wire reaches 2 cells.
                    realLength = TryToCalculateMovement(realLength - i, _movableCells[i], gearIndex, realLength, data.MovementType, sign);
                    if (realLength == 0)
                        break;
                }
            }
            
            _wire.eulerAngles = GetWireAngle(data.MovementType);
            _wire.position = data.transform.position;
            // The gear nearest the wire's start comes first, which is the order PushGears starts
            // them in.
            _gearIndexesToBeMoved.Sort((i1, i2) => Vector2.Distance(_wire.position, _gears[i1].transform.position) > Vector2.Distance(_wire.position, _gears[i2].transform.position) ? 1 : -1);

            // Top-to-bottom and right-to-left wires grow toward lower coordinates from the top or
            // right edge, so the offset is negated.
            int canvasForButtonRotation = data.MovementType == MovementType.TopToBottom || data.MovementType == MovementType.RightToLeft ? -1 : 1;
            Vector2 target = Vector2.zero;
            float distanceBetweenCells = 0;

            if (data.MovementType == MovementType.TopToBottom || data.MovementType == MovementType.BottomToTop)
            {
                distanceBetweenCells = _cellHeight;
                float yPosition = data.MovementType == MovementType.TopToBottom ? _topLeftCorner.position.y : _bottomRightCorner.position.y;
                // The target is the board edge on the button's side plus realLength cells.
                yPosition += (realLength * canvasForButtonRotation) * _cellHeight;               
                target = new Vector2(_wire.position.x, yPosition);
            }
            else
            {
                distanceBetweenCells = _cellWidth;
                float xPosition = data.MovementType == MovementType.LeftToRight ? _topLeftCorner.position.x : _bottomRightCorner.position.x;
                xPosition += (realLength * canvasForButtonRotation) * _cellWidth;             
                target = new Vector2(xPosition, _wire.position.y);
            }

            if (_gearIndexesToBeMoved.Count > 0)
            {
                StartCoroutine(PushGears(_gearIndexesToBeMoved, distanceBetweenCells));
            }

            StartCoroutine(MoveWire(data.transform.position, target));
        }

        private IEnumerator PushGears(List<int> gearIndexesToBeMoved, float distanceBetweenCells)
        {          
            var gear = _gears[gearIndexesToBeMoved[0]].transform;
            // Waits until the wire is within half a cell of the nearest gear before that gear
            // starts moving.
            while (Vector2.Distance(_wire.transform.position, gear.position) > distanceBetweenCells / 2)
            {
                yield return null;
            }
         
            for (int i = 0; i < gearIndexesToBeMoved.Count; i++)
            {
                Vector2 targetPosition = _cellsPositions[_tempState[gearIndexesToBeMoved[i]]];
                StartCoroutine(MoveGear(gearIndexesToBeMoved[i], targetPosition));
                
                gear = _gears[gearIndexesToBeMoved[i]].transform;
                // Each further gear starts once the previous moving gear comes within one cell of
                // it, so a chain of gears moves one after another.
                while ((i < gearIndexesToBeMoved.Count - 1) && Vector2.Distance(gear.position, _gears[gearIndexesToBeMoved[i + 1]].transform.position) > distanceBetweenCells)
                {
                    yield return null;
                }
            }
        }

        private IEnumerator MoveWire(Vector2 startPosition, Vector2 targetPosition)
        {
          
            // Runs the wire out to the target and back at _speed units per second.
            while (!DragDropHelpMethods.AreVectorsEqual(_wire.position, targetPosition))
            {
                _wire.position = Vector2.MoveTowards(_wire.position, targetPosition, _speed * Time.deltaTime);
                yield return null;
            }

            while (!DragDropHelpMethods.AreVectorsEqual(_wire.position, startPosition))
            {
                _wire.position = Vector2.MoveTowards(_wire.position, startPosition, _speed * Time.deltaTime);
                yield return null;
            }

            // Commits the computed positions, notifies listeners, unlocks input and then checks
            // for a win, all only after the wire is back home.
            _state.GearsPositions = _tempState.ToArray();
            OnStateUpdate?.Invoke(_state);
            LockController.Instance.UnLock(this);

            if (CheckWin())
            {
                OnStageCompleted?.Invoke();
            }
        }

        private IEnumerator MoveGear(int gearIndex, Vector2 targetPosition)
        {          
            var gear = _gears[gearIndex].transform;
            while (!DragDropHelpMethods.AreVectorsEqual(gear.position, targetPosition))
            {
                gear.position = Vector2.MoveTowards(gear.position, targetPosition, _speed * Time.deltaTime);           
                yield return null;
            }
            
            gear.position = targetPosition;
            float alpha = Array.Exists(_winCellIndexes, w => w == _tempState[gearIndex]) ? 1f : 0f;          
            _gears[gearIndex].Fade(alpha);
        }

        /// <summary>
        /// Shortens the push one cell at a time until the gear can move travelDistance cells, and
        /// returns the reduced realLength; a result of 0 stops the caller's scan.
        /// </summary>
        private int TryToCalculateMovement(int travelDistance, int cellIndex, int gearIndex, int realLength, MovementType movementType, int sign)
        {
            int additionalValue = movementType == MovementType.TopToBottom || movementType == MovementType.BottomToTop ? _columnsCounter : 1;

            while (travelDistance != 0 && realLength != 0)
            {               
                if (!CanGearBeMovedToNewCell(gearIndex, cellIndex, movementType, sign, travelDistance))
                {
                    travelDistance--;
                    realLength--;
                    continue;
                }
                else
                {
                    break;
                }
            }
            return realLength;
        }

        /// <summary>
        /// When the gear can travel travelDistance cells, moves it in _tempState and records it. A
        /// gear already in the target cell must itself be movable one cell further, checked
        /// recursively, so a row of touching gears moves together or not at all. A false result
        /// leaves _tempState unchanged.
        /// </summary>
        private bool CanGearBeMovedToNewCell(int gearIndex, int oldCellIndex, MovementType movementType, int sign, int travelDistance)
        {
            int additionalValue = movementType == MovementType.TopToBottom || movementType == MovementType.BottomToTop ? _columnsCounter : 1;
            int newCellIndex = oldCellIndex + (sign * travelDistance * additionalValue);
            // The target must lie inside the grid and, for horizontal moves, stay in the same row.
            // A cell of -1 from row 0 passes the row test because -1 / 4 is 0, so only the range
            // test rejects it.
            if (((additionalValue == 1) && ((oldCellIndex / _columnsCounter) == (newCellIndex / _columnsCounter)) || ((additionalValue == _columnsCounter) && ((oldCellIndex - newCellIndex) % _columnsCounter == 0))) && (newCellIndex > -1 && newCellIndex < _rowsCounter * _columnsCounter))
            {
                int newGearIndex = Array.IndexOf(_tempState, newCellIndex);
                if (newGearIndex != -1)
                {
                    if (CanGearBeMovedToNewCell(newGearIndex, newCellIndex, movementType, sign, 1))
                    {
                        _tempState[gearIndex] = newCellIndex;
                        if (!_gearIndexesToBeMoved.Contains(gearIndex))
                        {
                            _gearIndexesToBeMoved.Add(gearIndex);
                        }
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    _tempState[gearIndex] = newCellIndex;
                    if (!_gearIndexesToBeMoved.Contains(gearIndex))
                    {
                        _gearIndexesToBeMoved.Add(gearIndex);
                    }
                    return true;
                }               
            }
            return false;         
        }

        private Vector3 GetWireAngle(MovementType movementType)
        {
            float wireAngle = 0;
            switch (movementType)
            {
                case MovementType.TopToBottom:
                    wireAngle = 180;
                    break;
                case MovementType.BottomToTop:
                    wireAngle = 0;
                    break;
                case MovementType.LeftToRight:
                    wireAngle = -90;
                    break;
                case MovementType.RightToLeft:
                    wireAngle = 90;
                    break;
            }

            return new Vector3(0.0f, 0.0f, wireAngle);
        }

        public class State : IMgStageState
        {
            /// <summary>
            /// GearsPositions[i] is the cell index of gear i.
            /// </summary>
            public int[] GearsPositions;
        }
    }
}
