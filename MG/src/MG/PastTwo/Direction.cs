/*
 * Horizontal direction, left or right; left is the default zero value.
 */
namespace MG.PastTwo
{
    public enum Direction
    {
        left,
        right
    }
}
