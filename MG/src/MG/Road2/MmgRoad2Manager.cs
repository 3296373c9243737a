/*
 * Obsolete single-stage manager typed to the Road2 stage state.
 */
using System;
using MG.Base;

namespace MG.Road2
{
    [Obsolete]
    public class MmgRoad2Manager : AMgSingleStageManager<MmgRoad2Stage.State>
    {
    }
}
