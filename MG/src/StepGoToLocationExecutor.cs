/*
 * Records a scene as the player's current one, asks the interface to go there, and marks the step
 * done. An empty name only warns and leaves the step unfinished.
 */
using UnityEngine;

public class StepGoToLocationExecutor : IStepExecutor
{
    public void Execute(ActionStep toGoTo)
    {
        if (toGoTo.String1 != "")
        {
            PlayerInfo.Instance.SetCurrentScene(toGoTo.String1);
            InterfaceController.Instance.GoToSceneRequest(toGoTo.String1);
            toGoTo.IsDone = true;
        }
        else
        {
            Debug.LogWarning("StepGoToLocationExecutor: provide location name to go to");
        }
    }

    public void Load(ActionStep toExecute)
    {
        Debug.LogWarning("Tried to load unsupported step action! " + GetType());
    }
}
