/*
 * Activates the step's object and marks the step done. Load runs the same activation, so a loaded
 * step shows the object again. A null object only logs, and the step stays pending.
 */
using UnityEngine;

public class StepPutOnLocationExecutor : IStepExecutor
{
    public void Execute(ActionStep toPut)
    {
        if (toPut.Obj != null)
        {
            toPut.Obj.SetActive(true);
            toPut.IsDone = true;
        }
        else
        {
            Log.Warning(Log.LogType.TechDesign, "Provide an object to put on location");
        }
    }

    public void Load(ActionStep toExecute)
    {
        Execute(toExecute);
    }
}
