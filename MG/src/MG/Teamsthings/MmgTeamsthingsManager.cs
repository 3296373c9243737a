/*
 * Declares an obsolete single-stage manager typed to MmgTeamsthingsStage.State that adds nothing
 * to its base.
 */
using System;
using DG.Tweening;
using MG.Base;
using UnityEngine;
using UnityEngine.UI;

namespace MG.Teamsthings
{
    [Obsolete]
    public class MmgTeamsthingsManager : AMgSingleStageManager<MmgTeamsthingsStage.State>
    {
        
    }
}
