/*
 * Stops either every effect sound or every environment sound, depending on whether String1 is
 * "Effects" or "Environment". Any other value only logs a warning, and the step completes in every
 * case.
 */
using UnityEngine;

public class StepStopAllSoundsExecutor : IStepExecutor
{
    public void Execute(ActionStep toPlay)
    {
        var audioSystem = StaticInstance<AudioSystem>.Instance;
        // Matching is exact and case-sensitive, so "effects" falls to the default branch.
        switch (toPlay.String1)
        {
            case "Effects":
                audioSystem.StopAllEffects();
                break;

            case "Environment":
                audioSystem.StopAllEnvironments();
                break;

            default:
                Debug.LogWarning("StepPlaySoundExecutor: no enum specified");
                break;
        }

        toPlay.IsDone = true;
    }

    public void Load(ActionStep toExecute)
    {
        Debug.LogWarning("Tried to load unsupported step action! " + GetType());
    }
}
