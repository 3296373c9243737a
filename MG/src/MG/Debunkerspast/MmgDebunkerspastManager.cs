/*
 * Obsolete, empty single-stage manager typed to MmgDebunkerspastStage.State.
 */
using MG.Base;

namespace MG.Debunkerspast
{
    [System.Obsolete]
    public class MmgDebunkerspastManager : AMgSingleStageManager<MmgDebunkerspastStage.State>
    {

    }
}
