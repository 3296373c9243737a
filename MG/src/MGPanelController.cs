/*
 * Controls the minigame panel's info text and its reset and skip buttons, and slides it vertically
 * using the base UIController tween. Init must run first: it wires the skip button, caches the
 * skip setting and subscribes to settings changes, which UnSubscribe removes. Show and Hide run
 * the base slide, then swap the separate skip and hint objects in a coroutine that runs on
 * InterfaceController. PerformSkip checks the skip setting and the SkipHintTimerManager charge
 * before calling the listener stored by SetSkipReset; otherwise it opens the charging window with
 * a matching message.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

public class MGPanelController : UIController
{
    [SerializeField] private TextMeshProUGUI _mgInfo;

    [SerializeField] private Button _mgBtnReset;

    [SerializeField] private Button _mgBtnSkip;

    [SerializeField] private GameObject _skipAnimationObject;

    [SerializeField] private GameObject _skipHardmodeObject;

    [Tooltip("Additional looped skip-charging animation which will be played with a constant speed of 1.")]
    [SerializeField] private GameObject[] _skipAdditionalChargingAnimations;

    [SerializeField] private GameObject _root;

    /// <summary>
    /// Cached copy of the skip option, compared in OnSettingsChange so that only a real change is
    /// acted on.
    /// </summary>
    private bool _isSkipSettingOn;
    
    private Coroutine _runningTimerCoroutine;

    private Action _skipListener;

    private GameObject _skip;

    private GameObject _hint;

    private SkipHintWindowController _skipHintChargingWindow;

    // Animation extra field

    private int _hiddenPosition = -200;

    #region Properties

    public Coroutine RunningTimerCoroutine
    {
        get
        {
            return _runningTimerCoroutine;
        }

        set
        {
            _runningTimerCoroutine = value;
        }
    }

    public Button MgBtnSkip => _mgBtnSkip;

    public GameObject SkipAnimationObject => _skipAnimationObject;

    public GameObject[] SkipAdditionalChargingAnimations => _skipAdditionalChargingAnimations;

    public GameObject Root => _root;

    #endregion

    public void Init(GameObject skip, GameObject hint)
    {
        _mgBtnSkip.onClick.AddListener(PerformSkip);

        gameObject.SetActive(false);
        _isSkipSettingOn = Settings.Instance.BoolGamemodeOptions[BOOLOPTIONS.SKIP];

        Settings.Instance.OnGameModeSettingsChanged += OnSettingsChange;

        _skip = skip;
        _hint = hint;

        _skipHintChargingWindow = InterfaceController.Instance.SkipHintChargingWindow;
        _skipHintChargingWindow.Init();
    }

    public override void Show(Action onComplete = null)
    {
        gameObject.SetActive(true);
        if (_performingCoroutine != null)
        {
            StopCoroutine(_performingCoroutine);
        }
        // Stops any slide already running, so two slides never move the panel at the same time.
        _performingCoroutine = StartCoroutine(Show(true, 
            () =>
            {
                // Started on InterfaceController because a hide deactivates this object, which
                // would halt a coroutine started here.
                InterfaceController.Instance.StartCoroutine(SetSkipHintButton(true, onComplete)); 
            }));
    }

    public override void Hide(Action onComplete = null)
    {
        if (gameObject.activeSelf)
        {
            if (_performingCoroutine != null)
            {
                StopCoroutine(_performingCoroutine);
            }
            _performingCoroutine =  StartCoroutine(Show(false,
                () =>
                {
                    InterfaceController.Instance.StartCoroutine(SetSkipHintButton(false, onComplete));
                }));
        }
        else
        {
            onComplete?.Invoke();
        }
    }

    protected override IEnumerator Show(bool state, Action onComplete = null)
    {
        // Holds a LockController lock on this panel, which is released only after the slide
        // finishes.
        LockController.Instance.Lock(this);

        if (state)
        {
            // Exactly one of the two skip visuals is active, chosen by the skip setting.
            _skipAnimationObject.SetActive(_isSkipSettingOn);
            _skipHardmodeObject.SetActive(!_isSkipSettingOn);

            if (PlayerInfo.Instance.IsStoryMode)
            {
                if (_isSkipSettingOn)
                {
                    // The skip charging timer starts only in story mode with skipping enabled.
                    _runningTimerCoroutine = StartCoroutine(SkipHintTimerManager.SkipTimer());
                }
            }
        }

        // Animation
        var futurePosition = state ? 0 : _hiddenPosition;
        // Y 0 is the shown position and -200 the hidden one.
        yield return StartCoroutine(MovePanelOnYAxis(futurePosition));

        // Deactivates only after the slide, so the hide animation stays visible.
        gameObject.SetActive(state);
        LockController.Instance.UnLock(this);
        onComplete?.Invoke();
    }

    public void HideImmediately()
    {
        // Jumps to the hidden Y with no tween and does not deactivate the object.
        transform.localPosition = new Vector3(0, _hiddenPosition, 0);
        InterfaceController.Instance.StartCoroutine(SetSkipHintButton(false, null));
    }

    public void SetSkipReset(Action skip, Action reset)
    {
        _mgBtnReset.onClick.RemoveAllListeners();
        // Reset listeners are replaced on each call, while the skip action is only stored and is
        // invoked by PerformSkip.
        _mgBtnReset.onClick.AddListener(()=> { reset(); });
        _skipListener = skip;
  
    }

    public void SetMgInfo(string infoKey)
    {
        _mgInfo.text = LocalizationController.GetLocalizedString("Mg_info", infoKey);
    }

    public void SetLocalizedMgInfo(string localizedText)
    {
        _mgInfo.text = localizedText;
    }

    public void ChangeMgInfo(string newMgInfo)
    {
        // Kills any running fade, then fades out over 0.3 s, swaps the text and fades back in over
        // 0.3 s.
        _mgInfo.DOKill();
        _mgInfo.DOFade(0, DEFAULT_TWEEN_TIME).OnComplete(() =>
        {
            SetMgInfo(newMgInfo);
            _mgInfo.DOFade(1, DEFAULT_TWEEN_TIME);
        });
    }

    public void PerformSkip()
    {
        // Both a disabled skip and an uncharged skip open the charging window, each with its own
        // text, and only a charged skip reaches the listener.
        if (!Settings.Instance.BoolGamemodeOptions[BOOLOPTIONS.SKIP])
        {
            _skipHintChargingWindow.SetText("skipDisabledText");
            _skipHintChargingWindow.IsShown = false;
            _skipHintChargingWindow.Show();
        }
        else if (!SkipHintTimerManager.IsSkipLoaded())
        {
            _skipHintChargingWindow.SetText("skipHintChargingText");
            _skipHintChargingWindow.IsShown = false;
            _skipHintChargingWindow.Show();
        }
        else
        {
            // The skip sound plays only when no zone is active.
            if (PlayerInfo.Instance.ActiveZone == null)
            {
                AudioSystem.Instance.PlayEffectSound(CommonSounds.skip_mg);
            }

            SkipHintTimerManager.PlayPressedButtonClip(true);
            SetMGSkippedInAchievements();

            WIGetMoneyManager.BreakTrackMgTime();
            // Invokes the action from SetSkipReset, so that method must have been called before a
            // charged skip.
            _skipListener();
        }
    }

    private void SetMGSkippedInAchievements()
    {
        string mgNameFromScene = "";
        string sceneName = SceneTransition.Instance.CurrentSceneName;
        // A scene name starting with mg is used as the minigame name in lower case; e.g. MG_Forest
        // gives mg_forest.
        if (sceneName.ToLower().Substring(0, 2) == "mg")
        {
            mgNameFromScene = sceneName.ToLower();
        }
        else
        {
            List<GameObject> mmgAvailable = new List<GameObject>();
            mmgAvailable.AddRange(InvZonesInstancesController.Instance.GetAllMmgs());
            mmgAvailable.AddRange(LocationController.Current.AreaMmgs);
            // Otherwise the name comes from the first active mini-minigame that is not yet won,
            // searching inventory zones first and then the current area.
            foreach (var item in mmgAvailable)
            {

                if (item.activeInHierarchy && item.TryGetComponent(out MgManager mmg))
                {
                    if (!mmg.IsMgWon())
                    {
                        mgNameFromScene = mmg.MgName.ToLower();
                        break;
                    }
                }
            }
        }

        // An empty name means nothing matched, so no achievement check runs.
        if (mgNameFromScene == "")
        {
            Debug.LogWarning("mg name for achievements check not found, please check mg/mmg name.");
            return;
        }
        AchievementsController.Instance.CheckHintSkipAchievement(mgNameFromScene, true);
    }

    private void OnSettingsChange()
    {
        // Reacts only to a change in the skip option and ignores other game-mode changes.
        if (_isSkipSettingOn != Settings.Instance.BoolGamemodeOptions[BOOLOPTIONS.SKIP])
        {
            _isSkipSettingOn = Settings.Instance.BoolGamemodeOptions[BOOLOPTIONS.SKIP];

            _skipAnimationObject.SetActive(_isSkipSettingOn);
            _skipHardmodeObject.SetActive(!_isSkipSettingOn);

            if (!_isSkipSettingOn)
            {
                SkipHintTimerManager.HandleAdditionalChargeAnimation(true, false);
            }

            if (!_isSkipSettingOn && _runningTimerCoroutine != null)
            {
                StopCoroutine(_runningTimerCoroutine);
                _runningTimerCoroutine = null;
            }
            else if (gameObject.activeSelf)
            {
                _runningTimerCoroutine = StartCoroutine(SkipHintTimerManager.SkipTimer());
            }
        }
    }

    private IEnumerator SetSkipHintButton(bool isShown, Action onComplete = null)
    {
        if (isShown)
        {
            if (PlayerInfo.Instance.IsStoryMode)
            {
                // The skip object appears only in story mode, and the hint is hidden either way.
                _skip.SetActive(true);
            }
            _hint.SetActive(false);
            onComplete?.Invoke();
        }
        else
        {
            // On hide, waits for the skip-pressed animation to finish before switching back to the
            // hint.
            if (SkipHintTimerManager.IsSkipPressedAnimationPlaying)
            {
                yield return new WaitWhile(() => SkipHintTimerManager.IsSkipPressedAnimationPlaying);
            }
            _skip.SetActive(false);
            _hint.SetActive(true);
            onComplete?.Invoke();
        }
    }

    private void OnDestroy()
    {
        // Stops the timers and the slide tween; the settings subscription is removed only by
        // UnSubscribe.
        StopAllCoroutines();
        KillPanelTween();
        _mgBtnSkip.onClick.RemoveAllListeners();
    }
    public void UnSubscribe()
    {
        Settings.Instance.OnGameModeSettingsChanged -= OnSettingsChange;
    }
}
