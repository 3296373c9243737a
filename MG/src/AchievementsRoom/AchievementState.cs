namespace AchievementsRoom
{
    /// <summary>
    /// Value saved under "Achievement_" + type: 1 once earned, 2 once its slot has been seen.
    /// </summary>
    public enum AchievementState
    {
        Earned = 1,
        Seen = 2
    }
}
