/*
 * Obsolete single-stage manager typed by the altar stage's State, adding nothing.
 */
using System;
using MG.Base;

namespace MG.Bloodyaltar
{
    [Obsolete]
    public class MmgBloodyaltarManager : AMgSingleStageManager<MmgBloodyaltarStage.State>
    {
    }
}
