/*
 * Changes a map location's blocked status by name, both when the step runs and when it is loaded.
 */
using UnityEngine;

public class StepBlockLocationExecutor : IStepExecutor
{
    public virtual void Execute(ActionStep toBlock)
    {
        if (toBlock.String1 != "")
        {
            // Bool is inverted before it is passed on.
            StaticInstance<Map.MapManager>.Instance.ChangeLocationBlockedStatus(toBlock.String1, toBlock.Bool == false);
            toBlock.IsDone = true;
        }
        else
        {
            Debug.LogWarning("StepBlockLocationExecutor: provide location name to block");
        }
    }

    public void Load(ActionStep toBlock)
    {
        // Unlike Execute, there is no empty-name check here.
        StaticInstance<Map.MapManager>.Instance.ChangeLocationBlockedStatus(toBlock.String1, toBlock.Bool == false);
        toBlock.IsDone = true;
    }
}
