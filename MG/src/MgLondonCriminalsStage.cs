/*
 * Runs a swap puzzle stage. A SwapController moves items between containers: every swap writes all
 * item positions into the state, and every correct swap raises a counter. When the counter equals
 * the item count, the state is reported and two boards slide open, completing the stage when the
 * right board arrives. A note panel and a docs panel open and close with fades. UpdateState
 * rebuilds the scene from a state by reparenting items into their recorded containers, but only
 * stores the state while a reset is under way.
 */
using System.Collections.Generic;
using DG.Tweening;
using MG.Base;
using DorvaFen.mg_londoncriminals.Scripts;
using UnityEngine;

public class MgLondonCriminalsStage : AMgStageController<MgLondonCriminalsStage.State>
{
    [SerializeField] private SwapController _swapController;

    [SerializeField] private GameObject _leftBoard;
    [SerializeField] private GameObject _rightBoard;
    [SerializeField] private Transform _leftBoardClosedPosition;
    [SerializeField] private Transform _rightBoardClosedPosition;

    [SerializeField] private PointerEventsHandler _horizontalNote;
    [SerializeField] private PointerEventsHandler _verticalNote;
    [SerializeField] private PointerEventsHandler _openNote;
    [SerializeField] private PointerEventsHandler _docs;
    [SerializeField] private PointerEventsHandler _openDocs;
    [SerializeField] private List<ActionStep> _noteBbt;
    [SerializeField] private List<ActionStep> _docsBbt;

    private CanvasGroup _openNoteCanvas;
    private CanvasGroup _openDocsCanvas;
    
    /// <summary>
    /// Fade time in seconds for opening and closing the note and docs panels.
    /// </summary>
    private float TWEEN_TIME = 0.35f;

    /// <summary>
    /// Boards start open in the scene; UpdateState closes them for an unsolved state, and
    /// MoveBoards returns them using this recorded X.
    /// </summary>
    private Vector3 _leftBoardOpenPosition;

    private int _itemsCount;
    private List<SwapItem> _items;
    /// <summary>
    /// Set while the stage is hidden for a reset, so UpdateState stores the state without touching
    /// the scene.
    /// </summary>
    private bool _reset;

    public override event System.Action<IMgStageState> OnStateUpdate;
    public override event System.Action OnStageCompleted;
    public override event System.Action OnStageFailed;


    #region API

    /// <summary>
    /// Must run before GetDefaultState and UpdateState: it prepares the swap controller, takes the
    /// win count from its items, and records the boards' open position before any state closes
    /// them.
    /// </summary>
    public override void Init()
    {
        _swapController.Init();
        _swapController.OnCorrectSwap += UpdateCorrectChoicesCount;
        _swapController.OnSwap += SetSwapPositions;
        _itemsCount = _swapController.GetItems.Count;
        _leftBoardOpenPosition = _leftBoard.transform.position;

        _openNoteCanvas = _openNote.gameObject.GetComponent<CanvasGroup>();
        _openDocsCanvas = _openDocs.gameObject.GetComponent<CanvasGroup>();
        _horizontalNote.OnMouseClick += ShowNote;
        _verticalNote.OnMouseClick += ShowNote;
        _openNote.OnMouseClick += CloseNote;
        _docs.OnMouseClick += ShowDocs;
        _openDocs.OnMouseClick += CloseDocs;
    }


    public override IMgStageState GetDefaultState()
    {
        State state = new State();
        state.SwapItemPositions = new List<SwapItemInfo>();
        foreach (SwapItem swapItem in _swapController.GetItems)
        {
            state.SwapItemPositions.Add(swapItem.GetSwapItemInfo);
        }

        return state;
    }

    public override void SetVisibleForReset(bool isVisible, System.Action onComplete)
    {
        // Hiding leaves the flag up; a later call with isVisible true clears it and animates the
        // items back to their start positions before calling onComplete.
        _reset = true;
        if (isVisible)
        {
            _reset = false;
            _swapController.MoveToStartPositions(() => { onComplete?.Invoke(); });
        }
        else
        {
            onComplete?.Invoke();
        }
    }

    public override bool CheckWin()
    {
        // With 4 items, the stage is won once four correct swaps have been counted.
        return _state.CorrectChoicesCount == _itemsCount;
    }

    #endregion

    #region Private methods

    public override void UpdateState(State state)
    {
        _state = state;

        if (_reset)
        {
            return;
        }

        // Which note object gets enabled depends on whether the note was opened before.
        if (_state.HasNoteOpen)
        {
            _verticalNote.gameObject.SetActive(true);
        }
        else
        {
            _horizontalNote.gameObject.SetActive(true);

        }

        // An unsolved state closes both boards; a solved one leaves them where they are.
        if (!CheckWin())
        {
            _leftBoard.transform.position = _leftBoardClosedPosition.position;
            _rightBoard.transform.position = _rightBoardClosedPosition.position;
        }

        // Item i goes into the container stored at index i of SwapItemPositions, so that list must
        // follow GetItems order.
        for (int i = 0; i < _swapController.GetItems.Count; i++)
        {
            SetPosition(_swapController.GetItems[i], _swapController.GetContainers, i);
        }
    }

    

    private void UpdateCorrectChoicesCount() 
    {
        // Every correct swap raises the count, but only the winning one reports the state here;
        // other swaps report through SetSwapPositions.
        _state.CorrectChoicesCount++;
        if (!CheckWin())
        {
            return;
        }

        OnStateUpdate?.Invoke(_state);
        MoveBoards();
    }

    private void MoveBoards()
    {
        _leftBoard.transform.DOMoveX(_leftBoardOpenPosition.x, 0.8f);
        // The right board moves to the mirrored X of the left board's open position, and only the
        // end of its tween raises completion.
        _rightBoard.transform.DOMoveX(-_leftBoardOpenPosition.x, 0.8f).OnComplete(() => OnStageCompleted?.Invoke());

    }

    private void SetSwapPositions()
    {
        // Rebuilt in GetItems order after every swap, which is the order SetPosition reads back.
        _state.SwapItemPositions.Clear();
        foreach (SwapItem swapItem in _swapController.GetItems)
        {
            _state.SwapItemPositions.Add(swapItem.GetSwapItemInfo);
        }
        OnStateUpdate?.Invoke(_state);
    }

    private void SetPosition(SwapItem item, List<Container> containers, int index)
    {
        int containerId = _state.SwapItemPositions[index].CurrentContainerNumber;
        item.transform.SetParent(containers[containerId].transform);
        item.SetCurrentContainer(containerId);
        // A zero local position centres the item in its new container parent.
        item.transform.localPosition = Vector3.zero;
    }

    #endregion


    #region View

    private void ShowNote(PointerEventsHandler handler)
    {
        _horizontalNote.gameObject.SetActive(false);
        _openNoteCanvas.gameObject.SetActive(true);
        _openNoteCanvas.DOFade(1f, TWEEN_TIME).OnComplete(() => { Executor.Execute(_noteBbt); });

        // The fade and the note steps run on every opening, but the state is reported only on the
        // first one.
        if (_state.HasNoteOpen)
        {
            return;
        }
        _state.HasNoteOpen = true;
        OnStateUpdate?.Invoke(_state);
    }
    
    private void CloseNote(PointerEventsHandler handler)
    {
        _openNoteCanvas.DOFade(0f, TWEEN_TIME).OnComplete(() =>
        {
            handler.gameObject.SetActive(false);
            // After the panel fades out, the note is shown in its vertical form unless that is
            // already active.
            if (_verticalNote.gameObject.activeInHierarchy)
            {
                return;
            }
            _verticalNote.gameObject.SetActive(true);
        });
    }
    
    private void ShowDocs(PointerEventsHandler handler)
    {
        // The docs steps start when the panel begins to open, unlike the note steps, which wait
        // for the fade-in to end.
        Executor.Execute(_docsBbt);

        _openDocsCanvas.gameObject.SetActive(true);
        _openDocsCanvas.DOFade(1f, TWEEN_TIME);
    }
    
    private void CloseDocs(PointerEventsHandler handler)
    {
        _openDocsCanvas.DOFade(0f, TWEEN_TIME).OnComplete(() =>
        {
            handler.gameObject.SetActive(false);
        });
    }

    #endregion

    #region Misc

    public override System.Collections.IEnumerator Skip(bool isChained)
    {
        // The swap controller lays out the correct arrangement first; only in its callback are the
        // boards opened and the count set to the winning value. The coroutine itself ends after
        // one frame without waiting for that callback.
        _swapController.CorrectSwap(() =>
        {
            MoveBoards();
            _state.CorrectChoicesCount = _itemsCount;

            OnStateUpdate?.Invoke(_state);

        });

        yield return null;
    }

    #endregion

    /// <summary>
    /// Stage progress: the correct-swap count, whether the note was ever opened, and each item's
    /// container.
    /// </summary>
    public class State : IMgStageState
    {
        public int CorrectChoicesCount { get; set; }
        public bool HasNoteOpen { get; set; }
        public List<SwapItemInfo> SwapItemPositions { get; set; }
    }
    
}
