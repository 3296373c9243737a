/*
 * Obsolete single-stage manager for the chest stage's state, adding no members.
 */
using MG.Base;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace MG.MgChest
{
    [Obsolete]
    public class MgChestManager : AMgSingleStageManager<MgChestStage.State>
    {

    }
}
