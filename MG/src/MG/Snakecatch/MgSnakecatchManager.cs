/*
 * Marked obsolete, it adds no members to the single-stage manager base, which is closed over the
 * Snakecatch controller's state type.
 */
using UnityEngine;
using MG.Base;
using System;

namespace MG.Snakecatch
{
    [Obsolete]
    public class MgSnakecatchManager : AMgSingleStageManager<SnakecatchController.State>
    {
    }
}
