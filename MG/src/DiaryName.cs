/// <summary>
/// Diary tabs, in tab order. Inventory is always open; the others open once their save flag (the
/// member name) is set.
/// </summary>
public enum DiaryName
{
    Inventory,
    Conclusions,
    GhostNotes
}
