/*
 * A draggable puzzle figure that forwards Unity drag callbacks as events carrying itself, and
 * keeps the latest PointerEventData for the listener to read. FigurePosition is the figure's save
 * record: UpdateFigurePosition refreshes its current local x and y, and other code sets its start
 * coordinates. SetHighlightState shows or hides the outline and the particle object together.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace DorvaFen.mmg_improvealtar.Scripts
{
    [Serializable]
    public class FigurePosition
    {
        public float FigurePositionX { get; set; }
        public float FigurePositionY { get; set; }
        public float StartFigurePositionX { get; set; }
        public float StartFigurePositionY { get; set; }
    }
    
    public class Figure : MonoBehaviour, IDragHandler, IEndDragHandler
    {
        public FigurePosition FigurePosition { get; set; } = new FigurePosition();
        
        [SerializeField] private ParticleSystem _particle;

        [SerializeField]
        private GameObject _outline;

        [SerializeField]
        private FigureType _figureType;

        public event Action<Figure> OnMouseDrag;
        public event Action<Figure> OnEndMouseDrag;

        public PointerEventData PointerEventData { get; private set; }

        public FigureType GetFigureType()
        {
            return _figureType;
        }

        public void SetHighlightState(bool state)
        {
            _outline.SetActive(state);
            _particle.gameObject.SetActive(state);
        }
        
        public void OnDrag(PointerEventData eventData)
        {
            PointerEventData = eventData;
            // Moves the figure last among its siblings so it draws above the others while it is
            // being dragged.
            transform.SetAsLastSibling();

            OnMouseDrag?.Invoke(this);
        }
        
        public void OnEndDrag(PointerEventData eventData)
        {
            PointerEventData = eventData;
            OnEndMouseDrag?.Invoke(this);
        }

        public void UpdateFigurePosition()
        {
            // Only the current coordinates change; the start values stay as they were.
            this.FigurePosition.FigurePositionX = transform.localPosition.x;
            this.FigurePosition.FigurePositionY = transform.localPosition.y;
        }
    }
}
