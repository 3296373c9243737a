/// <summary>
/// How DragDropHelpMethods.DragCoroutine ends a drag: LAZYDRAG on the next press, REALDRAG on
/// release; DEFAULT is taken as LAZYDRAG.
/// </summary>
public enum DRAGTYPE
{
    DEFAULT,
    LAZYDRAG,
    REALDRAG
}
