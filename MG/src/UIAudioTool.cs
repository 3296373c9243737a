using UnityEngine;
using UnityEngine.Experimental.Rendering;

/// <summary>
/// Base class for managing UI elements and their audio.
/// </summary>
public abstract class UIAudioTool : MonoBehaviour
{
    /// <summary>
    /// Base for UI audio helpers: Awake caches the AudioSystem and then lets the subclass hook up
    /// its listeners.
    /// </summary>
    [Header("Audio Source Settings")]
    [SerializeField] protected bool _enablePlayRealTime;

    [SerializeField] protected bool _enableAudioSourceOverride;
    [SerializeField] protected AudioSource _audioSourceOverride;
    // When ignorePause, disables listeners based on time scale.
    // Uses listeners RealTime versions.
    [SerializeField] protected bool _ignorePause;

    protected AudioSystem _audioSystem;

    private void Awake()
    {
        // This must be fetched before SetListeners so subclass listeners can use _audioSystem.
        _audioSystem = StaticInstance<AudioSystem>.Instance;
        SetListeners();
    }

    /// <summary>
    /// Dinamically attaches functions to event listeners.
    /// </summary>
    protected abstract void SetListeners();

    /// <summary>
    /// When the override is enabled, the clip goes to the subclass's custom source; otherwise it
    /// goes to the shared AudioSystem.
    /// </summary>
    protected virtual void PlayClip(bool value)
    {
        if (_enableAudioSourceOverride)
        {
            PlayOnCustomAudioSource(value);
        }
        else
        {
            PlayOnDefaultAudioSystem(value);
        }
    }

    protected abstract void PlayOnCustomAudioSource(bool value);

    protected abstract void PlayOnDefaultAudioSystem(bool value);
}
