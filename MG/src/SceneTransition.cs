/*
 * Acts as the static entry point for changing scenes. Unity creates one instance at startup, which
 * wraps an ISceneTransitionLogic and re-raises its begin and loaded events. SwitchToScene turns
 * away a request while another is loading. Otherwise it takes a LockController lock owned by this
 * instance, hides the HO mini task panel and records collectibles and events on the current
 * location. It then updates player save state for the destination and passes the final scene name
 * to the logic. The OnSceneLoaded relay releases the lock.
 */
using System;
using System.Linq;
using UnityEngine;
using DG.Tweening;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.SceneManagement;
using Utilities;
using HOSystem;
using Map;

internal sealed class SceneTransition
{
    /// <summary>
    /// Starting with empty handlers lets these events be invoked without null checks.
    /// </summary>
    public static event Action<string> OnSceneLoadBegun = (name) => { };
    public static event Action<string> OnSceneLoaded = (name) => { };
    
    /// <summary>
    /// Switching to these scenes neither lowercases the name nor records it as the player's current
    /// scene.
    /// </summary>
    private static readonly string[] _menuLocations = { "SceneTransitionFader", "MainMenu", "InitializationScene", "BonusRoom" };
    
    private static SceneTransition _instance;
    private ISceneTransitionLogic _logic;
    
    public static SceneTransition Instance => _instance;
    public bool IsLoadingInProgress => Instance._logic.IsLoadingInProgress;
    public string CurrentSceneName => Instance._logic.CurrentSceneName;
    
    /// <summary>
    /// Unity calls this once at startup; before that, Instance is null.
    /// </summary>
    [RuntimeInitializeOnLoadMethod]
    private static void Initialize()
    {
        _instance = new SceneTransition();
    }
    
    private SceneTransition()
    {
        SetLoadLogic(new SceneTransitionLogicDefaultAsyncPreload());
        Cheater_AddConsoleCommands();
    }

    /// <summary>
    /// Disposing the old logic clears its event subscribers, so only the newly installed logic can
    /// reach the relays.
    /// </summary>
    private void SetLoadLogic(ISceneTransitionLogic logic)
    {
        if (_logic != null)
        {
            _logic.Dispose();
        }
        
        _logic = logic;
        _logic.OnSceneLoadBegun += (name) => { OnSceneLoadBegun(name); };
        _logic.OnSceneLoaded += (name) =>
        {
            // Releases the lock taken in SwitchToScene; both calls pass Instance as the owner.
            if (LockController.Instance != null) { LockController.Instance.UnLock(Instance); }
            OnSceneLoaded(name);
        };
    }
    
    public static void SwitchToScene(string sceneName, Action onComplete = null, bool doNotSave = false)
    {
        if (Instance.IsLoadingInProgress)
        {
            Log.Error(Log.LogType.All, "Loading new scene rejected - previous loading still in progress! " + sceneName);
            return;
        }
        
        if (sceneName == "InitializationScene")
        {
            OptionsScript.OnGoToMainMenu?.Invoke();
        }
        
        if (LockController.Instance != null) { LockController.Instance.Lock(Instance); }

        if (HOManager.Instance != null && HOManager.Instance.MiniTaskPanel.IsShown)
        {
            HOManager.Instance.MiniTaskPanel.HideImmediately();
        }
        
        if (LocationController.Current)
        {
            LocationController.Current.SetActiveCollectibles();
            if (PlayerInfo.Instance.IsStoryMode)
            {
                LocationController.Current.SetActiveEvents();
            }
        }

        // GetBuildIndexByScenePath returns -1 for a scene missing from the build settings, so the
        // outro falls back to the player's FirstScene2Level.
        if (sceneName == "rm_outro" && SceneUtility.GetBuildIndexByScenePath(sceneName) == -1)
        {
            sceneName = PlayerInfo.Instance.FirstScene2Level;
        }
        
        if (PlayerInfo.Instance != null)
        {
            // The flag passed is true only when the target is the main menu.
            PlayerInfo.Instance.ResetLocationVariables(sceneName == "MainMenu");
            
            // In expedition mode a target starting with "rm_" is stored under
            // "expedition_expeditionScene" and written to disk at once.
            if (PlayerInfo.CurrentLevelMode == PlayerInfo.LevelMode.expedition && sceneName.StartsWith("rm_"))
            {
                SaverAdapter.SetString("expeditionScene", sceneName);
                SaverAdapter.Save();
            }

            if (!_menuLocations.Contains(sceneName) && !doNotSave)
            {
                // Lowercasing also changes the name passed to the logic, so "Rm_Forest" is loaded
                // as "rm_forest".
                sceneName = sceneName.ToLower();
                PlayerInfo.Instance.SetCurrentScene(sceneName);
                
                if (MapManager.Instance != null)
                {
                    MapManager.Instance.OnGoToLocation(sceneName);
                }
            }
        }
        
        Instance._logic.LoadScene(sceneName, onComplete);
    }
    
    private void Cheater_AddConsoleCommands()
    {
    }

    private void Cheater_RemoveConsoleCommands()
    {
    }
}
