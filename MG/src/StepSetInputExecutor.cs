/*
 * Turns input on or off for the step's object according to Bool, and Load reapplies the same
 * setting. Without an object it logs a warning and leaves the step pending.
 */
using UnityEngine;

public class StepSetInputExecutor : IStepExecutor
{
    public void Execute(ActionStep toSet)
    {
        if (toSet.Obj != null)
        {
            SetInputStepMethods.SetInput(toSet.Obj, toSet.Bool);
            toSet.IsDone = true;
        }
        else
        {
            Debug.LogWarning("StepSetInputExecutor: provide an object and set true or false");
        }
    }

    public void Load(ActionStep toExecute)
    {
        Execute(toExecute);
    }
}
