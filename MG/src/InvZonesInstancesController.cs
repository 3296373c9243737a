/*
 * Manages the inventory zones that belong to items in the inventory, each one instantiated from
 * Addressables under "inv_zones/<name>.prefab". Awake runs Initialize then Load, so Instance and
 * the area name exist before loading starts. LoadArea leads to LoadAreaSpecific, which starts one
 * async instantiation per item with a ComplexIconController. Each completed zone is wired to its
 * icon, recorded in _invZones, has its event list saved once and its finished events replayed, and
 * is then hidden. Later calls delete zones, collect their objects and hintables, and push
 * plus-item setting changes to every zone.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.Events;

public class InvZonesInstancesController : AreaController, GameSystems.IGameSystem
{
    public static InvZonesInstancesController Instance;

    /// <summary>
    /// Zones appear here only when their async load completes, and delete calls remove them, so the
    /// list can lag the inventory while loads are pending.
    /// </summary>
    private List<InvZoneController> _invZones = new List<InvZoneController>();

    /// <summary>
    /// Kept so Unload can release every instance created through Addressables.
    /// </summary>
    private List<AsyncOperationHandle<GameObject>> _handles = new List<AsyncOperationHandle<GameObject>>();

    /// <summary>
    /// Holds the last seen PLUSITEMS value, so OnPlusSettingsChanged can ignore setting changes
    /// that leave it unchanged.
    /// </summary>
    private bool _isPlusSettingOn;

    public List<InvZoneController> InvZones => _invZones;

    public bool IsInitialized { get; private set; } = false;
    public bool IsLoaded { get; private set; } = false;

    [SerializeField] protected GameObject _fader;
    [SerializeField] protected GameObject _closeButton;

    private const string ADDRESSABLES_KEY_PREFIX = "inv_zones/";
    private const string ADDRESSABLES_KEY_POSTFIX = ".prefab";

    public void Initialize()
    {
        Instance = this;
        _areaName = gameObject.name;
        IsInitialized = true;
    }

    public void Load()
    {
        // The setting is read before LoadArea, so each zone's UpdatePlusActivity call on load
        // already sees the current value.
        _isPlusSettingOn = Settings.Instance.BoolGamemodeOptions[BOOLOPTIONS.PLUSITEMS];
        Settings.Instance.OnGameModeSettingsChanged += OnPlusSettingsChanged;

        LoadArea();
        // LoadArea only starts the async instantiations, so IsLoaded is true while zones may still
        // be arriving.
        IsLoaded = true;
    }

    public void Unload()
    {
        foreach (var handle in _handles)
        {
            Addressables.ReleaseInstance(handle);
        }

        Settings.Instance.OnGameModeSettingsChanged -= OnPlusSettingsChanged;

        IsLoaded = false;
    }

    private void Awake()
    {
        ((GameSystems.IGameSystem)this).Initialize();
        ((GameSystems.IGameSystem)this).Load();
    }

    protected override void LoadAreaSpecific(Action onComplete = null)
    {
        List<ComplexIconController> invZoneEvents = new List<ComplexIconController>();

        foreach (var inventoryObject in Inventory.Instance.InventoryList)
        {
            if (inventoryObject.TryGetComponent<ComplexIconController>(out var invZoneIconController))
            {
                invZoneEvents.Add(invZoneIconController);
            }
        }

        invZoneEvents.RemoveAll(x => x.GetComponent<ComplexIconController>() == null);
		
        if (invZoneEvents.Count == 0)
        {
            onComplete?.Invoke();
            return;
        }
        
        // The last zone is created outside the loop; zones finish asynchronously, so completion
        // is signalled only after every zone's callback has run.
        int remaining = invZoneEvents.Count;
        // With three zones, the callbacks take remaining to 2, 1 and then 0, and onComplete runs
        // only on the third, in whatever order the loads finish.
        Action onZoneLoaded = () => { if (--remaining == 0) onComplete?.Invoke(); };
        for (int i = 0; i < invZoneEvents.Count - 1; i++)
        {
            CreateNewInvZone(invZoneEvents[i], invZoneEvents[i].gameObject.name, onZoneLoaded);
        }
        
        CreateNewInvZone(invZoneEvents[invZoneEvents.Count - 1], invZoneEvents[invZoneEvents.Count - 1].gameObject.name, onZoneLoaded);
    }

    public void CreateNewInvZone(ComplexIconController iconController, string name, Action onComplete = null)
    {
        // The item's object name forms the key, so an item named "Box" loads
        // "inv_zones/Box.prefab", parented under this controller.
        AsyncOperationHandle<GameObject> handle = Addressables.InstantiateAsync(ADDRESSABLES_KEY_PREFIX + name + ADDRESSABLES_KEY_POSTFIX, transform);
        handle.Completed += (AsyncOperationHandle<GameObject> handle) =>
        {
            var newZone = handle.Result;

            InvZoneController prefabController = newZone.GetComponent<InvZoneController>();
            // SelfCleanup makes destroying the zone trigger Resources.UnloadUnusedAssets.
            newZone.AddComponent<SelfCleanup>();
            // The clone suffix is stripped before SaveInvZoneEventList and LoadEvents, because
            // both use the zone's name as a save key and area name.
            newZone.name = newZone.name.Replace("(Clone)", "");

            iconController.InvZone = prefabController;
            _invZones.Add(prefabController);
            prefabController.SetFaderAndCloseButton(_fader, _closeButton);

            SaveInvZoneEventList(prefabController);

            List<GameObject> loadingEvents = new List<GameObject>(prefabController.ActionsInZone);

            // Tagged notes that SmallUniversalNoteController excludes are left out of event
            // replay, matching the saved event list.
            loadingEvents.RemoveAll(x => x.CompareTag("Note") && ShouldNoteBeRemovedFromAreaEvents(x));

            LoadEvents(loadingEvents, newZone.name);

            prefabController.Init();
            prefabController.GetInvAnimatorAndCheckGate(iconController);
            prefabController.UpdatePlusActivity();

            // Zones are set up while active and then hidden, and CloseAndDestroyZone uses that
            // active state to tell an open zone from a closed one.
            newZone.SetActive(false);
            
            onComplete?.Invoke();
        };

        _handles.Add(handle);
    }

    public void DeleteInvZone(string name)
    {
        InvZoneController invZone = _invZones.Find(x => x.gameObject.name == name);

        if (invZone == null)
        {
            return;
        }

        CloseAndDestroyZone(invZone);
    }

    public void DeleteInvZone(InvZoneController zone)
    {
        CloseAndDestroyZone(zone);
    }

    private void CloseAndDestroyZone(InvZoneController zone)
    {
        // Removing the zone first keeps it out of plus updates and object queries while its close
        // runs.
        _invZones.Remove(zone);

        if (zone.gameObject.activeSelf)
        {
            UnityAction onClose = null;
            // The listener removes itself before destroying the zone, so it runs once and leaves
            // no reference on OnClose.
            onClose = delegate
            {
                zone.OnClose.RemoveListener(onClose);
                Destroy(zone.gameObject);
            };
            zone.OnClose.AddListener(onClose);
            zone.CloseZone();
        }
        else
        {
            // A hidden zone has nothing to close, so it is destroyed at once.
            Destroy(zone.gameObject);
        }
    }

    public void DeleteAllZones()
    {
        for (int i = 0; i < _invZones.Count; i++)
        {
            Destroy(_invZones[i].gameObject);
        }

        _invZones.Clear();
    }

    private void SaveInvZoneEventList(InvZoneController invZone)
    {
        // Using "<zoneName>_events" as the key, the list is written only the first time a zone
        // loads, and later loads keep the stored list.
        string key = invZone.gameObject.name + "_events";

        if (SaverAdapter.CommonPlayerHasKey(key))
        {
            return;
        }

        List<string> events = new List<string>();

        foreach (var action in invZone.ActionsInZone)
        {
            if (!action.CompareTag("Note") || !ShouldNoteBeRemovedFromAreaEvents(action))
            {
                events.Add(action.name);
            }
        }

        foreach (var extraEvent in invZone.ExtraZoneEvents)
        {
            events.Add(extraEvent.name);
        }

        // Stored as a JSON array of object names: the zone's actions without excluded notes,
        // followed by all of its extra events.
        SaverAdapter.CommonPlayerSetString(key, Newtonsoft.Json.JsonConvert.SerializeObject(events));
        SaverAdapter.Save();
    }

    private void OnDestroy()
    {
        Instance = null;
        ((GameSystems.IGameSystem)this).Unload();
    }

    public void CheckItemToUseAndUpdatePlus(string invItemName)
    {
        foreach (var zone in _invZones)
        {
            zone.CheckItemToUseAndUpdatePlus(invItemName);
        }
    }

    public override List<IHintable> GetIHintables()
    {
        List<IHintable> hintables = new List<IHintable>();

        foreach (var zone in _invZones)
        {
            hintables.AddRange(zone.Hintables);
        }

        hintables.RemoveAll(x => ShouldNoteBeRemovedFromAreaEvents(x));

        return hintables;
    }

    public override List<GameObject> GetAllActiveObjects()
    {
        List<GameObject> allObjects = new List<GameObject>();

        foreach (var zone in _invZones)
        {
            allObjects.AddRange(zone.ExtraZoneEvents);
            allObjects.AddRange(zone.ActionsInZone);
        }

        allObjects.RemoveAll(x => x.CompareTag("Note") && ShouldNoteBeRemovedFromAreaEvents(x));

        return allObjects;
    }

	public List<GameObject> GetAllMmgs()
	{
		List<GameObject> allMmgs = new();
		
		foreach (var zone in _invZones)
		{
			foreach (var extraEvent in zone.ExtraZoneEvents)
			{
				if (extraEvent.CompareTag("mmg"))
				{
					allMmgs.Add(extraEvent);
				}
			}
		}

		return allMmgs;
	}

    private void OnPlusSettingsChanged()
    {
        // The handler runs on any game-mode settings change, and this return skips the zone
        // updates when PLUSITEMS itself did not change.
        if (_isPlusSettingOn == Settings.Instance.BoolGamemodeOptions[BOOLOPTIONS.PLUSITEMS])
        {
            return;
        }

        _isPlusSettingOn = Settings.Instance.BoolGamemodeOptions[BOOLOPTIONS.PLUSITEMS];

        if (_isPlusSettingOn)
        {
            foreach (var zone in _invZones)
            {
                zone.UpdatePlusActivity();
            }
        }
        else
        {
            foreach (var zone in _invZones)
            {
                // When plus items are turned off, each zone's "inactivePlus" trigger is reset
                // rather than recomputed through UpdatePlusActivity.
                zone.ResetPlusTrigger("inactivePlus");
            }
        }
    }

    internal class SelfCleanup : MonoBehaviour
    {
        private void OnDestroy()
        {
            Resources.UnloadUnusedAssets();
        }
    }
}
