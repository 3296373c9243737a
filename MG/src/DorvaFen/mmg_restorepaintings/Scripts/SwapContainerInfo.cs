/*
 * Serializable holder for a single item count, exposed through a plain read-write property.
 */
using System;

namespace DorvaFen.mmg_restorepaintings.Scripts
{
    [Serializable]
    public class SwapContainerInfo
    {
        private int _itemsCount;

        public int ItemsCount
        {
            get => _itemsCount;
            set => _itemsCount = value;
        }
    }
}
