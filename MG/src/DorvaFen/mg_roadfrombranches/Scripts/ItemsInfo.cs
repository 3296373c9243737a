/*
 * Serializable pair holding one pick item and one patch item.
 */
using System;

namespace DorvaFen.mg_roadfrombranches.Scripts
{
    [Serializable]
    public struct ItemsInfo
    {
        public MgRoadFromBranchesItem PickItem;
        public MgRoadFromBranchesItem PatchItem;
    }
}
