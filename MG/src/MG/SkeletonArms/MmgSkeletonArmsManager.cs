/*
 * An empty single-stage manager, marked obsolete, typed on the skeleton-arms stage state.
 */
using MG.Base;
using System;

namespace MG.SkeletonArms
{
    [Obsolete]
    public class MmgSkeletonArmsManager : AMgSingleStageManager<MmgSkeletonarmsStage.State>
    {
    }
}
