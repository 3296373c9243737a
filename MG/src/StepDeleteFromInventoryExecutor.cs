/*
 * Removes the step's inventory data object from the inventory and marks the step done. Without one
 * it only warns and leaves the step unfinished. Loading this step is not supported.
 */
using UnityEngine;

public class StepDeleteFromInventoryExecutor : IStepExecutor
{
    public void Execute(ActionStep toDelete)
    {
        if (toDelete.InvObj != null)
        {
            Inventory.Instance.DeleteItemFromInventory(toDelete.InvObj);
            toDelete.IsDone = true;
        }
        else
        {
            Debug.LogWarning("StepDeleteFromInventoryExecutor: provide an object (scriptable object) to delete from inventory");
        }
    }

    public void Load(ActionStep toExecute)
    {
        Debug.LogWarning("Tried to load unsupported step action! " + GetType());
    }
}
