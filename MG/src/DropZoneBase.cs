/// <summary>
/// Marker component: DragObjectBase only records trigger contacts with objects that carry it.
/// </summary>
public class DropZoneBase : ActionList
{
}
