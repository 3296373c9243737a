/*
 * Swappable item kinds for this microgame: a photo or a text.
 */
namespace DorvaFen.mg_londoncriminals.Scripts
{
    public enum SwapItemType
    {
        Photo,
        Text
    }
}
