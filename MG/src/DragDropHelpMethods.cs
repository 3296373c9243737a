/*
 * Shared drag helpers: a loose vector comparison, the pointer position taken from Helpers, the
 * left-button filter, and the endless per-frame loop that BaseDragNDrop runs on the dragged
 * object.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using Utilities;
using System.Collections;
using UnityEngine.InputSystem;


public class DragDropHelpMethods
{
    /// <summary>
    /// Each axis must differ by strictly less than 1: (0,0) and (0.9,-0.5) match, but (0,0) and
    /// (1,0) do not.
    /// </summary>
    public static bool AreVectorsEqual(Vector2 vector1, Vector2 vector2)
    {
        return vector1.x - vector2.x < 1 && vector1.x - vector2.x > -1 && 
               vector1.y - vector2.y < 1 && vector1.y - vector2.y > -1;
    }

    public static Vector2 GetPointerPosition()
    {
        return Helpers.GetMouseWorldPosition2D();
    }

    public static bool IsValidDragButton(PointerEventData eventData)
    {
        return eventData.button == PointerEventData.InputButton.Left;
    }

    public static IEnumerator DragCoroutine(Action<DRAGTYPE> onUpdate, Action<DRAGTYPE> onCheckStop = null, DRAGTYPE dragType = DRAGTYPE.DEFAULT)
    {
        // DEFAULT is treated as LAZYDRAG, which ends on the next press; REALDRAG ends on release
        // instead.
        if (dragType == DRAGTYPE.DEFAULT)
        {
            dragType = DRAGTYPE.LAZYDRAG;
        }
        onUpdate?.Invoke(dragType);
        // Waiting one frame before checking presses keeps the press that started the drag from
        // ending it at once under LAZYDRAG.
        yield return null;
        while (true)
        {
            onUpdate?.Invoke(dragType); 
            if (dragType == DRAGTYPE.LAZYDRAG && Pointer.current.press.wasPressedThisFrame)
            {
                onCheckStop?.Invoke(dragType);
            }
            if (dragType == DRAGTYPE.REALDRAG && Pointer.current.press.wasReleasedThisFrame)
            {
                onCheckStop?.Invoke(dragType);
            }
            yield return null;
        }
    }
} 
