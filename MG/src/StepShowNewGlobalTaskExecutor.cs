/*
 * Shows a new global task from the localization ID in String1. When Bool is set, the step stays
 * pending until the task panel raises OnTaskHidden; otherwise it completes right after the
 * request. An empty ID logs and completes the step at once.
 */
using UnityEngine;

public class StepShowNewGlobalTaskExecutor : IStepExecutor
{
    /// <summary>
    /// Holds the step waiting for the task panel to hide; it is read by CompeteTask.
    /// </summary>
    private ActionStep _step;

    public void Execute(ActionStep toShow)
    {
        if (string.IsNullOrEmpty(toShow.String1))
        {
            Debug.LogWarning("<color=red>StepShowNewGlobalTaskExecutor:</color> provide an localization ID to show");
            toShow.IsDone = true;
            return;
        }
        
        if (toShow.Bool)
        {
            _step = toShow;
            // Subscribes before the show request, so a hide raised during the request still
            // completes the step.
            InterfaceController.Instance.GameTask.OnTaskHidden += CompeteTask;
            InterfaceController.Instance.ShowNewTaskRequest(toShow.String1);
        }
        else
        {
            InterfaceController.Instance.ShowNewTaskRequest(toShow.String1);
            toShow.IsDone = true;
        }
    }

    public void Load(ActionStep toExecute)
    {
        Debug.LogWarning("Tried to load unsupported step action! " + GetType());
    }

    /// <summary>
    /// Unsubscribes so the handler runs only once, then completes the stored step.
    /// </summary>
    private void CompeteTask()
    {
        InterfaceController.Instance.GameTask.OnTaskHidden -= CompeteTask;
        _step.IsDone = true;
    }
}
