/*
 * Drives the options panel. Each time the panel is enabled, it pauses the game, refreshes the game
 * mode label and pushes the saved volumes into AudioSystem. It then takes the Settings singleton's
 * current settings objects, fills the sliders and toggles from them without firing the slider
 * listeners, and fades in. Slider and toggle handlers write into those same shared objects and
 * apply each change at once to audio, gamma or the screen. Closing hands the objects back through
 * Settings.OptionsChanged, unpauses, fades out and finally deactivates the panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class OptionsScript : MonoBehaviour
{
    [Header("Options"), SerializeField]
    private Button _buttonOk;
    [SerializeField] 
    private Button _buttonMenu;
    [SerializeField] 
    private Button _buttonGameMode;
    [SerializeField] 
    private Button _buttonCredits;
    [SerializeField]
    private GameModeSettings _gameModeSettings;
    [SerializeField]
    private TMP_Text _gameModeText;
    [SerializeField]
    private GameObject _optionsRootGO;
    [SerializeField] 
    private OptionsSoundsScript _passedOptionsSoundsScript;
    [SerializeField]
    private CanvasGroup _settingsGroup;
    
    /// <summary>
    /// Localization keys indexed by the saved "gamemode" integer in SetGamemode, so their order
    /// must match the game mode numbering.
    /// </summary>
    private string[] gamemodeText = {"gamemode_casual", 
        "gamemode_advanced", "gamemode_hardcore", "gamemode_custom"};
    
    [Header("Volume sliders"), SerializeField]
    private Slider _musicVolumeSlider;
    [SerializeField]
    private Slider _effectsVolumeSlider;
    [SerializeField]
    private Slider _environmentVolumeSlider;
    [SerializeField]
    private Slider _voiceVolumeSlider;

    [Header("Gamma slider"), SerializeField]
    private Slider _gammaSlider;

    [Header("Other settings toggles"), SerializeField]
    private Toggle _fullScreenToggle;
    [SerializeField]
    private Toggle _wideScreenToggle;
    [SerializeField]
    private Toggle _customIconsToggle;
    [SerializeField]
    private Toggle _specialEffectsToggle;
    
    /// <summary>
    /// Both hold references to Settings.Instance's current objects, since both types are classes.
    /// Handler edits therefore change the singleton's data directly, even before CloseSettings
    /// commits them.
    /// </summary>
    private Settings.SoundSettings _soundSettings;
    private Settings.OtherSettings _otherSettings;

    private AudioSystem _audioSystem;
    
    public Action OnOptionsChanged;
    /// <summary>
    /// Static event raised by OnMenuClick; Settings.Awake subscribes to it and re-raises it as its
    /// own OnGoToMainMenu.
    /// </summary>
    public static Action OnGoToMainMenu;
    
    /// <summary>
    /// Listeners are wired once here rather than in OnEnable, so repeatedly opening and closing the
    /// panel does not stack duplicate handlers.
    /// </summary>
    private void Awake()
    {
        _buttonOk.onClick.AddListener(CloseSettings);
        _buttonMenu.onClick.AddListener(OnMenuClick);
        _buttonGameMode.onClick.AddListener(OpenGameModeSettings);
        _buttonCredits.onClick.AddListener(OnCreditsClick);

        _musicVolumeSlider.onValueChanged.AddListener(OnMusicVolumeChanged);
        _voiceVolumeSlider.onValueChanged.AddListener(OnVoiceVolumeChanged);
        _effectsVolumeSlider.onValueChanged.AddListener(OnEffectsVolumeChanged);
        _environmentVolumeSlider.onValueChanged.AddListener(OnEnvironmentVolumeChanged);
        _gammaSlider.onValueChanged.AddListener(OnGammaChanged);
    }

    private void OnEnable()
    {
        // Pausing sets Time.timeScale to 0 and pauses AudioListener, which is why the fade below
        // runs on unscaled time.
        TimeManager.Pause = true;
        SetGamemode();
        // Runs before _soundSettings is assigned, so it reads
        // Settings.Instance.SoundSettingsCurrent directly.
        SetAudioSystem();
        
        _soundSettings = Settings.Instance.SoundSettingsCurrent;
        _otherSettings = Settings.Instance.OtherSettingsCurrent;

        _audioSystem = StaticInstance<AudioSystem>.Instance;
        
        // SetValueWithoutNotify keeps the slider listeners from re-applying the same values while
        // the controls are filled.
        SetSoundControls();
        
        SetOtherSettings();

        // The main menu button is hidden when the panel is opened from the main menu scene itself.
        if (SceneTransition.Instance.CurrentSceneName == "MainMenu")
        {
            _buttonMenu.gameObject.SetActive(false);
        }
        else
        {
            _buttonMenu.gameObject.SetActive(true);
        }

        // SetUpdate(true) runs the tween on unscaled time; with timeScale at 0 from the pause
        // above, a scaled fade would never advance.
        _settingsGroup.alpha = 0f;
        _settingsGroup.DOFade(1, 0.3f).SetUpdate(true);
    }

    /// <summary>
    /// Maps a 0–100 percentage to a 0–1 volume; the float cast avoids integer division, so 75 gives
    /// 0.75 instead of 0.
    /// </summary>
    private static float ConvertAudioVolume(int volume)
    {
        return (float)volume / 100;
    }
    
    #region Set

    private void SetSoundControls()
    {
        // Each percentage label is set explicitly because SetValueWithoutNotify does not raise
        // onValueChanged, which is what SliderValueToTMP normally listens to.
        _musicVolumeSlider.SetValueWithoutNotify(_soundSettings.MusicVolume);
        _musicVolumeSlider.GetComponent<SliderValueToTMP>().SetValueText(_soundSettings.MusicVolume);
        _effectsVolumeSlider.SetValueWithoutNotify(_soundSettings.EffectsVolume);
        _effectsVolumeSlider.GetComponent<SliderValueToTMP>().SetValueText(_soundSettings.EffectsVolume);
        _environmentVolumeSlider.SetValueWithoutNotify(_soundSettings.EnvironmentVolume);
        _environmentVolumeSlider.GetComponent<SliderValueToTMP>().SetValueText(_soundSettings.EnvironmentVolume);
        _voiceVolumeSlider.SetValueWithoutNotify(_soundSettings.VoiceVolume);
        _voiceVolumeSlider.GetComponent<SliderValueToTMP>().SetValueText(_soundSettings.VoiceVolume);
    }
    
    private void SetOtherSettings()
    {
        _gammaSlider.SetValueWithoutNotify(_otherSettings.Gamma);
        _gammaSlider.GetComponent<SliderValueToTMP>().SetValueText(_otherSettings.Gamma);
        
        _fullScreenToggle.isOn = _otherSettings.FullScreen;
        _wideScreenToggle.isOn = _otherSettings.WideScreen;
        _customIconsToggle.isOn = _otherSettings.CustomIcons;
        _specialEffectsToggle.isOn = _otherSettings.SpecialEffects;
    }
    
    public void SetGamemode()
    {
        // The saved integer picks a key from gamemodeText, e.g. 2 gives "gamemode_hardcore", which
        // is then looked up in the "Settings" localization table.
        int value = SaverAdapter.CommonPlayerGetInt("gamemode");
        _gameModeText.text = LocalizationController.GetLocalizedString("Settings", gamemodeText[value]);
    }
    
    #endregion
    
    /// <summary>
    /// Parameterless overload so it can be registered as a button onClick listener.
    /// </summary>
    public void CloseSettings()
    {
        CloseSettings(null);
    }
    
    public void CloseSettings(Action onComplete)
    {
        // Commits the edited objects; Settings persists them only when a player profile exists.
        Settings.Instance.OptionsChanged(_otherSettings, _soundSettings);
        // Unpausing happens before the fade, so the game resumes while the panel is still fading
        // out.
        TimeManager.Pause = false;
        _settingsGroup.DOFade(0, 0.3f).SetUpdate(true).OnComplete(() =>
        {
            // Deactivation and the caller's callback wait until the fade has completed.
            gameObject.SetActive(false);
            onComplete?.Invoke();
        });

    }

    public void OpenGameModeSettings()
    {
        _optionsRootGO.SetActive(false);
        _gameModeSettings.gameObject.SetActive(true);
        _gameModeSettings.Load();
    }
    
    /// <summary>
    /// First-launch entry: activating this object runs OnEnable (pause, control fill, fade-in), and
    /// the game mode screen is shown in place of the main options.
    /// </summary>
    public void OpenFirstTime()
    {
        gameObject.SetActive(true);
        _gameModeSettings.gameObject.SetActive(true);
        _optionsRootGO.SetActive(false);
        _gameModeSettings.OpenFirstTime();
        _gameModeSettings.Load();
    }

    #region Listeners

    public void OnMusicVolumeChanged(float value)
    {
        // The slider value is truncated to an int percentage, e.g. 42.7 stores 42 and sets the
        // volume to 0.42.
        _soundSettings.MusicVolume = (int)value;
        var musicVolume = ConvertAudioVolume(_soundSettings.MusicVolume);
        _audioSystem.AudioMusicVolume = musicVolume;
        _audioSystem.MusicSource.volume = musicVolume;
        // Index 0 of OptionsSoundsScript.SetSources is the music slider's preview source, and the
        // handlers below use 1 for effects, 2 for environment and 3 for voice, so that inspector
        // list must keep this order.
        _passedOptionsSoundsScript.SetSources[0].sliderAudioSource.volume = musicVolume;
    }
    
    public void OnEffectsVolumeChanged(float value)
    {
        _soundSettings.EffectsVolume = (int)value;
        
        var effectsVolume = ConvertAudioVolume(_soundSettings.EffectsVolume);
        // Besides storing the level in AudioSystem, every source currently in EffectSources is
        // updated at once.
        _audioSystem.AudioEffectsVolume = effectsVolume;

        _passedOptionsSoundsScript.SetSources[1].sliderAudioSource.volume = effectsVolume;

        foreach (var source in _audioSystem.EffectSources)
        {
            source.volume = effectsVolume;
        }
    }

    public void OnEnvironmentVolumeChanged(float value)
    {
        _soundSettings.EnvironmentVolume = (int)value;
        
        var environmentVolume = ConvertAudioVolume(_soundSettings.EnvironmentVolume);
        _audioSystem.AudioEnvironmentVolume = environmentVolume;

        _passedOptionsSoundsScript.SetSources[2].sliderAudioSource.volume = environmentVolume;
        
        // Same as for effects: every existing environment source takes the new level immediately.
        foreach (var source in _audioSystem.EnvironmentSources)
        {
            source.volume = environmentVolume;
        }
    }

    public void OnVoiceVolumeChanged(float value)
    {
        _soundSettings.VoiceVolume = (int)value;
        var voiceVolume = ConvertAudioVolume(_soundSettings.VoiceVolume);
        _audioSystem.AudioVoiceVolume = voiceVolume;
        
        _audioSystem.VoiceSource.volume = voiceVolume;
        _passedOptionsSoundsScript.SetSources[3].sliderAudioSource.volume = voiceVolume;
    }
    

    public void OnGammaChanged(float value)
    {
        _otherSettings.Gamma = (int)value;
        // Gamma is applied live; it is saved only when the panel closes.
        CameraEffectsController.SetGamma(_otherSettings.Gamma);
    }
    /// <summary>
    /// Also called by Settings.ChangeFullScreenMode on Alt+Enter, possibly before the panel has
    /// ever been enabled, while _otherSettings is still null; hence the guard.
    /// </summary>
    public void OnFullScreenChanged(bool value)
    {
        if (_otherSettings != null)
        {
            _otherSettings.FullScreen = value;
        }
        // The toggle is updated without notification, so its state follows changes that come from
        // outside the panel.
        _fullScreenToggle.SetIsOnWithoutNotify(value);
        Screen.fullScreen = value;
    }
    public void OnWideScreenChanged(bool value)
    {
        _otherSettings.WideScreen = value;
        if (value)
        {
            // Widescreen uses 1366x768 and otherwise 1024x768, in both cases keeping the current
            // full-screen flag.
            Screen.SetResolution(1366, 768, _otherSettings.FullScreen);
        }
        else
        {
            Screen.SetResolution(1024, 768, _otherSettings.FullScreen);
        }
    }
    
    public void OnCustomIconsChanged(bool value)
    {
        _otherSettings.CustomIcons = value;
        // Unlike the other options, this one is committed to Settings right away rather than on
        // close.
        Settings.Instance.OptionsChanged(_otherSettings, _soundSettings);

        // The toggle object is hidden now and shown again one frame later by the coroutine below.
        _customIconsToggle.gameObject.SetActive(false);
        StartCoroutine(CustomIconsToggleSetActiveOnNextFrame());
    }
    private IEnumerator CustomIconsToggleSetActiveOnNextFrame()
    {
        // Yielding null resumes the coroutine on the next frame.
        yield return null;
        _customIconsToggle.gameObject.SetActive(true);
    }
    
    public void OnSpecialEffectsChanged(bool value)
    {
        // Only stored; it reaches Settings when the panel closes.
        _otherSettings.SpecialEffects = value;
    }

    public void OnMenuClick()
    {
        // The scene switch is started before the event is raised and the panel is closed.
        SceneTransition.SwitchToScene("MainMenu");
        OnGoToMainMenu?.Invoke();
        
        CloseSettings();
    }

    public void OnCreditsClick()
    {
        // The scene being left is recorded in CreditsController.returnSceneName before switching
        // to the credits scene.
        CreditsController.returnSceneName = SceneTransition.Instance.CurrentSceneName;
        SceneTransition.SwitchToScene("rm_credits", null, true);
        
        CloseSettings();
    }
    #endregion

    /// <summary>
    /// Copies the saved percentages into AudioSystem as 0–1 levels; unlike the slider handlers, it
    /// does not touch individual audio sources.
    /// </summary>
    private void SetAudioSystem()
    {
        var optionsSettings = Settings.Instance.SoundSettingsCurrent;
        
        StaticInstance<AudioSystem>.Instance.AudioMusicVolume = ConvertAudioVolume(optionsSettings.MusicVolume);
        StaticInstance<AudioSystem>.Instance.AudioEffectsVolume = ConvertAudioVolume(optionsSettings.EffectsVolume);
        StaticInstance<AudioSystem>.Instance.AudioEnvironmentVolume = ConvertAudioVolume(optionsSettings.EnvironmentVolume);
        StaticInstance<AudioSystem>.Instance.AudioVoiceVolume = ConvertAudioVolume(optionsSettings.VoiceVolume);
    }
    
    /// <summary>
    /// Removes the four volume slider listeners added in Awake.
    /// </summary>
    private void OnDestroy()
    {
        _musicVolumeSlider.onValueChanged.RemoveAllListeners();
        _voiceVolumeSlider.onValueChanged.RemoveAllListeners();
        _effectsVolumeSlider.onValueChanged.RemoveAllListeners();
        _environmentVolumeSlider.onValueChanged.RemoveAllListeners();
    }
}
