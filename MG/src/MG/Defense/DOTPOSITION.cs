/*
 * Relative positions: four directions, plus exact and near equality outcomes.
 */
namespace MG.Defense
{
    public enum DOTPOSITION
    {
        LEFT,
        RIGHT,
        UP,
        DOWN,
        EQUAL,
        ALMOSTOREQUAL
    }
}
