/*
 * Player states; walk is zero, so a default state is walk.
 */
namespace MG.PastTwo
{
    public enum PlayerState
    {
        walk,
        fall,
        win,
        death
    }
}
