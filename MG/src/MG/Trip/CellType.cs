/*
 * Cell kinds; Unavailable is zero, so unset cells read as unavailable.
 */
namespace MG.Trip
{
    public enum CellType
    {
        Unavailable,
        Empty,
        Start,
        Finish
    }
}
