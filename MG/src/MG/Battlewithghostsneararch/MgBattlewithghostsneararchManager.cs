/*
 * Single-stage manager bound to the ghost battle stage's State, adding no members.
 */
using MG.Base;

namespace MG.Battlewithghostsneararch
{
    [System.Obsolete]
    public class MgBattlewithghostsneararchManager : AMgSingleStageManager<MgBattlewithghostsneararchStage.State>
    {
    }
}
