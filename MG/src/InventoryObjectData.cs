/*
 * Holds the data shared by all inventory item assets: their item type.
 */
using UnityEngine;

public abstract class InventoryObjectData : ScriptableObject
{
    protected INVENTORYITEMTYPE _type;

    public INVENTORYITEMTYPE Type { get => _type; set => _type = value; }
}
