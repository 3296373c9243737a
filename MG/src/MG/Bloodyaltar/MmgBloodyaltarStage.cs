/*
 * Runs a grid puzzle in which one arrow press moves every figure one cell in the same direction.
 * Init turns the four corner transforms into a table of cell centres, and State.Positions holds
 * each figure's column and row. OnArrowClick computes all new cells, resolves blocks and overlaps,
 * re-sorts drawing order and tweens the figures. Input stays locked until the last tween ends;
 * then the state is published and CheckWin tests whether the figures with destinations stand on
 * them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using MG.Base;
using Sirenix.OdinInspector;
using UnityEngine;

namespace MG.Bloodyaltar
{
    public class MmgBloodyaltarStage : AMgStageController<MmgBloodyaltarStage.State>
    {
        private const float TWEEN_DURATION = 0.5f;
        /// <summary>
        /// Offsets per arrow name; OnArrowClick looks its argument up here, so it must be one of
        /// these four keys or the dictionary throws. Y grows upward, matching row 0 at the bottom
        /// edge.
        /// </summary>
        private static Dictionary<string, BoardPosition> _directions = new Dictionary<string, BoardPosition>
        {
            {"up", new BoardPosition(0, 1)},
            {"down", new BoardPosition(0, -1)},
            {"left", new BoardPosition(-1, 0)},
            {"right", new BoardPosition(1, 0)}
        };
        /// <summary>
        /// Cell centres indexed [column, row], filled by FillCoordinatesArray.
        /// </summary>
        private Vector2[,] _cellsCoordinates;
        private float _cellWidth;
        private float _cellHeight;
        [SerializeField] private Transform _bottomLeftCorner;
        [SerializeField] private Transform _bottomRightCorner;
        [SerializeField] private Transform _topLeftCorner;
        [SerializeField] private Transform _topRightCorner;
        [SerializeField] private int _rowsCount;
        [SerializeField] private int _columnsCount;
        [SerializeField] private AudioClip _moveFiguresAudio;
        [SerializeField] private Transform[] _figures;
        [SerializeField] private Transform[] _obstacles;
        [SerializeField] private List<BoardPosition> _figuresStartPositions;
        /// <summary>
        /// Target cells for the first _destinations.Count figures; CheckWin looks at no later
        /// figures.
        /// </summary>
        [SerializeField] private List<BoardPosition> _destinations;
        [SerializeField] private List<BoardPosition> _obstaclesPositions;
        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed = () => { };

        public override void Init()
        {
            FillCoordinatesArray();
        }

        /// <summary>
        /// Positions stores figures as interleaved x, y pairs: figure i uses entries 2i and 2i + 1.
        /// Start cells (2,0) and (1,3) give [2, 0, 1, 3].
        /// </summary>
        public override IMgStageState GetDefaultState()
        {
            State defaultState = new State();
            defaultState.Positions = new int[_figures.Length * 2];
            for (int i = 0; i < defaultState.Positions.Length; i += 2)
            {
                defaultState.Positions[i] = _figuresStartPositions[i / 2].X;
                defaultState.Positions[i + 1] = _figuresStartPositions[i / 2].Y;
            }
            return defaultState;
        }

        /// <summary>
        /// Snaps figures to their cells without tweening; the layer order is computed from the
        /// state, not the transforms, so it can run first.
        /// </summary>
        public override void UpdateState(State state)
        {
            _state = state;
            SetFiguresObstaclesLayers();
            for (int i = 0; i < _figures.Length; i++)
                _figures[i].localPosition = GetFigurePosition(i);
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete = null)
        {
            float newScale = isVisible ? 1 : 0;
            ScaleFiguresForSkipReset(newScale, onComplete: () => { onComplete?.Invoke(); });
        }

        public override bool CheckWin()
        {
            for (int i = 0; i < _destinations.Count; i++)
                if (_state.Positions[i * 2] != _destinations[i].X || _state.Positions[i * 2 + 1] != _destinations[i].Y)
                    return false;
            return true;
        }

        /// <summary>
        /// Publishes the solved positions first, then shrinks the figures, snaps them into place at
        /// scale 0 and grows them back, each phase lasting TWEEN_DURATION.
        /// </summary>
        public override IEnumerator Skip(bool isChained)
        {
            _state.Positions = new int[_figures.Length * 2];
            for (int i = 0; i < _destinations.Count; i++)
            {
                _state.Positions[i * 2] = _destinations[i].X;
                _state.Positions[i * 2 + 1] = _destinations[i].Y;
            }
            OnStateUpdate?.Invoke(_state);
            ScaleFiguresForSkipReset(0);
            yield return new WaitForSeconds(TWEEN_DURATION);
            UpdateState(_state);
            ScaleFiguresForSkipReset(1);
            yield return new WaitForSeconds(TWEEN_DURATION);
            if (CheckWin()) OnStageCompleted?.Invoke();
        }

        /// <summary>
        /// Divides the top edge by the column count and the left edge by the row count to get cell
        /// size, then insets the corner cells by half a cell. With a 400 by 300 board of 4 columns
        /// and 3 rows, cells are 100 by 100 and the bottom-left centre sits 50 right and 50 up from
        /// its corner.
        /// </summary>
        private void FillCoordinatesArray()
        {
            _cellWidth = Vector2.Distance(_topLeftCorner.localPosition, _topRightCorner.localPosition) / _columnsCount;
            _cellHeight = Vector2.Distance(_topLeftCorner.localPosition, _bottomLeftCorner.localPosition) / _rowsCount;
            _cellsCoordinates = new Vector2[_columnsCount, _rowsCount];
            _cellsCoordinates[0, 0] = Vector2.MoveTowards(_bottomLeftCorner.localPosition, _bottomRightCorner.localPosition, _cellWidth / 2);
            _cellsCoordinates[0, _rowsCount - 1] = Vector2.MoveTowards(_topLeftCorner.localPosition, _topRightCorner.localPosition, _cellWidth / 2);
            _cellsCoordinates[_columnsCount - 1, 0] = Vector2.MoveTowards(_bottomRightCorner.localPosition, _bottomLeftCorner.localPosition, _cellWidth / 2);
            _cellsCoordinates[_columnsCount - 1, _rowsCount - 1] = Vector2.MoveTowards(_topRightCorner.localPosition, _topLeftCorner.localPosition, _cellWidth / 2);
            _cellsCoordinates[0, 0] = Vector2.MoveTowards(_cellsCoordinates[0, 0], _cellsCoordinates[0, _rowsCount - 1], _cellHeight / 2);
            _cellsCoordinates[0, _rowsCount - 1] = Vector2.MoveTowards(_cellsCoordinates[0, _rowsCount - 1], _cellsCoordinates[0, 0], _cellHeight / 2);
            _cellsCoordinates[_columnsCount - 1, 0] = Vector2.MoveTowards(_cellsCoordinates[_columnsCount - 1, 0], _cellsCoordinates[_columnsCount - 1, _rowsCount - 1], _cellHeight / 2);
            _cellsCoordinates[_columnsCount - 1, _rowsCount - 1] = Vector2.MoveTowards(_cellsCoordinates[_columnsCount - 1, _rowsCount - 1], _cellsCoordinates[_columnsCount - 1, _rowsCount - 1], _cellHeight / 2);
            // The first and last columns are filled upward one cell height at a time from their
            // bottom cells; MoveTowards stops at the top cell, so it cannot overshoot.
            for (int i = 1; i < _rowsCount; i++)
            {
                _cellsCoordinates[0, i] = Vector2.MoveTowards(_cellsCoordinates[0, i - 1], _cellsCoordinates[0, _rowsCount - 1], _cellHeight);
                _cellsCoordinates[_columnsCount - 1, i] = Vector2.MoveTowards(_cellsCoordinates[_columnsCount - 1, i - 1], _cellsCoordinates[_columnsCount - 1, _rowsCount - 1], _cellHeight);
            }
            // Inner columns are stepped one cell width from the column to their left toward the
            // same row of the last column.
            for (int i = 1; i < _columnsCount - 1; i++)
                for (int j = 0; j < _rowsCount; j++)
                    _cellsCoordinates[i, j] = Vector2.MoveTowards(_cellsCoordinates[i - 1, j], _cellsCoordinates[_columnsCount - 1, j], _cellWidth);
        }

        /// <summary>
        /// Orders figures and obstacles as siblings by y, highest first, so objects lower on the
        /// board get higher sibling indices and are drawn later in a UI hierarchy.
        /// </summary>
        private void SetFiguresObstaclesLayers()
        {
            float[] layers = new float[_figures.Length + _obstacles.Length];
            float[] sortedLayers = new float[_figures.Length + _obstacles.Length];
            for (int i = 0; i < _figures.Length; i++)
            {
                layers[i] = GetFigurePosition(i).y;
                sortedLayers[i] = layers[i];
            }
            for (int i = _figures.Length; i < layers.Length; i++)
            {
                layers[i] = GetObstaclePosition(i - _figures.Length).y;
                sortedLayers[i] = layers[i];
            }
            Array.Sort(sortedLayers);
            Array.Reverse(sortedLayers);
            for (int i = 0; i < sortedLayers.Length; i++)
            {
                int index = Array.IndexOf(layers, sortedLayers[i]);
                if (index < _figures.Length)
                    _figures[index].SetSiblingIndex(i);
                else
                    _obstacles[index - _figures.Length].SetSiblingIndex(i);
            }
        }

        /// <summary>
        /// The lock is released here when nothing moves, otherwise by the last figure's tween in
        /// MoveFigures.
        /// </summary>
        public void OnArrowClick(string direction)
        {
            LockController.Instance.Lock(this);
            List<BoardPosition> newPositions = new List<BoardPosition>();
            for (int i = 0; i < _figures.Length; i++)
            {
                // A figure whose target is an obstacle or off the board keeps its old cell;
                // figures are not checked against each other yet.
                BoardPosition newPosition = new BoardPosition(_state.Positions[i * 2] + _directions[direction].X, _state.Positions[i * 2 + 1] + _directions[direction].Y);
                if (DoesCollideWithObstacle(newPosition) || DoesHitBorders(newPosition))
                {
                    newPosition.X = _state.Positions[i * 2];
                    newPosition.Y = _state.Positions[i * 2 + 1];
                }
                newPositions.Add(newPosition);
            }
            // Repeats until no two figures share a cell: for the first clashing pair, figure i is
            // sent back if it moved, otherwise figure j, and the scan restarts because a reverted
            // figure can clash again. With A at (1,0), B at (2,0) and an obstacle at (3,0),
            // pressing right keeps B at (2,0), A's target clashes with it, and A returns to (1,0).
            bool arePositionsCovered = true;
            while (arePositionsCovered)
            {
                arePositionsCovered = false;
                for (int i = 0; i < _figures.Length && !arePositionsCovered; i++)
                {
                    for (int j = i + 1; j < _figures.Length; j++)
                    {
                        if (ArePositionsEqual(newPositions[i], newPositions[j]))
                        {
                            BoardPosition oldPosition1 = new BoardPosition(_state.Positions[i * 2], _state.Positions[i * 2 + 1]);
                            BoardPosition oldPosition2 = new BoardPosition(_state.Positions[j * 2], _state.Positions[j * 2 + 1]);
                            if (!ArePositionsEqual(newPositions[i], oldPosition1)) 
                                newPositions[i] = oldPosition1;
                            else if (!ArePositionsEqual(newPositions[j], oldPosition2)) 
                                newPositions[j] = oldPosition2;
                            arePositionsCovered = true;
                            break;
                        }
                    }
                }
            }
            // Old positions are kept so a press that moves nothing skips the sound, re-layering
            // and tweens.
            int[] oldPositions = _state.Positions.ToArray();
            for (int i = 0; i < _figures.Length; i++)
            {
                _state.Positions[i * 2] = newPositions[i].X;
                _state.Positions[i * 2 + 1] = newPositions[i].Y;
            }
            if (!oldPositions.SequenceEqual(_state.Positions))
            {
                SetFiguresObstaclesLayers();
                MoveFigures();
            }
            else
                LockController.Instance.UnLock(this);
        }

        /// <summary>
        /// All tweens share TWEEN_DURATION, so only the last figure's tween carries the completion
        /// work of publishing, unlocking and checking for a win.
        /// </summary>
        private void MoveFigures()
        {
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(_moveFiguresAudio);
            for (int i = 0; i < _figures.Length; i++)
            {
                if (i != _figures.Length - 1)
                    _figures[i].DOLocalMove(GetFigurePosition(i), TWEEN_DURATION);
                else
                {
                    _figures[i].DOLocalMove(GetFigurePosition(i), TWEEN_DURATION).OnComplete(() =>
                    {
                        OnStateUpdate?.Invoke(_state);
                        LockController.Instance.UnLock(this);
                        if (CheckWin()) OnStageCompleted?.Invoke();
                    });
                }
            }
        }

        private bool DoesCollideWithObstacle(BoardPosition newPosition)
        {
            foreach (BoardPosition obstaclePosition in _obstaclesPositions)
                if (ArePositionsEqual(obstaclePosition, newPosition))
                    return true;
            return false;
        }

        /// <summary>
        /// Moves are a single step, so reaching exactly _columnsCount or _rowsCount, or going below
        /// zero, is enough to detect leaving the board.
        /// </summary>
        private bool DoesHitBorders(BoardPosition newPosition)
        {
            return newPosition.X == _columnsCount || newPosition.X < 0 || newPosition.Y == _rowsCount || newPosition.Y < 0;
        }

        private bool ArePositionsEqual(BoardPosition position1, BoardPosition position2)
        {
            return position1.X == position2.X && position1.Y == position2.Y;
        }

        private Vector3 GetFigurePosition(int figureIndex)
        {
            int x = _state.Positions[figureIndex * 2];
            int y = _state.Positions[figureIndex * 2 + 1];
            return _cellsCoordinates[x, y];
        }

        private Vector3 GetObstaclePosition(int obstacleIndex)
        {
            return _cellsCoordinates[_obstaclesPositions[obstacleIndex].X, _obstaclesPositions[obstacleIndex].Y];
        }

        /// <summary>
        /// Every figure's scale tween has the same duration, so attaching the callback to figure 0
        /// alone fires it when all finish together.
        /// </summary>
        private void ScaleFiguresForSkipReset(float newScale, Action onComplete = null)
        {
            for (int i = 1; i < _figures.Length; i++)
                _figures[i].DOScale(newScale, TWEEN_DURATION);
            _figures[0].DOScale(newScale, TWEEN_DURATION).OnComplete(() => { onComplete?.Invoke(); });
        }

        public class State : IMgStageState
        {
            public int[] Positions;
        }

        [Serializable]
        public class BoardPosition
        {
            public int X;
            public int Y;

            public BoardPosition(int x, int y)
            {
                X = x;
                Y = y;
            }
        }
    }
}
