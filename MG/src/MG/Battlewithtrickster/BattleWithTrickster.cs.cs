/*
 * Obsolete single-stage manager type for the trickster battle stage, with no members of its own.
 */
using System;
using MG.Base;

namespace MG.Battlewithtrickster
{
    [Obsolete]
    public class MmgBattlewithtricksterManager : AMgSingleStageManager<MmgBattlewithtricksterStage.State>
    {
    }
}
