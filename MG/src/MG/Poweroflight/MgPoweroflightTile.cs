/*
 * Clickable grid cell at column X and row Y that raises OnClick with itself; the stage toggles
 * raycastTarget on the required Image.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MG.Poweroflight
{
    [RequireComponent(typeof(Image))]
    public class MgPoweroflightTile : MonoBehaviour, IPointerClickHandler
    {
        [field: SerializeField]
        public int X { get; set; }
        [field: SerializeField]
        public int Y { get; set; }

        public event Action<MgPoweroflightTile> OnClick;

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            OnClick?.Invoke(this);
        }
    }
}
