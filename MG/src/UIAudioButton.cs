/*
 * Plays a clip each time the attached Button is clicked. It sends the clip to the real-time source
 * when that is enabled and otherwise hands over to the base UIAudioTool PlayClip, with overrides
 * here for a custom source and the effect pool.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class UIAudioButton : UIAudioTool
{
    [Header("Audio Tool Settings")]
    [SerializeField] protected AudioClip _selectedClip;

    private Button _selectedButton;

    protected override void SetListeners()
    {
        // TryGetComponent already fills _selectedButton; without a Button no listener is added.
        if (!TryGetComponent(out _selectedButton))
        {
            Debug.LogWarning(gameObject.name + " has no Button component. Audio Will not play");
            return;
        }

        _selectedButton = GetComponent<Button>();
        _selectedButton.onClick.AddListener(()=>PlayClip(true));
    }

    protected override void PlayClip(bool value)
    {
        if (_enablePlayRealTime)
        {
            _audioSystem.PlayRealTime(_selectedClip);
            return;
        }
        base.PlayClip(value);
    }

    protected override void PlayOnCustomAudioSource(bool value)
    {
        _audioSourceOverride.clip = _selectedClip;
        _audioSourceOverride.volume = _audioSystem.AudioEffectsVolume;
        // The custom source uses the effects volume setting and pauses with the listener unless
        // _ignorePause is set.
        _audioSourceOverride.ignoreListenerPause = _ignorePause;
        _audioSourceOverride.Play();
    }

    protected override void PlayOnDefaultAudioSystem(bool value)
    {
        _audioSystem.PlayEffectSound(_selectedClip);
    }

    private void OnDestroy()
    {
        if (_selectedButton != null)
        {
            // RemoveAllListeners clears every runtime listener on onClick, not only the one added
            // here.
            _selectedButton.onClick.RemoveAllListeners();
        }
    }
}
