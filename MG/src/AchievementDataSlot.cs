/*
 * Empty ScriptableObject base class with no members; AchievementData derives from it.
 */
using UnityEngine;

public class AchievementDataSlot : ScriptableObject
{
    
}
