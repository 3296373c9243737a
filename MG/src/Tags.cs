/// <summary>
/// Unity tags the game compares event objects with.
/// </summary>
public static class Tags
{
    public const string ACTION = "Action";
    public const string NOTE = "Note";
}
