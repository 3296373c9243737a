namespace MG.Holmesarchive
{
    /// <summary>
    /// Saved as int per piece; a new array starts all Wrong (0), with every piece still draggable.
    /// </summary>
    public enum Side
    {
        Wrong,
        Correct
    }
}
