namespace BonusRoom
{
    /// <summary>
    /// Which preview of the bonus room a PreViewController shows.
    /// </summary>
    public enum BONUSROOMPREVIEWID
    {
        EXPEDITION,
        MUSIC,
        WALLPAPERS,
        SCREENSAVER,
        PUZZLES,
        HOPS,
        BONUSCHAPTER
    }
}
