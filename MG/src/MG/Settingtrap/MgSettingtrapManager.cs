/*
 * Marked obsolete, it adds no members to the single-stage manager base, which is closed over the
 * Settingtrap stage's state type.
 */
using MG.Base;
using MG.Snakecatch;
using System;
using UnityEngine;

namespace MG.Settingtrap
{
    [Obsolete]
    public class MgSettingtrapManager : AMgSingleStageManager<MgSettingtrapStage.State>
    {
    }
}
