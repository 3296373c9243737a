/*
 * Shows a bbt for the localization key in String1. When texts are switched off in the game
 * settings, the step completes at once without showing anything. When Bool is set, the executor
 * takes the lock and waits for the bbt controller's OnClickAfterShow before completing. Otherwise
 * the step completes right after the request.
 */
using Cutscenes;
using UnityEngine;

public class StepShowBbtExecutor : IStepExecutor
{
    /// <summary>
    /// Set only on the waiting path and read by OnClickAfterShow to complete the right step.
    /// </summary>
    private ActionStep step;

    public void Execute(ActionStep toShowBbt)
    {
        if (Settings.Instance.BoolGamemodeOptions[BOOLOPTIONS.TEXTS] == false)
        {
            toShowBbt.IsDone = true;
            return;
        }

        if (!string.IsNullOrEmpty(toShowBbt.String1))
        {
            if (toShowBbt.Bool)
            {
                LockController.Instance.Lock(this);
                step = toShowBbt;
                InterfaceController.Instance.ShowBbtRequest(toShowBbt.String1, null);
                InterfaceController.Instance.BbtController.OnClickAfterShow += OnClickAfterShow;
            }
            else
            {
                InterfaceController.Instance.ShowBbtRequest(toShowBbt.String1, null);
                toShowBbt.IsDone = true;
            }
        }
        else
        {
            // An empty key completes the step anyway, so the sequence continues.
            Debug.LogWarning("<color=red>StepShowBbtExecutor:</color> provide a bbt localization key.");
            toShowBbt.IsDone = true;
        }
    }

    /// <summary>
    /// Unsubscribes first so each wait is answered once, then releases the lock and completes the
    /// stored step.
    /// </summary>
    private void OnClickAfterShow()
    {
        InterfaceController.Instance.BbtController.OnClickAfterShow -= OnClickAfterShow;
        LockController.Instance.UnLock(this);
        step.IsDone = true;
    }

    public void Load(ActionStep toExecute)
    {
        Debug.LogWarning("Tried to load unsupported step action! " + GetType());
    }
}
