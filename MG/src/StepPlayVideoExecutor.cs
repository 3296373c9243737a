/*
 * Asks the interface to play the video named by String1, passing Bool through, and marks the step
 * done only from the completion callback. Loading is not supported and only logs.
 */
using UnityEngine;

public class StepPlayVideoExecutor : IStepExecutor
{
    public void Execute(ActionStep toExecute)
    {
        InterfaceController.Instance.PlayVideoRequest(toExecute.String1, OnComplete, toExecute.Bool);

        void OnComplete()
        {
            toExecute.IsDone = true;
        }
    }

    public void Load(ActionStep toExecute)
    {
        Debug.LogWarning("Tried to load unsupported step action! " + GetType());
    }
}
