/*
 * Marked obsolete; binds the single-stage manager base to Mansionowner state.
 */
using System;
using MG.Base;

namespace MG.Mansionowner
{
    [Obsolete]
    public class MmgMansionownerManager : AMgSingleStageManager<MmgMansionownerStage.State>
    {
    }
}
