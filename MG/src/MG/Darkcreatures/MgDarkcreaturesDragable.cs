/*
 * Moves a UI object to follow the pointer while a drag is running, and keeps it inside the
 * world-space corners of an optional rect. StartDrag passes UpdateObjectPosition as the callback
 * to DragDropHelpMethods.DragCoroutine and keeps the coroutine handle. StopDrag stops that
 * coroutine, hides the object and shows the system cursor again. While the drag runs, the object
 * and the system cursor take turns: whenever the pointer is over the interface, the object is
 * hidden and the real cursor is shown.
 */
using UnityEngine;
using Utilities;

namespace MG.Darkcreatures
{
    public class MgDarkcreaturesDragable : MonoBehaviour
    {
        [SerializeField] private RectTransform _avalibleRect;
        private Coroutine _dragCoroutine;

        public void StartDrag()
        {
            // The null check means a second StartDrag does not start a second coroutine, but the
            // object is still made visible on every call.
            if (_dragCoroutine == null)
            {
                _dragCoroutine = StartCoroutine(DragDropHelpMethods.DragCoroutine(UpdateObjectPosition));
            }
            GetComponent<CanvasGroup>().alpha = 1;
        }

        public void StopDrag()
        {
            if (_dragCoroutine != null)
            {
                StopCoroutine(_dragCoroutine);
                // The object is hidden and the cursor restored only when a drag was actually
                // running.
                GetComponent<CanvasGroup>().alpha = 0;
                Cursor.visible = true;
                _dragCoroutine = null;
            }
        }

        private void UpdateObjectPosition(DRAGTYPE dragType)
        {
            // While paused, nothing moves and the alpha and cursor keep their last values.
            if (TimeManager.Pause) return;

            var overInterface = CursorManager.Instance.IsOverInterface;
            var pointerPosition = DragDropHelpMethods.GetPointerPosition();

            // GetWorldCorners gives bottom-left at index 0 and top-right at index 2, so each axis
            // is clamped separately. For example, with a rect spanning (0,0) to (100,50), a
            // pointer at (120,-10) is moved to (100,0).
            if (_avalibleRect != null && !_avalibleRect.IsPointerInRect())
            {
                Vector3[] _corners = new Vector3[4];
                _avalibleRect.GetWorldCorners(_corners);
                Vector2 minCorners = _corners[0];
                Vector2 maxCorners = _corners[2];

                var position = DragDropHelpMethods.GetPointerPosition();

                if (position[0] < minCorners[0])
                {
                    pointerPosition[0] = minCorners[0];
                }

                if (position[1] < minCorners[1])
                {
                    pointerPosition[1] = minCorners[1];
                }

                if (position[0] > maxCorners[0])
                {
                    pointerPosition[0] = maxCorners[0];
                }

                if (position[1] > maxCorners[1])
                {
                    pointerPosition[1] = maxCorners[1];
                }
            }

            // Off the interface, the object is shown and the system cursor is hidden, so the
            // object stands in for the cursor.
            GetComponent<CanvasGroup>().alpha = overInterface ? 0 : 1;
            Cursor.visible = overInterface;
            transform.position = pointerPosition;
        }
    }
}
