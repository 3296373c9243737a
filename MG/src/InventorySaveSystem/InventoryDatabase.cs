/*
 * Asset holding the list of inventory item data that InventoryLoader reads and indexes by
 * position.
 */
using System.Collections.Generic;
using UnityEngine;

namespace InventorySaveSystem
{
    public class InventoryDatabase : ScriptableObject
    {
        [SerializeField] private List<InventoryObjectData> _items = null;

        public List<InventoryObjectData> Items => _items;
    }
}
