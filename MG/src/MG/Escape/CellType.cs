/*
 * Cell kinds; empty is zero, so default cells are empty.
 */
namespace MG.Escape
{
    public enum CellType
    {
        empty,  
        trap
    }
}
