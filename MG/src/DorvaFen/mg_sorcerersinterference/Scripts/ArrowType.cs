/*
 * Four arrow directions: left, right and the two downward diagonals.
 */
namespace DorvaFen.mg_sorcerersinterference.Scripts
{
    public enum ArrowType
    {
        Left,
        Right,
        DownLeft,
        DownRight
    }
}
