/*
 * Declares an empty component marked with the Obsolete attribute.
 */
using UnityEngine;

namespace MG.DragWithWires
{
    [System.Obsolete]
    public class MmgDragWithWiresPreview : MonoBehaviour
    {
    }
}
