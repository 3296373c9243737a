/*
 * Four directions ordered left, down, right, up, indices zero to three.
 */
namespace MG.Safebreaking
{
    public enum Direction
    {
        Left,
        Down,
        Right,
        Up
    }
}
