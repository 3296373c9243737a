/// <summary>
/// Achievements. The int value is the save key suffix ("Achievement_" + value) and the index the
/// interface buttons pass, so the order must stay.
/// </summary>
public enum ACHIEVEMENTTYPE
{
    ONEMGNOSKIP,
    THREEMGNOSKIP,
    FIVEMGNOSKIP,
    TENMGNOSKIP,
    ALLMGNOSKIP,
    ONEHONOHINT,
    THREEHONOHINT,
    FIVEHONOHINT,
    TENHONOHINT,
    ALLHONOHINT,
    THREEHOFAST,
    FIVEHOFAST,
    TENHOFAST,
    THREEITEMSEC,
    FIVEITEMSEC,
    TENITEMSEC,
    ONEMINUTEHO,
    ONEMINUTEMG,
    NOMISSCLICKHO,
    COLLECT_ALL_SECERETS,
    COMPLETE_GAME_COLLECTIBLES
}
