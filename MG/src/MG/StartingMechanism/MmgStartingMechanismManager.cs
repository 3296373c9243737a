/*
 * Marked obsolete, a single-stage manager typed on the rotating-maze stage state.
 */
using System;
using MG.Base;

namespace MG.StartingMechanism
{
	[Obsolete]
	public class MmgStartingMechanismManager : AMgSingleStageManager<MmgStartingMechanismStage.State> {}
}
