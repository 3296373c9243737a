/*
 * Serializable container indices for a swap item: where it started and where it is now.
 */
using System;

namespace DorvaFen.mg_londoncriminals.Scripts
{
    [Serializable]
    public class SwapItemInfo
    {
        public int StartContainerNumber;
        public int CurrentContainerNumber;
    }
}
