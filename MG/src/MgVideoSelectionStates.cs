/// <summary>
/// Whether the current drag moves a row or a column of video pieces; None until the drag picks one.
/// </summary>
public enum MgVideoSelectionStates
{
    None,
    Row,
    Column
}
