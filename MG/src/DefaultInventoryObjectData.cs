/*
 * Asset type for simple inventory items: it presets Type to SIMPLE and supplies the sprite, the
 * use count and the DropBbt value, which the inventory copies onto each new icon and its
 * controller.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "NewInvItem", menuName = "Inventory Items/Default InvItem")]
public class DefaultInventoryObjectData : InventoryObjectData
{
    [SerializeField] private Sprite _itemSprite;
    [SerializeField] private string _dropBbt = "bbt_default_wrong_drop";
    [SerializeField] private int _numberOfUses = 1;

    private DefaultInventoryObjectData() 
    {
        Type = INVENTORYITEMTYPE.SIMPLE;
    }

    public string DropBbt => _dropBbt;
    public int NumberOfUses => _numberOfUses;

    public Sprite ItemSprite
    {
        get => _itemSprite;
        set => _itemSprite = value;
    }
}
