/*
 * Single-stage manager typed to MgTarotcardsStage.State, adding nothing of its own.
 */
using System;
using MG.Base;

namespace MG.Tarotcards
{
    [Obsolete]
    public class MgTarotcardsManager : AMgSingleStageManager<MgTarotcardsStage.State>
    {
        
    }
}
