/*
 * Obsolete single-stage manager bound to the penetration state, declaring nothing itself.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using MG.Base;
using DG.Tweening;

namespace MG.Penetration {
    [Obsolete]
    public class MmgPenetrationManager : AMgSingleStageManager<MmgPenetrationStage.State> {
    
    }
}
