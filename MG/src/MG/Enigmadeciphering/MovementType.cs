/*
 * Four movement directions, each naming its start and end edge.
 */
namespace MG.Enigmadeciphering
{
    public enum MovementType
    {
        TopToBottom,
        BottomToTop,
        LeftToRight,
        RightToLeft
    }
}
