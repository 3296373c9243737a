/*
 * Serializable map from achievement type to its AchievementData. Both constructors give the base
 * class fresh key and value lists, and the sized constructor presets their capacity.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class AchievementsDictionary : UnitySerializedDictionary<ACHIEVEMENTTYPE, AchievementData>
{
    public AchievementsDictionary() : base()
    {
        keyData = new List<ACHIEVEMENTTYPE>();
        valueData = new List<AchievementData>();
    }

    public AchievementsDictionary(int size)
    {
        keyData = new List<ACHIEVEMENTTYPE>(size);
        valueData = new List<AchievementData>(size);
    }

}
