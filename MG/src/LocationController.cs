/*
 * Sets up a location scene in Awake according to the player's level mode. Story mode records the
 * scene, saves the event list and loads the area. Expedition mode deactivates or locks the area
 * objects and tracks collectibles until the last one leads to the bonus room. Replay modes hide
 * the gates, mark the events before the first matching "win_" event as done, and load the area.
 * GetAllActiveObjects merges the serialized lists; the result feeds the hint list, the saved event
 * and dependency data, and the per-object active bitmasks written by SetActiveEvents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SceneManagement;
using Sirenix.OdinInspector;
using DG.Tweening;

/// <summary>
/// Controller for location scenes
/// </summary>
public class LocationController : AreaController, IDebuggable
{
    /// <summary>
    /// The merged order of these lists fixes each object's bit index in the masks saved by
    /// SetActiveEvents, so reordering them in the inspector changes which saved bit belongs to
    /// which object.
    /// </summary>
    [SerializeField] protected List<GameObject> _areaMmgs;
    [SerializeField] protected List<GameObject> _areaMhos;
    [SerializeField] protected List<GameObject> _areaInteractives;
    [SerializeField] protected List<GameObject> _areaEvents;
    /// <summary>
    /// A collectible counts as remaining while its own activeSelf is true; HasCollectibles and
    /// GetCollectibleObjects both rely on this.
    /// </summary>
    [SerializeField] protected List<GameObject> _locationCollectibles;
    [SerializeField] protected GameObject _gatesRoot;
    [SerializeField] protected GameObject _videoFader;
    /// <summary>
    /// These steps run through Executor only in expedition mode, and loading is marked finished in
    /// their completion callback.
    /// </summary>
    [SerializeField] private List<ActionStep> _executeForExpedition = new List<ActionStep>();
    
    /// <summary>
    /// Filled once in Awake from the four area lists, with at most one chosen IHintable per object;
    /// GetIHintables hands out this same list instance.
    /// </summary>
    private List<IHintable> _allHintableObjects = new List<IHintable>();

    /// <summary>
    /// Both events start with an empty handler, so Awake invokes them without a null check.
    /// </summary>
    public static event Action<string> OnLocationPreLoad = (string area ) => { };
    public static event Action<string> OnLocationLoaded = (string area) => { };
    public static event Action<CollectiblesPuzzlesController> OnCollectibleGet;
    public static LocationController Current { get; set; }
    public List<GameObject> LocationCollectibles => _locationCollectibles;
    public List<GameObject> AreaMmgs => _areaMmgs;
    public List<GameObject> AreaMhos => _areaMhos;
    public List<GameObject> AreaInteractives => _areaInteractives;
    public List<GameObject> AreaEvents => _areaEvents;
    
    #region Load/Save

    /// <summary>
    /// Loads location on expedition mode
    /// </summary>
    private void LoadRoomExpeditionMode()
    {
        Log.Info(Log.LogType.Developer, "Loaded location " + gameObject.scene.name + " in expedition mode", this);
        // Collectible tracking applies only to areas whose name starts with rm_.
        if (_areaName.StartsWith("rm_"))
        {
            foreach (var go in _locationCollectibles)
            {
                // Subscription order matters: each click first updates the saved collectible flag
                // and checks for completion, and only then raises OnCollectibleGet with the
                // clicked collectible.
                go.GetComponent<CollectiblesPuzzlesController>().onClicked += OnGetCollectible;
                go.GetComponent<CollectiblesPuzzlesController>().onClicked += () =>
                {
                    OnCollectibleGet?.Invoke(go.GetComponent<CollectiblesPuzzlesController>());
                };
            }

            InterfaceController.Instance.ShowPanelWithButtonsRequest("",
                new List<string>
                {
                    "hint"
                }, SetButtonMode.Override, buttonsState: true);
            // Called once at load to write the current collectible flag; it opens the leave
            // message at once if no collectible is active.
            OnGetCollectible();
        }
        // Objects carrying OnEnableEvent are deactivated, while the others stay visible but get
        // SetInput(false).
        var objects = new List<GameObject>(GetAllActiveObjects ());
        foreach (var @object in objects)
       
        {
            var onEnableEvent = @object.GetComponent<OnEnableEvent>();
            if (onEnableEvent != null)
            {
                @object.SetActive(false);
            }
            else
                @object.SetInput(false); 
        }

        // Expedition mode hides the whole gates root, unlike replay mode, which hides only the
        // gate components under it.
        if (_gatesRoot)
        {
            _gatesRoot.SetActive(false);
        }

        if (_videoFader)
        {
            _videoFader.SetActive(false);
        }

        // The bonus room gate is placed at the world origin in both expedition and replay modes,
        // under this location so it stays in its scene.
        Instantiate(PlayerInfo.Instance.BonusRoomGate, new Vector3(0f, 0f, 0f), Quaternion.identity, transform);

        // _isLoading stays true until the expedition steps finish; with no steps it is cleared at
        // once.
        if (_executeForExpedition.Count > 0)
        {
            Executor.Execute(_executeForExpedition, null,
                () => { _isLoading = false; });
        }

        else
        {
            _isLoading = false;
        }
    }

    private void OnGetCollectible()
    {
        SetActiveCollectibles();

        // Once no collectible is active, the message window offers the way to the bonus room
        // through LeaveReplay.
        if (!HasCollectibles())
        {
            InterfaceController.Instance.OpenMessageWindow(LocalizationController.GetLocalizedString("BonusRoom",
                "expedition_get_last_collectible"), true, LeaveReplay);
        }
    }

    /// <summary>
    /// Closes message window and leaves replay mode
    /// </summary>
    private void LeaveReplay()
    {
        InterfaceController.Instance.CloseMessageWindow();

        // The current mode is read before it is overwritten. For example, the bonus room receives
        // expedition while the player's own mode becomes bonusRoom.
        BonusRoom.BonusRoomController.Mode = PlayerInfo.CurrentLevelMode;
        PlayerInfo.Instance.SetCurrentLevelMode(PlayerInfo.LevelMode.bonusRoom);

        SceneTransition.SwitchToScene("BonusRoom");
    }
    
    /// <summary>
    /// Loads location on replay mode
    /// </summary>
    private void LoadRoomReplayMode()
    {
        Log.Info(Log.LogType.Developer, "Loaded location " + gameObject.scene.name + " in replay mode", this);

        if (_gatesRoot)
        {
            foreach (var gate in _gatesRoot.GetComponentsInChildren<GateToSceneController>())
            {
                gate.gameObject.SetActive(false);
            }
        }

        Instantiate(PlayerInfo.Instance.BonusRoomGate, new Vector3(0f, 0f, 0f), Quaternion.identity, transform);

        // Replay runs no extra steps, so loading is cleared here. SaveEventList writes event data
        // only when this area has no saved list yet.
        _isLoading = false;
        SaveEventList();
    
        GameObject go = null;
        string mgScenarioWin = null;

        // Only replayHO and replayMG reach this method, so one of these two branches sets the
        // prefix.
        if (PlayerInfo.CurrentLevelMode == PlayerInfo.LevelMode.replayHO)
        {
             mgScenarioWin = "win_ho_";
        }
        else if (PlayerInfo.CurrentLevelMode == PlayerInfo.LevelMode.replayMG)
        {
             mgScenarioWin = "win_mg_";
        }
        
        // Finds the first event in list order whose name starts with the prefix. For example, with
        // events [intro, use_key, win_ho_1, outro] in replayHO, the target is win_ho_1.
        foreach (var ao in _areaEvents)
        {
            if (ao.name.StartsWith(mgScenarioWin))
            {
                go = ao;
                break;
            }
        }

        if (go != null)
        {
            // Every event listed before the target is marked done, so in the example above intro
            // and use_key are marked. If no event matches, nothing is marked.
            foreach (var goE in _areaEvents)
            {
                if (goE == go) break;
                PlayerInfo.Instance.SetEventDone(goE.name);
            }
        }

        LoadArea();

        // Only the hidden-object replay gets the hint button panel.
        if (PlayerInfo.CurrentLevelMode == PlayerInfo.LevelMode.replayHO)
        {
            InterfaceController.Instance.ShowPanelWithButtonsRequest("",
                new List<string>
                {
                    "hint"
                }, SetButtonMode.Override, buttonsState: true);
        }

       
    }

    /// <summary>
    /// Loads location on story mode
    /// </summary>
    private void LoadRoomStoryMode()
    {
        Log.Info(Log.LogType.Developer, "Loaded location " + gameObject.scene.name + " in story mode", this);

        // Story mode records this scene as the player's current scene before the area loads.
        PlayerInfo.Instance.SetCurrentScene(_areaName);

        SaveEventList();

        LoadArea();

        // Called after LoadArea, so the map is told about the location once its events are loaded.
        Map.MapManager.Instance.OnOpenLocationByScenario(_areaName);
    }

    private void AddToHintableList(List<GameObject> objectsToAdd)
    {
        foreach (var gameObject in objectsToAdd)
        {
            // Objects with no chosen hintable are skipped, so each object adds at most one entry.
            var priorityHintable = HintSystem.HintController.GetPriorityIHintable(gameObject, gameObject.GetComponents<IHintable>());
            if (priorityHintable != null)
            {
                _allHintableObjects.Add(priorityHintable);
            }
        }
    }

    private void CreateHintableList()
    {
        AddToHintableList(_areaEvents);
        AddToHintableList(_areaMmgs);
        AddToHintableList(_areaMhos);
        AddToHintableList(_areaInteractives);
    }

    #region Unity methods

    private void Awake()
    {
        // Current is reassigned on each Awake, so it refers to the most recently loaded location.
        Current = this;
        _areaName = gameObject.scene.name;
        CreateHintableList();
        // The hint list and _areaName are ready before OnLocationPreLoad fires. OnLocationLoaded
        // fires only after the mode loader and InitHOs have run.
        OnLocationPreLoad(_areaName);
        // Outside story mode, modes other than expedition, replayHO and replayMG run no loader
        // here, though InitHOs still runs.
        if (!PlayerInfo.Instance.IsStoryMode)
        {
            if (PlayerInfo.CurrentLevelMode == PlayerInfo.LevelMode.expedition)
            {
                LoadRoomExpeditionMode();
            }
            else if (PlayerInfo.CurrentLevelMode == PlayerInfo.LevelMode.replayHO || PlayerInfo.CurrentLevelMode == PlayerInfo.LevelMode.replayMG)
            {
                LoadRoomReplayMode();
            }
        }
        else
        {
            LoadRoomStoryMode();
        }

        InitHOs();

        OnLocationLoaded(_areaName);
    }
    #endregion

    /// <summary>
    /// Loads active events to current location 
    /// </summary>
    protected override void LoadAreaSpecific(Action onComplete = null)
    {
        // The inventory panel is forced on only for rm_ areas other than rm_outro and rm_credits,
        // and only when no HO is currently open.
        if (AreaName.StartsWith("rm_") && AreaName != "BonusRoom" && AreaName != "rm_outro" && AreaName != "rm_credits" && HOSystem.HOManager.CurrentHO == null)
        {
            InterfaceController.Instance.ForcedShowPanel("inventoryPanel", true);
        }

        // onComplete is invoked synchronously, right after the events are loaded.
        LoadEvents(_areaEvents, _areaName);
        onComplete?.Invoke();
    }

    private void InitHOs()
    {
        // Only entries that carry UniversalHOController are initialised; the others are ignored.
        foreach (GameObject r in _areaMhos)
        {
            var uhc = r.GetComponent<HOSystem.UniversalHOController>();
            if (uhc != null)
            {
                uhc.InitHO();
            }
        }
    }
    
    
    /// <summary>
    /// Saves list of objects to activate in save system
    /// </summary>
    private void SaveEventList()
    {
        // The first-visit flag is written once and never changed here afterwards.
        if (!SaverAdapter.HasKey(_areaName + "_firstVisit"))
        {
            SaverAdapter.SetBool(_areaName + "_firstVisit", true);
        }

        // The event, dependency and size lists are built only when no event list exists for this
        // area, so later visits keep the first saved snapshot.
        if (!SaverAdapter.CommonPlayerHasKey(_areaName + "_events"))
        {
            List<string> events = new List<string>();

            List<GameObject> activeObjects = GetAllActiveObjects();
            foreach (var gameObject in activeObjects)
            {
                events.Add(gameObject.name);
            }

            // Names are saved in GetAllActiveObjects order.
            SaverAdapter.CommonPlayerSetString(_areaName + "_events", JsonConvert.SerializeObject(events));

            List<int> sizes = new List<int>();
            List<string> dependencies = new List<string>();
            List<OnEnableEvent> objectsWithDependencies = new List<OnEnableEvent>();
            foreach (var gameObject in activeObjects)
            {
                var onEnableEvent = gameObject.GetComponent<OnEnableEvent>();
                if (onEnableEvent != null)
                {
                    // Only the first action step decides whether an object is checked for
                    // dependencies, so ActionSteps needs at least one step for any object with
                    // OnEnableEvent.
                    if (onEnableEvent.ActionSteps[0].IsLogicStep())
                    {
                        objectsWithDependencies.Add(onEnableEvent);
                        int size = 0;
                        // The loop runs while steps are logic steps, up to the last step, and size
                        // grows only on a matching "use_" step in this area.
                        for (int i = 0; i < onEnableEvent.ActionSteps.Count() && onEnableEvent.ActionSteps[i].IsLogicStep(); ++i)
                        {
                            if (onEnableEvent.ActionSteps[i].String2 == _areaName &&
                                onEnableEvent.ActionSteps[i].String1.StartsWith("use_"))
                            {
                                dependencies.Add(onEnableEvent.ActionSteps[i].String1);
                                ++size;
                            }
                        }

                        // dependencies is one flat list, and sizes says how many consecutive
                        // entries belong to each object. For example, objects needing [use_a,
                        // use_b] and [use_c] give dependencies [use_a, use_b, use_c] and sizes [2,
                        // 1]. Objects with no matching step add nothing to either list.
                        if (size > 0)
                        {
                            sizes.Add(size);
                        }
                    }
                }
            }

            SaverAdapter.CommonPlayerSetString(_areaName + "_dependencies",
                JsonConvert.SerializeObject(dependencies));
            SaverAdapter.CommonPlayerSetString(_areaName + "_dependenciesSize",
                JsonConvert.SerializeObject(sizes));

            SaverAdapter.Save();
        }
    }

    /// <summary>
    /// Sets active objects from save
    /// </summary>
    public void SetActiveEvents()
    {
        // Outside story mode, nothing is written except the final Save call.
        if (PlayerInfo.Instance.IsStoryMode)
        {
            if (SaverAdapter.CommonPlayerHasKey(AreaName + "_events"))
            {
                List<GameObject> activeObjects = GetAllActiveObjects();

                // Untagged objects are dropped before indexing, so bit positions count only the
                // tagged objects.
                activeObjects.RemoveAll(x => x.CompareTag("Untagged"));

                // Each saved int holds 32 flags (sizeof(int) * 8). The loop deletes keys 0 through
                // entityCount inclusive; for example, 40 objects give entityCount 2, and _active_0
                // to _active_2 are cleared before rebuilding.
                int entityCount = activeObjects.Count / (sizeof(int) * 8) + 1;
                for (int i = 0; i <= entityCount; ++i)
                {
                    if (SaverAdapter.HasKey(_areaName + "_active_" + i))
                    {
                        SaverAdapter.DeleteKey(_areaName + "_active_" + i);
                    }
                }

                for (int objIndex = 0; objIndex < activeObjects.Count; ++objIndex)
                {
                    if (IsActionActive(activeObjects[objIndex]))
                    {
                        // The key is objIndex / 32 and the bit is objIndex % 32, so object 37 goes
                        // into _active_1 at bit position 5. Inactive objects leave their bit
                        // unset, since every mask was cleared above.
                        int mask = 0;

                        if (SaverAdapter.HasKey(_areaName + "_active_" + (objIndex / (sizeof(int) * 8))))
                        {
                            mask = SaverAdapter.GetInt(_areaName + "_active_" + (objIndex / (sizeof(int) * 8)));
                        }

                        mask = BitOperations.Add(mask, Bits.GetBit(objIndex % (sizeof(int) * 8)));

                        SaverAdapter.SetInt(_areaName + "_active_" + (objIndex / (sizeof(int) * 8)), mask);
                    }
                }
            }
            else
            {
                Debug.LogWarning("Save system does not contain any events in " + AreaName + " location.");
            }
        }
        
        SaverAdapter.Save();
    }

    #endregion
    #region Collectibles

    public List<GameObject> GetCollectibleObjects()
    {
        List<GameObject> collectibles = new List<GameObject>();
        // Only collectibles whose own activeSelf is true are returned, even if a parent is
        // inactive.
        foreach (GameObject go in _locationCollectibles)
        {
            if (go.activeSelf)
            {
                collectibles.Add(go);
            }
        }

        return collectibles;
    }
    
    public void SetActiveCollectibles()
    {
        // Saves 1 while any collectible is active and 0 otherwise, keyed by scene name;
        // HasActiveCollectibles reads this flag for a location without loading it.
        SaverAdapter.CommonPlayerSetInt(gameObject.scene.name + "_collectibles", HasCollectibles() ? 1 : 0);
        SaverAdapter.Save();
    }


    public bool HasCollectibles()
    {
        return _locationCollectibles.Find(x => x.activeSelf) != null;
    }

    public static bool HasActiveCollectibles(string locationName)
    {
        // Only the stored value 1 counts as having collectibles.
        return SaverAdapter.CommonPlayerGetInt(locationName + "_collectibles") == 1;
    }

    #endregion
    private bool IsActionActive(GameObject action)
    {
        IHintable hintable = HintSystem.HintController.GetPriorityIHintable(action, action.GetComponents<IHintable>());
        // Drop events answer through IsHintableActive instead of IsHintable, and an object with no
        // chosen hintable counts as inactive.
        if (hintable is OnDropEvent drop)
        {
            return drop.IsHintableActive();
        }

        return hintable != null && hintable.IsHintable();
    }
    
    public GameObject GetObject(string objectName)
    {
        //Hint: this method can take only objects which are added to location controller manually

        List<GameObject> allObjects = GetAllActiveObjects();
        // The search set adds the collectibles, the gates root, the video fader and the gates
        // root's direct children to the area objects; nulls are removed before the name search.
        allObjects.AddRange(_locationCollectibles);
        allObjects.Add(_gatesRoot);
        allObjects.Add(_videoFader);

        for (int i = 0; _gatesRoot && i < _gatesRoot.transform.childCount; i++)
        {
            allObjects.Add(_gatesRoot.transform.GetChild(i).gameObject);
        }

        allObjects.RemoveAll(x => x == null);

        // The first name match in that order wins, so with a duplicate name the earlier list takes
        // precedence.
        GameObject go = allObjects.Find(x => x.name == objectName);

        if (!go)
        {
            Debug.LogWarning("LocationController does not have object " + objectName);
        }
        
        else if (go.TryGetComponent(out Notes.SmallUniversalNoteController noteController) && PlayerInfo.Instance.ActiveNote == noteController.BigNote)         
        {
            // When the matched small note's big note is the player's active note, the big note's
            // object is returned instead.
            go = noteController.BigNote.gameObject; //hint for notes
        }
        return go;
    }

    public override List<GameObject> GetAllActiveObjects()
    {
        // A new list is built on each call, ordered events, Mmgs, Mhos, interactives, so callers
        // can change it without touching the serialized lists.
        List<GameObject> returnList = new List<GameObject>(_areaEvents);
        returnList.AddRange(_areaMmgs);
        returnList.AddRange(_areaMhos);
        returnList.AddRange(_areaInteractives);
        return returnList;
    }
    public override List<IHintable> GetIHintables()
    {
        // Returns the internal list itself rather than a copy.
        return _allHintableObjects;
    }
}
