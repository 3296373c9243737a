/*
 * Grid cell kinds; empty is zero, so default cells are empty.
 */
namespace MG.Snakecatch
{
    public enum cellType
    {
        empty,
        figurine,
        obstacle,
        blocked,
        win,
        lose
    }
}
