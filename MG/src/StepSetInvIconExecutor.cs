/*
 * Shows or hides one icon layer of a complex inventory item and saves that state, with String1
 * naming the item, String2 the icon and Bool the visibility. The item is looked up in the live
 * inventory list by object name.
 */
using UnityEngine;

public class StepSetInvIconExecutor : IStepExecutor
{
    public void Execute(ActionStep toSet)
    {
        if (string.IsNullOrEmpty(toSet.String1) || string.IsNullOrEmpty(toSet.String2))
        {
            Debug.LogWarning("StepSetInvIconExecutor: provide inventory item name and sprite name");
            return;
        }

        // Only the first item whose name matches is changed, because the loop breaks after
        // handling it.
        foreach (GameObject item in Inventory.Instance.InventoryList)
        {
            if (item.name == toSet.String1)
            {
                GameObject body = item.transform.GetChild(0).gameObject;
                // The index in the controller's Icons list is used as the child index under the
                // body, so the third icon toggles the body's third child.
                int index = item.GetComponent<ComplexIconController>().Icons.FindIndex(a => a.name == toSet.String2);
                if (index == -1)
                {
                    Debug.LogWarning("StepSetInvIconExecutor: go check inventory ScriptableObject and add this icon to the isons list if needed. ");
                    break;
                }

                body.transform.GetChild(index).gameObject.SetActive(toSet.Bool);

                // Saved by item name and icon index, so the same layer can be restored later.
                Inventory.Instance.SaveComplexItemState(item.name, index, toSet.Bool);
                break;
            }
        }

        // The step completes even when no item or icon matched.
        toSet.IsDone = true;
    }

    public void Load(ActionStep toExecute)
    {
        Debug.LogWarning("Tried to load unsupported step action! " + GetType());
    }
}
