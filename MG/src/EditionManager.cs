/*
 * Lazily created singleton that loads the EditionConfig asset once and exposes its settings
 * read-only. On quit, a survey edition outside the editor opens the configured survey URL.
 */
using UnityEngine;

public class EditionManager
{
    public const string CONFIG_PATH = "EditionConfig";

    private static EditionManager _instance;
    private EditionConfig _config;
    
    public static EditionManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new EditionManager();
            }
            return _instance;
        }
    }
    
    public EditionType CurrentEdition
    {
        get { return _config.CurrentEdition; }
    }

    public string SurveyURL
    {
        get { return _config.SurveyURL; }
    }

    public bool AllLevelsPresent
    {
        get { return _config.AllLevelsPresent; }
    }

    public bool IsMoreGamesWindowEnabled
    {
        get { return _config.IsMoreGamesWindowEnabled; }
    }

    public bool IsCheaterEnabled
    {
        get { return _config.IsCheaterEnabled; }
    }

    private EditionManager()
    {
        // Resources.Load returns null when the asset is missing; every property below would then
        // throw.
        _config = Resources.Load<EditionConfig>(CONFIG_PATH);

        // Removing before adding leaves at most one handler on the static quitting event.
        Application.quitting -= OnApplicationQuitting;
        Application.quitting += OnApplicationQuitting;
        
        Log.Info(Log.LogType.Developer, $"Version: {Application.version}, {CurrentEdition}");
    }
    
    private void OnApplicationQuitting()
    {
        if (CurrentEdition == EditionType.SurveyEdition && !string.IsNullOrEmpty(SurveyURL) && !Application.isEditor)
            Application.OpenURL(SurveyURL);
    }
}
