using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// This script helps you find what's on a raycast position and checks the z position it and shows console debug logs
/// Warning UI object order in canvas and z position of the uiObj vs 2d obj are different
/// !UI has canvas order, 2D has sprite order
/// </summary>
public class RaycastDebugger : MonoBehaviour
{
    private PointerEventData _pointerEventData;

    private void Awake()
    {
        _pointerEventData = new PointerEventData(EventSystem.current);
    }

    public void ShowWindow(bool toShow)
    {
    }

    private void Update()
    {
        // Logs only on the frame the pointer is released.
        if (!Pointer.current.press.wasReleasedThisFrame)
        {
            return;
        }

        _pointerEventData.position = Utilities.Helpers.GetPointerPosition();

        string log = "RaycastDebugger:\n";

        int sortingOrder = 0;
        var results = new List<RaycastResult>();

        // Every active GraphicRaycaster is queried each release, so this is meant for debugging
        // only.
        GraphicRaycaster[] raycasters = FindObjectsOfType<GraphicRaycaster>();
        bool isFirstCanvasOverlay = false;
        foreach (var raycaster in raycasters)
        {
            var newResults = new List<RaycastResult>();

            raycaster.Raycast(_pointerEventData, newResults);

            if (newResults == null || newResults.Count <= 0)
            {
                continue;
            }

            int newOrder = raycaster.GetComponent<Canvas>().sortingOrder;

            // Any Overlay canvas hit beats all camera-space hits; among overlays only the highest
            // sorting order is kept.
            if (raycaster.GetComponent<Canvas>().renderMode == RenderMode.ScreenSpaceOverlay)
            {
                // Check if this is the first Overlay Canvas Raycast result, then clear the Camera Results
                // Or check if this Overlay Canvas Raycast result is bigger in order than last found Overlay result
                if (!isFirstCanvasOverlay || sortingOrder < newOrder)
                {
                    results.Clear();
                    // Only the topmost result of each raycaster is kept.
                    results.Add(newResults[0]);
                    sortingOrder = newOrder;
                    isFirstCanvasOverlay = true;
                }
            }
            else
            {
                // Check if we didn't found any Overlay Canvas and this ScreenSpace camera result is bigger in order than last camera result
                if (!isFirstCanvasOverlay && (sortingOrder <= newOrder))
                {
                    if (sortingOrder < newOrder)
                    {
                        // Found new bigger order camera result, clear old results
                        results.Clear();
                    }

                    // Camera-space canvases with equal highest order all keep their top hit.
                    results.Add(newResults[0]);
                    sortingOrder = newOrder;
                }
            }
        }

        log += "UI OBJECTS:\n";
        if (results.Count > 0)
        {
            foreach (var raycastResult in results)
            {
                // Every line prints the single winning order, since all kept results share it.
                log += raycastResult.gameObject.name + " with canvas order " + sortingOrder + "\n";
            }
        }

        // A zero direction makes the cast a point test at the pointer position.
        var hits = Physics2D.RaycastAll(DragDropHelpMethods.GetPointerPosition(), Vector2.zero);

        log += "NON UI OBJECTS:\n";
        foreach (var hit in hits)
        {
            var sprite = hit.transform.GetComponent<SpriteRenderer>();
            var objSortingOrder = sprite == null ? 0 : sprite.sortingOrder;

            float zPos = hit.transform.position.z;

            if (sprite != null)
            {
                log += hit.transform.gameObject.name + " with sprite order " + objSortingOrder + "\n";
            }
            else
            {
                log += hit.transform.gameObject.name + " with zPos " + zPos + "\n";
            }
        }

        log += "RaycastDebugger EOF";
        Debug.Log(log);
    }
}
