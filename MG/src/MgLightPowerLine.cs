/*
 * A clickable line that reports itself through OnClick; the stage listens so it can remove the
 * connection the line draws.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class MgLightPowerLine : MonoBehaviour, IPointerClickHandler
{
   public event Action<MgLightPowerLine> OnClick;

   public void OnPointerClick(PointerEventData eventData)
   {
      OnClick?.Invoke(this);
   }
}
