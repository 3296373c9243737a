/*
 * Singleton that runs the diary UI. It opens and closes the diary, restores visible notes from
 * save data, adds new notes and steps between stacked layers. MoveToDiary flies a picked-up object
 * to the diary button while LockController is locked. AddNote then reveals the note, raises its
 * layer's last page and saves flags. A Conclusions note, or a scene load while "Conclusions_Open"
 * is saved, forces the diary open on Conclusions. It also rebinds the three exit-type buttons to a
 * lock bbt until DiaryInteractivePage calls UnlockExit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class DiaryManager : MonoBehaviour
{
    [Header("Diary Main")]
    [SerializeField] private List<DiaryLayer> _diaryLayers;
    
    [Header("UI & Effects")]
    [SerializeField] private Button _diaryUIButton;
    [SerializeField] private Button _diaryExitButton;
    [SerializeField] private Button _diaryInventoryExitButton;
    [SerializeField] private Animator _diaryUiAnimator;
    [SerializeField] private GameObject _diaryUI;
    [SerializeField] private GameObject _pickUpEffect;

    [Header("Audio")]
    [SerializeField] private AudioClip _diaryOpenSound;
    [SerializeField] private AudioClip _diaryClosedSound;
    [SerializeField] private List<AudioClip> _pageSwitchSound;

    [Header("Bbts")] 
    [SerializeField] private string _hintBbt;
    [SerializeField] private string _correctBbt;
    [SerializeField] private string _incorrectBbt;
    [SerializeField] private string _initialBbt;
    [SerializeField] private string _conclusionBbt;
    [SerializeField] private string _conclusionLockBbt;
    
    private bool _diaryOpen;
    private Button _mapButton;
    private AudioSystem _audioSystem;
    
    public Button DiaryUIButton
    {
        get => _diaryUIButton;
        set => _diaryUIButton = value;
    }

    public static DiaryManager Instance;

    private void Awake()
    {
        // A duplicate destroys only this component, not its GameObject.
        if (Instance != null && Instance != this)
        {
            Destroy(this);
        }
        else
        {
            Instance = this;
        }
        
        // Paired with the unsubscribe in OnDestroy; the event is static, so the handler would
        // otherwise outlive this object.
        SceneTransition.OnSceneLoaded += OnSceneLoaded;
    }


    private void Start()
    {
        // SetDiaryState uses both of these fields, so it relies on Start having run.
        _audioSystem = StaticInstance<AudioSystem>.Instance;
        _mapButton = InterfaceController.Instance.GetButton("map").GetComponent<Button>();
        
        // The diary button stays hidden until the first note sets "diaryState".
        _diaryUIButton.gameObject.SetActive(SaverAdapter.GetBool("diaryState"));
        
        ShowObjects();
        
        _diaryUIButton.onClick.AddListener(DiaryUIState);
        _diaryExitButton.onClick.AddListener(DiaryUIState);
        _diaryInventoryExitButton.onClick.AddListener(DiaryUIState);
        
        SetDiaryButtons();
    }

    /// <summary>
    /// Every load resets the folder animation. The bonus room closes the diary and skips the check
    /// below. Any other scene resumes a pending conclusion.
    /// </summary>
    private void OnSceneLoaded(string sceneName)
    {
        _diaryUiAnimator.Play("static_folder");
        
        if (sceneName == "BonusRoom")
        {
            SetDiaryState(false);
            return;
        }

        if (SaverAdapter.GetBool("Conclusions_Open"))
        {
            ConclusionSequence();
        }
    }

    private void DiaryUIState()
    {
        SetDiaryState(!_diaryOpen);
    }

    public void SetDiaryState(bool state)
    {
        _diaryOpen = state;
        _diaryUI.SetActive(state);
        
        AudioClip clickSound = state ? _diaryOpenSound : _diaryClosedSound;

        _audioSystem.PlayRealTime(clickSound);
        
        if (state == true)
            StartTutorial();   

        // The map button can't be used while the diary is open.
        _mapButton.interactable = !state;

    }

    public void DiaryHint()
    {
        InterfaceController.Instance.ShowBbtRequest(_hintBbt);
        
    }


    public void ShowConclusionBbt(bool isCorrect)
    {
        var bbtKey = isCorrect ? _correctBbt : _incorrectBbt;
        InterfaceController.Instance.ShowBbtRequest(bbtKey);
    }

    private void StartTutorial()
    {
        // Shows the tutorial only the first time the diary is opened on this save.
        if (SaverAdapter.GetBool("diaryOpened"))
            return;
        
        InterfaceController.Instance.ShowTutorialRequest("InsideDiarySystemTutorial");
        SaverAdapter.SetBool("diaryOpened", true);
    }
    
    public void AddNote(DiaryName diaryName, string text)
    {
        StartCoroutine(AddNoteRoutine(diaryName, text));
    }

    public IEnumerator AddNoteRoutine(DiaryName diaryName, string text)
    {
        if (diaryName == DiaryName.Conclusions)
        {
            // Conclusions notes wait, one frame at a time, until nothing holds LockController,
            // such as MoveToDiary's flight animation.
            while (LockController.Instance.IsLocked)
            {
                yield return null;
            }
        }
        
        if (_diaryUiAnimator.gameObject.activeSelf && _diaryUiAnimator.gameObject.activeInHierarchy)
            _diaryUiAnimator.Play("open_folder");
        
        // The current player's save-slot string prefixes each note flag, so ShowObjects can read
        // the same key back.
        var saveKey = "saveSlot" + SaverAdapter.CommonGetInt("currentPlayer");
        var info = SaverAdapter.CommonGetString(saveKey);
        _diaryUIButton.gameObject.SetActive(true);

        DiaryLayer setDiary = GetDiary(diaryName);
        

        // diaryName must match a layer and text must be a key in its SetObjects. Otherwise this
        // throws (null reference or KeyNotFoundException).
        setDiary.SetObjects[text].setObject.SetActive(true);
        setDiary.OpenButton.gameObject.SetActive(true);
        string key = diaryName + "_lastAvailablePage";
            
        // Raises the saved last page only forward and only within the page list. With a saved
        // value of 1 and 5 pages, a note on page 3 sets it to 3. A note on page 7 or page 0 leaves
        // it at 1.
        if (GetDiary(diaryName).SetObjects[text].setPage > SaverAdapter.GetInt(key) 
            && GetDiary(diaryName).SetObjects[text].setPage <= setDiary.DiaryPages.Count-1)
        {
            SaverAdapter.SetInt(key, GetDiary(diaryName).SetObjects[text].setPage);
        }
        
        setDiary.SetPages();
        
        // The first note ever shows the initial bbt and makes the diary button permanent through
        // "diaryState".
        if(!SaverAdapter.GetBool("diaryState"))
        {
            InterfaceController.Instance.ShowBbtRequest(_initialBbt);
            SaverAdapter.SetBool("diaryState", true);
        }

        var diaryAdded = $"{diaryName}";
        
        // The layer flag, keyed by the enum name, is what SetDiaryButtons and MoveTo test to treat
        // the layer as unlocked.
        SaverAdapter.SetBool(diaryAdded, true);
        
        // Per-note flag "<slot>_<layer>_<text>", matching the key built in ShowObjects.
        var pageSetTo = $"{info}_{diaryName}_{text}";
        
        SaverAdapter.SetBool(pageSetTo, true);
        
        SaverAdapter.Save();

        // Runs after the save, so the "Conclusions_Open" flag is set by ConclusionSequence.
        if (diaryName == DiaryName.Conclusions)
        {
            ConclusionSequence();
        }
    }

    private void ConclusionSequence()
    {
        // Saved first so a later scene load resumes this sequence through OnSceneLoaded.
        SaverAdapter.SetBool("Conclusions_Open", true);
        InterfaceController.Instance.ShowBbtRequest(_conclusionBbt);
        SetDiaryState(true);
        MoveTo(DiaryName.Conclusions, true);
        GetDiary(DiaryName.Conclusions).MoveLastAvailable();
        // Clearing drops DiaryUIState, so these buttons can no longer close the diary; they only
        // show the lock bbt.
        _diaryExitButton.onClick.RemoveAllListeners();
        _diaryInventoryExitButton.onClick.RemoveAllListeners();
        _diaryUIButton.onClick.RemoveAllListeners();
        _diaryExitButton.onClick.AddListener(()=>InterfaceController.Instance.ShowBbtRequest(_conclusionLockBbt));
        _diaryInventoryExitButton.onClick.AddListener(()=>InterfaceController.Instance.ShowBbtRequest(_conclusionLockBbt));
        _diaryUIButton.onClick.AddListener(()=>InterfaceController.Instance.ShowBbtRequest(_conclusionLockBbt));
    }

    /// <summary>
    /// Clears the pending flag and restores the same DiaryUIState handlers that Start attached.
    /// </summary>
    public void UnlockExit()
    {
        SaverAdapter.SetBool("Conclusions_Open", false);
        _diaryExitButton.onClick.RemoveAllListeners();
        _diaryInventoryExitButton.onClick.RemoveAllListeners();
        _diaryUIButton.onClick.RemoveAllListeners();
        _diaryExitButton.onClick.AddListener(DiaryUIState);
        _diaryInventoryExitButton.onClick.AddListener(DiaryUIState);
        _diaryUIButton.onClick.AddListener(DiaryUIState);
    }

    public void MoveToDiary(GameObject setObject)
    {
        if (this.gameObject == null)
        {
            Debug.LogWarning("Can't move to the diary. The object has been destroyed or is null");
            return;
        }
        _diaryUiAnimator.Play("new_note");
        
        _audioSystem.PlayEffectSound(CommonSounds.get_inv_sfx);

        Instantiate(_pickUpEffect, setObject.transform);
        
        // The lock is held for the whole tween and released only after the object is destroyed.
        LockController.Instance.Lock(this);
        
        Sequence scaleTo = DOTween.Sequence();
        // Shrinks to 80% over 0.2 s, then flies to the diary button over 1 s. The lock lasts about
        // 1.2 s.
        scaleTo.Append(setObject.transform.DOScale(setObject.transform.localScale * 0.8f, 0.2f));
        scaleTo.Append(setObject.transform.DOMove(_diaryUIButton.transform.position, 1f).SetEase(Ease.InBack));
        scaleTo.Play();

        StartCoroutine(WaitForSequence(scaleTo, () =>
        {
            Destroy(setObject);
            LockController.Instance.UnLock(this);
        }));
    }

    /// <summary>
    /// Sets each note object active or inactive from its saved flag. Unsaved notes are hidden.
    /// </summary>
    private void ShowObjects()
    {
        var saveKey = "saveSlot" + SaverAdapter.CommonGetInt("currentPlayer");
        var info = SaverAdapter.CommonGetString(saveKey);
        
        
        foreach (var layer in _diaryLayers)
        {
            foreach (var tuple in layer.SetObjects)
            {
                tuple.Value.setObject.SetActive(SaverAdapter.GetBool($"{info}_{layer.SetName}_{tuple.Key}"));
            }
        }
    }

    private void SetDiaryButtons()
    {
        foreach (DiaryName diaryName in Enum.GetValues(typeof(DiaryName)))
        {
            // Inventory has no unlock flag; MoveTo treats it as always available.
            if(diaryName == DiaryName.Inventory)
                continue;
            
            GetDiary(diaryName).OpenButton.gameObject.SetActive(SaverAdapter.GetBool(diaryName.ToString()));
        }
        
        foreach (var diary in _diaryLayers)
        {
            // The foreach variable is fresh per iteration, so each lambda targets its own layer.
            diary.OpenButton.onClick.AddListener(() => { MoveTo(diary.SetName, true); });
            diary.CloseButton.onClick.AddListener(() => { MoveTo(diary.SetName, false); });
        }
    }

    /// <summary>
    /// Layers act as a stack in list order. Opening walks forward and swaps the open button for the
    /// close button on each unlocked layer before the target. Closing walks backward and restores
    /// open buttons, including on the target. For layers [Inventory, A, B], MoveTo(B, true) gives
    /// Inventory and A close buttons and shows only B.
    /// </summary>
    private void MoveTo(DiaryName lastElement, bool openTill)
    {
        // Throws if _pageSwitchSound is empty, since Range(0, 0) gives index 0.
        _audioSystem.PlayRealTime(_pageSwitchSound[UnityEngine.Random.Range(0, _pageSwitchSound.Count)]);

        foreach (DiaryLayer layer in openTill? _diaryLayers : _diaryLayers.AsEnumerable().Reverse())
        {
            // Locked layers are skipped. A locked target therefore never becomes visible.
            if (SaverAdapter.GetBool(layer.SetName.ToString()) || layer.SetName == DiaryName.Inventory)
            {
                if (!openTill)
                {
                    layer.OpenButton.gameObject.SetActive(true);
                    layer.CloseButton.gameObject.SetActive(false);
                }
                
                if (layer.SetName == lastElement)
                {
                    HideAllDiaries();
                    layer.gameObject.SetActive(true);
                    break;
                }
                else if (openTill)
                {
                    layer.OpenButton.gameObject.SetActive(false);
                    layer.CloseButton.gameObject.SetActive(true);
                }
                
            }
        }
        
        // Hack button
        if (SaverAdapter.GetBool(DiaryName.GhostNotes.ToString()))
            GetDiary(DiaryName.GhostNotes).OpenButton.gameObject.SetActive(true);
    }

    private void HideAllDiaries()
    {
        foreach (var layer in _diaryLayers)
        {
                layer.gameObject.SetActive(false);
        }
    }
    
    /// <summary>
    /// Returns null when no layer has that name; callers dereference the result directly.
    /// </summary>
    private DiaryLayer GetDiary(DiaryName diaryName)
    {
        foreach (var layer in _diaryLayers)
        {
            if (layer.SetName == diaryName)
                return layer;
        }
        return null;
    }
    
    /// <summary>
    /// Polls once per frame and runs the callback on the first frame the sequence is no longer
    /// playing.
    /// </summary>
    private IEnumerator WaitForSequence(Sequence sequence, Action onComplete)
    {
        while (sequence.IsPlaying())
        {
            yield return null; // wait for next frame
        }
        onComplete?.Invoke(); // call the complete event
    }

    private void OnDestroy()
    {
        // The exit buttons may outlive this object, so their listeners are cleared here.
        _diaryUIButton.onClick.RemoveAllListeners();
        _diaryExitButton.onClick.RemoveAllListeners();
        _diaryInventoryExitButton.onClick.RemoveAllListeners();
        SceneTransition.OnSceneLoaded -= OnSceneLoaded;
    }
}
