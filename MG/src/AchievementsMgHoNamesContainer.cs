/*
 * Asset holding the MG and HO scene-name lists that AchievementsController checks names against
 * and counts over, using lowercased names.
 */
using System.Collections.Generic;
using UnityEngine;

public class AchievementsMgHoNamesContainer : ScriptableObject
{
    [SerializeField]
    private List<string> _mgNames;

    [SerializeField]
    private List<string> _hoNames;

    public List<string> MgNames { get { return _mgNames; } set { _mgNames = value; } }

    public List<string> HoNames { get { return _hoNames; } set { _hoNames = value; } }
}
