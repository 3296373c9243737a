/*
 * Marked obsolete; adds nothing to the single-stage manager base.
 */
using System;
using UnityEngine;

namespace MG.PastTwo
{
    [Obsolete] 
    public class MgPastTwoManager : MG.Base.AMgSingleStageManager<MgPastTwoController.State>
    {
    }
}
