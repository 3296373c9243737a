/*
 * Single-stage manager typed on the scanning barrier stage state, marked obsolete.
 */
using System;
using MG.Base;

namespace MG.Scanningbarrier
{
    [Obsolete]
    public class MgScanningbarrier : AMgSingleStageManager<MgScanningbarrierStage.State>
    {
    }
}
