/// <summary>
/// Cursor pictures CursorManager can show; NULL hides the cursor.
/// </summary>
public enum CURSORTYPE
{
    DEFAULT,
    DEFAULT_CLICKABLE,
    HOVER_HAND,
    FINGER,
    GET,
    USE,
    LOUPE,
    QUESTION,
    DLG,
    UP,
    DOWN,
    LEFT,
    RIGHT,
    MINIGAME_ROAD_MDXM,
    NULL
}
