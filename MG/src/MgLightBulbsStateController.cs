/// <summary>
/// Holds which bulb the arrow points to and an integer state per bulb.
/// </summary>
public class MgLightBulbsStateController
{
    private int _bulbArrowPointsTo = 0;
    private int[] _bulbsState;
    public int BulbArrowPointsTo { get => _bulbArrowPointsTo; set => _bulbArrowPointsTo = value; }
    public int[] BulbsState { get => _bulbsState; set => _bulbsState = value; }
}
