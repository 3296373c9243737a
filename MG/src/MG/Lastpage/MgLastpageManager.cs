/*
 * Declares an empty, obsolete single-stage manager bound to MgLastpageStage.State.
 */
using System;
using MG.Base;

namespace MG.Lastpage
{
    [Obsolete]
    public class MgLastpageManager : AMgSingleStageManager<MgLastpageStage.State>
    {
    }
}
