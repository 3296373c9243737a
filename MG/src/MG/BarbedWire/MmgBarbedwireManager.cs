/*
 * Declares an obsolete single-stage manager over the barbed-wire stage state, with no members of
 * its own.
 */
using MG.Base;
using UnityEngine;

namespace MG.BarbedWire
{
#pragma warning disable CS0618

	[System.Obsolete]
	public class MmgBarbedwireManager : AMgSingleStageManager<MmgBarbedwireStage.State>
	{
	}
}
