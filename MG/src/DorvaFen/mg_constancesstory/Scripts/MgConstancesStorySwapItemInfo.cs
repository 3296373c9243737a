/*
 * Holds an item's start and current container indexes into the controller's container list.
 */
using System;

namespace DorvaFen.mg_constancesstory.Scripts
{
    [Serializable]
    public class MgConstancesStorySwapItemInfo
    {
        public int StartContainerNumber;
        public int CurrentContainerNumber;
    }
}
