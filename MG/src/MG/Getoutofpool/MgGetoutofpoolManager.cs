/*
 * An empty, obsolete manager class; its behaviour comes only from its generic single-stage base.
 */
using System;
using MG.Base;
using UnityEngine;

namespace MG.Getoutofpool
{
    [Obsolete]
    public class MgGetoutofpoolManager : AMgSingleStageManager<MgGetoutofpoolStage.State>
    {
    }
}
