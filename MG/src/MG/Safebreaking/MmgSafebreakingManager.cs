/*
 * Obsolete single-stage manager for the safebreaking state; it declares nothing.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using MG.Base;

namespace MG.Safebreaking {
    [Obsolete]
    public class MmgSafebreakingManager : AMgSingleStageManager<MmgSafebreakingStage.State> {

    }
}
