/*
 * Runs one drag at a time through a static singleton, the first instance whose Start runs.
 * StartDrag stores the object, hides the cursor and starts DragDropHelpMethods.DragCoroutine with
 * UpdateObjectPosition as the per-frame callback and StopDrag as the release callback.
 * IsDraggingNow is true from StartDrag until StopDrag clears the current object. A separate static
 * helper tests whether the 2D colliders of two objects overlap.
 */
using System.Collections.Generic;
using UnityEngine;

namespace HOSystem
{
    public class DraggableObjectsController : MonoBehaviour
    {
        private static DraggableObjectsController _instance;

        /// <summary>
        /// Dereferences the singleton, so a controller must exist and have run Start before any
        /// draggable checks this.
        /// </summary>
        public static bool IsDraggingNow => _instance._currentDraggableObject != null;

        private DraggableObjectBase _currentDraggableObject;
        private Coroutine _coroutine;

        /// <summary>
        /// The pointer position with z forced to -50, whatever depth the helper returns.
        /// </summary>
        private Vector3 PointerPosition
        {
            get
            {
                Vector3 position = DragDropHelpMethods.GetPointerPosition();
                position.z = -50f;
                return position;
            }
        }


        private void Start()
        {
            if (_instance == null)
            {
                _instance = this;
            }
        }

        public static void StartDrag(DraggableObjectBase dragObject)
        {
            _instance._currentDraggableObject = dragObject;
            Cursor.visible = false;
            _instance._coroutine = _instance.StartCoroutine(DragDropHelpMethods.DragCoroutine(_instance.UpdateObjectPosition, _instance.StopDrag, DRAGTYPE.DEFAULT));
        }

        private void StopDrag(DRAGTYPE dragType)
        {
            StopCoroutine(_coroutine);
            // The current object is cleared before its StopDrag is called, so IsDraggingNow is
            // already false inside drop handlers and they may start a new drag.
            DraggableObjectBase dragObjectLocal = _currentDraggableObject;
            _currentDraggableObject = null;
            Cursor.visible = true;
            dragObjectLocal.StopDrag();
        }

        private void UpdateObjectPosition(DRAGTYPE dragType)
        {
            // Hidden again every frame, so the cursor stays hidden even if something else shows it
            // during the drag.
            Cursor.visible = false;
            _currentDraggableObject.SetPosition(PointerPosition);
        }

        /// <summary>
        /// True when any active, enabled 2D collider under first overlaps any under second in x and
        /// y. It is false when either object is inactive in the hierarchy or has no enabled
        /// colliders.
        /// </summary>
        public static bool IsGameObjectsIntersects(GameObject first, GameObject second)
        {
            if (!first.activeInHierarchy || !second.activeInHierarchy)
            {
                return false;
            }

            Collider2D[] firstColliders = first.GetComponentsInChildren<Collider2D>();
            List<Bounds> firstBounds = new List<Bounds>();
            for (int i = 0; i < firstColliders.Length; i++)
            {
                if (firstColliders[i].isActiveAndEnabled)
                {
                    Bounds bounds = firstColliders[i].bounds;
                    // Growing the z extents by 10000 each way removes depth from the test; for
                    // example, colliders at z 0 and z 50 still intersect if their x-y rectangles
                    // overlap.
                    bounds.extents += Vector3.forward * 10000f;
                    firstBounds.Add(bounds);
                }
            }

            Collider2D[] secondColliders = second.GetComponentsInChildren<Collider2D>();
            List<Bounds> secondBounds = new List<Bounds>();
            for (int i = 0; i < secondColliders.Length; i++)
            {
                if (secondColliders[i].isActiveAndEnabled)
                {
                    Bounds bounds = secondColliders[i].bounds;
                    bounds.extents += Vector3.forward * 10000f;
                    secondBounds.Add(bounds);
                }
            }

            bool isIntersect = false;
            for (int i = 0; i < firstBounds.Count; i++)
            {
                for (int y = 0; y < secondBounds.Count; y++)
                {
                    if (firstBounds[i].Intersects(secondBounds[y]))
                    {
                        isIntersect = true;
                        // This break leaves only the inner loop; the flag check below ends the
                        // outer one.
                        break;
                    }
                }

                if (isIntersect)
                {
                    break;
                }
            }

            return isIntersect;
        }
    }
}
