/*
 * Shows the current global task in a side panel that slides in horizontally, waits, then slides
 * back out, and saves the task id through SaverAdapter under one shared key. Init must run first:
 * it records the shown and hidden X positions from the panel's starting place and wires the skip
 * button. ShowNewTask saves a new id and runs Show, but an id equal to the saved one completes at
 * once without animating. Show chains ShowRoutine, WaitRoutine and HideRoutine, and each of them
 * polls the _mustSkip flag that the skip button sets.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

public class GameTaskController : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public event Action OnTaskHidden;

    [SerializeField] private GameTaskSkipButton _button;
    [SerializeField] private TextMeshProUGUI _title;
    [SerializeField] private TextMeshProUGUI _text;

    private Action _onComplete;
    private float _timer;
    private bool _isPause;
    private bool _isCoroutineRunning;
    private RectTransform _rectTransform;
    private float _showDestinationX;
    private float _hideDestinationX;
    private float _xPosition;
    private bool _mustSkip;
    /// <summary>
    /// Static so GetCurrentTaskString can read it without an instance, which means every instance
    /// shares one saved task.
    /// </summary>
    private static string _saveKey = "GlobalTask";

    #region Properties

    public string SaveKey
    {
        get { return _saveKey; }
    }

    #endregion

    public void Init()
    {
        _rectTransform = GetComponent<RectTransform>();
        // Shown X is the starting X minus the panel width, so the panel slides left by its own
        // width; e.g. X 960 with width 400 gives shown 560 and hidden 960.
        _showDestinationX = _rectTransform.localPosition.x - _rectTransform.sizeDelta.x;
        _hideDestinationX = _rectTransform.localPosition.x;

        _button.Init();
        _button.OnSkip += Skip;

        // Starts inactive, and each Show run activates it and deactivates it again at the end.
        gameObject.SetActive(false);
    }

    public void Load()
    {
        bool state = SaverAdapter.HasKey(_saveKey);
        // The task button is enabled only when a task has already been saved.
        InterfaceController.Instance.SwitchInterfaceButtonRequest("task", state);
        if (state)
        {
            _text.text = LocalizationController.GetLocalizedString("GlobalTasks", SaverAdapter.GetString(SaveKey));
            _title.text = LocalizationController.GetLocalizedString("Interface", "CurrentTask");
        }
    }

    public void ShowNewTask(string taskId, Action onComplete = null)
    {
        InterfaceController.Instance.SwitchInterfaceButtonRequest("task", true);
        // When the saved id matches, both callbacks fire immediately and nothing is saved,
        // animated or shown.
        if (SaverAdapter.HasKey(_saveKey) && SaverAdapter.HasKey(_saveKey) &&
                SaverAdapter.GetString(_saveKey) == taskId)
        {
            onComplete?.Invoke();
            OnTaskHidden?.Invoke();
            return;
        }

        SaverAdapter.SetString(_saveKey, taskId);
        SaverAdapter.Save();
        _text.text = LocalizationController.GetLocalizedString("GlobalTasks", taskId);
        _title.text = LocalizationController.GetLocalizedString("Interface", "NewTask");
        // Stored because Show calls _onComplete at its end rather than its own argument, so a
        // later OnButtonClick replay also fires the last stored callback.
        _onComplete = onComplete;
        gameObject.SetActive(true);
        StartCoroutine(Show(_onComplete));
    }

    public static string GetCurrentTaskString()
    {
        if (SaverAdapter.HasKey(_saveKey))
        {
            return LocalizationController.GetLocalizedString("GlobalTasks", SaverAdapter.GetString(_saveKey));
        }
        
        return string.Empty;
    }

    /// <summary>
    /// Replays the panel for the stored task; if a run is already active, Show returns at once.
    /// </summary>
    public void OnButtonClick()
    {
        gameObject.SetActive(true);
        StartCoroutine(Show());
    }

    #region Interface implementation

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Hovering pauses only WaitRoutine's timer, while the slide movement carries on.
        _isPause = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        _isPause = false;
    }

    #endregion

    private IEnumerator Show(Action onComplete = null)
    {
        // Allows only one run at a time, and a second request just reports completion through its
        // own argument.
        if (_isCoroutineRunning)
        {
            onComplete?.Invoke();
            yield break;
        }
        _timer = 0;
        _isCoroutineRunning = true;
        _button.SetInput(true);
        AudioSystem.Instance.PlayEffectSound(CommonSounds.global_task);
        yield return StartCoroutine(ShowRoutine());
        // Snaps to the exact shown X, because the last frame's step overshoots it or a skip
        // stopped the slide early.
        _rectTransform.localPosition = new Vector3(_showDestinationX, _rectTransform.localPosition.y, _rectTransform.localPosition.z);

        yield return StartCoroutine(WaitRoutine());
        // A skip during the wait leaves _mustSkip set, because WaitRoutine does not clear it, so
        // the hide slide is dropped and the panel jumps straight back.
        if (!_mustSkip)
        {
            yield return StartCoroutine(HideRoutine());
        }
        _rectTransform.localPosition = new Vector3(_hideDestinationX, _rectTransform.localPosition.y, _rectTransform.localPosition.z);

        _title.text = LocalizationController.GetLocalizedString("Interface", "CurrentTask");
        _onComplete?.Invoke();
        _isCoroutineRunning = false;
        // Cleared here so a skip left over from this run cannot cut the next one short.
        _mustSkip = false;
        _button.SetInput(false);
        gameObject.SetActive(false);
        OnTaskHidden?.Invoke();
    }

    private IEnumerator ShowRoutine()
    {
        // Moves 600 units per second on unscaled time, so it keeps running while time is scaled
        // down; e.g. at 60 fps each frame moves 10 units.
        Vector3 offset = new(-600, 0, 0);
        while (_rectTransform.localPosition.x > _showDestinationX)
        {
            // A skip during the slide-in only ends the slide; the flag is cleared, so the
            // two-second wait still runs in full.
            if (_mustSkip)
            {
                _mustSkip = false;
                yield break;
            }
            _rectTransform.localPosition += offset * Time.unscaledDeltaTime; ;
            yield return null;
        }
    }

    private IEnumerator HideRoutine()
    {
        Vector3 offset = new(-600, 0, 0);
        while (_rectTransform.localPosition.x < _hideDestinationX)
        {
            if (_mustSkip)
            {
                _mustSkip = false;
                yield break;
            }
            _rectTransform.localPosition -= offset * Time.unscaledDeltaTime;
            yield return null;
        }
    }

    private IEnumerator WaitRoutine()
    {
        // Waits two seconds of unscaled time, leaving out the frames during which the pointer is
        // over the panel.
        while (_timer < 2)
        {
            if (_mustSkip)
            {
                yield break;
            }
            
            if (!_isPause)
            {
                _timer += Time.unscaledDeltaTime;
            }

            yield return null;
        }
    }

    private void Skip()
    {
        // The running routine reads this on its next frame.
        _mustSkip = true;
    }
}
