/*
 * Runs a sliding puzzle on a grid stored as Map[column][row], where each cell holds a figure Id,
 * which also indexes _figures, or -1 for empty. Clicking a tile next to the main figure moves the
 * main figure and every figure orthogonally joined to it one cell that way. The group is parented
 * under _mainRoot, tweened, then written to the map. The stage is won when occupied cells and
 * figure types match the board's WinPositions. It fails once every figure is joined and that rigid
 * shape cannot match, and the failure is reported when _window closes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using DG.Tweening;
using MG.Base;
using UnityEngine;
using UnityEngine.UI;

namespace MG.Poweroflight
{
    public class MgPoweroflightStage : AMgStageController<MgPoweroflightStage.State>
    {
        [SerializeField] private int _typesCount = 3;
        [SerializeField] private MgPoweroflightBoard _board;
        [SerializeField] private Transform _mainRoot;
        [SerializeField] private MgPoweroflightWindow _window;
        [SerializeField] private int _mainTypeId;
        [SerializeField] private AudioClip _idleClickAudio;
        [SerializeField] private AudioClip _clickAudio;
        [SerializeField] private AudioClip _failAudio;

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed;

        private const float TWEEN_DURATION = 0.3f;

        private MgPoweroflightTile[] _tiles;
        private MgPoweroflightFigure[] _figures;
        private List<List<int>> _indexesOfTypes;
        private MgPoweroflightFigure _mainfigure;
        private CanvasGroup _canvasGroup;
        /// <summary>
        /// Holds the main figure's column and row. UpdateState sets it, so it must run before any
        /// click, and OnClickTile keeps it in step with moves.
        /// </summary>
        private int[] _mainIds;
        /// <summary>
        /// CheckWinCustom tests the literal -1, so the two must stay equal.
        /// </summary>
        private int _emptyValue = -1;

        public override void Init()
        {
            _canvasGroup = GetComponent<CanvasGroup>();

            _tiles = _board.Tiles.ToArray();
            _figures = _board.Figures.ToArray();
            _indexesOfTypes = new List<List<int>>();
            for (int i = 0; i < _typesCount; i++)
            {
                _indexesOfTypes.Add(new List<int>());
            }
            foreach (MgPoweroflightFigure item in _figures)
            {
                // Each type's list holds figure Ids in board order, and Skip hands them out in
                // that order.
                _indexesOfTypes[item.Type].Add(item.Id);
                if (item.Type == _mainTypeId)
                {
                    if (_mainfigure != null)
                    {
                        Debug.LogWarning("not only one figure main on board!!!!!!!!! check figure", item);
                        break;
                    }
                    _mainfigure = item;
                }
            }
            foreach (MgPoweroflightTile tile in _tiles)
            {
                // Clicks reach only tiles whose Image is a raycast target, which SetTilesInput
                // switches.
                tile.OnClick += (MgPoweroflightTile t) => { OnClickTile(t); };
            }
        }

        public override void BeginStage(Action onComplete)
        {
            base.BeginStage(onComplete);
            // A restored state can already be stuck, so the failure check runs as soon as the
            // stage begins.
            if (CheckFail())
            {
                Fail();
            }
        }

        public override IMgStageState GetDefaultState()
        {
            int[][] map = new int[_board.ColumnsCount][];
            for (int i = 0; i < _board.ColumnsCount; i++)
            {
                map[i] = new int[_board.RowsCount];
                Array.Fill(map[i], _emptyValue);
            }
            for (int i = 0; i < _board.Figures.Count; i++)
            {
                MgPoweroflightFigure figure = _board.Figures[i];
                map[figure.DefaultX][figure.DefaultY] = figure.Id;
            }

            return new State { Map = map };
        }

        public override void UpdateState(State state)
        {
            // Figures left under _mainRoot by the last move are returned to the board first, so
            // moving _mainRoot afterwards does not drag them.
            while (_mainRoot.childCount > 0)
            {
                _mainRoot.GetChild(0).SetParent(_board.transform);
            }
            _state = state;
            int[][] typesMatrix = _state.Map;
            for (int i = 0; i < typesMatrix.Length; i++)
            {
                for (int j = 0; j < typesMatrix[i].Length; j++)
                {
                    int figureId = typesMatrix[i][j];
                    if (figureId != _emptyValue)
                    {
                        // Columns go right and rows go down from the pivot, e.g. cell (2,1) sits
                        // at pivot + (2,-1) × Offset.
                        _figures[figureId].transform.position = _board.Pivot.transform.position + (new Vector3(i, -j) * _board.Offset);
                        if (_figures[figureId].Type == _mainTypeId)
                        {
                            _mainIds = new int[2] { i, j };
                        }
                    }
                }
            }
            _mainRoot.position = _mainfigure.transform.position;
            SetTilesInput();
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            _canvasGroup.DOFade(isVisible ? 1 : 0, TWEEN_DURATION).OnComplete(() => { onComplete?.Invoke(); });
        }


        private bool CheckWinCustom(int[][] currentMap = null)
        {
            Image[,] winMatrix = _board.WinPositions;
            int[][] map = currentMap != null ? currentMap : _state.Map;
            for (int i = 0; i < map.Length; i++)
            {
                for (int j = 0; j < map[i].Length; j++)
                {
                    // Cells empty in both match, and an occupancy mismatch fails; otherwise the
                    // figure type must equal that of the MgPoweroflightFigure on the pattern
                    // image.
                    if (map[i][j] == -1 && winMatrix[i, j] == null)
                    {
                        continue;
                    }
                    if (map[i][j] != -1 && winMatrix[i, j] == null || map[i][j] == -1 && winMatrix[i, j] != null)
                    {
                        return false;
                    }
                    if (_figures[map[i][j]].Type != winMatrix[i, j].GetComponent<MgPoweroflightFigure>().Type)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        public override bool CheckWin()
        {
            return CheckWinCustom();
        }

        public override IEnumerator Skip(bool isChained)
        {
            // winMatrix is the same array as _state.Map and supplies only its sizes.
            int[][] winMatrix = _state.Map;
            int[] indexInList = new int[_typesCount];
            Array.Fill(indexInList, 0);
            for (int i = 0; i < winMatrix.Length; i++)
            {
                Array.Fill(_state.Map[i], _emptyValue);
                for (int j = 0; j < winMatrix[i].Length; j++)
                {
                    Image tile = _board.WinPositions[i, j];
                    if (tile != null)
                    {
                        int figureType = tile.GetComponent<MgPoweroflightFigure>().Type;
                        // Each pattern cell takes the next unused Id of its type, so the first
                        // type-0 cell gets the first type-0 figure.
                        _state.Map[i][j] = _indexesOfTypes[figureType][indexInList[figureType]];
                        indexInList[figureType]++;
                    }
                }
            }
            // Fades out, rebuilds the view from the solved map while hidden, fades in, and waits
            // for that before unlocking and completing.
            bool _isAnimating = true;
            SetVisibleForReset(false, () =>
            {
                UpdateState(_state);
                SetVisibleForReset(true, () => { _isAnimating = false; });
            });
            yield return new WaitWhile(() => _isAnimating);
            LockController.Instance.UnLock(this);
            OnStateUpdate?.Invoke(_state);
            OnStageCompleted?.Invoke();
        }

        public void OnClickTile(MgPoweroflightTile tile)
        {
            int[][] map = _state.Map;
            bool hasOneBitMove = false;
            // Both lists grow in step during the flood fill, so allIds[i] is the cell of
            // currentFigures[i].
            List<MgPoweroflightFigure> currentFigures = new List<MgPoweroflightFigure>() { _mainfigure };
            List<List<int>> allIds = new List<List<int>>() { new List<int>() { _mainIds[0], _mainIds[1] } };
            GetAllAttachedFigures(ref currentFigures, ref allIds, _mainIds);

            foreach (MgPoweroflightFigure item in currentFigures)
            {
                if (item.transform.parent != _mainRoot)
                {
                    item.transform.SetParent(_mainRoot);
                }
            }
            for (int i = 0; i < allIds.Count; i++)
            {
                List<int> item = allIds[i];
                // Every touching figure is already in the group, so only the board edge can block:
                // the move is refused if any group cell sits on the edge the tile lies toward.
                if (item[0] <= 0 && tile.X < _mainIds[0] || item[0] >= map.Length - 1 && tile.X > _mainIds[0]
                    || item[1] <= 0 && tile.Y < _mainIds[1] || item[1] >= map[0].Length - 1 && tile.Y > _mainIds[1])
                {
                    hasOneBitMove = true;
                    break;
                }
            }
            // The lock is held for each tween and released in its completion callback.
            LockController.Instance.Lock(this);
            if (hasOneBitMove)
            {
                if (_idleClickAudio)
                {
                    AudioSystem.Instance.PlayEffectSound(_idleClickAudio, false);
                }
                Vector3 point = Vector3.up;
                if (tile.X != _mainIds[0])
                {
                    point = Vector3.right;
                }
                _mainRoot.DOPunchPosition(point * 10f, 1f, 5, 0.7f).OnComplete(()=> { LockController.Instance.UnLock(this); });
                return;
            }
            _mainRoot.DOMove(tile.transform.position, 0.4f).OnComplete(() =>
            {
                // delta is old minus new: main at (2,3) and tile at (3,3) give (-1,0), so a figure
                // at (1,3) is written to (2,3).
                int[] delta = new int[2] { _mainIds[0] - tile.X, _mainIds[1] - tile.Y };
                _mainIds[0] = tile.X;
                _mainIds[1] = tile.Y;
                // All old cells are cleared before any new one is written, so a figure moving into
                // a cell another member just left is not wiped.
                for (int i = 0; i < allIds.Count; i++)
                {
                    List<int> item = allIds[i];
                    _state.Map[item[0]][item[1]] = _emptyValue;
                }
                for (int i = 0; i < allIds.Count; i++)
                {
                    List<int> item = allIds[i];
                    _state.Map[item[0] - delta[0]][item[1] - delta[1]] = currentFigures[i].Id;
                }
                OnStateUpdate?.Invoke(_state);
                SetTilesInput();
                if (_clickAudio)
                {
                    AudioSystem.Instance.PlayEffectSound(_clickAudio, false);
                }
                LockController.Instance.UnLock(this);
                if (CheckWin())
                {
                    OnStageCompleted?.Invoke();
                }
                if (CheckFail())
                {
                    Fail();
                }
            });
        }

        /// <summary>
        /// Only the four tiles orthogonally next to the main figure stay clickable.
        /// </summary>
        private void SetTilesInput()
        {
            int[][] map = _state.Map;
            foreach (MgPoweroflightTile item in _tiles)
            {
                item.GetComponent<Image>().raycastTarget = false;
            }
            for (int i = 0; i < _tiles.Length; i++)
            {
                MgPoweroflightTile item = _tiles[i];
                if (Math.Abs(item.X - _mainIds[0]) == 1 && item.Y == _mainIds[1] || Math.Abs(item.Y - _mainIds[1]) == 1 && item.X == _mainIds[0])
                {
                    item.GetComponent<Image>().raycastTarget = true;
                }
            }
        }

        /// <summary>
        /// Depth-first search over the four orthogonal neighbours of ids; a figure already in
        /// figures is skipped, which ends the recursion.
        /// </summary>
        private void GetAllAttachedFigures(ref List<MgPoweroflightFigure> figures, ref List<List<int>> allIds, int[] ids)
        {
            int[][] map = _state.Map;
            for (int i = ids[0] - 1; i < ids[0] + 2; i += 2)
            {
                if (i >= 0 && i < map.Length)
                {
                    int index = map[i][ids[1]];
                    if (index != _emptyValue && !figures.Contains(_figures[index]))
                    {
                        figures.Add(_figures[index]);
                        allIds.Add(new List<int>() { i, ids[1] });
                        GetAllAttachedFigures(ref figures, ref allIds, new int[2] { i, ids[1] });
                    }
                }
            }
            for (int i = ids[1] - 1; i < ids[1] + 2; i += 2)
            {
                if (i >= 0 && i < map[0].Length)
                {
                    int index = map[ids[0]][i];
                    if (index != _emptyValue && !figures.Contains(_figures[index]))
                    {
                        figures.Add(_figures[index]);
                        allIds.Add(new List<int>() { ids[0], i });
                        GetAllAttachedFigures(ref figures, ref allIds, new int[2] { ids[0], i });
                    }
                }
            }
        }

        /// <summary>
        /// Failure is possible only when every figure is joined, since only then does the shape
        /// stop changing. The check shifts the whole shape so the main figure returns to its
        /// default cell: main at (3,2) with default (1,1) moves every figure by (-2,-1). A figure
        /// landing off the board, or a result that misses the win pattern, means failure. It works
        /// on a copy, leaving _state untouched.
        /// </summary>
        private bool CheckFail()
        {
            List<MgPoweroflightFigure> currentFigures = new List<MgPoweroflightFigure>() { _mainfigure };
            List<List<int>> allIds = new List<List<int>>() { new List<int>() { _mainIds[0], _mainIds[1] } };
            GetAllAttachedFigures(ref currentFigures, ref allIds, _mainIds);

            if (currentFigures.Count == _figures.Length)
            {
                int[][] currentMap = new int[_state.Map.Length][];
                for (int i = 0; i < _state.Map.Length; i++)
                {
                    currentMap[i] = new int[_state.Map[i].Length];
                    _state.Map[i].CopyTo(currentMap[i], 0);
                }
                int[] delta = new int[2] { _mainIds[0] - _mainfigure.DefaultX, _mainIds[1] - _mainfigure.DefaultY };
                for (int i = 0; i < allIds.Count; i++)
                {
                    List<int> item = allIds[i];
                    currentMap[item[0]][item[1]] = _emptyValue;
                }
                for (int i = 0; i < allIds.Count; i++)
                {
                    List<int> item = allIds[i];
                    int x = item[0] - delta[0];
                    int y = item[1] - delta[1];
                    if (x < 0 || x >= currentMap.Length || y < 0 || y >= currentMap[x].Length)
                    {
                        return true;
                    }
                    currentMap[x][y] = currentFigures[i].Id;
                }
                if (!CheckWinCustom(currentMap))
                {
                    return true;
                }
            }
            return false;
        }

        private void Fail()
        {
            if (_failAudio)
            {
                AudioSystem.Instance.PlayEffectSound(_failAudio, false);
            }
            // OnStageFailed is raised only after the player closes the window.
            _window.Show(() => { OnStageFailed?.Invoke(); });
        }

        /// <summary>
        /// Writes the map to the log, padding Ids 0 to 9 with a space so they take two characters
        /// like -1.
        /// </summary>
        private void PrintMatrix(int[][] floorMapArray)
        {
            StringBuilder resultString = new StringBuilder();
            for (int i = 0; i < floorMapArray.Length; i++)
            {
                for (int j = 0; j < floorMapArray[0].Length; j++)
                {
                    if (floorMapArray[j][i] < 10 && floorMapArray[j][i] > -1)
                    {
                        resultString.Append(' ');
                    }
                    resultString.Append(floorMapArray[j][i]);
                    resultString.Append(' ');
                }
                resultString.AppendLine();
            }
            Debug.Log(resultString.ToString());
        }

        public class State : IMgStageState
        {
            /// <summary>
            /// Indexed [column][row]; each cell is a figure Id or -1.
            /// </summary>
            public int[][] Map;
        }
    }
}
