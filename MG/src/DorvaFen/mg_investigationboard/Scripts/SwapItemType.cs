/*
 * Swappable item kinds for this board: a photo or a text.
 */
namespace DorvaFen.mg_investigationboard.Scripts
{
    public enum SwapItemType
    {
        Photo,
        Text
    }
}
