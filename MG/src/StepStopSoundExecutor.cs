/*
 * Stops music, effect, environment or voice sounds according to String1. When Bool is set, the
 * whole category is stopped. Otherwise one sound is stopped: a CommonSounds clip parsed from
 * String2 if Bool1 is set, or the step's own Sound if not. The step completes even when String1
 * names no known category.
 */
using UnityEngine;

public class StepStopSoundExecutor : IStepExecutor
{
    public void Execute(ActionStep toPlay)
    {
        AudioSystem audioSystem = StaticInstance<AudioSystem>.Instance;
        // The TryParse result is ignored; on failure, sound holds the enum's default value and
        // FindClip is still called with it.
        System.Enum.TryParse(toPlay.String2, out CommonSounds sound);
        var clip = audioSystem.FindClip(sound);
        // For example, Bool1 true with String2 naming a CommonSounds member stops that clip, while
        // Bool1 false uses the Sound set on the step.
        var state = toPlay.Bool1 ? clip : toPlay.Sound;
        // Category names are matched exactly, so any other spelling falls to the warning.
        switch (toPlay.String1)
        {
            case "Music":
                if (toPlay.Bool)
                {
                    audioSystem.StopAllMusic();
                }
                else
                {
                    audioSystem.StopMusic(state);
                }
                break;

            case "Effects":
                if (toPlay.Bool)
                {
                    audioSystem.StopAllEffects();
                }
                else
                {
                    audioSystem.StopEffect(state);
                }
                break;

            case "Environment":
                if (toPlay.Bool)
                {
                    audioSystem.StopAllEnvironments();
                }
                else
                {
                    audioSystem.StopEnvironment(state);
                }
                break;

            case "Voice":
                if (toPlay.Bool)
                {
                    audioSystem.StopAllVoices(false);
                }
                else
                {
                    audioSystem.StopVoice(state);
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
        Log.Warning(Log.LogType.Developer, "Tried to load unsupported step action!");
    }
}
