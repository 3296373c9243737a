/*
 * Invokes the UnityEvent stored on the step and completes it. Without an event it logs and the
 * step stays pending. Load only logs.
 */
using UnityEngine;

public class StepUnityEventExecutor : IStepExecutor
{
    public void Execute(ActionStep toExec)
    {
        if (toExec.Event == null)
        {
            Debug.LogWarning("StepUnityEventExecutor: provide a Unity Event to invoke");
        }
        else
        {
            toExec.Event.Invoke();
            toExec.IsDone = true;
        }
    }


    public void Load(ActionStep toExecute)
    {
        Debug.LogWarning("Tried to load unsupported step action! " + GetType());
    }
}
