/*
 * Empty component marked obsolete, with no fields or behavior.
 */
using UnityEngine;

namespace InteractivesLibrary.InteractiveDragWithWires
{
    [System.Obsolete]
    public class InteractivePreview : MonoBehaviour
    {
    }
}
