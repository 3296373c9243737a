/*
 * Asset of per-build edition settings, loaded by EditionManager from Resources under
 * "EditionConfig".
 */
using UnityEngine;

public class EditionConfig : ScriptableObject
{
    [SerializeField] private EditionType _currentEdition;
    [SerializeField] private bool _isMoreGamesWindowEnabled;
    [SerializeField] private string _surveyURL;
    [SerializeField] private bool _allLevelsPresent;
    [SerializeField] private int _maxLevel;

    public EditionType CurrentEdition
    {
        get { return _currentEdition; }
        set { _currentEdition = value; }
    }

    /// <summary>
    /// Always false: the getter ignores any value, and the setter discards assignments.
    /// </summary>
    public bool IsCheaterEnabled
    {
        get
        {
            return false;
        }
        set { }
    }

    public bool IsMoreGamesWindowEnabled
    {
        get { return _isMoreGamesWindowEnabled; }
        set { _isMoreGamesWindowEnabled = value; }
    }

    public string SurveyURL
    {
        get { return _surveyURL; }
        set { _surveyURL = value; }
    }

    public bool AllLevelsPresent
    {
        get { return _allLevelsPresent; }
        set { _allLevelsPresent = value; }
    }

    public int MaxLevel
    {
        get { return _maxLevel; }
        set { _maxLevel = value; }
    }
}
