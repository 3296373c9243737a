namespace MG.Debunkerspast
{
    /// <summary>
    /// Whether an arrow shifts a row or a column of tiles.
    /// </summary>
    public enum ARROWTYPE
    {
        ROW,
        COLUMN
    }
}
