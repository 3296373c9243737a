/*
 * Declares an empty, obsolete single-stage manager typed to the access-card stage state.
 */
using System;

namespace MG.Gettingaccesscard
{
    [Obsolete]
    public class MmgGettingaccesscardManager : MG.Base.AMgSingleStageManager<MmgGettingaccesscardStage.State>
    {
    }
}
