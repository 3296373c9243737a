/*
 * Runs a timed choice between buttons, each found as the parent of a progress bar, with the bar's
 * index picking a list of action steps. On enable it does one of three things. Outside story mode
 * it applies choice 0. If a choice was saved it hides. Otherwise it fades the panel in and starts
 * Timer. Timer waits for the fade and the interface queue, unlocks the buttons, fills the bars and
 * presses the auto choice on timeout. PressButton saves the chosen index, fades out and runs the
 * steps. Load replays a saved choice or resumes the timer.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;

public class ChoiceController : MonoBehaviour, ISelfLoadingEvent
{

    [SerializeField] private float _timeLimit;
    /// <summary>
    /// Index into _choices pressed when the timer runs out.
    /// </summary>
    [SerializeField] private int _autoChoice;

    [SerializeField, FormerlySerializedAs("_choises")]
    private List<SerializableActionList> _choiсes;

    [SerializeField] private List<Image> _progressBars;
    [SerializeField] private CanvasGroup _canvasGroup;

    private float _timeElapsed;
    private bool _isCoroutineRunning;

    /// <summary>
    /// Supplies the index each button listener captures, so at most ten progress bars are
    /// supported.
    /// </summary>
    private List<int> _indexes = new List<int> { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9 };


    /// <summary>
    /// Set only by Load when a saved choice is replayed.
    /// </summary>
    private bool _choiceWasDone;
    private Coroutine _timer;
    private List<Button> _buttons = new List<Button>();

    public float TimeLimit { get => _timeLimit; set => _timeLimit = value; }
    public int AutoChoice { get => _autoChoice; set => _autoChoice = value; }
    public List<SerializableActionList> Choices { get => _choiсes; set => _choiсes = value; }
    public List<Image> ProgressBars { get => _progressBars; set => _progressBars = value; }
    public CanvasGroup CanvasGroup { get => _canvasGroup; set => _canvasGroup = value; }

    private void OnEnable()
    {
        _canvasGroup.alpha = 0f;
        // Outside story mode choice 0 runs at once with nothing saved, and the panel never shows.
        if (!PlayerInfo.Instance.IsStoryMode)
        {
            PressButton(0);

            gameObject.SetActive(false);
            return;
        }

        if (!PlayerInfo.Instance.IsEventDone(gameObject))
        {
            PlayerInfo.Instance.SetEventDone(gameObject);
            ShowChoiceInterface();
            return;
        }

        // Event already seen: a saved key named after any button means a choice was made, so the
        // panel stays hidden; otherwise the choice was interrupted and is offered again.
        for (int i = 0; i < _progressBars.Count; i++)
        {
            if (SaverAdapter.HasKey(_progressBars[i].transform.parent.name))
            {
                gameObject.SetActive(false);
                return;
            }
        }

        ShowChoiceInterface();
    }

    private void ShowChoiceInterface()
    {
        // Seeds the remaining-time key so Load can tell a started choice from a fresh one.
        if (!SaverAdapter.HasKey(gameObject.name + "_timer"))
        {
            SaverAdapter.SetInt(gameObject.name + "_timer", 0);
            SaverAdapter.Save();
        }

        InterfaceController.Instance.SetInterfaceVisibleRequest(false, "ChoiceControllerShowChoiceInterface");
        InterfaceController.Instance.ShowTutorialRequest("ChoiceTutorial");

        for (int i = 0; i < _progressBars.Count; i++)
        {
            Button currentButton = _progressBars[i].transform.parent.GetComponent<Button>();

            currentButton.interactable = false;
            if (!_buttons.Contains(currentButton))
            {
                _buttons.Add(currentButton);
            }

            // Clearing first keeps repeated enables from stacking listeners, which would run a
            // choice more than once per click.
            currentButton.onClick.RemoveAllListeners();
            // The for variable is shared across iterations, so the lambda needs this copy;
            // capturing i would hand every button the final count.
            int index = _indexes[i];

            currentButton.onClick.AddListener(() =>
            {
                PressButton(index, currentButton.name);
            });
        }

        StartCoroutine(Show(true));
        _timer = StartCoroutine(Timer());
    }

    private IEnumerator Timer()
    {
        // Buttons stay locked until the fade-in ends, the interface request queue drains and no
        // request is running.
        yield return new WaitWhile(() => { return _isCoroutineRunning; });
        yield return new WaitUntil(() => { return InterfaceController.Instance.GetQueueSize() == 0; });
        yield return new WaitWhile(() => { return InterfaceController.Instance.IsRequestPerforming(); });

        foreach (var button in _buttons)
        {
            button.interactable = true;
        }

        int time = 0;
        int savedTimer = 0;
        // _timeElapsed counts up to _timeLimit; Load may start it from a saved value.
        while (_timeElapsed < _timeLimit)
        {
            _timeElapsed += Time.deltaTime;
            foreach (var image in _progressBars)
            {
                image.fillAmount = _timeElapsed / _timeLimit;
            }

            // Remaining whole seconds, truncated: with a 30 second limit and 9.5 elapsed this is
            // 20, so 20 is saved once, and savedTimer stops the same value being saved on each
            // following frame.
            time = (int)(_timeLimit - _timeElapsed);

            if (PlayerInfo.Instance.IsStoryMode && time % 5 == 0 && time != savedTimer)
            {
                SaverAdapter.SetInt(gameObject.name + "_timer", time);
                SaverAdapter.Save();
                savedTimer = time;
            }

            yield return null;
        }

        // Timeout: the preset choice runs as if its button were pressed.
        PressButton(_autoChoice);
    }

    public void PressButton(int index, string choiceKey = null)
    {
        // Stops the countdown when a button is clicked so the auto choice does not also run.
        if (_timer != null)
        {
            StopCoroutine(_timer);
        }

        if (string.IsNullOrEmpty(choiceKey))
        {
            // Timeout and non-story calls pass no key, so it is taken from the chosen button's
            // name, the same key OnEnable and Load look for.
            choiceKey = _progressBars[index].transform.parent.GetComponent<Button>().name;
        }

        if (PlayerInfo.Instance.IsStoryMode)
        {
            InterfaceController.Instance.SetInterfaceVisibleRequest(true, "ChoiceControllerPressButton");
            StartCoroutine(Show(false));
            // The stored value is the choice index; only the key's presence is checked later.
            SaverAdapter.SetInt(choiceKey, index);
            SaverAdapter.Save();
        }

        // Runs in every mode; _choices must line up with _progressBars by index.
        Executor.Execute(_choiсes[index].ActionSteps, gameObject);
    }
    public bool IsChoiceWasDone() => _choiceWasDone;

    public void Load()
    {
        // A saved key for button i replays _choices[i] through Executor.Load instead of showing
        // the panel.
        for (int i = 0; i < _progressBars.Count; i++)
        {
            if (SaverAdapter.HasKey(_progressBars[i].transform.parent.name))
            {
                Executor.Load(_choiсes[i].ActionSteps, gameObject);
                _choiceWasDone = true;
                return;
            }
        }

        if (SaverAdapter.HasKey(gameObject.name + "_timer"))
        {
            // The key holds whole seconds remaining; 0 is only the initial seed.
            int savedRemaining = SaverAdapter.GetInt(gameObject.name + "_timer", 0);
            if (savedRemaining > 0)
            {
                // With a 30 second limit and 20 saved seconds, Timer starts at 10 elapsed with the
                // bars a third full.
                _timeElapsed = _timeLimit - savedRemaining;
            }
        }
    }

    private IEnumerator Show(bool state)
    {
        // A second call while a fade runs does nothing, and Timer waits on this flag before
        // unlocking buttons.
        if (_isCoroutineRunning)
        {
            yield break;
        }
        _isCoroutineRunning = true;
        LockController.Instance.Lock(this);
        while ((state && _canvasGroup.alpha < 1) || (!state && _canvasGroup.alpha > 0))
        {
            // Alpha changes by two per second, so a full fade takes about half a second.
            float value = 2 * Time.deltaTime;
            _canvasGroup.alpha += state ? value : -value;
            yield return null;
        }

        // Snaps to the exact end value since the last frame step overshoots; hiding also
        // deactivates the object.
        _canvasGroup.alpha = state ? 1 : 0;
        if (!state)
        {
            gameObject.SetActive(state);
        }
        LockController.Instance.UnLock(this);
        _isCoroutineRunning = false;
    }
}
