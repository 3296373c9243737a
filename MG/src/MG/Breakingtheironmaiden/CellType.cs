namespace MG.Breakingtheironmaiden
{
    /// <summary>
    /// Follows the scheme editor's cycling order; Unavailable is zero, the value of unset cells.
    /// Only Empty cells block the player. The four directions mark where a cell sends the player.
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
