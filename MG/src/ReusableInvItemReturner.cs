/*
 * Puts a reusable item back into the inventory while its saved use counter is above zero, by
 * building add-to-inventory action steps and running them. Null items, complex items and items the
 * save already lists as held are refused with a warning. A multi item gets one step per icon, each
 * carrying that icon's index, and any other item gets a single step.
 */
using System.Collections.Generic;
using UnityEngine;

public class ReusableInvItemReturner : MonoBehaviour
{
    public string info = "Checks number of uses left and returns inv item to inventory";

    public void CheckNumberOfUsesAndReturnToInventory(InventoryObjectData inv)
    {
        // The checks run left to right, so inv.name is read only after the null test has passed.
        if (inv == null || inv is DefaultComplexInventoryObjectData || Inventory.Instance.IsItemInInventorySave(inv.name))
        {
            Debug.LogWarning("ReusableInvItemReturner: item is either null, or a complex inv, or already in inventory!", gameObject);
            return;
        }

        const string DefaultKeySuffix = "_usecounter";
        // The counter key is the item name plus the suffix, so an item named "Key" reads
        // "Key_usecounter".
        var useCounterKey = inv.name + DefaultKeySuffix;
        // HasKey is tested first; a missing key or a counter of 0 or less builds no steps and
        // returns nothing.
        if (SaverAdapter.HasKey(useCounterKey) && SaverAdapter.GetInt(useCounterKey) > 0)
        {
            var list = new List<ActionStep>();
            if (inv is DefaultMultiInventoryObjectData multiInv)
            {
                // For example, a multi item with 3 icons yields 3 steps with Int values 0, 1 and
                // 2.
                for (var i = 0; i < multiInv.Icons.Count; i++)
                {
                    list.Add(new ActionStep
                    {
                        Steptype = STEPTYPE.ADDMULTITOINVENTORY,
                        Obj = gameObject,
                        InvObj = inv,
                        Int = i
                    });
                }
            }
            else
            {
                list.Add(new ActionStep
                {
                    Steptype = STEPTYPE.ADDTOINVENTORY,
                    Obj = gameObject,
                    InvObj = inv
                });
            }

            Executor.Execute(list);
        }
    }
}
