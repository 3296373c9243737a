/*
 * Controls the global game speed. Pause freezes Time.timeScale and the audio listener while
 * remembering the chosen speed, and unpausing restores it. Speed changes go through TimeScale,
 * which applies at once unless paused, and every applied scale is announced on OnTimeScaleChanged.
 * The slow and fast modes step through a fixed ladder of scales.
 */
using System;
using DG.Tweening;
using UnityEngine;

public class TimeManager
{
    private const int defaultTimeScaleMode = 5;
    private static bool _isPause = false;
    private static float _timeScale = 1f;
    public static event Action<float> OnTimeScaleChanged;
    public static bool Pause
    {
        get => _isPause;
        set
        {
            _isPause = value;
            if (_isPause)
            {
                Time.timeScale = 0f;
                OnTimeScaleChanged?.Invoke(Time.timeScale);
                AudioListener.pause = true;
            }
            else
            {
                // Restores the last requested speed, including any change made while paused.
                Time.timeScale = _timeScale;
                OnTimeScaleChanged?.Invoke(Time.timeScale);
                AudioListener.pause = false;
            }
        }
    }
    public static float TimeScale
    { 
        get => _timeScale;
        set
        {
            _timeScale =  value;
            // Any direct speed change resets the ladder position to 1x; the step methods below
            // restore their own position afterwards.
            currentTimeScaleMode = defaultTimeScaleMode;
            if (!_isPause)
            {
                Time.timeScale = _timeScale;
                OnTimeScaleChanged?.Invoke(Time.timeScale);
            }
        }
    }
    
    private static int currentTimeScaleMode = defaultTimeScaleMode;
    
    /// <summary>
    /// Powers of two from 1/32 to 32; index 5 is 1x.
    /// </summary>
    private static readonly float[] timeScales = 
    {
        1f/32f,
        1f/16f,
        1f/8f,
        1f/4f,
        1f/2f,
        1f,
        2f,
        4f,
        8f,
        16f,
        32f
    };

    public static void ActivateSlowTimeMode()
    {
        if (currentTimeScaleMode >0)
        {
            currentTimeScaleMode--;
        }

        // The index is saved because the TimeScale setter resets it; e.g. from index 5, one call
        // moves to 4 and sets 0.5x, while at index 0 it stays at 1/32.
        var save = currentTimeScaleMode;
        TimeScale = timeScales[currentTimeScaleMode];
        currentTimeScaleMode = save;
    }

    public static void ActivateFastTimeMode()
    {
        if (currentTimeScaleMode < timeScales.Length - 1)
        {
            currentTimeScaleMode ++;
        }
        var save = currentTimeScaleMode;
        TimeScale = timeScales[currentTimeScaleMode];
        currentTimeScaleMode = save;
    }
}
