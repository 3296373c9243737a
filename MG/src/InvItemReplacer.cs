/*
 * Swaps one inventory item for another through the inventory singleton, using two items set in the
 * inspector, so a parameterless event can trigger it.
 */
using UnityEngine;

public class InvItemReplacer : MonoBehaviour
{
    [SerializeField]
    private InventoryObjectData _invObjectToReplace;

    [SerializeField]
    private InventoryObjectData _invObjectReplacer;

    public void ReplaceInvItem()
    {
        Inventory.Instance.ReplaceInvItem(_invObjectToReplace, _invObjectReplacer);
    }
}
