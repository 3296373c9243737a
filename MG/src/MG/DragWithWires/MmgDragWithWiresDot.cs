/*
 * Makes one dot flip between carried and dropped on each press, hiding its shadow and raising
 * OnStartDrag on pickup, showing it and raising OnDrop on drop.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace MG.DragWithWires
{
    public class MmgDragWithWiresDot : MonoBehaviour, IPointerDownHandler
    {
        public event Action<MmgDragWithWiresDot> OnDrop;
        public event Action<MmgDragWithWiresDot> OnStartDrag;
        
        public bool IsDragging;
        [SerializeField]
        private MmgDragWithWiresLine[] _lines;

        [SerializeField] private GameObject _shadow;

        public MmgDragWithWiresLine[] Lines
        {
            get => _lines;
            private set => _lines = value;
        }
        public void OnPointerDown(PointerEventData eventData)
        {
            StartStopDrag();
        }
        /// <summary>
        /// Also called by the swap logic to pick a dot up without a press; IsDragging is cleared
        /// before OnDrop is raised.
        /// </summary>
        public void StartStopDrag()
        {
            
            if (!IsDragging)
            {
                IsDragging = true;
                _shadow.SetActive(false);
                OnStartDrag?.Invoke(this);
            }
            else
            {
                _shadow.SetActive(true);
                IsDragging = false;
                OnDrop?.Invoke(this);
            }
        }
    }
}
