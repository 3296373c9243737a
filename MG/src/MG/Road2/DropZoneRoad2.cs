/*
 * Marker type for Road2 drop zones, found on drop targets by component lookup.
 */
namespace MG.Road2
{
    public class DropZoneRoad2 : DropZoneBase
    { }
}
