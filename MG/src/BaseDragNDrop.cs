/*
 * Keeps one global drag in progress, either a DragObjectBase or a NotUIDragObjectBase, in a single
 * shared coroutine slot, so the plain start methods refuse a second drag while one runs. A start
 * stores the object, sets cursor visibility and runs DragDropHelpMethods.DragCoroutine on that
 * object. The coroutine's per-frame callback moves the object to the pointer at depth _zPosition.
 * StopDrag, reached from the loop's stop callback or from ForceDrop, calls the object's
 * CheckBehavior and clears the drag state. JustStopDrag clears the same state without calling
 * CheckBehavior.
 */
using UnityEngine;

public static class BaseDragNDrop
{
    private static DragObjectBase _currentDragObject;
    private static NotUIDragObjectBase _notUIDragObject;
    private static Coroutine _coroutine;
    private static int _zPosition;
    
    /// <summary>
    /// Same as StartDrag but with no stop callback, so a click never ends this drag. It lasts until
    /// ForceDropWithNoCheckBehaviour, ReStartDragWithoutCheck or ForceDrop ends it.
    /// </summary>
    public static void StartDragWithoutCheck(DragObjectBase obj, int zPosition = 0)
    {
        _zPosition = zPosition;
        if (_coroutine == null && _currentDragObject == null)
        {
            _currentDragObject = obj;
            Cursor.visible = false;
            _coroutine = obj.StartCoroutine(DragDropHelpMethods.DragCoroutine(UpdateObjectPosition, null));
        }
    }

    public static void ReStartDragWithoutCheck(DragObjectBase obj, int zPosition = 0)
    {
        // Clearing first lets this call take over from any drag in progress, where
        // StartDragWithoutCheck would be refused.
        JustStopDrag(DRAGTYPE.DEFAULT);
        _zPosition = zPosition;
        if (_coroutine == null && _currentDragObject == null)
        {
            _currentDragObject = obj;
            Cursor.visible = false;
            _coroutine = obj.StartCoroutine(DragDropHelpMethods.DragCoroutine(UpdateObjectPosition, null));
        }
    }

    public static void ForceDropWithNoCheckBehaviour()
    {
        if (_currentDragObject != null)
        {
            _currentDragObject.StopAllCoroutines();
            JustStopDrag(DRAGTYPE.DEFAULT);
        }
    }

    private static void JustStopDrag(DRAGTYPE dragType)
    {
        if (_currentDragObject != null && _coroutine != null)
        {
            _currentDragObject.StopCoroutine(_coroutine);
        }
        else if (_notUIDragObject != null && _coroutine != null)
        {
            _notUIDragObject.StopCoroutine(_coroutine);
        }
        _coroutine = null;
        _currentDragObject = null;
        _notUIDragObject = null;
        _zPosition = 0;
        Cursor.visible = true;
    }
    
    public static void StartDrag(DragObjectBase obj, int zPosition = 0)
    {
        _zPosition = zPosition;
        if (_coroutine == null && _currentDragObject == null)
        {
            _currentDragObject = obj;
            Cursor.visible = false;
            // StopDrag is the stop callback, so under the default LAZYDRAG mode the next press
            // after the drag starts drops the object.
            _coroutine = obj.StartCoroutine(DragDropHelpMethods.DragCoroutine(UpdateObjectPosition, StopDrag));
        }
    }

    public static void StartDrag(NotUIDragObjectBase obj, bool showCursor = true)
    {
        if (_coroutine == null && _notUIDragObject == null)
        {
            _notUIDragObject = obj;
            Cursor.visible = showCursor;
            _coroutine = obj.StartCoroutine(DragDropHelpMethods.DragCoroutine(NotUIUpdateObjectPosition, StopDrag));
        }
    }
    
    private static void NotUIUpdateObjectPosition(DRAGTYPE dragType)
    {
        if (_notUIDragObject != null)
        {
            _notUIDragObject.transform.position = GetMousePos();
        }
    }

    private static void StopDrag(DRAGTYPE dragType)
    {
        if (_currentDragObject != null)
        {
            _currentDragObject.CheckBehavior();
            // StopDrag is invoked from inside the drag loop itself through onCheckStop, so this
            // ends that same loop and it does not run again next frame.
            _currentDragObject.StopCoroutine(_coroutine);
            _currentDragObject = null;
        }
        else if (_notUIDragObject != null)
        {
            _notUIDragObject.CheckBehavior();
            _notUIDragObject.StopCoroutine(_coroutine);
            _notUIDragObject = null;
        }
        
        _coroutine = null;
        _zPosition = 0;
        Cursor.visible = true;
    }

    public static void ForceDrop()
    {
        if (_currentDragObject != null)
        {
            // Stopping all coroutines first ends the loop, and StopDrag still runs CheckBehavior,
            // so a forced drop behaves like a normal drop.
            _currentDragObject.StopAllCoroutines();
            StopDrag(DRAGTYPE.DEFAULT);
        }
        else if (_notUIDragObject != null)
        {
            _notUIDragObject.StopAllCoroutines();
            StopDrag(DRAGTYPE.DEFAULT);
        }
    }

    private static void UpdateObjectPosition(DRAGTYPE dragType)
    {
        Cursor.visible = CursorManager.Instance.IsOverInterface;
        _currentDragObject.transform.position = GetMousePos();
    }

    private static Vector3 GetMousePos()
    {
        // The 2D pointer position becomes a Vector3 with z 0, which is then replaced by
        // _zPosition; DragObject passes -1.
        Vector3 wPos = DragDropHelpMethods.GetPointerPosition();
        wPos.z = _zPosition;
        return wPos;
    }
}
