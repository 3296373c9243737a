/*
 * Single-stage manager typed on the kelpie State, marked Obsolete, with no members.
 */
using MG.Base;
using System;

namespace MG.Fightwithkelpie
{
    [Obsolete]
    public class MgFightwithkelpieManager : AMgSingleStageManager<MgFightwithkelpieStage.State> { }
}
