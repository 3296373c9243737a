namespace MG.Criminalsymbols
{
    /// <summary>
    /// Stored as int in saved figurine info, so the order must stay.
    /// </summary>
    public enum Direction
    {
        UP,
        DOWN,
        LEFT,
        RIGHT
    }
}
