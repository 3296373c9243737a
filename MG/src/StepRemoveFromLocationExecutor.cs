/*
 * Deactivates the step's object and marks the step done. Load repeats the deactivation, so a
 * loaded step hides the object again. A null object only logs, and the step stays pending.
 */
using UnityEngine;

public class StepRemoveFromLocationExecutor : IStepExecutor
{
    public void Execute(ActionStep toRemove)
    {
        if (toRemove.Obj != null)
        {
            toRemove.Obj.SetActive(false);
            toRemove.IsDone = true;
        }
        else
        {
            Log.Warning(Log.LogType.TechDesign, "Provide an object to remove from location");
        }
    }

    public void Load(ActionStep toExecute)
    {
        Execute(toExecute);
    }
}
