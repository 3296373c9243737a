/// <summary>
/// Automatic play-through bot used in testing; while it runs, focus loss does not pause the game.
/// </summary>
public static class BotController
{
    public static bool IsActive { get; private set; }
}
