/*
 * One speed tier for HO item picks: ItemsCount consecutive finds, with the newest and oldest at
 * most Time seconds apart, earn AchievementType.
 */
using UnityEngine;

[System.Serializable]
public class HoPickItemAchievementInfo
{
    public int ItemsCount;
    public float Time;
    public ACHIEVEMENTTYPE AchievementType;

    public HoPickItemAchievementInfo(int ItemsCount, float Time, ACHIEVEMENTTYPE AchievementType)
    {
        this.ItemsCount = ItemsCount;
        this.Time = Time;
        this.AchievementType = AchievementType;
    }
}
