/*
 * Plays a clip on the channel named by String1: Music, Effects, Environment or Voice. The clip is
 * a common sound parsed from String2 when Bool1 is set, or the step's own Sound otherwise. A
 * missing clip and an unknown channel both still mark the step done.
 */
using System;
using UnityEngine;

/// <summary>
/// Класс проигрывает звук из аудиоклипа с заданного AudioSource
/// </summary>
public class StepPlaySoundExecutor : IStepExecutor
{
    public void Execute(ActionStep toPlay)
    {
        AudioSystem audioSystem = StaticInstance<AudioSystem>.Instance;
        // The common sound is parsed and looked up even when Bool1 is false. A failed parse gives
        // the enum's default value.
        Enum.TryParse(toPlay.String2, out CommonSounds commonSound);
        AudioClip commonSoundClip = audioSystem.FindClip(commonSound);
        AudioClip soundToPlay = toPlay.Bool1 ? commonSoundClip : toPlay.Sound;

        if (soundToPlay == null)
        {
            Debug.LogWarning("StepPlaySoundExecutor: provide a sound to play");
            toPlay.IsDone = true;
            return;
        }

        switch (toPlay.String1)
        {
            case "Music":
                audioSystem.PlayMusic(soundToPlay, toPlay.Bool);
                break;
            case "Effects":
                audioSystem.PlayEffectSound(soundToPlay, toPlay.Bool);
                break;
            case "Environment":
                audioSystem.PlayEnvironmentSound(soundToPlay, toPlay.Bool);
                break;
            case "Voice":
                // Voice ignores Bool and always passes true. When String2 is set, it is also
                // passed to ShowBbtRequest.
                audioSystem.PlayVoice(soundToPlay, true);
                if (!string.IsNullOrEmpty(toPlay.String2))
                {
                    InterfaceController.Instance.ShowBbtRequest(toPlay.String2, null, true);
                }
                break;
            default:
                Debug.LogWarning("StepPlaySoundExecutor: no enum specified");
                break;
        }
        toPlay.IsDone = true;
    }

    public void Load(ActionStep toExecute)
    {
        Log.Warning(Log.LogType.Developer, $"Tried to load unsupported step action!");
    }
}
