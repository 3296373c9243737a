/*
 * Runs a swap puzzle in which the state array maps each child piece's Id to the index of the slot
 * it occupies. Slot positions are read from the children when the game loads, and then pieces are
 * placed from the saved or default state. Clicking two pieces of the same Type animates a swap,
 * exchanges their state entries, saves, and checks for the solved state where every Id equals its
 * slot index. Skip and reset rewrite the state and move every piece to its slot, holding the lock
 * until all have arrived.
 */
using Newtonsoft.Json;
using System.Collections;
using System.Linq;
using UnityEngine;

[System.Obsolete]
public class MgCrest : MgManager
{
    private MgCrestStateController _stateController = default;
    [SerializeField]
    private AudioClip _swapObjectsAudio = default;
    
    private PuzzlePiece _selectedObj = default;
    public PuzzlePiece SelectedObj
    {
        get => _selectedObj;
        private set => _selectedObj = value;
    }
    [SerializeField]
    private int[] _defaultState = default;
    
    /// <summary>
    /// Slot positions, captured once in LoadGame; the index is the slot number stored in the state.
    /// </summary>
    private Vector3[] _positions = default;

    /// <summary>
    /// Counts pieces that have reached their target during MoveAllObjects; SkipResetFinish runs
    /// when it reaches the slot count.
    /// </summary>
    private int _movedCounter = default;

    #region #=========#CUSTOM_METHODS#=========#


    private void Start()
    {
        StartGame(false);
        _stateController = new MgCrestStateController();
        
        // Only story mode restores a saved layout. Otherwise, or when nothing is saved, the
        // default layout is used and the start sound plays; SaveState writes nothing outside story
        // mode.
        if(PlayerInfo.Instance.IsStoryMode)
        {
            if (SaverAdapter.HasKey(_mgName))            
            {
                _stateController = JsonConvert.DeserializeObject<MgCrestStateController>(SaverAdapter.GetString(_mgName, ""));
            }
            else
            {
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(CommonSounds.start_mmg);
                SetDefaultState();
                SaveState();
            }
        }
        else
        {
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(CommonSounds.start_mmg);
            SetDefaultState();
            SaveState();
        }

        LoadGame();
        // A restored layout that is already solved ends the game straight away.
        CheckWin();
    }
    
    protected override void SetDefaultState()
    {        
        // ToArray copies the array, so swaps never alter the serialised default.
        _stateController.State = _defaultState.ToArray();        
    }
    protected override void LoadGame()
    {
        // Slots are read from the first _defaultState.Length children in hierarchy order before
        // any piece is moved, so child order defines slot numbering.
        _positions = new Vector3[_defaultState.Length];
        for (int i = 0; i < _positions.Length; i++)
        {
            Transform stayObj = transform.GetChild(i);
            _positions[i] = stayObj.position;
        }

        SetPositions();
    }
    private void SetPositions()
    {
        foreach (Transform item in transform)
        {
            int puzzlePieceID = item.gameObject.GetComponent<PuzzlePiece>().Id;
            // Example: with State = {2, 0, 1}, the piece with Id 0 goes to slot 2, Id 1 to slot 0
            // and Id 2 to slot 1.
            int statePosition = _stateController.State[puzzlePieceID];
            item.position = _positions[statePosition];
        }
    }

    protected override void SaveState()
    {
        if (PlayerInfo.Instance.IsStoryMode)
        {
            SaverAdapter.SetString(_mgName, JsonConvert.SerializeObject(_stateController));
            SaverAdapter.Save();
        }
    }
    public override void SkipMg()
    {
        for (int i = 0; i < _stateController.State.Length; i++)
        {
            _stateController.State[i] = i;   
        }
        MoveAllObjects();
    }
    public override void ResetMg()
    {
        SetDefaultState();
        MoveAllObjects();
    }
    public void ClickPuzzlePiece(int type, int id, PuzzlePiece puzzlePiece)
    {
        // First click: the piece becomes selected, and its focus object is shown fully opaque and
        // detached from the PointerEnterHandler; SetFocusObject reattaches it on deselection.
        if (_selectedObj == null)
        {
            _selectedObj = puzzlePiece;
           

            PointerEnterHandler handler = puzzlePiece.GetComponent<PointerEnterHandler>();
            handler.FocusObject.GetComponent<SpriteRenderer>().color = new Color(1f, 1f, 1f, 1f);
            handler.FocusObject.SetActive(true);
            handler.FocusObject = null;
            return;
        }

        // Clicking the selected piece again hides its focus object and clears the selection.
        if (_selectedObj == puzzlePiece)
        {
            SetFocusObject(puzzlePiece);
            _selectedObj = null;
        }
        else if (_selectedObj.Type != puzzlePiece.Type)
        {
            // A piece of another Type cannot swap with the selection, so the old selection is
            // dropped and the clicked piece becomes selected.
            SetFocusObject(_selectedObj);
            puzzlePiece.GetComponent<PointerEnterHandler>().FocusObject = null;
            _selectedObj = puzzlePiece;
        }
        else
        {
            // Same Type but a different piece: the coroutine swaps the two and clears the
            // selection when done.
            StartCoroutine(SwapObjectsCoroutine(puzzlePiece.gameObject));
            
        }



    }

    private void SetFocusObject(PuzzlePiece puzzlePiece)
    {
        // Child 0 is the piece's focus object; it is made transparent, hidden and handed back to
        // the PointerEnterHandler.
        GameObject other = puzzlePiece.gameObject.transform.GetChild(0).gameObject;
        other.GetComponent<SpriteRenderer>().color = new Color(1f, 1f, 1f, 0f);
        puzzlePiece.GetComponent<PointerEnterHandler>().FocusObject = other;
        other.SetActive(false);
    }
    private IEnumerator SwapObjectsCoroutine(GameObject obj)
    {
        // The lock is held for the whole animation and released only after the state is updated
        // and saved.
        LockController.Instance.Lock(this);

        StaticInstance<AudioSystem>.Instance.PlayEffectSound(_swapObjectsAudio, false);

        SpriteRenderer objOneSprite = _selectedObj.GetComponent<SpriteRenderer>();
        SpriteRenderer objTwoSprite = obj.GetComponent<SpriteRenderer>();

        SetFocusObject(_selectedObj);

        // Sorting order 5 draws the moving pieces above the resting ones at 3.
        objOneSprite.sortingOrder = 5;
        objTwoSprite.sortingOrder = 5;

        // Destinations are captured before anything moves, so each piece ends on the other's
        // starting position.
        Vector3 destinationOne = obj.transform.position;
        Vector3 destinationTwo = _selectedObj.transform.position;
        // Speed is twice the gap per second, so a swap takes about half a second whatever the
        // distance.
        float distance = Vector2.Distance(_selectedObj.transform.position, obj.transform.position);
        while (_selectedObj.transform.position != destinationOne || obj.transform.position != destinationTwo)
        {
            _selectedObj.transform.position = Vector2.MoveTowards(_selectedObj.transform.position, destinationOne, distance * 2 * Time.deltaTime);
            obj.transform.position = Vector2.MoveTowards(obj.transform.position, destinationTwo, distance * 2 * Time.deltaTime);
            
            yield return null;
        }

        _selectedObj.transform.position = destinationOne;
        obj.transform.position = destinationTwo;

        objOneSprite.sortingOrder = 3;
        objTwoSprite.sortingOrder = 3;
        
        // Exchanging the two pieces' slot entries mirrors the visual swap; UpdateState then saves
        // and checks for a win.
        UpdateState(obj.GetComponent<PuzzlePiece>().Id, _selectedObj.Id);
        _selectedObj = null;        
        LockController.Instance.UnLock(this);
    }
    
    private void MoveAllObjects()
    {
        _movedCounter = 0;

        // The lock is taken before any coroutine starts, because a piece already at its slot
        // finishes inside StartCoroutine and may reach SkipResetFinish, which unlocks, during this
        // loop.
        LockController.Instance.Lock(this);
        for (int i = 0; i < _positions.Length; i++)
        {
            GameObject item = transform.GetChild(i).gameObject;
            StartCoroutine(MoveOneObjectCoroutine(item, _positions[_stateController.State[item.GetComponent<PuzzlePiece>().Id]]));            
        }
    }
    private void SkipResetFinish()
    {
        SaveState();        
        LockController.Instance.UnLock(this);
        CheckWin();
    }

    private IEnumerator MoveOneObjectCoroutine(GameObject obj, Vector3 destination)
    {
        // Moving at the initial distance per second makes every piece take about one second, so
        // they arrive together.
        float distance = Vector2.Distance(obj.transform.position, destination);
        obj.GetComponent<SpriteRenderer>().sortingOrder = 5;
        while (obj.transform.position != destination)
        {
            obj.transform.position = Vector2.MoveTowards(obj.transform.position, destination, distance * Time.deltaTime);
            yield return null;
        }

        obj.transform.position = destination;
        obj.GetComponent<SpriteRenderer>().sortingOrder = 3;

        _movedCounter++;
        if(_movedCounter == _positions.Length)
        {
            SkipResetFinish();
        }
        
    }
    private void UpdateState(int id1, int id2)
    {
        // Example: State = {2, 0, 1}, swapping Ids 0 and 1, gives {0, 2, 1}.
        int tempDefaultID = _stateController.State[id1];
        _stateController.State[id1] = _stateController.State[id2];
        _stateController.State[id2] = tempDefaultID;

        SaveState();
        CheckWin();
    }
    protected override void CheckWin()
    {
        for (int i = 0; i < _stateController.State.Length; i++)
        {
            if(_stateController.State[i] != i)
            {
                return;
            }
        }
        Win();       
    }
    protected override void Win()
    {
        // Disables every piece's collider so no further clicks reach the pieces, and hides each
        // focus object.
        foreach (Transform child in gameObject.transform)
        {
            child.gameObject.GetComponent<PolygonCollider2D>().enabled = false;
            child.GetChild(0).gameObject.SetActive(false);
        }

        EndGame();
    }

    #endregion
}
