/*
 * Axis selection for a change: X, Y, or both together.
 */
namespace ProjectsFeatures.DetectivesUnited.ParallaxBackground
{
    public enum ChangeDirection
    {
        X, Y, Both
    }
}
