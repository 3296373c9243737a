/*
 * Four arrow directions: left, right, up and down.
 */
namespace DorvaFen.mmg_thereminplaying.Scripts
{
    public enum ArrowType
    {
        Left,
        Right,
        Up,
        Down
    }
}
