/*
 * Adds one piece of a multi-icon inventory item. After checking the icon index, it either creates
 * the inventory entry or, if the entry already exists, rejects a piece that is already there and
 * scrolls the inventory to the entry. It then counts the piece, saves it, shows its icon and
 * starts the inherited fly-to-inventory animation with that piece's icon.
 */
using UnityEngine;
public class StepAddMultiToInventoryExecutor : StepAddToInventoryExecutor
{
    public override void Execute(ActionStep toAdd)
    {
        // Int picks the piece and must be a valid index into the item's Icons list. Any failed
        // check only warns and leaves the step unfinished.
        if (toAdd.Obj != null && toAdd.InvObj != null && toAdd.Int > -1 && toAdd.Int < (toAdd.InvObj as DefaultMultiInventoryObjectData).Icons.Count)
        {
            TurnRaycastOff(toAdd.Obj);
            GameObject invObj = Inventory.Instance.FindObjectInInventory(toAdd.InvObj.name);
            if (!invObj)
            {
                invObj = Inventory.Instance.AddItemToInventory(toAdd.InvObj);
            }
            else
            {
                bool isIndexInInventory = Inventory.Instance.IsMultiInvIconIndexInInventory(toAdd.InvObj.name, toAdd.Int);
                if (isIndexInInventory)
                {
                    Debug.LogError("<color=red>StepAddMultiToInventoryExecutor:</color> check icon index, this part is already in inventory!");
                    return;
                }
                int indexOfItem = Inventory.Instance.InventoryList.IndexOf(invObj);
                // Positions LeftItemIndex through LeftItemIndex+5 need no scroll. For example,
                // with LeftItemIndex 4 and the item at 2, the offset is 2 and the window moves
                // left to start at 2.
                if (indexOfItem < Inventory.Instance.LeftItemIndex)
                {
                    int indexOffset = Inventory.Instance.LeftItemIndex - indexOfItem;
                    Inventory.Instance.LeftItemIndex -= indexOffset;
                    Inventory.Instance.Scrollperformer(1, indexOffset);
                }
                else if (indexOfItem > Inventory.Instance.LeftItemIndex + 5)
                {
                    // For example, with LeftItemIndex 0 and the item at 8, the offset is 3, so
                    // LeftItemIndex becomes 3 and the item lands at the window's last position.
                    int indexOffset = indexOfItem - (Inventory.Instance.LeftItemIndex + 5);
                    Inventory.Instance.LeftItemIndex += indexOffset;
                    Inventory.Instance.Scrollperformer(-1, indexOffset);
                }
            }
            invObj.GetComponent<MultiIconController>().IncrementCounter();
            Inventory.Instance.SaveMultiItemState(toAdd.InvObj.name, toAdd.Int);
            // Child 0 holds one child per piece. The child at Int is switched on to show the piece
            // that was just added.
            invObj.transform.GetChild(0).GetChild(toAdd.Int).gameObject.SetActive(true);
            toAdd.IsDone = true;
            Executor.Instance.StartCoroutine(Add(toAdd, invObj, toAdd.Int));
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(CommonSounds.get_inv_sfx);

        }
        else
        {
            Debug.LogWarning("<color=red>StepAddMultiToInventoryExecutor:</color> provide get-object, inventory scriptable object and correct index of icon");
        }
    }

}
