/*
 * Tracks whether the pointer is currently over this zone: entering sets IsAboveZone and leaving
 * clears it, so other code can poll the flag.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DorvaFen.mg_dogassembling.Scripts
{
    public class MgDogAssemblingBaseZone : PointerEventsHandler
    {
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
