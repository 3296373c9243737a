/*
 * Lets the player pick one of four game modes, where index 3 is the custom mode whose values come
 * from CustomModeSettings. The choice is applied to Settings and to the save store. Awake
 * registers the singleton and the three preset tables, Load wires the buttons and selects the
 * saved mode's toggle, and Confirm writes the chosen mode's int and bool options before hiding.
 * Preset indices 0, 1 and 2 follow the order in which Awake adds the casual, advanced and hardcore
 * lists. Hide restores the options panel, and after a first-time open it also closes settings and
 * starts the game.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GameModeSettings : MonoBehaviour
{
    [SerializeField] private Button _buttonOk;
    [SerializeField] private Button _buttonClose;
    [SerializeField] private GameObject _customModeSettingsGO;
    [SerializeField] private GameObject _options;
    [SerializeField] private Toggle[] _gameModesToggles;
    [SerializeField] private Toggle _customModeToggle;
    public static GameModeSettings Instance { get; private set; }
    
    private int _currentGamemode;
    private bool _isFirstTime = false;
    private CustomModeSettings _customModeSettings;
    /// <summary>
    /// Indexed by game mode 0..2; each bool list holds eight values in the same order as the toggle
    /// option names in CustomModeSettings.
    /// </summary>
    private List<List<bool>> _notCustomBoolOptions = new List<List<bool>>();
    private List<bool> _casualBoolOptions = new()
    {
       true, true, true, true, true, true, true, true
    };
     private List<bool> _advancedBoolOptions = new()
    {
       true, false, true, false, false, true, true, true
    };
         private List<bool> _hardcoreBoolOptions = new()
    {
       true, false, false, false, false, true, false, false
    };
    /// <summary>
    /// Indexed by game mode 0..2; each list holds two values, saved by position under the keys
    /// intOptions0 and intOptions1.
    /// </summary>
    private List<List<int>> _notCustomIntOptions = new List<List<int>>();
    private List<int> _casualIntOptions = new() { 45, 45 };
    private List<int> _advancedIntOptions = new() { 90, 90 };
    private List<int> _hardcoreIntOptions = new() { 90, 90 };

    public void OpenFirstTime()
    {
       _isFirstTime = true;
       // With the close button hidden, a first-time open can only be left through Confirm.
       _buttonClose.gameObject.SetActive(false);
    }

    public void GameModeChange(int gameMode)
    {
       _currentGamemode = gameMode;
       // Turns off every other mode toggle without firing its events, so the toggles behave as a
       // single choice.
       for (int i = 0; i < _gameModesToggles.Length; i++)
       {
           if (i == gameMode)
               continue;
           _gameModesToggles[i].SetIsOnWithoutNotify(false);
       }
    }

    void Awake()
    {
       Instance = this;

       _notCustomBoolOptions.Add(_casualBoolOptions);
       _notCustomBoolOptions.Add(_advancedBoolOptions);
       _notCustomBoolOptions.Add(_hardcoreBoolOptions);

       _notCustomIntOptions.Add(_casualIntOptions);
       _notCustomIntOptions.Add(_advancedIntOptions);
       _notCustomIntOptions.Add(_hardcoreIntOptions);
    }

    public void Load()
    {
       _buttonOk.onClick.AddListener(Confirm);
       _buttonClose.onClick.AddListener(Hide);
       _customModeToggle.onValueChanged.AddListener(delegate { OpenCustomModeSettings(); });
        
       _currentGamemode = SaverAdapter.CommonPlayerGetInt("gamemode");
      // The saved mode index selects a toggle directly, so it must be below the toggle count.
      _gameModesToggles[_currentGamemode].isOn = true;
    }

    public void Confirm()
    {
       SaverAdapter.CommonPlayerSetInt("gamemode", _currentGamemode);
       //GameModes
       Settings.Instance.CurrentGamemode = _currentGamemode;
       List<bool> boolArray;
       List<int> intArray;

       // Mode 3 takes the static lists edited in CustomModeSettings, and other modes take their
       // preset by index.
       if (_currentGamemode == 3)
       {
           boolArray = CustomModeSettings.CurrentToggleOptions;
           intArray = CustomModeSettings.CurrentSliderOptions;
       }
       else
       {
           boolArray = _notCustomBoolOptions[_currentGamemode];
           intArray = _notCustomIntOptions[_currentGamemode];
       }

       for (int i = 0; i < intArray.Count; i++)
       {
           SaverAdapter.CommonPlayerSetInt("intOptions" + i.ToString(), intArray[i]);
           Settings.Instance.IntGamemodeOptions[(INTOPTIONS)i] = intArray[i];
       }

       // Bool options are saved as one combined int built from Bits.GetBit for each true index,
       // while Settings receives each value separately.
       int bitInt = 0;
       for (int i = 0; i < boolArray.Count; i++)
        {
         if(boolArray[i] == true)
         {
               bitInt = BitOperations.Add(bitInt, Bits.GetBit(i));
         }
           Settings.Instance.BoolGamemodeOptions[(BOOLOPTIONS)i] = boolArray[i];
        }
       Settings.Instance.GameModeSettingsChanged();
       SaverAdapter.CommonPlayerSetInt("boolOptions", bitInt);

       // Saving happens before Hide, because on a first-time open Hide goes on to start the game.
       SaverAdapter.Save();

       Hide();
       Settings.Instance.SetGameMode();
    }

    void Hide()
    {
       _buttonOk.onClick.RemoveListener(Confirm);
       _buttonClose.onClick.RemoveListener(Hide);
       _customModeToggle.onValueChanged.RemoveListener(delegate { OpenCustomModeSettings(); });

       if (_isFirstTime)
       {
           _isFirstTime = false;
           // Settings close with a callback that reactivates the options panel, and then the game
           // starts.
           Settings.Instance.CloseOptions(() => { _options.SetActive(true); });
           MainMenu.MainMenuScript.Instance.PlayGame();
       }
       else
           _options.SetActive(true);
       gameObject.SetActive(false);
    }

    private void OpenCustomModeSettings()
    {
       if (_customModeSettings == null)
       {
           _customModeSettings = _customModeSettingsGO.GetComponent<CustomModeSettings>();
       }
        
       // Only a switch to on opens the custom panel; this panel hides itself, and the callback
       // given to Show reactivates it when the custom panel closes.
       if (_customModeToggle != null && _customModeToggle.isOn)
       {
           gameObject.SetActive(false);
           _customModeSettings.Show(() => { gameObject.SetActive(true); });
       }
    }
}
