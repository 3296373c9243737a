/*
 * Reads the current pointer through the Input System. IsLeftButtonDown reports whether the
 * pointer's press control is held. TryGetHitObject raycasts the UI graphics under the pointer's
 * screen position, looking for a component of the requested type.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Raldator.MergeDice
{
    public class MouseInput
    {
        private Camera camera;

        private GraphicRaycaster _raycaster;

        public MouseInput(Camera camera, GraphicRaycaster raycaster)
        {
            this.camera = camera;
            _raycaster = raycaster;
        }

        public bool IsLeftButtonDown()
        {
            return Pointer.current.press.isPressed;
        }

        public bool TryGetHitObject<T>(out T hit) where T : Component
        {
            hit = default;

            PointerEventData pointerData = new PointerEventData(EventSystem.current);
            pointerData.position = Pointer.current.position.ReadValue();

            List<RaycastResult> results = new List<RaycastResult>();

            _raycaster.Raycast(pointerData, results);

            // The first result whose object or a parent has a T ends the search; when none does,
            // hit stays default and false is returned.
            foreach (var result in results)
            {
                hit = result.gameObject.GetComponentInParent<T>();

                if (hit != null)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
