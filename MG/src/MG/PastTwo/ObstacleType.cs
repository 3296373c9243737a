/*
 * Obstacle kinds: wall, wind, loot, turn, and death and win triggers.
 */
namespace MG.PastTwo
{
    public enum ObstacleType
    {
        wall,
        wind,
        deathTrigger,
        loot,
        winTrigger,
        turn
    }
}
