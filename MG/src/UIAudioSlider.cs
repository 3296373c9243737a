/*
 * Adds sounds to a Slider: one on each value change, plus optional press and release sounds wired
 * through an EventTrigger that SetEventTrigger creates, rebuilds or removes. Value-change sounds
 * are skipped while the chosen output is already playing, so dragging does not stack copies. Each
 * sound can go to the real-time source, a custom AudioSource or the AudioSystem effect pool.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent(typeof(Slider))]
public class UIAudioSlider : UIAudioTool
{
    [Header("Audio Tool Settings")]
    [SerializeField] private bool _enableSliderValueChangeSound;

    [SerializeField] private bool _enableSliderClickSound;
    [SerializeField] private bool _enableSliderReleaseSound;

    [SerializeField] private AudioClip _valueChangeSound;
    [SerializeField] private AudioClip _sliderClickSound;
    [SerializeField] private AudioClip _sliderReleaseSound;

    private Slider _setSlider;

    private EventTrigger _setEventTrigger;
    private EventTrigger.Entry _onPointerDown;
    private EventTrigger.Entry _onPointerUp;

    private void SetEventTrigger()
    {
        _setEventTrigger = GetComponent<EventTrigger>();

        // With neither pointer sound enabled, any existing EventTrigger is destroyed immediately,
        // along with any other entries on it.
        if (!_enableSliderClickSound && !_enableSliderReleaseSound)
        {
            if (_setEventTrigger == null) return;

            DestroyImmediate(_setEventTrigger);
            _setEventTrigger = null;
            return;
        }

        if (_setEventTrigger == null)
        {
            _setEventTrigger = gameObject.AddComponent<EventTrigger>();
        }

        // Existing entries are cleared so that repeated setup adds at most one press and one
        // release handler.
        _setEventTrigger.triggers.Clear();

        if (_enableSliderClickSound)
        {
            _onPointerDown = new EventTrigger.Entry();
            _onPointerDown.eventID = EventTriggerType.PointerDown;
            _onPointerDown.callback.AddListener((eventData) => { PlayPointerClip(true); });
            _setEventTrigger.triggers.Add(_onPointerDown);
        }

        if (_enableSliderReleaseSound)
        {
            _onPointerUp = new EventTrigger.Entry();
            _onPointerUp.eventID = EventTriggerType.PointerUp;
            _onPointerUp.callback.AddListener((eventData) => { PlayPointerClip(false); });
            _setEventTrigger.triggers.Add(_onPointerUp);
        }
    }

    protected override void SetListeners()
    {
        if (!TryGetComponent(out _setSlider))
        {
            Debug.LogWarning(gameObject.name + " has no Toggle component. Audio Will not play");
            return;
        }

        _setSlider = GetComponent<Slider>();
        // Each value change, including every step of a drag, tries to play the value-change sound.
        _setSlider.onValueChanged.AddListener((value) => { PlayClip(true); });
        SetEventTrigger();
    }

    private void PlayPointerClip(bool onDown)
    {
        // True selects the press clip and false the release clip; the route is checked in the
        // order real-time, custom source, effect pool.
        var playedClip = onDown ? _sliderClickSound : _sliderReleaseSound;

        if (_enablePlayRealTime)
        {
            _audioSystem.PlayRealTime(playedClip);
            return;
        }

        if (_enableAudioSourceOverride)
        {
            PlayPointerOnCustomAudioSource(playedClip);
            return;
        }

        PlayPointerOnDefaultAudioSystem(playedClip);
    }

    private void PlayPointerOnCustomAudioSource(AudioClip clip)
    {
        // Unlike the value-change path there is no busy check, so each press or release restarts
        // the custom source.
        _audioSourceOverride.clip = clip;
        _audioSourceOverride.volume = _audioSystem.AudioEffectsVolume;
        _audioSourceOverride.ignoreListenerPause = _ignorePause;
        _audioSourceOverride.Play();
    }

    private void PlayPointerOnDefaultAudioSystem(AudioClip clip)
    {
        _audioSystem.PlayEffectSound(clip);
    }

    //Plays a sound when slider gets changed;
    protected override void PlayClip(bool value)
    {

        // The value-change sound stays off unless enabled, though pointer sounds can still play.
        if (!_enableSliderValueChangeSound)
        {
            return;
        }

        //Only plays realTime sound when other sound is stopped. 
        //RealTime sound is not used through PlayOnCustomAudioSource or through PlayOnDefaultAudioSystem
        if (_enablePlayRealTime && !_audioSystem.RealTimeSource.isPlaying)
        {
            _audioSystem.PlayRealTime(_valueChangeSound);
            return;
        }

        // Reached when real-time is off, or when it is on but the real-time source is busy, so the
        // base routing then decides.
        base.PlayClip(value);
    }

    //doesn't allow the same overlaping sounds;
    protected override void PlayOnCustomAudioSource(bool value)
    {
        // A new value-change sound waits until the custom source is silent; changes made in the
        // meantime make no sound.
        if (_audioSourceOverride.isPlaying)
        {
            return;
        }

        _audioSourceOverride.clip = _valueChangeSound;
        _audioSourceOverride.volume = _audioSystem.AudioEffectsVolume;
        _audioSourceOverride.ignoreListenerPause = _ignorePause;
        _audioSourceOverride.Play();
    }

    //doesn't allow the same overlaping sounds;
    protected override void PlayOnDefaultAudioSystem(bool value)
    {
        // Any playing effect source blocks the sound, including effects started by other objects.
        foreach (var source in _audioSystem.EffectSources)
        {
            if (source.isPlaying)
            {
                return;
            }
        }

        _audioSystem.PlayEffectSound(_valueChangeSound);
    }

    private void OnDestroy()
    {
        if (_setSlider != null)
        {
            _setSlider.onValueChanged.RemoveAllListeners();
        }

        // Pointer entries exist only if their sound was enabled, hence the null checks.
        _onPointerDown?.callback.RemoveAllListeners();
        _onPointerUp?.callback.RemoveAllListeners();

        if (_setEventTrigger != null)
        {
            // Clearing the triggers removes the entries built in SetEventTrigger from the
            // EventTrigger.
            _setEventTrigger.triggers.Clear();
        }
    }
}
