/*
 * Keeps the game's current options in a singleton that survives scene loads. On startup it loads
 * screen and sound options from common save keys. Once a player profile exists, it also loads the
 * game mode and its options from player keys, then applies resolution and full-screen mode.
 * OptionsScript edits the same OtherSettings and SoundSettings objects and commits them through
 * OptionsChanged, which saves when a player is present and raises OnOptionsChanged. Alt+Enter
 * toggles full screen from any scene through an input action polled each frame.
 */
using System;
using System.Collections.Generic;
using static Bits;
using UnityEngine;

public class Settings : MonoBehaviour
{
    /// <summary>
    /// These field defaults apply whenever no saved data exists; Gamma and the volumes are
    /// percentages, which OptionsScript divides by 100 for audio.
    /// </summary>
    public class OtherSettings
    {
        public int Gamma = 50;
        public bool FullScreen = true;
        public bool WideScreen = true;
        public bool CustomIcons = true;
        public bool SpecialEffects = true;
    }

    public class SoundSettings
    {
        public int MusicVolume = 50;
        public int EffectsVolume = 50;
        public int EnvironmentVolume = 50;
        public int VoiceVolume = 50;
    }
    
    /// <summary>
    /// Set by the first instance to wake; later instances destroy their GameObject.
    /// </summary>
    public static Settings Instance;

    [SerializeField]
    private OptionsScript _optionsScript;

    private PlayerInputActions playercontrols;
    public int CurrentGamemode;
    
    /// <summary>
    /// Loaded by index: entry i is read from position i of the saved "boolOptions" integer, so
    /// BOOLOPTIONS values must run from 0 to Count-1.
    /// </summary>
    public Dictionary<BOOLOPTIONS, bool> BoolGamemodeOptions =
        new Dictionary<BOOLOPTIONS, bool>
        {
            { BOOLOPTIONS.PLUSITEMS, true },
            { BOOLOPTIONS.SPARKLES, true },
            { BOOLOPTIONS.ICONCHANGE, true },
            { BOOLOPTIONS.TUTORIAL, true },
            { BOOLOPTIONS.MAPICONS, true },
            { BOOLOPTIONS.TEXTS, true },
            { BOOLOPTIONS.HINT, true },
            { BOOLOPTIONS.SKIP, true }
        };

    /// <summary>
    /// Entry i is read from the saved key "intOptions" + i, so these enum values must also run from
    /// 0 upward.
    /// </summary>
    public Dictionary<INTOPTIONS, int> IntGamemodeOptions =
        new Dictionary<INTOPTIONS, int>
        {
            { INTOPTIONS.HINTTIME, 60 },
            { INTOPTIONS.SKIPTIME, 60 }
        };
    
    public event Action OnGoToMainMenu;
    public event Action OnGameModeSettingsChanged;
    public event Action OnOptionsChanged;

    public OtherSettings OtherSettingsCurrent { get; private set; }
    public SoundSettings SoundSettingsCurrent { get; private set; }

    private void Awake()
    {
        // Keeps a single instance alive across scenes through DontDestroyOnLoad.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
        }
        else
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        

        // Input actions are created and enabled here so that Update can poll Alt+Enter.
        playercontrols = new PlayerInputActions();
        playercontrols.Enable();

        // Relays the panel's static menu event through this instance's event.
        OptionsScript.OnGoToMainMenu += () => OnGoToMainMenu?.Invoke();
        
        // Without a player, only common options can be loaded; the rest loads when PlayerInfo
        // reports a player change.
        if (!PlayerInfo.Instance)
        {
            InitCommonSettings();
            PlayerInfo.OnPlayerChanged += OnPlayerChanged;
        }
        else
        {
            InitAllSettings();
        }
    }

    private void OnPlayerChanged()
    {
        InitAllSettings();
    }
    
    private void Update()
    {
        // triggered is true only in the frame the action fired.
        if (playercontrols.Player.AltEnter.triggered)
        {
            ChangeFullScreenMode();
        }
    }

    public void ChangeFullScreenMode()
    {
        // Flips the flag, lets the panel update its toggle and Screen.fullScreen, then saves
        // whether or not a player exists.
        OtherSettingsCurrent.FullScreen = !OtherSettingsCurrent.FullScreen;
        _optionsScript.OnFullScreenChanged(OtherSettingsCurrent.FullScreen);
        SaveOptions();
    }

    public void ShowOptions(bool withMenuButton, bool isFirstTime = false)
    {
        // Activating the panel runs its OnEnable; a first-time call then switches it to game mode
        // setup.
        _optionsScript.gameObject.SetActive(true);
        if (isFirstTime)
        {
            _optionsScript.OpenFirstTime();
        }
    }

    public void CloseOptions(Action onComplete = null) => _optionsScript.CloseSettings(onComplete);

    public void SetGameMode() => _optionsScript.SetGamemode();

    /// <summary>
    /// Loads game mode and options, notifies listeners, then applies resolution and full screen.
    /// </summary>
    public void InitAllSettings()
    {
        GetGameModeFromSaveOrSetDefault();
        GetOptionsFromSave();
        OnOptionsChanged?.Invoke();
        ApplyImmediateOptions();
    }
    
    private void InitPlayerSettings()
    {
        GetGameModeFromSaveOrSetDefault();
        OnOptionsChanged?.Invoke();
    }

    private void InitCommonSettings()
    {
        GetOptionsFromSave();
        OnOptionsChanged?.Invoke();
        ApplyImmediateOptions();
    }

    private void GetGameModeFromSaveOrSetDefault()
    {
        // Without a saved game mode, only CurrentGamemode falls back to 0; the option dictionaries
        // keep their current values.
        if ( SaverAdapter.CommonPlayerHasKey("gamemode"))
        {
            CurrentGamemode = SaverAdapter.CommonPlayerGetInt("gamemode");
            
            for (int i = 0; i < IntGamemodeOptions.Count; i++)
            {
                IntGamemodeOptions[(INTOPTIONS)i] = SaverAdapter.CommonPlayerGetInt("intOptions" + i);
            }
                
            var value = SaverAdapter.CommonPlayerGetInt("boolOptions");
            for (int i = 0; i < BoolGamemodeOptions.Count; i++)
            {
                // Position i of the packed integer, tested through the Bits helpers, sets option
                // i.
                BoolGamemodeOptions[(BOOLOPTIONS)i] = value.Contains(i.GetBit());
            }
        }
        else
        {
            CurrentGamemode = 0;
        }

        // Listeners are notified in both branches.
        GameModeSettingsChanged();
    }

    public void GameModeSettingsChanged()
    {
        OnGameModeSettingsChanged?.Invoke();
    }

    /// <summary>
    /// The passed objects replace the current ones by reference, so later edits made by the panel
    /// are seen here too.
    /// </summary>
    public void OptionsChanged(OtherSettings otherSettings, SoundSettings soundSettings)
    {
        OtherSettingsCurrent = otherSettings;
        SoundSettingsCurrent = soundSettings;

        // Without a player profile, changes stay in memory only.
        if (PlayerInfo.Instance)
        {
            SaveOptions();
        }

        OnOptionsChanged?.Invoke();
    }
    

    /// <summary>
    /// The resolution is set first with the full-screen flag, then Screen.fullScreen is set again
    /// explicitly.
    /// </summary>
    private void ApplyImmediateOptions()
    {
        if (OtherSettingsCurrent.WideScreen)
        {
            Screen.SetResolution(1366, 768, OtherSettingsCurrent.FullScreen);
        }
        else
        {
            Screen.SetResolution(1024, 768, OtherSettingsCurrent.FullScreen);
        }

        Screen.fullScreen = OtherSettingsCurrent.FullScreen;
    }

    private void GetOptionsFromSave()
    {
        // Fresh defaults are created first, so any value not read below keeps its class default.
        OtherSettingsCurrent = new OtherSettings();
        SoundSettingsCurrent = new SoundSettings();
        
        // With no packed flags saved, the defaults are committed through OptionsChanged (saved
        // only if a player exists) and the remaining keys are not read.
        if (!SaverAdapter.CommonHasKey("_OtherOptions"))
        {
            OptionsChanged(OtherSettingsCurrent, SoundSettingsCurrent);
            return;
        }
        
        // Positions 0 to 3 hold full screen, wide screen, custom icons and special effects;
        // SaveOptions writes them in the same positions.
        var value = SaverAdapter.CommonGetInt("_OtherOptions");

        //FullScreen
        OtherSettingsCurrent.FullScreen = value.Contains(0.GetBit());
        
        //WideScreen
        OtherSettingsCurrent.WideScreen = value.Contains(1.GetBit());
        
        //CustomIcons
        OtherSettingsCurrent.CustomIcons = value.Contains(2.GetBit());
        
        //SpecialEffects
        OtherSettingsCurrent.SpecialEffects = value.Contains(3.GetBit());

        // Each numeric option falls back to 50 when its key is missing, matching the class
        // defaults.
        if ( SaverAdapter.CommonHasKey("_Gamma"))
        {
            OtherSettingsCurrent.Gamma = SaverAdapter.CommonGetInt("_Gamma");
        }
        else
        {
            OtherSettingsCurrent.Gamma = 50;
        }

        if ( SaverAdapter.CommonHasKey("_MusicVolume"))
        {
            SoundSettingsCurrent.MusicVolume = SaverAdapter.CommonGetInt("_MusicVolume");
        }
        else
        {
            SoundSettingsCurrent.MusicVolume = 50;
        }

        if ( SaverAdapter.CommonHasKey("_EffectsVolume"))
        {
            SoundSettingsCurrent.EffectsVolume = SaverAdapter.CommonGetInt("_EffectsVolume");
        }
        else
        {
            SoundSettingsCurrent.EffectsVolume = 50;
        }
        
        if ( SaverAdapter.CommonHasKey("_EnvironmentVolume"))
        {
            SoundSettingsCurrent.EnvironmentVolume = SaverAdapter.CommonGetInt("_EnvironmentVolume");
        }
        else
        {
            SoundSettingsCurrent.EnvironmentVolume = 50;
        }

        if ( SaverAdapter.CommonHasKey("_VoiceVolume"))
        {
            SoundSettingsCurrent.VoiceVolume = SaverAdapter.CommonGetInt("_VoiceVolume");
        }
        else
        {
            SoundSettingsCurrent.VoiceVolume = 50;
        }
    }

    private void SaveOptions()
    {
        // Starts from 0 so unset flags stay cleared; e.g. with only full screen and special
        // effects on, positions 0 and 3 are added.
        int value = 0;
        //FullScreen
        if (OtherSettingsCurrent.FullScreen) value =  value.Add(0.GetBit());
        
        //WideScreen
        if (OtherSettingsCurrent.WideScreen) value =  value.Add(1.GetBit());
        
        //CustomIcons
        if (OtherSettingsCurrent.CustomIcons) value =  value.Add(2.GetBit());
        
        //SpecialEffects
        if (OtherSettingsCurrent.SpecialEffects) value =  value.Add(3.GetBit());
        SaverAdapter.CommonSetInt("_OtherOptions", value);

        SaverAdapter.CommonSetInt("_Gamma", OtherSettingsCurrent.Gamma);
        SaverAdapter.CommonSetInt("_MusicVolume", SoundSettingsCurrent.MusicVolume);
        SaverAdapter.CommonSetInt("_EffectsVolume", SoundSettingsCurrent.EffectsVolume);
        SaverAdapter.CommonSetInt("_EnvironmentVolume", SoundSettingsCurrent.EnvironmentVolume);
        SaverAdapter.CommonSetInt("_VoiceVolume", SoundSettingsCurrent.VoiceVolume);

        // All keys are written before a single CommonSave call.
        SaverAdapter.CommonSave();
    }
}
