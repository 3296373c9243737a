/*
 * A pointer-handling marker type whose objects must carry an Image.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace MG.Londonmap
{
    [RequireComponent(typeof(Image))]
    public class MgLondonmapChoice : PointerEventsHandler
    {
    }
}
