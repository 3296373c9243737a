/*
 * Runs a map-folding puzzle. Tiles from a flat array form a grid, and clicking a row or column
 * handler folds away the two adjacent visible lines beside it while the tiles on either side slide
 * together. Each fold marks the removed original indices in the State and raises OnStateUpdate.
 * After the slide it checks for a win: every target line removed and no wrong fold. Failing that,
 * it checks for a dead end of two rows by two columns. Init must run before UpdateState, which
 * rebuilds the whole visible layout from a State. A cursor coroutine follows the pointer while a
 * handler is hovered.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using MG.Base;
using MG.Base.Tasks;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utilities;

namespace MG.RoadMap
{
    class MgRoadMapStageController : AMgStageController<MgRoadMapStageController.State>
    {
        /// <summary>
        /// A true entry means that row or column has been folded away; entries are indexed by
        /// original grid position.
        /// </summary>
        [Serializable]
        public class State : IMgStageState
        {
            public bool[] RowsState;
            public bool[] ColsState;
        }

        [Header("Common")]
        [SerializeField] private CanvasGroup _canvasGroup;
        [SerializeField] private Transform _backgroundRoot;
        [SerializeField] private Transform _tilesRoot;
        [SerializeField] private Transform _moveFirstRoot;
        [SerializeField] private Transform _moveSecondRoot;
        [SerializeField] private Transform _selectorCursor;
        [SerializeField] private RectTransform _selectorRect;
        [SerializeField] private AudioClip _foldSFX;
        [SerializeField] private float _tilesMoveDuration = 0.25f;
        [Tooltip("Used to calculate fold height or width and calculate selector rect size")]
        [SerializeField] private Vector2 _tileSize = new Vector2(52, 50);

        [Header("Win Conditions")]
        [SerializeField] private int[] _targetRemoveRows;
        [SerializeField] private int[] _targetRemoveCols;

        [Header("Gameplay")]
        [SerializeField] private Image[] _tiles;
        [SerializeField] private int _columnsCount;
        [SerializeField] private PointerEventsHandler[] _rowsHandlers;
        [SerializeField] private PointerEventsHandler[] _colsHandlers;
        /// <summary>
        /// SerializeReference lets this array hold AMgStageTask subclasses; they are handed to an
        /// MgStageTasksSequence together with OnStageFailed when CheckFail passes.
        /// </summary>
        [SerializeReference] private AMgStageTask[] _failTasks;

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed;

        /// <summary>
        /// Set when any removed line is outside the target lists; it blocks CheckWin until
        /// UpdateState recomputes it.
        /// </summary>
        bool _hasMistakenRemove;

        private int _rowsCount;
        /// <summary>
        /// Indexed [column][row], the reverse of the row-major _tiles array.
        /// </summary>
        Image[][] _tilesMatrix;


        /// <summary>
        /// These count folds, not lines, since each fold removes two; they also give how many
        /// handler pairs are hidden at each end.
        /// </summary>
        int _removedColPairs;
        int _removedRowPairs;

        /// <summary>
        /// Original indices of lines still visible, in ascending order; click handlers map handler
        /// positions into these lists.
        /// </summary>
        List<int> _colsOnScreen;
        List<int> _rowsOnScreen;

        Coroutine _cursorSelectorCoroutine;
        PointerEventsHandler _colliderInUse;

        /// <summary>
        /// Each assignment re-runs CheckSelectorCursorCoroutine, so the cursor coroutine and the
        /// selection visibility follow the hover state.
        /// </summary>
        PointerEventsHandler ColliderInUse
        {
            get => _colliderInUse;
            set
            {
                _colliderInUse = value;
                CheckSelectorCursorCoroutine();
            }
        }

        public override void Init()
        {
            _colsOnScreen = new List<int>();
            _rowsOnScreen = new List<int>();

            // Integer division: 20 tiles in 4 columns gives 5 rows, and tiles beyond the last full
            // row never enter the matrix.
            _rowsCount = _tiles.Length / _columnsCount;

            _tilesMatrix = new Image[_columnsCount][];
            for (int colIndex = 0; colIndex < _columnsCount; colIndex++)
            {
                _tilesMatrix[colIndex] = new Image[_rowsCount];
                for (int rowIndex = 0; rowIndex < _rowsCount; rowIndex++)
                {
                    // _tiles is laid out row by row, e.g. with 4 columns, row 2 column 1 is
                    // _tiles[9].
                    var tile = _tiles[rowIndex * _columnsCount + colIndex];
                    _tilesMatrix[colIndex][rowIndex] = tile;
                }
            }

            foreach (var handler in _rowsHandlers)
            {
                handler.OnMouseEnter += OnRowColliderEnter;
                handler.OnMouseClick += OnRowColliderClick;
                // Row and column handlers share one exit callback, since exiting only needs to
                // compare against the hovered handler.
                handler.OnMouseExit += OnRowColumnColliderExit;
            }

            foreach (var handler in _colsHandlers)
            {
                handler.OnMouseEnter += OnColumnColliderEnter;
                handler.OnMouseClick += OnColumnColliderClick;
                handler.OnMouseExit += OnRowColumnColliderExit;
            }

            _selectorCursor.gameObject.SetActive(false);
            _selectorRect.gameObject.SetActive(false);
        }

        public override IMgStageState GetDefaultState()
        {
            return new State()
            {
                RowsState = new bool[_rowsCount],
                ColsState = new bool[_columnsCount]
            };
        }

        public override void BeginStage(Action onComplete)
        {
            base.BeginStage(() =>
            {
                // onComplete runs before the fail check, so a loaded state already at two by two
                // starts the fail tasks as soon as the stage begins.
                onComplete();
                if (CheckFail())
                {
                    new MgStageTasksSequence(_failTasks, OnStageFailed);
                }
            });
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            var tween = _canvasGroup.DOFade(isVisible ? 1 : 0, 0.5f);
            if (onComplete != null)
                tween.OnComplete(onComplete.Invoke);
        }

        public override bool CheckWin()
        {
            // Removed lines must equal the target counts, e.g. 2 row folds for 4 target rows, and
            // _hasMistakenRemove rules out reaching those counts with wrong lines.
            return !_hasMistakenRemove && _removedRowPairs * 2 == _targetRemoveRows.Length && _removedColPairs * 2 == _targetRemoveCols.Length;
        }

        bool CheckFail()
        {
            // Reached after a fold only when CheckWin is false: two visible rows and two visible
            // columns are treated as a dead end.
            return _rowsOnScreen.Count == 2 && _colsOnScreen.Count == 2;
        }

        /// <summary>
        /// Fades out, overwrites _state with the target solution, rebuilds the layout from it,
        /// fades back in, and reports completion if that state wins; OnStateUpdate is not raised
        /// here.
        /// </summary>
        public override IEnumerator Skip(bool isChained)
        {
            yield return _canvasGroup.DOFade(0, 0.5f).WaitForCompletion();
            WriteSkipToState(_state);
            UpdateState(_state);
            yield return _canvasGroup.DOFade(1, 0.5f).WaitForCompletion();
            if (CheckWin())
            {
                OnStageCompleted?.Invoke();
            }
        }

        void WriteSkipToState(State state)
        {
            // Fresh arrays drop earlier folds so that only the target lines end up marked.
            state.RowsState = new bool[_rowsCount];
            state.ColsState = new bool[_columnsCount];
            foreach (var col in _targetRemoveCols)
            {
                state.ColsState[col] = true;
            }

            foreach (var row in _targetRemoveRows)
            {
                state.RowsState[row] = true;
            }
        }

        public override void UpdateState(State state)
        {
            // Clearing the hovered handler stops the cursor coroutine and hides the selection
            // before the layout changes.
            ColliderInUse = null;

            _colsOnScreen.Clear();
            _rowsOnScreen.Clear();

            _hasMistakenRemove = false;

            var mapVisibleSize = Vector2.zero;

            for (int colIndex = 0; colIndex < _columnsCount; colIndex++)
            {
                if (!state.ColsState[colIndex])
                {
                    _colsOnScreen.Add(colIndex);
                    // Visible width sums the first tile of each kept column; the row loop below
                    // sums height the same way from column 0.
                    mapVisibleSize.x += _tilesMatrix[colIndex][0].rectTransform.sizeDelta.x;
                }
                else
                {
                    for (int rowIndex = 0; rowIndex < _rowsCount; rowIndex++)
                    {
                        _tilesMatrix[colIndex][rowIndex].gameObject.SetActive(false);
                    }

                    // A removed column outside the targets flags a mistake, so a restored state
                    // keeps its wrong folds.
                    if (!_targetRemoveCols.Contains(colIndex))
                    {
                        _hasMistakenRemove = true;
                    }
                }
            }

            for (int rowIndex = 0; rowIndex < _rowsCount; rowIndex++)
            {
                if (!state.RowsState[rowIndex])
                {
                    _rowsOnScreen.Add(rowIndex);
                    mapVisibleSize.y += _tilesMatrix[0][rowIndex].rectTransform.sizeDelta.y;
                }
                else
                {
                    for (int colIndex = 0; colIndex < _columnsCount; colIndex++)
                    {
                        _tilesMatrix[colIndex][rowIndex].gameObject.SetActive(false);
                    }

                    if (!_targetRemoveRows.Contains(rowIndex))
                    {
                        _hasMistakenRemove = true;
                    }
                }
            }

            // Integer division: 6 columns with 2 visible gives 2 removed pairs.
            _removedColPairs = (_columnsCount - _colsOnScreen.Count) / 2;
            _removedRowPairs = (_rowsCount - _rowsOnScreen.Count) / 2;

            PrepareVisibleTiles(ref mapVisibleSize);
            PrepareRowColHandlers();
        }

        void PrepareVisibleTiles(ref Vector2 mapVisibleSize)
        {
            // Top-left corner of the visible block, placed so the block is centred on _tilesRoot.
            Vector2 startPosition = new Vector2(mapVisibleSize.x / -2, mapVisibleSize.y / 2) + (Vector2)_tilesRoot.position;

            Vector2 totalOffset = Vector2.zero;
            Vector2 prevTileSize = Vector2.zero;

            foreach (var rowIndex in _rowsOnScreen)
            {
                var rowTileSize = _tilesMatrix[0][rowIndex].rectTransform.sizeDelta;

                totalOffset.x = 0;
                // Moves down by half the previous row's height plus half this row's, reaching this
                // row's centre, e.g. rows of 50 give y -25 then -75.
                totalOffset.y -= (prevTileSize.y + rowTileSize.y) / 2;
                // Reset so each row's first tile sits half a tile in from the left edge; the y
                // step above has already read the previous row's last tile.
                prevTileSize = Vector2.zero;
                foreach (var colIndex in _colsOnScreen)
                {
                    var tile = _tilesMatrix[colIndex][rowIndex];
                    tile.gameObject.SetActive(true);
                    // Brings back tiles that folds left under the move or background roots,
                    // keeping world position until it is set below.
                    tile.transform.SetParent(_tilesRoot, true);
                    var tileSize = tile.rectTransform.sizeDelta;
                    totalOffset += new Vector2((prevTileSize.x + tileSize.x) / 2, 0);
                    _tilesMatrix[colIndex][rowIndex].transform.position = startPosition + totalOffset;
                    prevTileSize = tileSize;
                }
            }
        }

        void PrepareRowColHandlers()
        {
            // Walks pairs from both ends inward and hides the outermost _removedRowPairs pairs,
            // e.g. with 5 handlers and 1 removed pair, handlers 0 and 4 are hidden and 1 to 3 are
            // shown.
            for (int i = 0; i <= _rowsHandlers.Length / 2; i++)
            {
                bool isActive = i >= _removedRowPairs;
                _rowsHandlers[i].gameObject.SetActive(isActive);
                _rowsHandlers[_rowsHandlers.Length - 1 - i].gameObject.SetActive(isActive);
            }

            for (int i = 0; i <= _colsHandlers.Length / 2; i++)
            {
                bool isActive = i >= _removedColPairs;
                _colsHandlers[i].gameObject.SetActive(isActive);
                _colsHandlers[_colsHandlers.Length - 1 - i].gameObject.SetActive(isActive);
            }
        }

        private void OnRowColliderEnter(PointerEventsHandler pointerEventsHandler)
        {
            // Rows rotate the cursor a quarter turn; columns use no rotation.
            _selectorCursor.rotation = Quaternion.Euler(0, 0, 90);
            ColliderInUse = pointerEventsHandler;
            UpdateSelectorRectSize(true);
            _selectorRect.position = pointerEventsHandler.transform.position;
        }

        private void OnRowColliderClick(PointerEventsHandler obj)
        {
            // Visible handlers move inward one per removed pair, so subtracting the pair count
            // maps a handler to a position in _rowsOnScreen, e.g. handler 2 after one fold takes
            // visible rows 2 and 3.
            int rowIndex = Array.IndexOf(_rowsHandlers, obj) + 1 - _removedRowPairs;
            int nextRow = rowIndex + 1;
            int originalRowA = _rowsOnScreen[rowIndex];
            int originalRowB = _rowsOnScreen[nextRow];
            List<Image> tilesToHide = new List<Image>();
            foreach (var rowOnScreenIndex in _rowsOnScreen)
            {
                foreach (var colOnScreenIndex in _colsOnScreen)
                {
                    Image tile = _tilesMatrix[colOnScreenIndex][rowOnScreenIndex];

                    // Original indices can be compared directly because _rowsOnScreen is
                    // ascending: rows above the pair join the first root, the pair goes behind,
                    // and rows below join the second root.
                    if (rowOnScreenIndex < originalRowA)
                    {
                        tile.transform.SetParent(_moveFirstRoot);
                    }
                    else if (rowOnScreenIndex == originalRowA || rowOnScreenIndex == originalRowB)
                    {
                        tile.transform.SetParent(_backgroundRoot);
                        tilesToHide.Add(tile);
                    }
                    else
                    {
                        tile.transform.SetParent(_moveSecondRoot);
                    }
                }
            }

            SetSelectionVisible(false);

            var sequence = DOTween.Sequence();
            // The two roots each move one tile height toward each other, closing the two-row gap
            // between them.
            sequence.Append(_moveFirstRoot.DOMoveY(_moveFirstRoot.position.y - _tileSize.y, _tilesMoveDuration));
            sequence.Join(_moveSecondRoot.DOMoveY(_moveSecondRoot.position.y + _tileSize.y, _tilesMoveDuration));
            // Tiles are hidden and input unlocked only after the slide has finished.
            sequence.AppendCallback(() => FinalizeRemoveTiles(tilesToHide, true));
            sequence.Play();

            // Paired with UnLock(this) in FinalizeRemoveTiles.
            LockController.Instance.Lock(this);
            // Must run before the pair count increments, so it hides the outermost still-active
            // handler pair, the same pair PrepareRowColHandlers would hide for the new count.
            DisableCornerColliders(_rowsHandlers, ref _removedRowPairs);

            // Both folded rows must be targets; a fold with one or none flags a mistake.
            if (_targetRemoveRows.Count(item => item == originalRowA || item == originalRowB) != 2)
            {
                _hasMistakenRemove = true;
            }

            _removedRowPairs++;
            // Runs after the original indices above were read from these positions.
            _rowsOnScreen.RemoveRange(rowIndex, 2);

            // _state is changed in place and then handed to listeners.
            _state.RowsState[originalRowA] = true;
            _state.RowsState[originalRowB] = true;

            OnStateUpdate(_state);

            if (_foldSFX != null)
                AudioSystem.Instance.PlayEffectSound(_foldSFX);
        }

        private void OnColumnColliderEnter(PointerEventsHandler pointerEventsHandler)
        {
            _selectorCursor.rotation = Quaternion.Euler(0, 0, 0);
            ColliderInUse = pointerEventsHandler;
            UpdateSelectorRectSize(false);
            _selectorRect.position = pointerEventsHandler.transform.position;
        }

        private void OnColumnColliderClick(PointerEventsHandler obj)
        {
            // Same mapping as rows, with handlers shifted inward by the removed column pairs.
            int colIndex = Array.IndexOf(_colsHandlers, obj) + 1 - _removedColPairs;
            int nextCol = colIndex + 1;
            int originalColA = _colsOnScreen[colIndex];
            int originalColB = _colsOnScreen[nextCol];
            List<Image> tilesToHide = new List<Image>();
            foreach (var rowOnScreenIndex in _rowsOnScreen)
            {
                foreach (var colOnScreenIndex in _colsOnScreen)
                {
                    Image tile = _tilesMatrix[colOnScreenIndex][rowOnScreenIndex];

                    if (colOnScreenIndex < originalColA) //Front a
                    {
                        tile.transform.SetParent(_moveFirstRoot, true);
                    }
                    else if (colOnScreenIndex == originalColA || colOnScreenIndex == originalColB) //Hide
                    {
                        tilesToHide.Add(tile);
                        tile.transform.SetParent(_backgroundRoot, true);
                    }
                    else //Front b
                    {
                        tile.transform.SetParent(_moveSecondRoot, true);
                    }
                }
            }

            SetSelectionVisible(false);

            var sequence = DOTween.Sequence();
            // Columns on the left move right and columns on the right move left by one tile width
            // each, closing the gap.
            sequence.Append(_moveFirstRoot.DOMoveX(_moveFirstRoot.position.x + _tileSize.x, _tilesMoveDuration));
            sequence.Join(_moveSecondRoot.DOMoveX(_moveSecondRoot.position.x - _tileSize.x, _tilesMoveDuration));
            sequence.AppendCallback(() => FinalizeRemoveTiles(tilesToHide, false));
            sequence.Play();

            LockController.Instance.Lock(this);
            DisableCornerColliders(_colsHandlers, ref _removedColPairs);

            if (_targetRemoveCols.Count(item => item == originalColA || item == originalColB) != 2)
            {
                _hasMistakenRemove = true;
            }

            _removedColPairs++;
            _colsOnScreen.RemoveRange(colIndex, 2);


            _state.ColsState[originalColA] = true;
            _state.ColsState[originalColB] = true;

            OnStateUpdate(_state);

            AudioSystem.Instance.PlayEffectSound(_foldSFX);
        }

        private void DisableCornerColliders(PointerEventsHandler[] handlers, ref int removedPairs)
        {
            // Hides the handler pair at depth removedPairs from each end, and clears the hover if
            // it was on either one so the cursor coroutine stops.
            var first = handlers[removedPairs];
            var end = handlers[handlers.Length - removedPairs - 1];
            first.gameObject.SetActive(false);
            end.gameObject.SetActive(false);
            if (ColliderInUse == first || ColliderInUse == end)
            {
                ColliderInUse = null;
            }
        }

        private void OnRowColumnColliderExit(PointerEventsHandler pointerEventsHandler)
        {
            // Only leaving the currently hovered handler clears the hover, so a late exit from an
            // older handler can't cancel a newer hover.
            if (ColliderInUse == pointerEventsHandler)
            {
                ColliderInUse = null;
            }
        }

        private void FinalizeRemoveTiles(List<Image> selectedTiles, bool isRow)
        {
            foreach (var tile in selectedTiles)
            {
                tile.gameObject.SetActive(false);
            }

            LockController.Instance.UnLock(this);
            // Resizes the selector for the smaller grid and shows it again only if a handler is
            // still hovered, which is when the coroutine is running.
            UpdateSelectorRectSize(isRow);
            if (_cursorSelectorCoroutine != null)
            {
                SetSelectionVisible(true);
            }

            // Win is checked first, so a final fold that leaves two by two still counts as a win.
            if (CheckWin())
            {
                OnStageCompleted();
                return;
            }

            if (CheckFail())
            {
                new MgStageTasksSequence(_failTasks, OnStageFailed);
            }
        }

        void UpdateSelectorRectSize(bool isRow)
        {
            // A row selector spans all visible columns and two tiles of height; a column selector
            // is the reverse, e.g. 4 visible columns of 52 give 208 by 100.
            _selectorRect.sizeDelta = isRow
                ? new Vector3(_colsOnScreen.Count * _tileSize.x, _tileSize.y * 2)
                : new Vector3(_tileSize.x * 2, _rowsOnScreen.Count * _tileSize.y);
        }

        void CheckSelectorCursorCoroutine()
        {
            // Starts following and shows the selection on the first hover, and stops and hides
            // both when the hover clears; repeated calls in the same state do nothing.
            if (ColliderInUse != null)
            {
                if (_cursorSelectorCoroutine == null)
                {
                    _cursorSelectorCoroutine = StartCoroutine(UpdateSelectorCursorPosition());
                    SetSelectionVisible(true);
                }
            }
            else if (_cursorSelectorCoroutine != null)
            {
                StopCoroutine(_cursorSelectorCoroutine);
                _cursorSelectorCoroutine = null;
                SetSelectionVisible(false);
            }
        }

        void SetSelectionVisible(bool isVisible)
        {
            // Asks CursorManager for the hover-hand cursor while a selection is shown and for the
            // default one otherwise.
            CursorManager.Instance.ShowCursor(isVisible ? CURSORTYPE.HOVER_HAND : CURSORTYPE.DEFAULT, true);
            _selectorRect.gameObject.SetActive(isVisible);
            _selectorCursor.gameObject.SetActive(isVisible);
        }

        private IEnumerator UpdateSelectorCursorPosition()
        {
            while (true)
            {
                // Repositions the cursor graphic every frame until CheckSelectorCursorCoroutine
                // stops this loop.
                _selectorCursor.position = Helpers.GetMouseWorldPositionZeroZ();
                yield return null;
            }
        }
    }
}
