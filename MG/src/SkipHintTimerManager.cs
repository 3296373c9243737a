/*
 * Runs two charge meters, hint and skip, each a percent from 0 to 100 saved through SaverAdapter
 * and shown by a Spine animation on track 0. InitAndSubscribe must run first: it caches the
 * animations, loads the saved percents and applies the charge speeds from Settings. A press
 * empties the meter and plays the discharge clip; when that finishes, the timer coroutine plays
 * the charge clip from the current percent and raises the percent up to 99. When the charge clip
 * completes, the charge-change clip plays, and its end sets exactly 100, the value IsHintLoaded
 * and IsSkipLoaded require.
 */
using System.Collections;
using HintSystem;
using Spine;
using Spine.Unity;
using UnityEngine;

public class SkipHintTimerManager
{
    #region Fields
    /// <summary>
    /// Each of these two flags is false only while its meter's charge-change clip plays; during
    /// that time its speed is not recomputed and SetSpeed does not replay its clip.
    /// </summary>
    private static bool _isAllowedToChangeHintSpeed = true;
    private static bool _isAllowedToChangeSkipSpeed = true;
    private static float _percentHintLoaded;
    private static float _percentSkipLoaded;
    private static float _hintSpeed;
    private static float _skipSpeed;
    private static float _hintPercentStep;
    private static float _skipPercentStep;
    /// <summary>
    /// Length of the charge-change clip, read once by the first PlayLoadingClip of either meter and
    /// then used for both; it is 0 until then.
    /// </summary>
    private static float _chargeChangeDuration; 
    private static bool _isSkipPressedAnimationPlaying = false;
    
    private static SkeletonGraphic _hintAnimation;
    private static SkeletonGraphic _skipAnimation;
    private static GameObject[] _additionalChargingHintAnimations;
    private static GameObject[] _additionalChargingSkipAnimations;
    
    private const string CHARGE_ANIM_NAME = "hint_charge";
    private const string DISCHARGE_ANIM_NAME = "hint_discharge";
    private const string CHARGE_CHANGE_ANIM_NAME = "hint_charge_change";
    private const string STATIC_ANIM_NAME = "hint_static";
    
    private const string HINT_SAVE_KEY = "_hintPercent";
    private const string SKIP_SAVE_KEY = "_skipPercent";

    public static bool IsSkipPressedAnimationPlaying => _isSkipPressedAnimationPlaying;
    #endregion

    public static void InitAndSubscribe()
    {
        _hintAnimation = HintController.Instance.HintMode.HintAnimationObject.GetComponent<SkeletonGraphic>();
        _skipAnimation = InterfaceController.Instance.Panels.Mg.SkipAnimationObject.GetComponent<SkeletonGraphic>();
        _additionalChargingSkipAnimations = InterfaceController.Instance.Panels.Mg.SkipAdditionalChargingAnimations;
        _additionalChargingHintAnimations = HintController.Instance.HintMode.HintAdditionalChargingAnimations;
        _isSkipPressedAnimationPlaying = false;
        
        Settings.Instance.OnGameModeSettingsChanged -= SetSpeed; // отпишемся  на случай повторного выполнения метода
        
        // The saved percents are read before SetSpeed, because SetSpeed may already start loading
        // clips from the current percents.
        GetHintLoadPercentFromSave();
        GetSkipLoadPercentFromSave();
        SetSpeed();
        
        Settings.Instance.OnGameModeSettingsChanged += SetSpeed; // подпишемся на событие смены скоростей подзарядки
    }

    /// <summary>
    /// Adds _skipPercentStep per second of scaled time and saves whenever the percent has grown
    /// more than 5 points since the last save. The loop stops at 99 and never sets 100 itself.
    /// </summary>
    public static IEnumerator SkipTimer()
    {
        PlayLoadingClip(isSkip: true);
        float prevPercent = _percentSkipLoaded;
        while (_percentSkipLoaded < 99f)
        {
            _percentSkipLoaded += _skipPercentStep * Time.deltaTime;
            // With a 30 second skip time the step is 100/30 ≈ 3.33 per second, so a save happens
            // about every 1.5 seconds.
            if (_percentSkipLoaded - prevPercent > 5f)
            {
                prevPercent = _percentSkipLoaded;
                SaveTimer(SKIP_SAVE_KEY, _percentSkipLoaded);
            }
            yield return null;
        }
    }
    
    public static IEnumerator HintTimer()
    {
        PlayLoadingClip(isSkip: false);
        float prevPercent = _percentHintLoaded;
        while (_percentHintLoaded < 99f)
        {
            _percentHintLoaded += _hintPercentStep * Time.deltaTime;
            if (_percentHintLoaded - prevPercent > 5f)
            {
                prevPercent = _percentHintLoaded;
                SaveTimer(HINT_SAVE_KEY, _percentHintLoaded);
            }
            yield return null;
        }
    }

    /// <summary>
    /// Each call writes the value and saves at once; the timers call it only after more than 5
    /// points of growth.
    /// </summary>
    public static void SaveTimer(string key, float time)
    {
        SaverAdapter.CommonPlayerSetFloat(key, time);
        SaverAdapter.Save();
    }
    
    /// <summary>
    /// Jumps straight to the end of the charge-change step without playing the clip; a SkipTimer
    /// still running sees 100 on its next frame and leaves its loop.
    /// </summary>
    public static void InstantSkipLoad()
    {
        if (InterfaceController.Instance.Panels.Mg.MgBtnSkip.gameObject.activeSelf)
        {
            _isSkipPressedAnimationPlaying = false;
            _percentSkipLoaded = 100f;
            OnSkipChargeChangeAnimationEnd(trackEntry: null);
        }
    }
    
    /// <summary>
    /// Same jump for the hint meter, run only when the hint controller exists and is active.
    /// </summary>
    public static void InstantHintLoad()
    {
        if (HintController.Instance != null && HintController.Instance.gameObject.activeSelf)
        {
            _percentHintLoaded = 100f;
            OnHintChargeChangeAnimationEnd(trackEntry: null);
        }
    }
    
    public static void RenewSkipPercent()
    {
        _percentSkipLoaded = 0f;
        SaveTimer(SKIP_SAVE_KEY, 0f);
    }
    
    public static void RenewHintPercent()
    {
        _percentHintLoaded = 0f;
        SaveTimer(HINT_SAVE_KEY, 0f);
    }

    private static void SetSkipSpeed()
    {
        // 1. Скорость подзарядки подсказки (в % / сек) 

        if (_isAllowedToChangeSkipSpeed)
        {
            float requiredTime = Settings.Instance.IntGamemodeOptions[INTOPTIONS.SKIPTIME]; // общее время, чтобы наполнить время
            // Example: SKIPTIME 30 and a charge-change length of 2 give a time scale of 60/28 ≈
            // 2.14 and a step of 100/30 ≈ 3.33 percent per second.
            _skipSpeed = 60f / (requiredTime - _chargeChangeDuration); // скорость подзарядки подсказки (в секундах)
            _skipPercentStep = 100f / requiredTime; // наполнение в % за сек
        }
    }

    private static void SetHintSpeed()
    {
        // 1. Скорость подзарядки подсказки (в % / сек)

        if (_isAllowedToChangeHintSpeed)
        {
            float requiredTime = Settings.Instance.IntGamemodeOptions[INTOPTIONS.HINTTIME]; // общее время, чтобы наполнить время
            _hintSpeed = 60f / (requiredTime - _chargeChangeDuration); // скорость подзарядки подсказки (в секундах)
            _hintPercentStep = 100f / requiredTime; // наполнение в % за сек
        }
    }
    
    public static bool IsSkipLoaded()
    {
        // This is exact equality, so only a value set to exactly 100 counts, and the timer loops
        // never produce one.
        return _percentSkipLoaded == 100f;
    }

    public static bool IsHintLoaded()
    {
        return _percentHintLoaded == 100f;
    }
    
    private static void GetSkipLoadPercentFromSave()
    {
        if (SaverAdapter.CommonPlayerHasKey(SKIP_SAVE_KEY))
        {
            _percentSkipLoaded = SaverAdapter.CommonPlayerGetFloat(SKIP_SAVE_KEY, 0f);
        }
        else
        {
            _percentSkipLoaded = 0f;
        }
    }

    private static void GetHintLoadPercentFromSave()
    {
        if (SaverAdapter.CommonPlayerHasKey(HINT_SAVE_KEY))
        {
            _percentHintLoaded = SaverAdapter.CommonPlayerGetFloat(HINT_SAVE_KEY, 0f);
        }
        else
        {
            // With no saved value the hint meter starts full, while the skip meter starts empty.
            _percentHintLoaded = 100f;
        }
    }

    #region Spine

    /// <summary>
    /// Empties the chosen meter, saves 0 and plays the discharge clip from its start at the current
    /// Time.timeScale. When the clip completes, that meter's timer starts. For skip,
    /// IsSkipPressedAnimationPlaying stays true until then.
    /// </summary>
    public static void PlayPressedButtonClip(bool isSkip = false)
    {
        SkeletonGraphic spineData = isSkip ? _skipAnimation : _hintAnimation;

        if (isSkip)
        {
            RenewSkipPercent();
            _isSkipPressedAnimationPlaying = true;
        }
        else
        {
            RenewHintPercent();
        }
        
        TrackEntry trackEntry = spineData.AnimationState.SetAnimation(trackIndex: 0, animationName: DISCHARGE_ANIM_NAME, loop: false);
        trackEntry.TimeScale = Time.timeScale;
        trackEntry.TrackTime = 0f;
        
        HandleAdditionalChargeAnimation(isSkip, false);
        
        if (isSkip)
        {
            trackEntry.Complete += PlayPressedSkipClipQueue;
        }
        else
        {
            trackEntry.Complete += PlayPressedHintClipQueue;
        }
    }
    
    private static void PlayLoadingClip(bool isSkip)
    {
        SkeletonGraphic spineData = isSkip ? _skipAnimation : _hintAnimation;

        if (!spineData.gameObject.activeSelf)
        {
            return;
        }
        
        // SetSpeed in InitAndSubscribe can compute speeds before this length is known; the
        // charging branch below recomputes them with it.
        if (_chargeChangeDuration == 0f)
        {
            _chargeChangeDuration = spineData.Skeleton.Data.FindAnimation(CHARGE_CHANGE_ANIM_NAME).Duration;
        }
        
        // A full meter loops the static clip at normal speed and hides the extra charging objects.
        if ((isSkip && _percentSkipLoaded == 100f) || (!isSkip && _percentHintLoaded == 100f))
        {
            TrackEntry trackEntry = spineData.AnimationState.SetAnimation(trackIndex: 0, animationName: STATIC_ANIM_NAME, loop: true);
            trackEntry.TimeScale = 1f;
            trackEntry.TrackTime = 0f;
            
            HandleAdditionalChargeAnimation(isSkip, false);
            return;
        }
        
        if ((isSkip && _percentSkipLoaded < 100f) || (!isSkip && _percentHintLoaded < 100f))
        {
            // Both speeds are recomputed so that the time scale uses the charge-change length read
            // above.
            SetHintSpeed();
            SetSkipSpeed();
            
            TrackEntry trackEntry = spineData.AnimationState.SetAnimation(trackIndex: 0, animationName: CHARGE_ANIM_NAME, loop: false);
            trackEntry.TimeScale = isSkip ? _skipSpeed : _hintSpeed;
            // The clip starts 0.6 track seconds in for each percent. Example: hint at 50 percent,
            // hint time 30 and a charge-change length of 2 give TrackTime 30 and TimeScale 60/28 ≈
            // 2.14.
            trackEntry.TrackTime = isSkip ? 0.6f * _percentSkipLoaded : 0.6f * _percentHintLoaded;
            
            HandleAdditionalChargeAnimation(isSkip, true);
        
            if (isSkip)
            {
                // The handler is attached to this new entry only, so each replay gets exactly one
                // completion handler.
                trackEntry.Complete += PlayLoadedSkipClipQueue;
            }
            else
            {
                trackEntry.Complete += PlayLoadedHintClipQueue;
            }
        }
    }
    
    private static void PlayPressedHintClipQueue(TrackEntry trackEntry)
    {
        HintController.Instance.StartCoroutine(HintTimer());
    }
    
    private static void PlayPressedSkipClipQueue(TrackEntry trackEntry)
    {
        _isSkipPressedAnimationPlaying = false;

        // A coroutine cannot start on an inactive object, so the skip timer starts only while the
        // Mg panel is active; the panel keeps a reference to it in RunningTimerCoroutine.
        if (InterfaceController.Instance.Panels.Mg.gameObject.activeSelf)
        {
            InterfaceController.Instance.Panels.Mg.RunningTimerCoroutine = InterfaceController.Instance.Panels.Mg.StartCoroutine(SkipTimer());
        }
    }
    
    private static void PlayLoadedHintClipQueue(TrackEntry trackEntry)
    {
        // Blocks speed changes, plays the open sound and then plays the charge-change clip at
        // normal speed; the end of that clip marks the meter full.
        _isAllowedToChangeHintSpeed = false;
        
        AudioSystem.Instance.PlayEffectSound(CommonSounds.hint_open);
        
        TrackEntry trackEntryChargeChange = _hintAnimation.AnimationState.SetAnimation(trackIndex: 0, animationName: CHARGE_CHANGE_ANIM_NAME, loop: false);
        trackEntryChargeChange.TimeScale = 1f;
        trackEntryChargeChange.TrackTime = 0f;
        
        HandleAdditionalChargeAnimation(false, false);
        
        trackEntryChargeChange.Complete += OnHintChargeChangeAnimationEnd;
    }
    
    private static void PlayLoadedSkipClipQueue(TrackEntry trackEntry)
    {
        _isAllowedToChangeSkipSpeed = false;
        
        AudioSystem.Instance.PlayEffectSound(CommonSounds.hint_open);
        
        TrackEntry trackEntryChargeChange = _skipAnimation.AnimationState.SetAnimation(trackIndex: 0, animationName: CHARGE_CHANGE_ANIM_NAME, loop: false);
        trackEntryChargeChange.TimeScale = 1f;
        trackEntryChargeChange.TrackTime = 0f;
        
        HandleAdditionalChargeAnimation(true, false);
        
        trackEntryChargeChange.Complete += OnSkipChargeChangeAnimationEnd;
    }
    
    private static void OnHintChargeChangeAnimationEnd(TrackEntry trackEntry)
    {
        // Reopens speed changes, sets and saves 100, hides the charging window, and lets
        // PlayLoadingClip switch to the static loop.
        _isAllowedToChangeHintSpeed = true;
        _percentHintLoaded = 100f;
        SaveTimer(HINT_SAVE_KEY, 100f);
        InterfaceController.Instance.SkipHintChargingWindow.Hide();
        PlayLoadingClip(isSkip: false);
    }
    
    private static void OnSkipChargeChangeAnimationEnd(TrackEntry trackEntry)
    {
        _isAllowedToChangeSkipSpeed = true;
        _percentSkipLoaded = 100f;
        SaveTimer(SKIP_SAVE_KEY, 100f);
        InterfaceController.Instance.SkipHintChargingWindow.Hide();
        InterfaceController.Instance.Panels.Mg.RunningTimerCoroutine = null;
        PlayLoadingClip(isSkip: true);
    }

    /// <summary>
    /// Runs on init and on every gamemode settings change. It recomputes both speeds and, when both
    /// controllers exist, replays each meter's clip from its current percent unless that meter's
    /// charge-change clip is playing.
    /// </summary>
    private static void SetSpeed()
    {
        SetHintSpeed();
        SetSkipSpeed();

        if (InterfaceController.Instance && HintController.Instance)
        {
            if (_isAllowedToChangeSkipSpeed)
            {
                PlayLoadingClip(isSkip: true);
            }
            if (_isAllowedToChangeHintSpeed)
            {
                PlayLoadingClip(isSkip: false);
            }
        }
    }

    /// <summary>
    /// Shows or hides one meter's extra charging objects; only the charging branch of
    /// PlayLoadingClip passes true, and a null array leaves that meter untouched.
    /// </summary>
    public static void HandleAdditionalChargeAnimation(bool isForSkip, bool state = false)
    {
        if (isForSkip && _additionalChargingSkipAnimations != null)
        {
            foreach (GameObject obj in _additionalChargingSkipAnimations)
            {
                obj.SetActive(state);
            }

            return;
        }
        
        if (!isForSkip && _additionalChargingHintAnimations != null)
        {
            foreach (GameObject obj in _additionalChargingHintAnimations)
            {
                obj.SetActive(state);
            }
        }
    }
    
    #endregion
}
