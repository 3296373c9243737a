/*
 * Starts the dialogue named by String1 and completes the step at once, without waiting for the
 * dialogue to end. An empty name only logs, and the step stays pending. Loading is not supported.
 */
using UnityEngine;

public class StepStartDialogueExecutor : IStepExecutor
{
    public void Execute(ActionStep toStart)
    {
        if (!string.IsNullOrEmpty(toStart.String1))
        {
            DialogueSystem.DialogueManagerWrapper.Instance.StartDialogue(toStart.String1, false);
            toStart.IsDone = true;
        }
        else
        {
            Debug.LogWarning("StepStartDialogueExecutor: provide a dialogue name");
        }
    }

    public void Load(ActionStep toExecute)
    {
        Debug.LogWarning("Tried to load unsupported step action! " + GetType());
    }
}
