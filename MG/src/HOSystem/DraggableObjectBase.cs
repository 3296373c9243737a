using UnityEngine;

namespace HOSystem
{
    /// <summary>
    /// An object DraggableObjectsController can drag: it follows the pointer and is told when the
    /// drag ends.
    /// </summary>
    public interface DraggableObjectBase
    {
        void SetPosition(Vector3 position);
        void StopDrag();
    }
}
