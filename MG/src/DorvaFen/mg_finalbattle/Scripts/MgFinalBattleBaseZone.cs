/*
 * Tracks whether the pointer is over a zone. The pointer enter and exit overrides set and clear
 * IsAboveZone, which other code can poll together with the zone's Index.
 */
using System;
using UnityEngine.EventSystems;

namespace DorvaFen.mg_finalbattle.Scripts
{
    [Serializable]
    public class BaseZoneInfo
    {
        public int Index;
    }
    
    public class MgFinalBattleBaseZone : PointerEventsHandler
    {
        public BaseZoneInfo BaseZoneInfo;
        public bool IsAboveZone;

        public override void OnPointerEnter(PointerEventData eventData)
        {
            IsAboveZone = true;
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
            IsAboveZone = false;
        }
    }
}
