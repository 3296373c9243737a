/*
 * Changes a named piece of a character's info by the step's number and marks the step done. If
 * either name is empty, it only warns and leaves the step unfinished.
 */
using UnityEngine;

public class StepChangeTraitsExecutor : IStepExecutor
{
    public void Execute(ActionStep toChange)
    {
        if (toChange.String1 != "" && toChange.String2 != "")
        {
            CharactersInfoController.Instance.ChangeCharacterInfo(toChange.String1, toChange.String2, toChange.Int);
            toChange.IsDone = true;
        }
        else
        {
            Debug.LogWarning("StepChangeTraitsExecutor: provide character name, info to change and a number");
        }
    }
    public void Load(ActionStep toExecute)
    {
        Debug.LogWarning("Tried to load unsupported step action! " + GetType());
    }
}
