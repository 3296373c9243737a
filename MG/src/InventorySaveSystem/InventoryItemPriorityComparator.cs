/*
 * Compares inventory item data by type so that COMPLEX items sort before SIMPLE ones.
 */
using System.Collections.Generic;

namespace InventorySaveSystem
{
    public class InventoryItemPriorityComparator : IComparer<InventoryObjectData>
    {
        public int Compare(InventoryObjectData first, InventoryObjectData second)
        {
            INVENTORYITEMTYPE[] order = new INVENTORYITEMTYPE[] { INVENTORYITEMTYPE.COMPLEX,  INVENTORYITEMTYPE.SIMPLE};

            int firstIndex = 0;
            int secondIndex = 0;
            for (int i = 0; i < order.Length; i++)
            {
                if (first.Type == order[i])
                { firstIndex = i;}
                if (second.Type == order[i])
                { secondIndex = i;}
            }

            // Types missing from order keep index 0 and tie with COMPLEX; for example, SIMPLE
            // against COMPLEX returns 1.
            return firstIndex - secondIndex;
        }
    }
}
