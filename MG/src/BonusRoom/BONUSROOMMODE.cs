/// <summary>
/// Sub-room the bonus room opens on.
/// </summary>
public enum BONUSROOMMODE
{
    DEFAULT,
    SECRETROOM,
    ACHIEVEMENTS,
    COLLECTIBLES
}
