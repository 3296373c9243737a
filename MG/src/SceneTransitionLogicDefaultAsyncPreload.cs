/*
 * Swaps the current scene for another behind a fader scene, using coroutines run on the Settings
 * instance. The coroutine loads the fader additively and starts the target scene loading with
 * activation held back. It then fades in, waits for any running Executor work, and unloads and
 * destroys the old scene before letting the target activate. After the fader fades out and
 * unloads, it clears the loading flag, runs the caller's callback, raises OnSceneLoaded, then
 * waits for the old scene's unload to end and frees unused assets.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneTransitionLogicDefaultAsyncPreload : ISceneTransitionLogic
{
    private string _currentSceneName;
    private Coroutine _loadingCoroutine;

    public event Action<string> OnSceneLoadBegun;
    public event Action<string> OnSceneLoaded;

    /// <summary>
    /// This turns false before the old scene has finished unloading, because OnSceneLoadProcessed
    /// clears the coroutine reference first.
    /// </summary>
    public bool IsLoadingInProgress => _loadingCoroutine != null;
    public string CurrentSceneName => _currentSceneName;
    public SceneTransitionLogicDefaultAsyncPreload()
    {
        _currentSceneName = SceneManager.GetActiveScene().name;
    }

    public void LoadScene(string sceneName, Action onComplete)
    {
        _loadingCoroutine = Settings.Instance.StartCoroutine(ProcessLoadingSceneCoroutine(sceneName, onComplete));
    }

    public void Dispose()
    {
        OnSceneLoaded = null;
        OnSceneLoadBegun = null;
    }

    private IEnumerator ProcessLoadingSceneCoroutine(string sceneName, Action onComplete)
    {
        var oldSceneName = _currentSceneName;
        var faderSceneName = "SceneTransitionFader";
        yield return LoadScene(faderSceneName);

        var preloadSceneOperation = PreLoadScene(sceneName);

        var rootGameObjects = SceneManager.GetSceneByName(faderSceneName).GetRootGameObjects();
        // The first root object of the fader scene is expected to carry the fader component.
        var fader = rootGameObjects[0].GetComponent<SceneTransitionFader>();

        // Transitions into or out of InitializationScene notify the video controller and draw the
        // fader at sorting order 200 instead of 115.
        if(sceneName == "InitializationScene" || oldSceneName == "InitializationScene")
        {
            VideoSystem.VideoController.Instance.OnExitFromMenu();
            fader.SetSortingOrder(200);
        }
        else
        {
            fader.SetSortingOrder(115);
        }

        yield return fader.SetFaderVisible(true);

        if (Executor.Instance != null && Executor.Instance.IsExecuteInProgress)
        {
            Log.Info(Log.LogType.Developer, "Wait for running executions " + oldSceneName);
            yield return new WaitWhile(() => Executor.Instance.IsExecuteInProgress);
        }

        OnSceneLoadBegun.Invoke(sceneName);

        var unloadOldSceneOperation = SceneManager.UnloadSceneAsync(oldSceneName);
        var oldScene = SceneManager.GetSceneByName(oldSceneName);
        // Root objects are destroyed at once rather than left in place while the asynchronous
        // unload runs.
        foreach (GameObject gameObject in oldScene.GetRootGameObjects())
        {
            UnityEngine.Object.Destroy(gameObject);
        }

        yield return null;

        _currentSceneName = sceneName;
        while (!preloadSceneOperation.isDone)
        {
            yield return null;
            // While allowSceneActivation is false, Unity holds the progress at 0.9, so reaching
            // that value means the preload is complete and activation can be allowed.
            if (preloadSceneOperation.progress >= 0.9f)
            {
                preloadSceneOperation.allowSceneActivation = true;
            }
        }
        yield return fader.SetFaderVisible(false);
        var unloadFaderOperation = SceneManager.UnloadSceneAsync(faderSceneName);
        while (!unloadFaderOperation.isDone)
        {
            yield return null;
        }

        OnSceneLoadProcessed(onComplete);

        while (!unloadOldSceneOperation.isDone)
        {
            yield return null;
        }

        Resources.UnloadUnusedAssets();
    }

    private void OnSceneLoadProcessed(Action onComplete)
    {
        _loadingCoroutine = null;
        onComplete?.Invoke();
        OnSceneLoaded.Invoke(_currentSceneName);
        Log.Info(Log.LogType.Developer, $"Loaded scene {_currentSceneName}");
    }

    private static IEnumerator LoadScene(string sceneName)
    {
        var operation = SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);
        operation.allowSceneActivation = true;
        while (!operation.isDone)
        {
            yield return null;
        }
    }
    private static AsyncOperation PreLoadScene(string sceneName)
    {
        var operation = SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);
        operation.allowSceneActivation = false;
        return operation;
    }
}
