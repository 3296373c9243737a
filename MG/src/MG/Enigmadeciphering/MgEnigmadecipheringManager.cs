/*
 * Binds the shared single-stage manager to this puzzle's gear-position state.
 */
using MG.Base;
using System;


namespace MG.Enigmadeciphering
{
    [Obsolete]
    public class MgEnigmadecipheringManager : AMgSingleStageManager<MgEnigmadecipheringStage.State>
    {
    }
}
