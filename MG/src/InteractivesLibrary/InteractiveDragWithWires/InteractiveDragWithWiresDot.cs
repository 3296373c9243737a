/*
 * Acts as a click-toggled drag handle. The first pointer-down starts a drag, hides the shadow and
 * raises OnStartDrag. The next one shows the shadow, ends the drag and raises OnDrop. IsDragging
 * is public so the controller can end a drag, or start the next one through StartStopDrag.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace InteractivesLibrary.InteractiveDragWithWires
{
    public class InteractiveDragWithWiresDot : MonoBehaviour, IPointerDownHandler
    {
        [SerializeField]
        private InteractiveDragWithWiresLine[] _lines;
        [SerializeField]
        private GameObject _shadow;
        [HideInInspector]
        public bool IsDragging;

        public InteractiveDragWithWiresLine[] Lines { get => _lines; private set => _lines = value; }
        
        public event Action<InteractiveDragWithWiresDot> OnDrop;
        public event Action<InteractiveDragWithWiresDot> OnStartDrag;

        public void OnPointerDown(PointerEventData eventData)
        {
            StartStopDrag();
        }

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
