/*
 * Serializable per-lens data: configured start angle and blocking, plus the current angle and
 * whether the lens is blocked now.
 */
using System;
using UnityEngine;

namespace DorvaFen.mmg_sunrays.Scripts
{
    [Serializable]
    public class MmgSunraysLensInfo
    {
        public int StartAngle;
        
        public bool IsBlockedAtStart;
        
        public int CurrentAngle;
        
        public bool IsBlocked;
    }
}
