/*
 * Keeps one persistent player-state object alive across scene loads and answers questions about
 * the loaded profile: which scene to start in, whether bonus content is unlocked, and which story
 * events are done. Each location's events are ordered by a JSON name list saved under the location
 * name plus "_events". A done event is one bit in a 32-bit int saved under the location name plus
 * the block number. LoadPlayer must run first: it loads the slot's save, sets the profile name
 * that scene keys depend on, and resets the level mode. Active zone, note and interactive
 * references live here and are cleared by ResetLocationVariables.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Notes;
using UnityEngine;

public class PlayerInfo : MonoBehaviour
{
    public string FirstSceneStandartLevel;
    public string FirstScene2Level;
    public string FirstSceneBonusLevel;
    
    [SerializeField] private GameObject _bonusRoomGate;
    
    private ZoneControllerBase _activeZone;
    public Action OnActiveZoneChanged;

    private BigUniversalNoteController _activeNote;
    private InteractiveManager _activeInteractive;

    public static event Action OnLoaded;
    public static event Action OnPlayerChanged;
    public event Action<string> OnEventChanged;

    public static PlayerInfo Instance { get; private set; }

    #region PROPERTIES 
    /// <summary>
    /// Picks the first scene from the static level mode. Modes none, replayHO, replayMG and
    /// expedition fall through to null.
    /// </summary>
    public string FirstScene
    {
        get
        {
            if (_currentLevelMode == LevelMode.standart)
            {
                return FirstSceneStandartLevel;
            }
            else if (_currentLevelMode == LevelMode.bonus)
            {
                return FirstSceneBonusLevel;
            }
            if (_currentLevelMode == LevelMode.bonusRoom)
            {
                // The bonus room uses a fixed scene name, not an inspector field.
                return "BonusRoom";
            }
            return null;
        }
    }

    private bool _isStoryMode = true;
    public bool IsStoryMode
    {
        get => _isStoryMode;
        set => _isStoryMode = value;
    }

    public GameObject BonusRoomGate { get => _bonusRoomGate; private set => _bonusRoomGate = value; }
    public ZoneControllerBase ActiveZone
    {
        get => _activeZone;
        set
        {
            _activeZone = value;
            // Raised on every assignment, even when the same zone is set again or the zone is set
            // to null.
            OnActiveZoneChanged?.Invoke();
        }
    }
    public BigUniversalNoteController ActiveNote { get => _activeNote; set => _activeNote = value; }
    public InteractiveManager ActiveInteractive { get => _activeInteractive; set => _activeInteractive = value; }
    
    public string PlayerName => _playerName;
    private string _playerName;
    private string _currentScene;
    /// <summary>
    /// Static, so the mode is shared by every PlayerInfo and survives the destroyed duplicate in
    /// Awake.
    /// </summary>
    private static LevelMode _currentLevelMode;
    public static LevelMode CurrentLevelMode => _currentLevelMode;

    /// <summary>
    /// For a profile named P the key is "P_currentScene". Before LoadPlayer, PlayerName is null and
    /// the key is just "_currentScene".
    /// </summary>
    public string CurrentSceneKey => PlayerName + "_currentScene";
    #endregion


    public string LastLocationInStandartProgress;
    public string LastEventInStandartProgress;

    public static bool IsBonusLevelAvailable;

    public string LastLocationInBonusProgress;
    public string LastEventInBonusProgress;
    public static bool IsBonusLevelComplete;

    #region MONO
    private void Awake()
    {
        // A duplicate created by reloading a scene is destroyed, so the first instance stays as
        // Instance.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
        }
        else
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        
        // Raised for the duplicate as well, because Destroy does not stop the rest of Awake.
        OnLoaded?.Invoke();
    }

    public void LoadPlayer(int playerIndex)
    {
        // The save file is loaded before the name and bonus flags below are read.
        SaverAdapter.LoadPlayerFile(playerIndex);
        _playerName = GetPlayerProfileName(playerIndex);
        if (EditionManager.Instance.CurrentEdition == EditionType.CollectorsEdition)
        {
            // The unlock runs only while the stored flag is still false. So the completion message
            // is queued once per profile, not on every load.
            if (!SaverAdapter.CommonPlayerGetBool("bonuslevel_is_available", false) && IsEventDone(LastLocationInStandartProgress, LastEventInStandartProgress, LevelMode.standart))
            {
                SetIsBonusLevelAvailable(true);
                MessageWindowWithQueueController.AddMessageInQueue(LocalizationController.GetLocalizedString("Menu", "menu_complete_standart_game"));
            }
            // Re-read from the save so that switching profiles replaces the previous player's
            // static value.
            IsBonusLevelAvailable = SaverAdapter.CommonPlayerGetBool("bonuslevel_is_available", false);
            
            if (!SaverAdapter.CommonPlayerGetBool("bonuslevel_is_complete", false) && IsEventDone(LastLocationInBonusProgress, LastEventInBonusProgress, LevelMode.bonus))
            {
                SetIsBonusLevelComplete(true);
                MessageWindowWithQueueController.AddMessageInQueue(LocalizationController.GetLocalizedString("Menu", "menu_complete_bonus_game"));
            }  
            IsBonusLevelComplete = SaverAdapter.CommonPlayerGetBool("bonuslevel_is_complete", false);
        }
        // With mode none, FirstScene is null until a mode is chosen.
        SetCurrentLevelMode(LevelMode.none);
        
        OnPlayerChanged?.Invoke();
    }
    #endregion
    
    #region EVENTS
    /// <summary>
    /// Returns false when the location has no saved event list, when the name is not in that list,
    /// or when its 32-event block was never written. A missing block reads as 0.
    /// </summary>
    public bool IsEventDone(string locationName, string eventName, LevelMode? levelMode = null)
    {
        List<string> events = new();
        int temp = 0;
        int index = 0;

        if (SaverAdapter.CommonPlayerHasKey(locationName + "_events"))
        {
            events = JsonConvert.DeserializeObject<List<string>>
                (SaverAdapter.CommonPlayerGetString(locationName + "_events"));   
        }
        else
        {
            return false;
        }

        index = events.IndexOf(eventName);
        if (index < 0)
        {
            Debug.LogWarning($"IsEventDone: location {locationName} does not contain '{eventName}' event. " +
                             $"Check eventName");
            return false;
        }

        // Example: index 37 reads key location + "1" (37 / 32) and tests the bit for position 5
        // (37 % 32).
        if (SaverAdapter.HasKey(locationName + (index / 32).ToString(), levelMode))
        {
            temp = SaverAdapter.GetInt(locationName + (index / 32).ToString(), 0, levelMode);
        }

        return BitOperations.Contains(temp, Bits.GetBit(index % 32));
    }
    
    /// <summary>
    /// Метод автоматически подбирает верный destination для события
    /// </summary>
    public bool IsEventDone(GameObject eventObject)
    {
        // The level mode is not passed here, so the default null is used.
        var destination = GetEventObjectSaveDestination(eventObject);
        return IsEventDone(destination, eventObject.name);
    }
    
    /// <summary>
    /// Метод автоматически подбирает верный destination для события
    /// </summary>
    public void SetEventDone(GameObject eventObject)
    {
        var destination = GetEventObjectSaveDestination(eventObject);
        SetEventDone(eventObject.name, destination);
    }

    public void SetEventDone(string eventName, string destination = null, bool addBit = true, LevelMode? levelMode = null)
    {
        // With no destination given, the event is stored under the current scene's name.
        string path = destination ?? SceneTransition.Instance.CurrentSceneName;
        int temp = 0;
        int index = 0;
        List<string> events = new();

        if (SaverAdapter.CommonPlayerHasKey(path + "_events"))
        {
            // Without a saved list, events stays empty, IndexOf returns -1, and the method only
            // logs a warning.
            events = JsonConvert.DeserializeObject<List<string>>(SaverAdapter.CommonPlayerGetString(path + "_events"));
        }

        index = events.IndexOf(eventName);
        if (index < 0)
        {
            Debug.LogWarning($"SetEventDone: Location {path} does not contain '{eventName}' event. " +
                             $"Check eventName");
            return;
        }

        // The block is read before it changes, so the other 31 events that share the int keep
        // their bits.
        if (SaverAdapter.HasKey(path + (index / 32).ToString(), levelMode))
        {
            temp = SaverAdapter.GetInt(path + (index / 32).ToString(), 0, levelMode);
        }

        // When addBit is false, the bit is cleared and the event is marked not done.
        if (addBit)
        {
            temp = BitOperations.Add(temp, Bits.GetBit(index % 32));
        }
        else
        {
            temp = BitOperations.Remove(temp, Bits.GetBit(index % 32));
        }

        SaverAdapter.SetInt(path + (index / 32).ToString(), temp, levelMode);
        // Every call writes the save immediately.
        SaverAdapter.Save();
    }
    #endregion
    
    // нужно очищать объекты, хранимые в PlayerInfo, иначе они сохраняться между сценами
    public void ResetLocationVariables(bool isExitToMenu)
    {
        // Only InvZoneController zones are closed and released. Other zone types stay in
        // _activeZone. The field is written directly, so OnActiveZoneChanged is not raised.
        if (InterfaceController.Instance != null)
        {
            InterfaceController.Instance.CloseMessageWindow();
        }

        if (_activeZone != null && (_activeZone as InvZoneController))
        {
            // On exit to the menu, the instant close is skipped and only the reference is dropped.
            if (!isExitToMenu)
                (_activeZone as InvZoneController).InstantClose();
            _activeZone = null;
        }

        if (_activeNote != null)
        {
            // The note is closed, but _activeNote keeps the reference.
            _activeNote.CloseNote();
        }
        
        _activeInteractive = null;
    }

    #region INSPECTOR

    public string GetEventObjectSaveDestination(GameObject obj)
    {
        // Unity puts persistent objects in a scene named "DontDestroyOnLoad". Their events are
        // stored under the nearest parent InvZoneController's name, searching inactive parents
        // too, instead of that shared scene name.
        if (obj.scene.name == "DontDestroyOnLoad")
        {
            var zone = obj.GetComponentInParent<InvZoneController>(true);
            // The second check uses Unity's overloaded bool, so a destroyed zone counts as
            // missing.
            if (zone != null && zone)
            {
                return zone.gameObject.name;
            }
        }
        return obj.scene.name;
    }

    #endregion
    
    #region SCENE MANAGEMENT

    public string GetStartingScene()
    {
        string currentSceneName = SceneTransition.Instance.CurrentSceneName;

        // While in the initialization scene, the value from ResetCurrentScene is returned instead
        // of that scene's name.
        if (currentSceneName == "InitializationScene")
        {
            return _currentScene;
        }

        return currentSceneName;
    }

    public void ResetCurrentScene()
    {
        _currentScene = FirstScene;
    }

    public void SetCurrentScene(string sceneName)
    {
        if (string.IsNullOrEmpty(sceneName)) 
            return;
        // Saved per profile through CurrentSceneKey. Null or empty names are ignored, so the
        // previous saved scene stays.
        SaverAdapter.SetString(CurrentSceneKey, sceneName);
        SaverAdapter.Save();
    }

    public string GetCurrentScene()
    {
        string sceneKey = SaverAdapter.GetString(CurrentSceneKey);
        if (string.IsNullOrEmpty(sceneKey))
        {
            // If nothing is saved, FirstScene is used, which can itself be null when the mode is
            // none.
            sceneKey = FirstScene;
        }

        return sceneKey;
    }
    #endregion

    public void OnExecutableEventChanged(string eventName)
    {
        OnEventChanged?.Invoke(eventName);
    }

    public void SetCurrentLevelMode(LevelMode levelMode)
    {
        _currentLevelMode = levelMode;
    }

    public void SetIsBonusLevelAvailable(bool isAvailable)
    {
        // If no player file is loaded, nothing changes, including the static flag.
        if (SaverAdapter.IsPlayerFileLoaded())
        {
            SaverAdapter.CommonPlayerSetBool("bonuslevel_is_available", isAvailable);
            SaverAdapter.Save();
            IsBonusLevelAvailable = isAvailable;
        }
    }
    
    public void SetIsBonusLevelComplete(bool isComplete)
    {
        if (SaverAdapter.IsPlayerFileLoaded())
        {
            SaverAdapter.CommonPlayerSetBool("bonuslevel_is_complete", isComplete);
            SaverAdapter.Save();
            IsBonusLevelComplete = isComplete;
        }
    }

    public enum LevelMode {none, standart, bonus, replayHO, replayMG, expedition, bonusRoom}
    public static string GetPlayerProfileName(int playerIndex)
    {
        // Example: slot 2 reads key "saveSlot2". A missing key gives null.
        var fileName = "saveSlot" + playerIndex;
        if (SaverAdapter.CommonHasKey(fileName))
        {
            return SaverAdapter.CommonGetString(fileName);
        }

        return null;
    }
}
