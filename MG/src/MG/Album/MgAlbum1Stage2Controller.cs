/*
 * Runs a map puzzle stage in which the player builds a route across a tile grid, starting on the
 * first tile of _correctOrder and heading for its last. Init caches tile images, subscribes to
 * clicks and builds a column-major matrix from the row-major _mapTiles. UpdateState resets the
 * board and replays the saved tile indices without animation. Each click on a highlighted
 * neighbour marks the tile used, draws a pooled road from the previous tile, records the index,
 * raises OnStateUpdate and checks it against _correctOrder. A complete route with no mistakes
 * raises OnStageCompleted; a wrong route fails once it reaches the grid's outer ring, and so does
 * any dead end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using MG.Base;

using UnityEngine;
using UnityEngine.UI;
using Utilities;

namespace MG.Album
{
    [Serializable]
    public class MgAlbum1StageState : IMgStageState
    {
        /// <summary>
        /// Indices into _mapTiles of the tiles clicked after the start tile, in click order. The
        /// start tile itself is not stored.
        /// </summary>
        public List<int> Steps;

        public MgAlbum1StageState()
        {
            Steps = new List<int>();
        }
    }

    public class MgAlbum1Stage2Controller : AMgStageController<MgAlbum1StageState>
    {
        [SerializeField] private CanvasGroup _canvasGroup;

        /// <summary>
        /// _mapTiles is laid out row by row with this many columns. The row count is the integer
        /// quotient: 20 tiles and 5 columns give 4 rows.
        /// </summary>
        [SerializeField] private int _columnsCount;
        [SerializeField] private PointerEventsHandler[] _mapTiles;
        /// <summary>
        /// The first entry is the start tile and the last is the target. Every entry in between
        /// must be visited in this order.
        /// </summary>
        [SerializeField] private PointerEventsHandler[] _correctOrder;

        [SerializeField] private Image[] _taskPanelItems;
        [SerializeField] private Image _taskPanelHighlighter;

        [SerializeField] private CanvasGroup _tileHighlightersGroup;
        /// <summary>
        /// Markers are picked by how many tiles are already highlighted, so one tile's neighbours
        /// can use up to four of them.
        /// </summary>
        [SerializeField] private Image[] _tileHighlighters;
        [SerializeField] private Image _targetHighlight;

        [SerializeField] private CanvasGroup _roadsGroup;
        [SerializeField] private RectTransform _roadPrefab;

        [SerializeField] private AudioClip _tileClickSfx;
        [SerializeField] private AudioClip _failedSfx;

        private SimplePool<RectTransform> _roadsPool;

        private PointerEventsHandler[][] _tilesMatrix;

        private List<RectTransform> _usedRoads;

        private int _rowsCount;
        private bool _hasMistakes;
        private int _currentStep;

        private Image[] _tileImagesCache;
        private List<PointerEventsHandler> _highlightedTiles;
        private List<PointerEventsHandler> _usedTiles;

        /// <summary>
        /// The end of the current route. UpdateState always adds the start tile first, so the list
        /// is not empty when this is read.
        /// </summary>
        private PointerEventsHandler LastTile => _usedTiles[^1];

        private Color TransparentWhite => new Color(1, 1, 1, 0);

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed;

        public override void Init()
        {
            // Factory the pool uses to instantiate a road under _roadsGroup.
            _roadsPool = new SimplePool<RectTransform>(() =>
            {
                return Instantiate(_roadPrefab, _roadsGroup.transform);
            });

            _usedRoads = new List<RectTransform>();

            _highlightedTiles = new List<PointerEventsHandler>(3);
            _usedTiles = new List<PointerEventsHandler>();

            _tileImagesCache = new Image[_mapTiles.Length];

            for (int i = 0; i < _mapTiles.Length; i++)
            {
                PointerEventsHandler tile = _mapTiles[i];
                _tileImagesCache[i] = tile.GetComponent<Image>();

                tile.OnMouseClick += OnMapTileClick;
            }

            _rowsCount = _mapTiles.Length / _columnsCount;

            // Indexed as [col][row]. The tile at row r, column c is _mapTiles[r * columns + c];
            // with 5 columns, row 2 column 1 is index 11.
            _tilesMatrix = new PointerEventsHandler[_columnsCount][];
            for (int colIdx = 0; colIdx < _columnsCount; colIdx++)
            {
                _tilesMatrix[colIdx] = new PointerEventsHandler[_rowsCount];
                for (int rowIdx = 0; rowIdx < _rowsCount; rowIdx++)
                {
                    PointerEventsHandler tile = _mapTiles[rowIdx * _columnsCount + colIdx];
                    _tilesMatrix[colIdx][rowIdx] = tile;
                }
            }

            if (_targetHighlight != null)
            {
                _targetHighlight.color = TransparentWhite;
            }

            _tileHighlightersGroup.alpha = 0;

            if (_roadsGroup != null)
            {
                _roadsGroup.alpha = 0;
            }
        }

        public override IMgStageState GetDefaultState()
        {
            return new MgAlbum1StageState();
        }

        public override void UpdateState(MgAlbum1StageState state)
        {
            _state = state;

            _hasMistakes = false;
            _currentStep = 0;

            _highlightedTiles.Clear();
            _usedTiles.Clear();

            // Roads from the previous attempt go back to the pool before the list is cleared, so
            // they can be reused.
            foreach (RectTransform usedRoad in _usedRoads)
            {
                _roadsPool.Push(usedRoad);
            }

            _usedRoads.Clear();

            PointerEventsHandler startTile = _correctOrder[0];

            // Every tile is made transparent. After that the start tile is fully shown, its
            // neighbours are half shown and the target is fully shown.
            foreach (Image tileImage in _tileImagesCache)
            {
                if (tileImage != null)
                {
                    tileImage.color = new Color(1, 1, 1, 0);
                }
            }

            SetTileVisible(startTile);

            _usedTiles.Add(startTile);

            SetVisibleNearTiles(startTile);

            PointerEventsHandler endTile = _correctOrder[^1];
            SetTileVisible(endTile);

            // The saved steps are replayed without animation. Each SetTileUsed also re-runs
            // CheckMistake, which rebuilds _hasMistakes, and _currentStep ends up equal to the
            // number of replayed steps.
            for (int i = 0; i < _state.Steps.Count; i++)
            {
                int tileIdx = _state.Steps[i];

                PointerEventsHandler useTile = _mapTiles[tileIdx];

                SetTileUsed(useTile, false);

                _currentStep++;
            }

            (int col, int row) = GetColRowTuple(LastTile);
            HighlightNearTiles(col, row);

            if (_taskPanelHighlighter != null)
            {
                // The task highlight wraps around the panel: with 3 items, step 4 lands on item 1.
                _taskPanelHighlighter.transform.position = _taskPanelItems[_currentStep % _taskPanelItems.Length].transform.position;
            }
        }

        public override void BeginStage(Action onComplete)
        {
            // Highlights and roads are shown only once the base stage's own start sequence has
            // completed.
            base.BeginStage(() =>
            {
                if (_targetHighlight != null)
                {
                    _targetHighlight.DOFade(1, 0.5f);
                }

                (int col, int row) = GetColRowTuple(LastTile);
                HighlightNearTiles(col, row);

                _tileHighlightersGroup.DOFade(1, 0.5f);

                if (_roadsGroup != null)
                {
                    _roadsGroup.alpha = 1;
                }

                onComplete.Invoke();
            });
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            float alpha = isVisible ? 1 : 0;

            Sequence sequence = DOTween.Sequence();

            if (_roadsGroup != null)
            {
                sequence.Append(_roadsGroup.DOFade(alpha, 0.5f));
            }
            // The group fades run together over 0.5 s, and the callback is appended after them.
            sequence.Join(_tileHighlightersGroup.DOFade(alpha, 0.5f));

            if (_taskPanelHighlighter != null)
            {
                sequence.Join(_taskPanelHighlighter.DOFade(alpha, 0.5f));
            }

            if (onComplete != null)
            {
                sequence.AppendCallback(() => onComplete?.Invoke());
            }
        }

        public override bool CheckWin()
        {
            // Public form of the win test: the route has full length and no mistakes were made.
            return _usedTiles.Count == _correctOrder.Length && !_hasMistakes;
        }

        public override IEnumerator Skip(bool isChained)
        {
            if (!isChained)
            {
                SetVisibleForReset(false, null);

                yield return new WaitForSeconds(0.5f);
            }

            // Skip resets to the default state, reports it, rebuilds the board and then clicks
            // each remaining tile of the correct order every 0.25 s. The clicks pass through
            // OnMapTileClick, so each tile must be highlighted as a neighbour of the one before.
            // The board is faded out first only when the skip is not chained.
            _state = GetDefaultState() as MgAlbum1StageState;
            OnStateUpdate?.Invoke(_state);

            UpdateState(_state);

            SetVisibleForReset(true, null);

            yield return new WaitForSeconds(0.5f);

            for (int i = 1; i < _correctOrder.Length; i++)
            {
                PointerEventsHandler tile = _correctOrder[i];

                OnMapTileClick(tile);

                yield return new WaitForSeconds(0.25f);
            }
        }

        private void OnMapTileClick(PointerEventsHandler tile)
        {
            // Only highlighted tiles accept clicks, which limits a move to the unused neighbours
            // of the last tile.
            if (!_highlightedTiles.Contains(tile))
            {
                return;
            }

            AudioSystem.Instance.PlayEffectSound(_tileClickSfx);

            int tileIdx = Array.FindIndex(_mapTiles, item => item == tile);

            SetTileUsed(tile);

            _state.Steps.Add(tileIdx);
            OnStateUpdate?.Invoke(_state);

            // For example, with 5 columns index 13 gives row 2 and column 3.
            int currentStepTileRow = tileIdx / _columnsCount;
            int currentStepTileCol = tileIdx % _columnsCount;

            // The task highlight advances before the win check, so it also moves on the final
            // step.
            SelectNextTask();

            if (CheckWin(currentStepTileCol, currentStepTileRow))
            {
                HideTileHighlights();

                return;
            }
            // Runs after CheckWin and only while the route is incomplete.
            HighlightNearTiles(currentStepTileCol, currentStepTileRow);
        }

        private void SetTileUsed(PointerEventsHandler tile, bool isNeedAnim = true)
        {
            SetTileVisible(tile);

            _usedTiles.Add(tile);
            DrawPath(tile.transform.position, isNeedAnim);

            SetVisibleNearTiles(tile);

            CheckMistake();
        }

        private void SelectNextTask()
        {
            if (_taskPanelHighlighter == null)
            {
                return;
            }

            _currentStep++;

            Image task = _taskPanelItems[_currentStep % _taskPanelItems.Length];

            _taskPanelHighlighter.transform.DOMoveY(task.transform.position.y, 0.25f);
        }

        private void HighlightNearTiles(int tileCol, int tileRow)
        {
            // Old highlights must be cleared first, because TryHighlightTile picks each marker by
            // the current highlight count.
            HideTileHighlights();
            
            int highlightedTilesCount = 0;

            if (tileCol - 1 >= 0 && TryHighlightTile(_tilesMatrix[tileCol - 1][tileRow]))
            {
                highlightedTilesCount++;
            }

            if (tileCol + 1 < _columnsCount && TryHighlightTile(_tilesMatrix[tileCol + 1][tileRow]))
            {
                highlightedTilesCount++;
            }

            if (tileRow - 1 >= 0 && TryHighlightTile(_tilesMatrix[tileCol][tileRow - 1]))
            {
                highlightedTilesCount++;
            }

            if (tileRow + 1 < _rowsCount && TryHighlightTile(_tilesMatrix[tileCol][tileRow + 1]))
            {
                highlightedTilesCount++;
            }

            // A tile with no unused neighbour is a dead end, so the stage fails.
            if (highlightedTilesCount == 0)
            {
                PlayStageFailed();
            }
        }

        private void SetVisibleNearTiles(PointerEventsHandler tile)
        {
            (int col, int row) = GetColRowTuple(tile);

            SetVisibleNearTiles(col, row);
        }

        private void SetVisibleNearTiles(int tileCol, int tileRow)
        {
            // Neighbours are shown at half opacity as a preview of possible moves.
            const float alpha = 0.5f;

            if (tileCol - 1 >= 0)
            {
                SetTileVisible(_tilesMatrix[tileCol - 1][tileRow], alpha);
            }

            if (tileCol + 1 < _columnsCount)
            {
                SetTileVisible(_tilesMatrix[tileCol + 1][tileRow], alpha);
            }

            if (tileRow - 1 >= 0)
            {
                SetTileVisible(_tilesMatrix[tileCol][tileRow - 1], alpha);
            }

            if (tileRow + 1 < _rowsCount)
            {
                SetTileVisible(_tilesMatrix[tileCol][tileRow + 1], alpha);
            }
        }

        private void SetTileVisible(PointerEventsHandler tile, float alpha = 1f)
        {
            // Used tiles keep their look. The target is not dimmed, because 0.5 is below 0.6, so
            // it stays fully visible.
            if (_usedTiles.Contains(tile) || alpha < 0.6f && tile == _correctOrder[^1])
            {
                return;
            }

            int idx = Array.IndexOf(_mapTiles, tile);

            Image tileImage = _tileImagesCache[idx];

            if (tileImage == null)
            {
                return;
            }

            tileImage.color = new Color(1, 1, 1, alpha);
        }

        private bool TryHighlightTile(PointerEventsHandler tile)
        {
            if (_usedTiles.Contains(tile))
            {
                return false;
            }

            // The new highlight counts as a valid click target and gets the finger cursor.
            Image highlight = _tileHighlighters[_highlightedTiles.Count];
            highlight.gameObject.SetActive(true);
            highlight.transform.position = tile.transform.position;

            _highlightedTiles.Add(tile);

            tile.GetComponent<PointerEnterHandler>().CursorType = CURSORTYPE.FINGER;

            return true;
        }

        private void HideTileHighlights()
        {
            foreach (Image highlight in _tileHighlighters)
            {
                highlight.gameObject.SetActive(false);
            }

            foreach (PointerEventsHandler highlightedTile in _highlightedTiles)
            {
                highlightedTile.GetComponent<PointerEnterHandler>().CursorType = CURSORTYPE.DEFAULT;
            }

            CursorManager.Instance.ShowCursor(CURSORTYPE.DEFAULT, false);
            _highlightedTiles.Clear();
        }

        private void DrawPath(Vector3 target, bool isNeedAnim = true)
        {
            if (_roadPrefab == null)
            {
                return;
            }

            RectTransform newRoad = _roadsPool.Pop();
            _usedRoads.Add(newRoad);
            
            // The new tile has just been added, so the second-to-last entry is the previous tile
            // and the road starts there. The road is rotated toward the target: a target straight
            // above the source gives an angle of 90 degrees.
            Vector3 source = _usedTiles[^2].transform.position;
            newRoad.transform.position = source;
            
            Vector3 offset = target - source;
            if (isNeedAnim)
            {
                // When animated, the road grows from zero width to the full distance over 0.25 s.
                newRoad.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 0);
                newRoad.DOSizeDelta(new Vector2(offset.magnitude, newRoad.sizeDelta.y), 0.25f);
            }
            else
            {
                newRoad.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, offset.magnitude);
            }

            Vector3 direction = offset.normalized;
            var angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
            newRoad.transform.rotation = Quaternion.Euler(0 , 0 , angle);
        }

        private void CheckMistake()
        {
            // The newest tile's position in the route is compared with the same position in
            // _correctOrder. Once _hasMistakes is set it stays set until UpdateState resets it.
            int nextWayIdx = _usedTiles.Count - 1;

            // A route longer than the correct order counts as a mistake.
            if (nextWayIdx >= _correctOrder.Length)
            {
                _hasMistakes = true;

                return;
            }

            if (_usedTiles[nextWayIdx] != _correctOrder[nextWayIdx])
            {
                _hasMistakes = true;
            }

            return;
        }

        private bool CheckWin(int currentStepTileCol, int currentStepTileRow)
        {
            bool hasStageCompleted = _usedTiles.Count == _correctOrder.Length;

            if (_hasMistakes)
            {
                // Edge means the left or right column, and border means the top or bottom row. A
                // wrong route fails only when it reaches either one.
                bool isEdge = currentStepTileCol == 0 || currentStepTileCol == _columnsCount - 1;
                bool isBorder = currentStepTileRow == 0 || currentStepTileRow == _rowsCount - 1;

                if (!isEdge && !isBorder)
                {
                    return false;
                }

                // The stage fails here but false is still returned, so OnMapTileClick goes on to
                // highlight neighbours.
                PlayStageFailed();
            }
            else if (hasStageCompleted)
            {
                OnStageCompleted?.Invoke();

                return true;
            }

            return false;
        }

        private (int col, int row) GetColRowTuple(PointerEventsHandler tile)
        {
            int tileIdx = Array.FindIndex(_mapTiles, item => item == tile);

            int row = tileIdx / _columnsCount;
            int col = tileIdx % _columnsCount;

            return (col, row);
        }

        private void PlayStageFailed()
        {
            AudioSystem.Instance.PlayEffectSound(_failedSfx);
            OnStageFailed?.Invoke();
        }
    }
}
