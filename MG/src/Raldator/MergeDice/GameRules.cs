/*
 * Holds game-wide constants: a selection needs at least three tiles to count.
 */
namespace Raldator.MergeDice
{
    public static class GameRules
    {
        public static readonly int MinSelectionSize = 3;
    }
}
