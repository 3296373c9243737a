/*
 * Holds the data asset for an inventory item of the MULTI type: its icon list, the drop string it
 * uses and how many uses it allows.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "NewMultiInvItem", menuName = "Inventory Items/Default Multi InvItem")]
public class DefaultMultiInventoryObjectData : InventoryObjectData
{
    [SerializeField] List<Sprite> _icons;

    [SerializeField] string _dropBbt = "bbt_default_wrong_drop";
    [SerializeField] int _numberOfUses = 1;
    
    /// <summary>
    /// Type is set here rather than serialized, so each instance, whether created from the menu or
    /// loaded, reports MULTI.
    /// </summary>
    DefaultMultiInventoryObjectData()
    {
        Type = INVENTORYITEMTYPE.MULTI;
    }

    public string DropBbt => _dropBbt;
    public int NumberOfUses => _numberOfUses;
    public List<Sprite> Icons { get => _icons; set => _icons = value; }
}
