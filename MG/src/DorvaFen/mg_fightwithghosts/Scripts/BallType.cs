/*
 * Enums for ball kind, chain or player, and one of three colors.
 */
namespace DorvaFen.mg_fightwithghosts.Scripts
{
    public enum BallType { ChainBall, PlayerBall }
    public enum BallColor { Blue, Yellow, Green }
}
