/*
 * Drag kinds: the X axis, the Y axis, or scale.
 */
namespace MG.Tracker
{
    public enum DRAGABLETYPE
    {
        X,
        Y,
        Scale
    }
}
