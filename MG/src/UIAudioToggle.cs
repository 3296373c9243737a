/*
 * Plays a sound whenever the attached Toggle changes value, optionally with a separate clip when
 * it turns off. Output goes to the real-time source when enabled, otherwise through the base
 * UIAudioTool routing to a custom source or the effect pool.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Toggle))]
public class UIAudioToggle : UIAudioTool
{
    [Header("Audio Tool Settings")] [SerializeField]
    protected AudioClip _selectedClip;

    [SerializeField] private bool _enableCustomDeselect;
    [SerializeField] private AudioClip _deselectClip;

    private Toggle _setToggle;

    protected override void SetListeners()
    {
        if (!TryGetComponent(out _setToggle))
        {
            Debug.LogWarning(gameObject.name + " has no Toggle component. Audio Will not play");
            return;
        }

        _setToggle = GetComponent<Toggle>();
        // The toggle's new value is passed straight to PlayClip, which uses it to pick the select
        // or deselect clip.
        _setToggle.onValueChanged.AddListener(PlayClip);
    }

    protected override void PlayClip(bool value)
    {
        if (_enablePlayRealTime)
        {
            // Without custom deselect the select clip always plays; with it, on gives
            // _selectedClip and off gives _deselectClip.
            var playedClip = _enableCustomDeselect ? value ? _selectedClip : _deselectClip : _selectedClip;
            _audioSystem.PlayRealTime(playedClip);
            return;
        }

        base.PlayClip(value);
    }

    protected override void PlayOnCustomAudioSource(bool value)
    {
        if (!_enableCustomDeselect)
        {
            _audioSourceOverride.clip = _selectedClip;
        }
        else
        {
            _audioSourceOverride.clip = value ? _selectedClip : _deselectClip;
        }


        _audioSourceOverride.volume = _audioSystem.AudioEffectsVolume;
        _audioSourceOverride.ignoreListenerPause = _ignorePause;
        _audioSourceOverride.Play();
    }

    protected override void PlayOnDefaultAudioSystem(bool value)
    {
        if (!_enableCustomDeselect)
        {
            _audioSystem.PlayEffectSound(_selectedClip);
        }
        else
        {
            _audioSystem.PlayEffectSound(value ? _selectedClip : _deselectClip);
        }
    }

    private void OnDestroy()
    {
        if (_setToggle != null)
        {
            // Clears every runtime listener on onValueChanged, not only PlayClip.
            _setToggle.onValueChanged.RemoveAllListeners();
        }
    }
}
