/*
 * Asset type for complex inventory items: it presets Type to COMPLEX and holds the state sprites
 * that the inventory turns into one image each.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "NewComplexInvItem", menuName = "Inventory Items/Default Complex InvItem")]
public class DefaultComplexInventoryObjectData : InventoryObjectData
{
    [SerializeField] private List<Sprite> _icons;

    private DefaultComplexInventoryObjectData()
    {
        Type = INVENTORYITEMTYPE.COMPLEX;
    }

    public List<Sprite> Icons
    {
        get => _icons;
        set => _icons = value;
    }
}
