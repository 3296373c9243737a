/*
 * Lets a UI element be dragged along a vertical column of anchor transforms and snapped to the
 * nearest anchor on release. A press starts a helper coroutine that calls OnDraging while the
 * pointer moves and OnEndDrag when it is let go. The three events report each phase to listeners.
 * Init must supply the properties first, since both callbacks read Positions.
 */
namespace MG.Fixinggenerator
{
    using System;
    using DG.Tweening;
    using UnityEngine;
    using UnityEngine.EventSystems;


    public class MgFixinggeneratorDragable : MonoBehaviour, IPointerDownHandler
    {
        public event Action<DragableProperties>                   OnStartDrag;
        public event Action<DragableProperties, int>          OnDragDrop;
        public event Action<MgFixinggeneratorDragable> OnDrag;

        private DragableProperties _properties;

        private Coroutine _dragCoroutine;
        private bool      _isDragging;

        public void Init(DragableProperties properties)
        {
            this._properties = properties;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // Only a press that began in this very frame starts a drag.
            if (UnityEngine.InputSystem.Pointer.current.press.wasPressedThisFrame)
            {
                this._isDragging = true;
                this._dragCoroutine = this.StartCoroutine(DragDropHelpMethods.DragCoroutine(this.OnDraging, this.OnEndDrag, DRAGTYPE.REALDRAG));
                this.OnStartDrag?.Invoke(this._properties);
            }
        }

        public void OnDraging(DRAGTYPE type)
        {
            if (!this._isDragging) { return; }

            var pointerPos = DragDropHelpMethods.GetPointerPosition();
            var positions = this._properties.Positions;
            // The last entry in Positions is treated as the lowest point and the first as the
            // highest, and the element is clamped between them; inside that range it keeps the
            // first anchor's x and follows the pointer's y.
            if (pointerPos.y < positions[positions.Length - 1].position.y)
            {
                this.transform.position = positions[positions.Length - 1].position;
            }
            else if (pointerPos.y > positions[0].position.y)
            {
                this.transform.position = positions[0].position;
            }
            else
            {
                this.transform.position = new Vector2(positions[0].position.x, pointerPos.y);
            }
            
            this.OnDrag?.Invoke(this);
        }

        public void OnEndDrag(DRAGTYPE type)
        {
            this.StopCoroutine(this._dragCoroutine);
            this._isDragging = false;

            LockController.Instance.Lock(this);
            var positions = this._properties.Positions;
            // The search starts from a distance of 10000, so index 0 is kept if no anchor is
            // closer than that. Ties keep the earlier index.
            var minLenght = 10000f;
            var minId = 0;
            for (var i = 0; i < positions.Length; i++)
            {
                if ((positions[i].position - this.transform.position).magnitude < minLenght)
                {
                    minLenght = (positions[i].position - this.transform.position).magnitude;
                    minId = i;
                }
            }

            // The duration grows with distance at 500 units per second: a 250-unit gap takes 0.5
            // s. The lock is held until the move ends.
            this.transform.DOMove(positions[minId].position, minLenght / 500).OnComplete(() =>
            {
                LockController.Instance.UnLock(this);
                this.OnDragDrop?.Invoke(this._properties, minId);
            });
        }
    }
}
