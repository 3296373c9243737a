/*
 * Single-stage manager typed to StudylegendsController.State, adding nothing of its own.
 */
using System;
using MG.Base;

namespace MG.Studylegends
{
    [Obsolete]
    public class MgStudylegendsManager : AMgSingleStageManager<StudylegendsController.State>
    {
    }
}
