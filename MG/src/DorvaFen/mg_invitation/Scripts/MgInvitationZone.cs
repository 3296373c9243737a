/*
 * A clickable zone that passes itself along on each pointer click and switches between clickable
 * and found.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DorvaFen.mg_invitation.Scripts
{
    public class MgInvitationZone : PointerEventsHandler
    {
        [SerializeField] private EmptyGraphic _emptyGraphic;
        [SerializeField] private Image _correctImage;
        public event Action<MgInvitationZone> OnMouseClick;
        public int GroupId { get; set; }

        public override void OnPointerClick(PointerEventData eventData)
        {
            OnMouseClick?.Invoke(this);
        }

        public void SetZoneState(bool state)
        {
            _emptyGraphic.raycastTarget = state;
            _correctImage.gameObject.SetActive(!state);
        }
    }
}
