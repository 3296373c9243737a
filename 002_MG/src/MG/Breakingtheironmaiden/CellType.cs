namespace MG.Breakingtheironmaiden
{
    /// <summary>
    /// Follows the scheme editor's cycling order; Unavailable is zero, so unset cells are unavailable.
    /// The four directions mark where a cell sends the player.
    /// </summary>
    public enum CellType
    {
        Unavailable,
        Empty,
        Up,
        Right,
        Down,
        Left,
        Start,
        Finish
    }
}
