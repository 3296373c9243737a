/*
 * Cutscene task that plays one clip on a channel chosen by the _soundType string and reports
 * completion at once; Load does nothing. Skip stops the same clip on the same channel. The
 * _executed flag records that Execute got past the missing-clip check, and Skip acts only when
 * that flag is set.
 */
using System;
using UnityEngine;

// ReSharper disable once CheckNamespace
namespace Cutscenes
{
    [Serializable]
    public class CutsceneTaskPlaySound : ACutsceneTask
    {
        [SerializeField]
        private AudioClip _sound;

        /// <summary>
        /// Matched case-sensitively against "Music", "Effects", "Environment" or "Voice". Any other
        /// value only logs a warning.
        /// </summary>
        [SerializeField]
        private string _soundType;

        private bool _executed;

        /// <summary>
        /// onComplete is invoked right after playback starts, not when the clip ends. It is also
        /// invoked when no clip is set.
        /// </summary>
        public override void Execute(Action onComplete)
        {
            AudioSystem audioSystem = StaticInstance<AudioSystem>.Instance;

            if (_sound == null)
            {
                Debug.LogWarning("CutsceneTaskPlaySound: provide a sound to play");
                onComplete?.Invoke();
                return;
            }

            // Set before the switch, so it is true even when _soundType matches no channel.
            _executed = true;

            switch (_soundType)
            {
                case "Music":
                    audioSystem.PlayMusic(_sound, false);
                    break;
                case "Effects":
                    audioSystem.PlayEffectSound(_sound, false);
                    break;
                case "Environment":
                    audioSystem.PlayEnvironmentSound(_sound, false);
                    break;
                case "Voice":
                    // Voice is the only channel played with true as the second argument, as
                    // CutsceneController also does for stage voices.
                    audioSystem.PlayVoice(_sound, true);
                    break;
                default:
                    Debug.LogWarning("CutsceneTaskPlaySound: no enum specified");
                    break;
            }

            onComplete?.Invoke();
        }

        public override void Load()
        {
            
        }

        public override void Skip()
        {
            // Without a clip, or before Execute has run, nothing was played, so there is nothing to stop.
            if (_sound == null || !_executed)
            {
                return;
            }
            
            AudioSystem audioSystem = StaticInstance<AudioSystem>.Instance;

            switch (_soundType)
            {
                case "Music":
                    // Music is the only channel that gets a second call after stopping: PlayMusic
                    // with a null clip.
                    audioSystem.StopMusic(_sound);
                    audioSystem.PlayMusic(null, false);
                    break;
                case "Effects":
                    audioSystem.StopEffect(_sound);
                    break;
                case "Environment":
                    audioSystem.StopEnvironment(_sound);
                    break;
                case "Voice":
                    audioSystem.StopVoice(_sound);
                    break;
                default:
                    Debug.LogWarning("CutsceneTaskPlaySound: no enum specified");
                    break;
            }
        }
    }
}
