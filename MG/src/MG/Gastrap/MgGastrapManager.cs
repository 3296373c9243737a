/*
 * Obsolete single-stage manager bound to MgGastrapStage.State, with no members of its own.
 */
using System;
using MG.Base;

namespace MG.Gastrap
{
    [Obsolete]
    public class MgGastrapManager : AMgSingleStageManager<MgGastrapStage.State>
    {
        
    }
}
