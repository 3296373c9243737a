/*
 * Gravity direction, down or up; down is the default zero value.
 */
namespace MG.PastTwo
{
    public enum Gravitation
    {
        down,
        up
    }
}
