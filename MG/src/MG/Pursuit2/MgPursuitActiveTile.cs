/*
 * Tile that reports pointer presses through OnClick. SetActive toggles the Image's raycastTarget,
 * so a tile set inactive stops receiving presses.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


namespace MG.Pursuit2

{
    [RequireComponent(typeof(Image))]
    public class MgPursuitActiveTile : MgPursuitTile, IPointerDownHandler
        {
            public Action<MgPursuitActiveTile> OnClick;

            public void SetActive(bool active)
            {
                GetComponent<Image>().raycastTarget = active;
            }

            public void OnPointerDown(PointerEventData eventData)
            {
                OnClick?.Invoke(this);
            }
        }
}
