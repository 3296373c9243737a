/*
 * Lever with no members of its own; it behaves exactly as the PointerEventsHandler it extends.
 */
using UnityEngine.EventSystems;

namespace MG.Videochronicle
{
    public class MgVideochronicleLever : PointerEventsHandler
    {

    }
}
