/*
 * Runs a folding puzzle on a grid of UI tiles. The player hovers over handlers between rows or
 * columns and clicks to remove two adjacent visible lines, and the tiles on either side then slide
 * together. Awake builds a column-major matrix from the serialized tiles and hooks the handlers.
 * SetState rebuilds the visible row and column lists from saved flags, lays the visible tiles out
 * centred on the main root and enables only the handlers that still apply. Each click reparents
 * tiles into two moving roots, tweens them, records whether the pair was a target, raises the
 * change events and, when the tween ends, checks for a win or a fail.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using Utilities;
using UnityEngine;
using UnityEngine.UI;

public class MgRoadMapController : MonoBehaviour
{
    [SerializeField] private CanvasGroup _canvasGroup;
    [SerializeField] private Animation _animation;
    [SerializeField] private Image[] _tiles;
    /// <summary>
    /// Tiles per row in _tiles; _rowsCount is derived from it in Awake by integer division, so
    /// trailing tiles beyond a whole row are left out of the matrix.
    /// </summary>
    [SerializeField] private int _columnsCount;
    
    /// <summary>
    /// _backgroundRoot receives the tiles being removed so they stay in place during a fold;
    /// _mainRoot is the resting parent and the centre of the layout.
    /// </summary>
    [SerializeField] private Transform _backgroundRoot;
    [SerializeField] private Transform _mainRoot;
    /// <summary>
    /// Temporary parents for a fold: tiles before the removed pair go under _moveFirstRoot and
    /// tiles after it under _moveSecondRoot, so moving each root by one tile size closes the
    /// two-line gap.
    /// </summary>
    [SerializeField] private Transform _moveFirstRoot;
    [SerializeField] private Transform _moveSecondRoot;
    
    [SerializeField] private Transform _selectorCursor;
    [SerializeField] private RectTransform _selectorRect;
    
    /// <summary>
    /// Handlers work in mirrored pairs: index i and Length-1-i are enabled or disabled together,
    /// outermost pair first.
    /// </summary>
    [SerializeField] private PointerEventsHandler[] _rowsHandlers;
    [SerializeField] private PointerEventsHandler[] _colsHandlers;

    /// <summary>
    /// Original row and column indices that must be removed to win; IsWin compares twice the
    /// removed pair count with these lengths.
    /// </summary>
    [SerializeField] private int[] _targetRemoveRows;
    [SerializeField] private int[] _targetRemoveCols;

    [SerializeField] private AudioClip _foldSFX;
    [SerializeField] private AudioClip _winSFX;

    private int _rowsCount;
    /// <summary>
    /// Fixed step for the fold tweens and the selector size; the layout itself uses each tile's own
    /// sizeDelta.
    /// </summary>
    [SerializeField] private Vector2 _tileSize = new Vector2(52f, 50f);
    [SerializeField] private float _tilesMoveDuration = 0.25f;

    [SerializeField] private string _animWinClipName = "mg_road_win";
    [SerializeField] private string _animFailClipName = "mg_road_fail";
    
    /// <summary>
    /// Indexed as [column][row], the transpose of the row-major order in _tiles.
    /// </summary>
    private Image[][] _tilesMatrix;

    /// <summary>
    /// Number of folds done per axis; also the offset between a handler's array index and the list
    /// position it acts on.
    /// </summary>
    private int _removedColPairs;
    private int _removedRowPairs;
    
    /// <summary>
    /// Original indices of the visible columns and rows in ascending order; a fold removes two
    /// neighbouring entries, so positions shift while the stored values stay original indices.
    /// </summary>
    private List<int> _colsOnScreen;
    private List<int> _rowsOnScreen;
    
    public event Action<int, bool> OnRowChanged;
    public event Action<int, bool> OnColumnChanged;
    public event Action OnWin;
    public event Action OnFail;

    private Coroutine _cursorSelectorCoroutine;

    private PointerEventsHandler _colliderInUse;
    /// <summary>
    /// Assigning this starts or stops the cursor-follow coroutine and the selection visuals through
    /// CheckSelectorCursorCoroutine.
    /// </summary>
    private PointerEventsHandler ColliderInUse 
    {
        get
        {
            return _colliderInUse;
        }
        set
        {
            _colliderInUse = value;
            CheckSelectorCursorCoroutine();
        }
    }

    /// <summary>
    /// Set when a removed line is not a target, either while restoring state or during a fold; only
    /// SetState clears it.
    /// </summary>
    private bool _hasMistakenRemove;

    /// <summary>
    /// Example: four target rows and two target columns need two row folds, one column fold and no
    /// mistaken fold.
    /// </summary>
    public bool IsWin
    {
        get
        {
            return !_hasMistakenRemove && 
                   _removedRowPairs*2 == _targetRemoveRows.Length &&
                   _removedColPairs*2 == _targetRemoveCols.Length;
        }
    }
    
    /// <summary>
    /// CheckWin tests IsWin first, so a correct final fold that leaves 2x2 counts as a win, not a
    /// fail.
    /// </summary>
    private bool IsFail
    {
        get
        {
            return _rowsOnScreen.Count == 2 && _colsOnScreen.Count == 2;
        }
    }

    void Awake()
    {
        _colsOnScreen = new List<int>();
        _rowsOnScreen = new List<int>();

        _rowsCount = _tiles.Length / _columnsCount;

        _tilesMatrix = new Image[_columnsCount][];

        for (int i = 0; i < _columnsCount; i++)
        {
            _tilesMatrix[i] = new Image[_rowsCount];

            for (int j = 0; j < _rowsCount; j++)
            {
                // Example: with 4 columns, the tile at column 1, row 2 is _tiles[2*4+1] =
                // _tiles[9].
                Image tile = _tiles[j * _columnsCount + i];
                _tilesMatrix[i][j] = tile;
            }
        }

        foreach (var rowsHandler in _rowsHandlers)
        {
            rowsHandler.OnMouseEnter += OnRowColliderEnter;
            rowsHandler.OnMouseClick += OnRowColliderClick;
            rowsHandler.OnMouseExit += OnRowColumnColliderExit;
        }

        foreach (var colHandler in _colsHandlers)
        {
            colHandler.OnMouseEnter += OnColumnColliderEnter;
            colHandler.OnMouseClick += OnColumnColliderClick;
            colHandler.OnMouseExit += OnRowColumnColliderExit;
        }

        // Selection visuals stay hidden until a handler is hovered.
        _selectorCursor.gameObject.SetActive(false);
        _selectorRect.gameObject.SetActive(false);
    }

    public void WriteDefaultsToState(MgRoadManager.MgState state)
    {
        state.RowsState = new bool[_rowsCount];
        state.ColsState = new bool[_columnsCount];
    }
    /// <summary>
    /// Marks every target line as removed, which SetState turns into the solved layout with no
    /// mistake flagged.
    /// </summary>
    public void WriteSkipToState(MgRoadManager.MgState state)
    {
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
    
    /// <summary>
    /// Restores the board from flags where true means removed; it needs the lists and matrix built
    /// in Awake, and the state arrays must cover every column and row index.
    /// </summary>
    public void SetState(MgRoadManager.MgState state)
    {
        // Clearing the hovered handler first stops the cursor coroutine and hides the selector
        // before the layout changes.
        ColliderInUse = null;
        _colsOnScreen.Clear();
        _rowsOnScreen.Clear();
        _hasMistakenRemove = false;

        Vector2 mapVisibleSize = Vector2.zero;
        
        for (int i = 0; i < _columnsCount; i++)
        {
            
            if (state.ColsState[i] == false)
            {
                _colsOnScreen.Add(i);
                // A column's width comes from its row-0 tile and a row's height from its column-0
                // tile, so centring is exact only when tiles in a column share a width and tiles
                // in a row share a height.
                mapVisibleSize.x += _tilesMatrix[i][0].rectTransform.sizeDelta.x;
            }
            else
            {
                for (int j = 0; j < _rowsCount; j++)
                {
                    _tilesMatrix[i][j].gameObject.SetActive(false);
                }

                if (!_targetRemoveCols.Contains(i))
                {
                    _hasMistakenRemove = true;
                }
            }
        }
        
        for (int i = 0; i < _rowsCount; i++)
        {
            
            if (state.RowsState[i] == false)
            {
                _rowsOnScreen.Add(i);
                mapVisibleSize.y += _tilesMatrix[0][i].rectTransform.sizeDelta.y;
            }
            else
            {
                for (int j = 0; j < _columnsCount; j++)
                {
                    _tilesMatrix[j][i].gameObject.SetActive(false);
                }

                if (!_targetRemoveRows.Contains(i))
                {
                    _hasMistakenRemove = true;
                }
            }
            
            
        }


        // Integer division turns removed lines into pairs: 7 columns with 3 visible give (7-3)/2 =
        // 2 pairs.
        _removedColPairs = (_columnsCount - _colsOnScreen.Count) / 2;
        _removedRowPairs = (_rowsCount - _rowsOnScreen.Count) / 2;
        
        PrepareVisibleTiles(ref mapVisibleSize);
        PrepareRowColHandlers();
    }

    /// <summary>
    /// Places visible tiles row by row from the top-left corner of a box of mapVisibleSize centred
    /// on _mainRoot, stepping by half the previous plus half the current size. Example: two 52-wide
    /// columns and two 50-high rows give offset (-52, 50); the first row lands at y +25 with tiles
    /// at x -26 and +26, the second at y -25.
    /// </summary>
    private void PrepareVisibleTiles(ref Vector2 mapVisibleSize)
    {
        Vector2 offset = new Vector2(mapVisibleSize.x/-2f, mapVisibleSize.y/2f) + (Vector2) _mainRoot.position;
        Vector2 translate = Vector2.zero;
        Vector2 prevSizes = Vector2.zero;
        
        foreach (var row in _rowsOnScreen)
        {
            translate.x = 0;
            
            Vector2 tileBaseSizes = _tilesMatrix[0][row].rectTransform.sizeDelta;
            
            translate.y -= (prevSizes.y + tileBaseSizes.y)/2;
            // Cleared so a row's first tile starts half its width from the left edge; after the
            // inner loop it holds the row's last tile size, whose height feeds the next row's
            // step.
            prevSizes = Vector2.zero;
            
            foreach (var col in _colsOnScreen)
            {
                Image tile = _tilesMatrix[col][row];
                tile.gameObject.SetActive(true);
                // Reparenting with world position kept brings back tiles left under the move or
                // background roots by an earlier fold.
                tile.transform.SetParent(_mainRoot, true);
                
                Vector2 tileSizes = tile.rectTransform.sizeDelta;
                
                translate += new Vector2((prevSizes.x + tileSizes.x) / 2, 0);
                _tilesMatrix[col][row].transform.position = (Vector3)(offset + translate);
                prevSizes = tileSizes;
            }
        }
    }
    
    /// <summary>
    /// Disables the outer pairs already folded away and enables the rest; example: five handlers
    /// with one removed pair leave 0 and 4 off and 1 to 3 on.
    /// </summary>
    private void PrepareRowColHandlers()
    {
        for (int i = 0; i <= _rowsHandlers.Length/2; i++)
        {
            bool isActive = i >= _removedRowPairs;
            
            _rowsHandlers[i].gameObject.SetActive(isActive);
            _rowsHandlers[_rowsHandlers.Length-1 - i].gameObject.SetActive(isActive);
        }

        for (int i = 0; i <= _colsHandlers.Length/2; i++)
        {
            bool isActive = i >= _removedColPairs;
            
            _colsHandlers[i].gameObject.SetActive(isActive);
            _colsHandlers[_colsHandlers.Length-1 - i].gameObject.SetActive(isActive);
        }
    }

    public void BeginStage()
    {
        _canvasGroup.interactable = true;
        _canvasGroup.blocksRaycasts = true;
        
        SetVisible(true);
        // Run at once so a restored state that is already solved or reduced to 2x2 ends the stage
        // without input.
        CheckWin();
    }

    public void EndStage(Action onComplete)
    {
        SetVisible(false, onComplete);
    }

    private void OnRowColliderEnter(PointerEventsHandler pointerEventsHandler)
    {
        _selectorCursor.rotation = Quaternion.Euler(0, 0, 90);
        ColliderInUse = pointerEventsHandler;
        
        UpdateSelectorRectSize(true);
        
        _selectorRect.position = pointerEventsHandler.transform.position;
    }
    
    /// <summary>
    /// Handler h acts on list positions h+1-_removedRowPairs and the next one; with one pair
    /// removed, handler 2 removes positions 2 and 3. Tiles above the pair move down one tile height
    /// and tiles below move up one, so the rest meet where the pair was.
    /// </summary>
    private void OnRowColliderClick(PointerEventsHandler obj)
    {
        int index = Array.IndexOf(_rowsHandlers, obj) + 1 - _removedRowPairs;
        int nextIndex = index + 1;
        
        int originalRowA = _rowsOnScreen[index];
        int originalRowB = _rowsOnScreen[nextIndex];

        List<Image> tilesToHide = new List<Image>();
        foreach (var row in _rowsOnScreen)
        {
            foreach (var col in _colsOnScreen)
            {
                Image tile = _tilesMatrix[col][row];
            
                if (row < originalRowA)
                {
                    tile.transform.SetParent(_moveFirstRoot);
                }
                else if (row == originalRowA || row == originalRowB)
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
        
        // Hidden during the tween; FinalizeRemoveTiles shows it again if the pointer is still over
        // a handler.
        SetSelectionVisible(false);
        
        Sequence seq = DOTween.Sequence();
        seq.Append(_moveFirstRoot.DOMoveY(_moveFirstRoot.position.y - _tileSize.y, _tilesMoveDuration));
        seq.Join(_moveSecondRoot.DOMoveY(_moveSecondRoot.position.y + _tileSize.y, _tilesMoveDuration));
        seq.AppendCallback(() =>
        {
            FinalizeRemoveTiles(tilesToHide, true);
        });
        seq.Play();
        
        // Input stays locked until FinalizeRemoveTiles runs at the end of the sequence.
        LockController.Instance.Lock(this);
        // Called before the counter grows, because the outermost active pair sits at the current
        // pair count.
        DisableCornerColliders(_rowsHandlers, ref _removedRowPairs);
        
        // remove is made in mistake
        if (_targetRemoveRows.Count(item => item == originalRowA || item == originalRowB) != 2)
        {
            // Both removed rows must be in the target list; one or none counts as a mistake.
            _hasMistakenRemove = true;
        }
        
        _removedRowPairs++;
        
        // Later positions shift down by two, matching the handler offset now that _removedRowPairs
        // has grown.
        _rowsOnScreen.RemoveRange(index, 2);
        
        OnRowChanged.Invoke(originalRowA, true);
        OnRowChanged.Invoke(originalRowB, true);

        if (_foldSFX != null)
        {
           StaticInstance<AudioSystem>.Instance.PlayEffectSound(_foldSFX);
        }
    }

    /// <summary>
    /// Columns leave the cursor unrotated, and the selector spans two tile widths by the full
    /// visible height.
    /// </summary>
    private void OnColumnColliderEnter(PointerEventsHandler pointerEventsHandler)
    {
        _selectorCursor.rotation = Quaternion.Euler(0, 0, 0);
        ColliderInUse = pointerEventsHandler;
        
        UpdateSelectorRectSize(false);

        _selectorRect.position = pointerEventsHandler.transform.position;


    }

    /// <summary>
    /// Column version of the row fold: tiles left of the pair move right one tile width and tiles
    /// right of it move left one.
    /// </summary>
    private void OnColumnColliderClick(PointerEventsHandler obj)
    {
        int index = Array.IndexOf(_colsHandlers, obj) + 1 - _removedColPairs;
        int nextIndex = index + 1;
        
        int originalColA = _colsOnScreen[index];
        int originalColB = _colsOnScreen[nextIndex];

        List<Image> tilesToHide = new List<Image>();
        foreach (var row in _rowsOnScreen)
        {
            foreach (var col in _colsOnScreen)
            {
                Image tile = _tilesMatrix[col][row];

                if (col < originalColA)
                {
                    tile.transform.SetParent(_moveFirstRoot, true);
                }
                else if (col == originalColA || col == originalColB)
                {
                    tilesToHide.Add(tile);
                    tile.transform.SetParent(_backgroundRoot, true);
                }
                else
                {
                    tile.transform.SetParent(_moveSecondRoot, true);
                }
            }
        }
        
        SetSelectionVisible(false);
        
        Sequence seq = DOTween.Sequence();
        seq.Append(_moveFirstRoot.DOMoveX(_moveFirstRoot.position.x + _tileSize.x, _tilesMoveDuration));
        seq.Join(_moveSecondRoot.DOMoveX(_moveSecondRoot.position.x - _tileSize.x, _tilesMoveDuration));
        seq.AppendCallback(() =>
        {
            FinalizeRemoveTiles(tilesToHide, false);
        });
        seq.Play();
        
        LockController.Instance.Lock(this);
        
        DisableCornerColliders(_colsHandlers, ref _removedColPairs);
        
        // remove is made in mistake
        if (_targetRemoveCols.Count(item => item == originalColA || item == originalColB) != 2)
        {
            _hasMistakenRemove = true;
        }
        
        _removedColPairs++;
        
        _colsOnScreen.RemoveRange(index, 2);
        
        OnColumnChanged.Invoke(originalColA, true);
        OnColumnChanged.Invoke(originalColB, true);

        if (_foldSFX != null)
        {
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(_foldSFX);
        }
    }

    /// <summary>
    /// Disables handlers[removedPairs] and its mirror, and clears ColliderInUse if the pointer was
    /// on one of them, which stops the cursor coroutine.
    /// </summary>
    private void DisableCornerColliders(PointerEventsHandler[] handlers, ref int removedPairs)
    {
        var pointerEventsHandlerA = handlers[removedPairs];
        var pointerEventsHandlerB = handlers[handlers.Length - removedPairs-1];
        
        pointerEventsHandlerA.gameObject.SetActive(false);
        pointerEventsHandlerB.gameObject.SetActive(false);

        if (ColliderInUse == pointerEventsHandlerA || ColliderInUse == pointerEventsHandlerB)
        {
            ColliderInUse = null;
        }
    }

    private void OnRowColumnColliderExit(PointerEventsHandler pointerEventsHandler)
    {
        // Exits from another handler are ignored, so entering a new handler before the old exit
        // arrives keeps the new selection.
        if (ColliderInUse == pointerEventsHandler)
        {
            ColliderInUse = null;
        }
    }

    private void FinalizeRemoveTiles(List<Image> selectedTiles, bool isRow)
    {
        // hide visuals
        foreach (var tile in selectedTiles)
        {
            tile.gameObject.SetActive(false);
        }
        
        LockController.Instance.UnLock(this);
        // Resizes the selector for the new visible count, using the axis of the fold just done.
        UpdateSelectorRectSize(isRow);

        // A running coroutine means the pointer is still over an active handler, so the selection
        // hidden at click time returns.
        if (_cursorSelectorCoroutine != null)
        {
            SetSelectionVisible(true);
        }

       
        
        CheckWin();
    }

    /// <summary>
    /// On a win or fail, canvas input is cut, the matching clip plays, and OnWin or OnFail is
    /// raised once the clip's length has passed.
    /// </summary>
    private void CheckWin()
    {
        if (IsWin)
        {
            ColliderInUse = null;
            
            _canvasGroup.interactable = false;
            _canvasGroup.blocksRaycasts = false;
            
            AnimationClip clip = _animation.GetClip(_animWinClipName);
            _animation.Play(clip.name);
            DoAfterSeconds(OnWin.Invoke, clip.length);

            if (_winSFX != null)
            {
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(_winSFX);
            }
        }
        else if (IsFail)
        {
            ColliderInUse = null;
            
            _canvasGroup.interactable = false;
            _canvasGroup.blocksRaycasts = false;
            
            AnimationClip clip = _animation.GetClip(_animFailClipName);
            _animation.Play(clip.name);
            DoAfterSeconds(OnFail.Invoke, clip.length);
        }
    }
    

    private void UpdateSelectorRectSize(bool isRow)
    {
        // Example: 4 visible columns with the default 52x50 tile give a 208x100 row selector.
        _selectorRect.sizeDelta = isRow ? 
            new Vector3(_colsOnScreen.Count * _tileSize.x, _tileSize.y*2) :
            new Vector3(_tileSize.x*2, _rowsOnScreen.Count*_tileSize.y);
    }

    /// <summary>
    /// Keeps one follow coroutine: started when a handler becomes in use, stopped when it is
    /// cleared; moving straight between handlers leaves it running.
    /// </summary>
    private void CheckSelectorCursorCoroutine()
    {
        if (ColliderInUse != null)
        {
            if (_cursorSelectorCoroutine == null)
            {
                _cursorSelectorCoroutine = StartCoroutine(UpdateSelectorCursorPosition());
                SetSelectionVisible(true);
            }
        }
        else
        {
            if (_cursorSelectorCoroutine != null)
            {
                StopCoroutine(_cursorSelectorCoroutine);
                _cursorSelectorCoroutine = null;
                SetSelectionVisible(false);
            }
        }
    }

    private void SetSelectionVisible(bool isVisible)
    {
        CursorManager.Instance.ShowCursor(isVisible ? CURSORTYPE.MINIGAME_ROAD_MDXM : CURSORTYPE.DEFAULT_CLICKABLE, true);
        _selectorRect.gameObject.SetActive(isVisible);
        _selectorCursor.gameObject.SetActive(isVisible);
    }

    /// <summary>
    /// Moves the cursor marker to the mouse every frame until CheckSelectorCursorCoroutine stops
    /// it.
    /// </summary>
    private IEnumerator UpdateSelectorCursorPosition()
    {
        while (true)
        {
            Vector3 mousePos = Helpers.GetMouseWorldPositionZeroZ();
            _selectorCursor.position = mousePos;
            yield return null;
        }
    }

    private void SetVisible(bool isVisible, Action onComplete = null)
    {
        TweenerCore<float, float, FloatOptions> tween = _canvasGroup.DOFade(isVisible ? 1: 0, 0.5f);

        if (onComplete != null)
        {
            tween.OnComplete(() => onComplete());
        } 
    }




    /// <summary>
    /// The coroutine runs on this component, so it stops if the GameObject is deactivated before
    /// the delay ends.
    /// </summary>
    private void DoAfterSeconds(Action action, float time)
    {
        StartCoroutine(DoAfterSecondsCoroutine(action, time));
    }
    
    private IEnumerator DoAfterSecondsCoroutine(Action action, float time)
    {
        yield return new WaitForSeconds(time);
        action?.Invoke();
    }
    
}
