/*
 * Central UI request queue, kept as a singleton that persists across scenes. Public request
 * methods put one or more UIRequest objects into _storage, and PushRequestToQueue inserts that
 * batch into _requests by priority, then starts the ExecuteRequests coroutine if it is idle. The
 * coroutine runs one request at a time through the handler registered for its Id in _container,
 * and waits frame by frame until the handler marks it done. Every queued Id must be a key in both
 * _container and _priority. Some calls bypass the queue: ForcedShowPanel, the panel hide in
 * HideImmediately, and tutorials that ignore pause.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GameSystems;
using HintSystem;
using Notes;
using UnityEngine;
using VideoSystem;

[Serializable]
public struct Panels
{
    public InventoryPanelController Inventory;
    public MGPanelController Mg;
    public HOPanelController HoTask, HoItem;

    private Dictionary<string, UIController> _map;
    
    public void Init(GameObject skip, GameObject hint)
    {
        Mg.Init(skip, hint);
        Inventory.Init();
        // Dictionary initializers call Add, so two panels sharing a name would throw here.
        _map = new Dictionary<string, UIController>
        {
            { Mg.name, Mg },
            { Inventory.name, Inventory },
            { HoTask.name, HoTask },
            { HoItem.name, HoItem }
        };
    }

    public UIController GetPanelByName(string panelName)
    {
        if (_map.ContainsKey(panelName))
        {
            return _map[panelName];
        }

        // An unknown name logs a warning and yields null; GetPanel then logs a second warning.
        Debug.LogWarning($"InterfaceController: InterfaceController does not contain {panelName}");
        return null;
    }
}

public class InterfaceController : MonoBehaviour, IGameSystem
{
    public static InterfaceController Instance { get; private set; }
    
    public bool IsInitialized { get; private set; }
    public bool IsLoaded { get; private set; }

    [SerializeField] private List<Canvas> _interfaceCanvases;
    [SerializeField] private Panels _panels;
    
    [SerializeField] private BbtController _bbtController;
    public BbtController BbtController => _bbtController;
    [SerializeField] private GameObject _invZones;
    public GameObject InvZones { get => _invZones; private set => _invZones = value; }
    [SerializeField] private BigNotesBackscreenController _notesBackScreen;
    public BigNotesBackscreenController NotesBackScreen { get => _notesBackScreen; private set => _notesBackScreen = value; }
    [SerializeField] private PopupController _popupWindow;
    [SerializeField] private MessageWindowController _messageWindow;
    [SerializeField] private ButtonsViewController _buttonsView;

    [SerializeField] private GameObject _dialogHoWin;
    [SerializeField] private GameObject _settingsButton;
    [SerializeField] private GameTaskController _gameTask;
    [SerializeField] private AchievementsViewController _achievementController;
    [SerializeField] private SecretRoomSlotController _secretRoomSlotController;
    [SerializeField] private SkipHintWindowController _skipHintChargingWindow;
    public SkipHintWindowController SkipHintChargingWindow { get => _skipHintChargingWindow; private set => _skipHintChargingWindow = value; }
    [SerializeField] private HintController _hint;
    [SerializeField] private TutorialCanvas _tutorials;

    public GameObject SettingsButton => _settingsButton;
    public GameTaskController GameTask => _gameTask;
    public Panels Panels { get => _panels; private set => _panels = value; }

    public UIController ActivePanel { get; set; }

    private bool _isCoroutineRuning;
    private bool _isRequestsEditing;

    private Coroutine _executeRoutine;
    
    /// <summary>
    /// _storage collects the batch built by one public call; _requests is the pending queue and
    /// excludes the request currently running.
    /// </summary>
    private List<UIRequest> _requests = new List<UIRequest>();
    private List<UIRequest> _storage = new List<UIRequest>();
    private Dictionary<string, Action<UIRequest>> _methods = new Dictionary<string, Action<UIRequest>>();
    private UIRequest _currentRequest;
    private Coroutine _skipAnimationWaitRoutine;
    private InterfaceState _state;

    /// <summary>
    /// A lower value runs earlier, because a new batch goes before the first queued request with a
    /// larger value. An Id missing here makes the indexer in PushRequestToQueue throw.
    /// </summary>
    private Dictionary<string, int> _priority = new Dictionary<string, int>
    {
        {"PlayVideo", 0 },
        {"GoToScene", 0 },
        {"ShowHOWin", 0 },
        {"Panel", 1},
        {"ShowBbt", 1},
        {"ShowNewTask", 1},
        {"ShowTutorial", 1},
        {"SwitchButton", 1},
        {"SetMenuButton", 1},
        {"ShowHideButtons", 1},
        {"ShowAchievement", 2},
    };

    /// <summary>
    /// Handlers keyed by request Id; ExecuteRequests looks each queued Id up here, so every Id
    /// needs an entry.
    /// </summary>
    private Dictionary<string, InterfaceRequestHandler> _container;

    public TutorialCanvas Tutorials { get => _tutorials; private set => _tutorials = value; }
    
    #region Initialize and destroy

    public void Initialize()
    {
        // A second instance destroys itself and stays uninitialized, keeping the existing one.
        if (Instance != null)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;

        _buttonsView.Init();
        
        // The panels receive the "skip" and "hint" objects found by name in the buttons list; Find
        // returns null when no button matches.
        _panels.Init(_buttonsView.Buttons.Find(x => x.name == "skip"), _buttonsView.Buttons.Find(x => x.name == "hint"));
        _container = new Dictionary<string, InterfaceRequestHandler>
        {
            { "Panel", new ShowHidePanelHandler(_panels) },
            { "ShowBbt", new ShowBbtHandler(_bbtController)},
            { "PlayVideo", new PlayVideoHandler()},
            { "GoToScene", new GoToSceneHandler()},
            { "ShowHOWin", new HoWinHandler()},
            { "ShowNewTask", new GlobalTaskHandler(_gameTask)},
            { "ShowTutorial", new ShowTutorialHandler()},
            { "SwitchButton", new SwitchButtonHandler(_buttonsView)},
            { "SetMenuButton", new MenuButtonVisibleHandler(_settingsButton)},
            { "ShowAchievement", new AchievementHandler(_achievementController)},
            { "ShowHideButtons", new ButtonsVisibleHandler(_buttonsView)},
        };

        // Each handler's Init runs once here; GlobalTaskHandler and ShowBbtHandler use it to
        // initialize their controllers.
        foreach (var i in _container)
        {
            i.Value.Init();
        }
        
        _hint.Init();
        _secretRoomSlotController.Init();
        _notesBackScreen.Init();

        // Returning to the main menu unloads and destroys this instance.
        Settings.Instance.OnGoToMainMenu += StopAndDestroy;
        
        DontDestroyOnLoad(gameObject);

        IsInitialized = true;
    }

    public void Load()
    {
        _tutorials.Init();
        SkipHintTimerManager.InitAndSubscribe();
        _hint.Load();
        _gameTask.Load();

        SceneTransition.OnSceneLoaded += OnSceneLoaded;
        
        IsLoaded = true;
    }

    public void Unload()
    {
        // Clearing Instance first lets a later InterfaceController pass the singleton check in
        // Initialize.
        Instance = null;
        Settings.Instance.OnGoToMainMenu -= StopAndDestroy;
        SceneTransition.OnSceneLoaded -= OnSceneLoaded;
        _panels.Mg.UnSubscribe();
        _hint.UnLoad();
        _notesBackScreen.Unload();
        StopAllCoroutines();
        Destroy(gameObject);
        
        IsLoaded = false;
    }
    
    private void Awake()
    {
        Initialize();
        // Load runs only on the instance that became Instance.
        if (IsInitialized) Load();
    }
    
#endregion

    public Transform GetResizableCanvas()
    {
        // Expects a canvas named "Resizable"; without one, Find returns null and reading its
        // transform throws.
        var result = _interfaceCanvases.Find(x => x.gameObject.name == "Resizable");
        return result.transform;
    }

    public GameObject GetButton(string buttonName)
    {
        // The settings button and the achievement view's root are matched by name before the
        // buttons list is searched.
        if (buttonName == _settingsButton.name)
        {
            return _settingsButton;
        }

        if (buttonName == _achievementController.Root.name)
        {
            return _achievementController.Root;
        }
        
        GameObject result = _buttonsView.Buttons.Find(x => x.name == buttonName);
        if (result == null)
        {
            Debug.LogWarning($"InterfaceController does not have button {buttonName}");
        }
        return result;
    }

    public UIController GetPanel(string panelName)
    {
        UIController result = _panels.GetPanelByName(panelName);
        if (result == null)
        {
            Debug.LogWarning($"InterfaceController does not have panel {panelName}");
            return null;
        }
        return result;
    }

    public int GetQueueSize()
    {
        // Counts only pending requests, not the one running.
        return _requests.Count;
    }

    public bool IsRequestPerforming()
    {
        return _currentRequest != null;
    }

    public void MemoryzeState()
    {
        // Saves the active panel, the active buttons and the visibility flags once; further calls
        // change nothing until RestoreState clears IsSaved.
        if (!_state.IsSaved)
        {
            _state.Panel = GetActivePanel();
            _state.Buttons = GetActiveButtons();
            _state.MenuButton = _settingsButton.activeSelf;
            _state.IsSaved = true;
            _state.IsButtonsActive = _buttonsView.gameObject.activeSelf;
        }
    }

    public void RestoreState()
    {
        if (_state.IsSaved)
        {
            // SetMenuButton stays in _storage and is pushed together with the three requests from
            // ShowPanelWithButtonsRequest as one batch of four, placed by SetMenuButton's
            // priority, with Override mode for the saved button list.
            _storage.Add(new UIRequestBool("SetMenuButton", _state.MenuButton));
            ShowPanelWithButtonsRequest(_state.Panel, _state.Buttons, SetButtonMode.Override, _state.IsButtonsActive);
            _state.IsSaved = false;
            _state.Panel = null;
            _state.Buttons = null;
        }
        else
        {
            // With nothing saved, the whole interface is shown.
            SetInterfaceVisibleRequest(true);
        }
    }
    
    public void HideBbt()
    {
        _bbtController.HideBbt();
    }

    private List<string> GetActiveButtons()
    {
        List<string> buttons = new List<string>();

        foreach (var button in _buttonsView.Buttons)
        {
            if(button.activeSelf) buttons.Add(button.name);
        }

        return buttons;
    }

    private string GetActivePanel()
    {
        var panel = (_container["Panel"] as ShowHidePanelHandler).GetActivePanel();
        // No active panel maps to an empty string.
        return panel == null ? "" : panel.name;
    }

    /// <summary>
    /// True when panelName is the active panel, unless the request running now is a Panel request
    /// for that same name; for example, while "inventoryPanel" is being shown or hidden by the
    /// queue, this reports false.
    /// </summary>
    public bool IsPanelActive(string panelName)
    {
        if (GetActivePanel() == panelName)
        {
            if (_currentRequest == null) return true;
            return !(_currentRequest.Id == "Panel") || !((_currentRequest as UIRequestPanel).PanelName == panelName);
        }
        return false;
    }
    
    #region Buttons Handlers panel
    public void OnMenuButton()
    {
        Settings.Instance.ShowOptions(true);
    }

    public void OnHintButton()
    {
        // When the hint option is off outside expedition mode, or when the hint timer hasn't
        // loaded, the charging window opens with the matching text instead of a hint.
        if(!Settings.Instance.BoolGamemodeOptions[BOOLOPTIONS.HINT] && PlayerInfo.CurrentLevelMode != PlayerInfo.LevelMode.expedition)
        {
            SkipHintChargingWindow.SetText("hintDiasbledText");
            SkipHintChargingWindow.IsShown = false;
            SkipHintChargingWindow.Show();
            return;
        }
        
        if (!SkipHintTimerManager.IsHintLoaded())
        {
            SkipHintChargingWindow.SetText("skipHintChargingText");
            SkipHintChargingWindow.IsShown = false;
            SkipHintChargingWindow.Show();
            return;
        }
        
        if (HintController.Instance.ShowHint())
        {
            // The click sound plays only when ShowHint reports that a hint was shown.
            SkipHintTimerManager.PlayPressedButtonClip();
        }
    }

    public void OnTaskButton()
    {
        _gameTask.OnButtonClick();
    }

    #endregion
    
    #region UI requests
    
    /// <summary>
    /// Queues the buttons, their visibility and the panel as one batch; the default empty panelName
    /// queues a Panel request with state false, which hides the panel.
    /// </summary>
    public void ShowPanelWithButtonsRequest(string panelName = "", List<string> buttonNames = null, 
        SetButtonMode mode = SetButtonMode.Additive, bool buttonsState = true)
    {
        _storage.Add(new UIRequestSetButtons("SwitchButton", mode, true, buttonNames));
        _storage.Add(new UIRequestBool("ShowHideButtons", buttonsState));

        _storage.Add(new UIRequestPanel("Panel", panelName, panelName != ""));

        PushRequestToQueue();
    }

    public void ShowAchievementRequest(AchievementDataSlot data)
    {
        _storage.Add(new UIRequestAchievementData("ShowAchievement", data));

        // Only full AchievementData entries add the "Achievement" tutorials after the achievement;
        // CheckForTutorial may yield nulls, and these are removed.
        if (data is AchievementData)
        {
            _storage.AddRange(_tutorials.CheckForTutorial("Achievement"));
            _storage.RemoveAll(x => x == null);
        }

        PushRequestToQueue();
    }

    public void ShowNewTaskRequest(string taskId)
    {
        _storage.Add(new UIRequestString("ShowNewTask", taskId));
        PushRequestToQueue();
    }

    public void ShowHOWinRequest()
    {
        // A batch is placed by its first element, so this one is ordered with Panel's priority 1,
        // not ShowHOWin's 0.
        _storage.Add(new UIRequestPanel("Panel", "inventoryPanel", true));
        _storage.Add(new UIRequest("ShowHOWin"));
        PushRequestToQueue();
    }
    
    public void ShowPanelRequest(string panelName, Action onComplete = null)
    {
        _storage.Add(new UIRequestPanel("Panel", panelName, true, onComplete));
        // Tutorials tied to this panel follow it in the same batch.
        _storage.AddRange(_tutorials.CheckForTutorial(panelName));
        PushRequestToQueue();
    }

    public void ForcedShowPanel(string panelName, bool show, Action onComplete = null) 
    {
        // Runs the panel handler directly, without queueing or waiting for earlier requests; the
        // returned string is not checked.
        _container["Panel"].Execute(new UIRequestPanel("Panel", panelName, show, onComplete));
    }

    public void HidePanelRequest(Action onComplete = null)
    {
        _storage.Add(new UIRequestPanel("Panel", "", false, onComplete));
        PushRequestToQueue();
    }

    public void ShowTutorialRequest(string tutorialName)
    {
        // Picks the first tutorial whose name starts with tutorialName; if none matches, tutorial
        // is null and the next line throws.
        var tutorial = _tutorials.Container.Data.Find(x => x.name.StartsWith(tutorialName));
        var controller = tutorial.GetComponent<TutorialController>();
        var data = new UIRequestGO("ShowTutorial", tutorial);

        // Tutorials flagged IgnorePause run at once, outside the queue, even while another request
        // is running.
        if (controller.IgnorePause)
        {
            var result = _container[data.Id].Execute(data);
            if (!string.IsNullOrEmpty(result))
            {
                Debug.LogWarning(result);
            }
            return;
        }

        _storage.Add(data);
        PushRequestToQueue(); 
    }

    public void SetButtonsVisibleRequest(bool state)
    {
        _storage.Add(new UIRequestBool("ShowHideButtons", state));
        PushRequestToQueue();
    }

    public void SetInterfaceVisibleRequest(bool state, string panelName = "")
    {
        _storage.Add(new UIRequestBool("SetMenuButton", state));
        _storage.Add(new UIRequestBool("ShowHideButtons", state));
        _storage.Add(new UIRequestPanel("Panel", panelName, state));
        PushRequestToQueue();
    }

    public void HideImmediately()
    {
        _storage.Add(new UIRequestBool("SetMenuButton", false));
        _storage.Add(new UIRequestBool("ShowHideButtons", false));
        (_container["Panel"] as ShowHidePanelHandler).HideImmediately();
        PushRequestToQueue();
    }
    
    public void PlayVideoRequest(string stringParam, Action onComplete, bool isNeedFadeIn)
    {
        // Runs before the video request is added to _storage, so it sees only requests that were
        // already queued or pending.
        OnVideoReqested();
        _storage.Add(new UIRequestVideo("PlayVideo", stringParam, isNeedFadeIn, onComplete));
        PushRequestToQueue();
    }

    public void GoToSceneRequest(string locationName)
    {
        _storage.Add(new UIRequestString("GoToScene", locationName));
        PushRequestToQueue();
    }
    
    public void ShowBbtRequest(string localizationKey, string table = null, bool isVoiceBbt = false)
    {
        // Text bbts are dropped when the TEXTS option is off; voice bbts are always queued.
        if (!isVoiceBbt && !Settings.Instance.BoolGamemodeOptions[BOOLOPTIONS.TEXTS])
        {
            return;
        }

        _storage.Add(new UIRequestBbt("ShowBbt", localizationKey, table, true, isVoiceBbt));
        PushRequestToQueue();
    }
    
    public void SwitchInterfaceButtonRequest(string name, bool state)
    {
        _storage.Add(new UIRequestSetButtons("SwitchButton", SetButtonMode.Additive, state, new List<string>{name}));
        PushRequestToQueue();
    }

    public void AddRequest(List<UIRequest> request)
    {
        _storage.AddRange(request);
        PushRequestToQueue();
    }
    
    #endregion

    #region Private Requests

    private void PushRequestToQueue()
    {
        // Nulls are dropped first, because priorities and handlers are looked up by Id.
        _storage.RemoveAll(x => x == null);

        _isRequestsEditing = true;
        int i = 0;
        if(_requests.Count > 0) 
        {
            // Walks past every queued request whose priority is not greater than the batch's first
            // element, so equal priorities keep arrival order. With queue [Panel 1,
            // ShowAchievement 2], a batch [ShowBbt 1] stops at i = 1 and gives [Panel, ShowBbt,
            // ShowAchievement], while a PlayVideo batch (0) stops at i = 0 and goes first.
            while(i < _requests.Count && _storage.Count > 0 && _priority[_storage[0].Id] >= _priority[_requests[i].Id])
            {
                ++i;
            }
        }

        // Later elements of the batch follow the first one regardless of their own priority.
        if(i == _requests.Count) _requests.AddRange(_storage);
        else _requests.InsertRange(i, _storage);

        _storage.Clear();
        _isRequestsEditing = false;
        
        // Starts the runner only when it is idle; a runner already going picks up the new entries
        // on its next pass.
        if (!_isCoroutineRuning)
        {
            _executeRoutine = StartCoroutine(ExecuteRequests());
        }
    }

    /// <summary>
    /// Runs requests one at a time. Each request is started through its handler and removed from
    /// _requests at once, then the loop yields every frame until its IsDone turns true. The
    /// coroutine ends when the queue is empty after the last request finishes.
    /// </summary>
    private IEnumerator ExecuteRequests()
    {
        _isCoroutineRuning = true;
        _currentRequest = null;
        
        while (_requests.Count > 0 || _currentRequest != null)
        {
            if (_currentRequest == null || _currentRequest.IsDone)
            {
                if (_requests.Count < 1)
                {
                    break;
                }

                // Waits while PushRequestToQueue is rewriting the list.
                while (_isRequestsEditing)
                {
                    yield return null;
                }
                
                _currentRequest = _requests[0];

                var result = _container[_currentRequest.Id].Execute(_currentRequest);
                if (!string.IsNullOrEmpty(result))
                {
                    Debug.LogWarning(result);
                }

                // Removing by reference stays correct even if Execute pushed new requests ahead of
                // this one at index 0.
                _requests.Remove(_currentRequest);
            }
            yield return null;
        }
        _currentRequest = null;
        _isCoroutineRuning = false;
    }

    private void ClearQueue()
    {
        if (_isCoroutineRuning)
        {
            StopCoroutine(_executeRoutine);
            _executeRoutine = null;
        }
        _isCoroutineRuning = false;
        _requests.Clear();
        _storage.Clear();
        _currentRequest = null;
    }
    
    #endregion

    #region Event Callbacks

    private void OnVideoReqested()
    {
        var anotherRequestedVideo = false;
        var currentVideo = false;

        for (int i = 0; i < _requests.Count; i++)
        {
            // TryGetValue leaves value at 0 for an Id missing from _priority, so such entries
            // count like the priority-0 ones (PlayVideo, GoToScene, ShowHOWin).
            _priority.TryGetValue(_requests[i].Id, out var value);
            if (value == 0)
            {
                anotherRequestedVideo = true;
            }
        }

        for (int i = 0; i < _storage.Count; i++)
        {
            _priority.TryGetValue(_storage[i].Id, out var value);
            if (value == 0)
            {
                currentVideo = true;
            }
        }
        // The fader is enabled only when a Panel or GoToScene request is running and no priority-0
        // request is queued or being built.
        if (_currentRequest != null && currentVideo == false && anotherRequestedVideo == false)
        {
            if (_currentRequest.Id == "Panel" || _currentRequest.Id == "GoToScene")
            {
                VideoController.Instance.SetFaderActive();
            }
        }
    }
    
    public void ShowPuzzlePanel(int previousCounterNumber)
    {
        _secretRoomSlotController.ShowSlot(previousCounterNumber);
    }
    
    public void ShowPopup(string popupText, bool waitBeforeShow = true, bool isForInventory = false,
        Action onShowComplete = null)
    {
        _popupWindow.Show(popupText, waitBeforeShow, isForInventory, onShowComplete);
    }

    public void HidePopup()
    {
        if (_popupWindow != null)
        {
            _popupWindow.Hide();
        }
    }

    public void OpenMessageWindow(string message, bool toShowOnlyOkButton = true, Action buttonOkYesListener = null, 
        Action buttonNoListener = null)
    {
        _messageWindow.Open(message, toShowOnlyOkButton, buttonOkYesListener, buttonNoListener);
    }

    public void CloseMessageWindow()
    {
        if (_messageWindow.gameObject.activeSelf)
            _messageWindow.Close();
    }
    
    private void OnSceneLoaded(string sceneName)
    {
        // These three scenes hide the whole interface at once on load.
        if(sceneName is "BonusRoom" or "rm_outro" or "rm_credits") HideImmediately();
    }

    private void StopAndDestroy()
    {
        Unload();
    }
    #endregion
}
