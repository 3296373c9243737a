/*
 * Moves between content scenes by covering the screen with an additively loaded fader scene,
 * swapping the old scene for the new one underneath it, and then removing the fader. The
 * constructor builds a table of scene names to Addressables keys once, from the locations labelled
 * "Scenes". That table decides, per scene, whether Addressables or SceneManager loads it, and a
 * SceneData record carries that choice through to the unload step. LoadScene runs the whole
 * sequence as a coroutine hosted by Settings.Instance, and IsLoadingInProgress stays true until
 * the completion callbacks are about to run.
 */
using System;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Newtonsoft.Json;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;
using Utilities;

/// <summary>
/// Loads scenes additively, using Addressables when the scene is registered under the "Scenes"
/// label, otherwise the built-in SceneManager.
/// </summary>
public class SceneTransitionLogicAddressables : ISceneTransitionLogic
{
    /// <summary>
    /// Starts as the scene active at construction, is replaced by each requested scene, and is
    /// handed to UnloadScene at the next transition.
    /// </summary>
    private SceneData _currentSceneData;
    private Coroutine _loadingCoroutine;
    /// <summary>
    /// Maps a scene name to its full Addressables primary key; names missing from this table are
    /// loaded through SceneManager.
    /// </summary>
    private Dictionary<string, string> _scenesKeysByName;
    
    public event Action<string> OnSceneLoadBegun;
    public event Action<string> OnSceneLoaded;
    
    /// <summary>
    /// Non-null only between the start of a transition coroutine and OnSceneLoadProcessed.
    /// </summary>
    public bool IsLoadingInProgress => _loadingCoroutine != null;
    public string CurrentSceneName => _currentSceneData.SceneName;

    public SceneTransitionLogicAddressables()
    {
        _currentSceneData = new SceneData(SceneManager.GetActiveScene().name);
        _scenesKeysByName = new Dictionary<string, string>();

        var locations = AddressablesUtils.FindResourceLocationsByLabel("Scenes");
        foreach (var location in locations)
        {
            // Strips 7 leading and 6 trailing characters from the key to get the scene name. A
            // duplicate name would throw in Add.
            string name = location.PrimaryKey.Substring(7, location.PrimaryKey.Length - 13);
            _scenesKeysByName.Add(name, location.PrimaryKey);
        }
    }

    void ISceneTransitionLogic.LoadScene(string sceneName, Action onComplete)
    {
        // The coroutine needs a MonoBehaviour host, and this class derives from none, so
        // Settings.Instance runs it.
        _loadingCoroutine = Settings.Instance.StartCoroutine(ProcessLoadingSceneCoroutine(sceneName, onComplete));
    }
    
    void ISceneTransitionLogic.Dispose()
    {
        // Clears every subscriber list so this object no longer references its listeners.
        OnSceneLoaded = null;
        OnSceneLoadBegun = null;
    }
    
    /// <summary>
    /// Order: show fader, wait for running executions, unload the old scene, load the new one, hide
    /// and unload the fader, free assets. The fader covers the screen while no content scene is
    /// loaded.
    /// </summary>
    private IEnumerator ProcessLoadingSceneCoroutine(string sceneName, Action onComplete)
    {
        var oldSceneData = _currentSceneData;
        // The fader gets its own SceneData, so it goes through the same
        // Addressables-or-SceneManager choice and is unloaded by the same route it was loaded
        // with.
        var faderSceneData = new SceneData("SceneTransitionFader");
        
        yield return LoadScene(faderSceneData);
        // Assumes the fader scene's first root object holds the SceneTransitionFader.
        var fader = SceneManager.GetSceneByName(faderSceneData.SceneName).GetRootGameObjects()[0].GetComponent<SceneTransitionFader>();
        if (sceneName == "InitializationScene" || oldSceneData.SceneName == "InitializationScene")
        {
            // Sort order 200 when entering or leaving the initialization scene, otherwise 115.
            fader.SetSortingOrder(200);
        }
        else
        {
            fader.SetSortingOrder(115);
        }
        yield return fader.SetFaderVisible(true);

        // Waiting here, with the fader already shown, keeps the old scene loaded until running
        // executions finish.
        if (Executor.Instance != null && Executor.Instance.IsExecuteInProgress)
        {
            Log.Info(Log.LogType.Developer, "Wait for running executions " + oldSceneData.SceneName);
            yield return new WaitWhile(() => Executor.Instance.IsExecuteInProgress);
        }

        OnSceneLoadBegun(sceneName);
        yield return UnloadScene(oldSceneData);
        // A fresh SceneData is created before loading so that LoadScene can record on it whether
        // Addressables was used, which the next transition's UnloadScene reads.
        _currentSceneData = new SceneData(sceneName);
        yield return LoadScene(_currentSceneData);
        
        if (faderSceneData != null && fader != null)
        {
            yield return fader.SetFaderVisible(false);
            yield return UnloadScene(faderSceneData);
        }
        
        // Runs after both unloads so that assets referenced only by the old scene or the fader can
        // be freed.
        yield return UnloadUnusedAssets();

        OnSceneLoadProcessed(onComplete);
    }

    private IEnumerator UnloadUnusedAssets()
    {
        AsyncOperation unloadOperation = Resources.UnloadUnusedAssets();
        while (!unloadOperation.isDone)
        {
            yield return null;
        }
    }
    
    private void OnSceneLoadProcessed(Action onComplete)
    {
        // Cleared before callbacks run so a callback can start another transition.
        _loadingCoroutine = null;
        onComplete?.Invoke();
        OnSceneLoaded(_currentSceneData.SceneName);
        Log.Info(Log.LogType.Developer, "Loaded scene " + _currentSceneData.SceneName);
    }
    
    private IEnumerator LoadScene(SceneData sceneData)
    {
        // A name not in the table, such as a scene present only in the build settings, goes
        // straight to SceneManager.
        if (!_scenesKeysByName.TryGetValue(sceneData.SceneName, out string addressablesKey))
        {
            yield return LoadSceneDefault(sceneData);
            yield break;
        }
        AsyncOperationHandle<IList<IResourceLocation>> assetLocation = Addressables.LoadResourceLocationsAsync(addressablesKey);
        while (!assetLocation.IsDone)
        {            
            yield return null;
        }

        // An empty location list is treated like a failure, since First() below needs at least one
        // location.
        if (assetLocation.Status == AsyncOperationStatus.Failed || assetLocation.Result.Count == 0)
        {
            Log.Info(Log.LogType.Developer, "Addressables load failed - retrying using classic SceneManager");
            yield return LoadSceneDefault(sceneData);
        }
        else
        {
            // Recorded so UnloadScene releases the scene through Addressables with its handle
            // rather than through SceneManager.
            sceneData.IsAddressableScene = true;
            // Only the first matching location is loaded, and the final true activates the scene
            // as soon as it has loaded.
            sceneData.AdressableSceneHandler = Addressables.LoadSceneAsync(assetLocation.Result.First(), LoadSceneMode.Additive, true);
            while (!sceneData.AdressableSceneHandler.IsDone)
            {
                yield return null;
            }
        }
    }
    
    private static IEnumerator UnloadScene(SceneData sceneData)
    {
        // A null record means nothing was loaded, so there is nothing to unload.
        if (sceneData == null) yield break;

        if (!sceneData.IsAddressableScene)
        {
            var operation = SceneManager.UnloadSceneAsync(sceneData.SceneName);
            while (!operation.isDone)
            {
                yield return null;
            }
        }
        else
        {
            // The true argument releases the handle once the scene has unloaded.
            var operation = Addressables.UnloadSceneAsync(sceneData.AdressableSceneHandler, true);
            while (!operation.IsDone)
            {
                yield return null;
            }
        }  
    }
    
    private static IEnumerator LoadSceneDefault(SceneData sceneData)
    {
        var operation = SceneManager.LoadSceneAsync(sceneData.SceneName, LoadSceneMode.Additive);
        // With activation allowed, isDone can become true; with it disallowed, the operation would
        // stall before activation and this loop would never exit.
        operation.allowSceneActivation = true;
        while (!operation.isDone)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Records how one scene was loaded. IsAddressableScene stays false for SceneManager loads, so
    /// UnloadScene then unloads the scene by name through SceneManager.
    /// </summary>
    public class SceneData
    {
        public bool IsAddressableScene;
        public AsyncOperationHandle<SceneInstance> AdressableSceneHandler;
        public string SceneName;

        public SceneData(string sceneName)
        {
            SceneName = sceneName;
        }
    }
}
