/// <summary>
/// A UI request carrying one achievement slot under its request name.
/// </summary>
public class UIRequestAchievementData : UIRequest
{
    public AchievementDataSlot Achievement;
    public UIRequestAchievementData(string requestName, AchievementDataSlot data) : base(requestName)
    {
        Achievement = data;
    }
}
