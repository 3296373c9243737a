/*
 * Plays one configured clip through the AudioSystem, either once on Start or on every enable
 * depending on _onEnable. The clip comes from the common sound pack by key or from a directly
 * assigned clip, and it is routed to the chosen channel.
 */
using UnityEngine;

public class ForcePlayAudio : MonoBehaviour
{
    [SerializeField] private SelectedAudioSource _selectedSource;
    [SerializeField] private bool _isLooping;
    [SerializeField] private bool _onEnable;
    
    [SerializeField] private bool _isCommon;
    [SerializeField] private AudioClip _setAudio;
    [SerializeField] private CommonSounds _setCommonSound;

    private void Start()
    {
        // With _onEnable set, OnEnable does the playing, so Start skips it to avoid a second play
        // on the first enable.
        if (_onEnable)
        {
            return;
        }

        PlaySound();
    }

    private void OnEnable()
    {
        if (!_onEnable)
        {
            return;
        }

        PlaySound();
    }

    private void PlaySound()
    {
        var audioSystem = StaticInstance<AudioSystem>.Instance;
        var clip = _isCommon ? audioSystem.FindClip(_setCommonSound) : _setAudio;

        if (clip == null) 
        {
            Log.Warning(Log.LogType.All, $"{gameObject.name} has no selected audio for {_selectedSource}", this);
            return;
        }

        switch (_selectedSource)
        {
            case SelectedAudioSource.Effects:
                audioSystem.PlayEffectSound(clip, _isLooping);
                break;
            case SelectedAudioSource.Environment:
                audioSystem.PlayEnvironmentSound(clip, _isLooping, pitch: 1);
                break;
            case SelectedAudioSource.Music:
                // Looping here makes the clip repeat on its own and empties the music playlist.
                audioSystem.PlayMusic(clip, _isLooping);
                break;
            case SelectedAudioSource.Voice:
                // Voice lines ignore _isLooping and duck the music while they play.
                audioSystem.PlayVoice(clip);
                break;
            default:
                Debug.LogError("Invalid Audio Source Selected!");
                break;
        }
    }
}
