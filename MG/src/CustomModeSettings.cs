/*
 * Edits the custom game mode's eight on/off options and two numeric options through toggles and
 * sliders, keeping the edits in static lists that GameModeSettings reads on confirm. Awake wires
 * the control listeners, seeds the lists from Settings, and sets the controls without firing
 * events when the saved mode is 3. Each control finds its list slot by removing "Toggle" or
 * "Slider" from its object name and looking the rest up in the option name lists. Show activates
 * the panel and queues a callback, and Hide fires it once.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class CustomModeSettings : MonoBehaviour
{
    [SerializeField] private Button _buttonOk;
    [SerializeField] private Slider[] _sliders;
    [SerializeField] private Toggle[] _toggles;  
    private System.Action _onHide;

    private static List<string> _toggleOptions = new()
    {
       "PlusItems", "Sparkles", "IconChange", "Tutorial", "MapIcons", "Texts",
       "Hint", "Skip"
    };

    private static List<string> _sliderOptions = new() { "HintTime", "SkipTime" };

    public static List<bool> CurrentToggleOptions { get; private set; } = new() { true, true, true, true, true, true, true, true};
    public static List<int> CurrentSliderOptions { get; private set; } = new() { 60, 60 };

    public void Show(System.Action onComplete)
    {
       this.gameObject.SetActive(true);
       _onHide += onComplete;    
    }

    void Awake()
    {
       _buttonOk.onClick.AddListener(Hide);
       foreach (Toggle toggle in _toggles)
       {
           toggle.onValueChanged.AddListener(delegate { ClickToggle(toggle); });
       }
       foreach(Slider slider in _sliders)
       {
            slider.onValueChanged.AddListener(delegate { DragSlider(slider); });
       }

       CurrentToggleOptions = Settings.Instance.BoolGamemodeOptions.Values.ToList();
       CurrentSliderOptions = Settings.Instance.IntGamemodeOptions.Values.ToList();

       if(Settings.Instance.CurrentGamemode == 3)
        {
            for (int i = 0; i < _sliderOptions.Count; i++)
            {
                // Inverse of the DragSlider mapping: a stored value v becomes slider position (v -
                // 15) / 75, so 60 gives 0.6 and the range 15..90 fills 0..1.
                _sliders[i].SetValueWithoutNotify((Settings.Instance.IntGamemodeOptions[(INTOPTIONS)i] - 15f) / 75f);
            }
            for (int i = 0; i < _toggleOptions.Count; i++)
            {
                _toggles[i].SetIsOnWithoutNotify(Settings.Instance.BoolGamemodeOptions[(BOOLOPTIONS)i]);
            }
        }
    }

    private void ClickToggle(Toggle toggle)
    {
        string name = toggle.name.Replace("Toggle", "");
        int index = _toggleOptions.IndexOf(name);
        CurrentToggleOptions[index] = !CurrentToggleOptions[index];
    }

    private void DragSlider(Slider slider)
    {
        string name = slider.name.Replace("Slider", "");
        int index = _sliderOptions.IndexOf(name);
        float currentValue = slider.GetComponent<Slider>().value;
        // Slider position 0..1 maps to 15..90, truncated toward zero; for example 0.5 gives 52.5,
        // stored as 52.
        CurrentSliderOptions[index] = (int)(15 + currentValue * 75);
    }

    void Hide()
    {
        // Every toggle's isOn is copied again here, so the stored values match the visible
        // controls whatever ClickToggle did.
        foreach (Toggle toggle in _toggles)
        {
            string name = toggle.name.Replace("Toggle", "");
            int index = _toggleOptions.IndexOf(name);
            CurrentToggleOptions[index] = toggle.isOn;
        }
        this.gameObject.SetActive(false);
        _onHide?.Invoke();
        // Clearing the delegate means a callback added by Show runs for one hide only.
        _onHide = null;
    }
}
