/*
 * Obsolete single-stage manager typed to the altar stage state, with no members of its own.
 */
using System;
using MG.Base;

namespace DorvaFen.mmg_improvealtar.Scripts
{
    [Obsolete]
    public class MmgImproveAltarManager : AMgSingleStageManager<MmgImproveAltarStageController.State>
    {
    }
}
