/*
 * Turns a complex inventory item into a gate or back. The change is applied to its icon controller
 * and saved under the item name plus "_gate". Making a gate needs a value in String1; removing a
 * gate does not.
 */
using UnityEngine;

public class StepComplexInvIntoGateExecutor : IStepExecutor
{
    public void Execute(ActionStep toTransform)
    {
        if (!string.IsNullOrEmpty(toTransform.String2) && (!string.IsNullOrEmpty(toTransform.String1) || toTransform.Bool == false))
        {
            GameObject invObj = Inventory.Instance.FindObjectInInventory(toTransform.String2);
            ComplexIconController complex;
            if (invObj != null && invObj.TryGetComponent(out complex))
            {
                complex.TransformIntoGate(toTransform.Bool, toTransform.String1);
            }
            if (toTransform.Bool == true) //объект становится гейтом 
            {
                SaverAdapter.SetString(toTransform.String2 + "_gate", toTransform.String1);
                SaverAdapter.Save();
            }
            else if (SaverAdapter.HasKey(toTransform.String2 + "_gate")) //объект перестаёт быть гейтом
            {
                SaverAdapter.DeleteKey(toTransform.String2 + "_gate");
                SaverAdapter.Save();
            }
        }
        else
        {
            Debug.LogWarning("StepTransformComplexInvIntoGateExecutor: inv object and scene name");
        }
        // The step is marked done even when the check fails. The saved key is written or removed
        // whether or not the item's icon was found.
        toTransform.IsDone = true;
    }
    public void Load(ActionStep toExecute)
    {
        Debug.LogWarning("Tried to load unsupported step action! " + GetType());
    }
}
