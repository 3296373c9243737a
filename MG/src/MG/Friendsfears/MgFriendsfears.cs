/*
 * Obsolete single-stage manager bound to MgFriendsfearsStage.State, with no members of its own.
 */
using System;
using MG.Base;

namespace MG.Friendsfears
{
    [Obsolete]
    public class MgFriendsfears : AMgSingleStageManager<MgFriendsfearsStage.State>
    {
        
    }
}
