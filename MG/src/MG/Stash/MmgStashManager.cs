/*
 * Marked obsolete, a single-stage manager typed on the stash stage state.
 */
using System;
using MG.Base;

namespace MG.Stash
{
	[Obsolete]
	public class MmgStashManager : AMgSingleStageManager<MmgStashStage.State> {}
}
