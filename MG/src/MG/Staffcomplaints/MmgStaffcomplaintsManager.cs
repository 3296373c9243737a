/*
 * Marked obsolete, a single-stage manager typed on the staff complaints stage state.
 */
using System;
using MG.Base;

namespace MG.Staffcomplaints
{
	[Obsolete]
	public class MmgStaffcomplaintsManager : AMgSingleStageManager<MmgStaffcomplaintsStage.State> {}
}
