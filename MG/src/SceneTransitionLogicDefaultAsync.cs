/*
 * Runs the whole scene change as one coroutine hosted on Settings.Instance. It loads the fader
 * scene additively, fades it in and waits for Executor. It then unloads the old scene, loads the
 * new one additively, fades out and unloads the fader, frees unused assets and reports.
 * IsLoadingInProgress stays true from LoadScene until OnSceneLoadProcessed clears the coroutine
 * handle. OnSceneLoadBegun fires before the old scene is unloaded, and onComplete runs before
 * OnSceneLoaded.
 */
using System;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

public class SceneTransitionLogicDefaultAsync : ISceneTransitionLogic
{
    private string _currentSceneName;
    private Coroutine _loadingCoroutine;
    
    public event Action<string> OnSceneLoadBegun;
    public event Action<string> OnSceneLoaded;
    
    public bool IsLoadingInProgress => _loadingCoroutine != null;
    public string CurrentSceneName => _currentSceneName;

    public SceneTransitionLogicDefaultAsync()
    {
        // The scene that is active at construction becomes the first one unloaded by a transition.
        _currentSceneName = SceneManager.GetActiveScene().name;
    }

    void ISceneTransitionLogic.LoadScene(string sceneName, Action onComplete)
    {
        // The coroutine runs on Settings.Instance, so its life depends on that object.
        _loadingCoroutine = Settings.Instance.StartCoroutine(ProcessLoadingSceneCoroutine(sceneName, onComplete));
    }
    
    void ISceneTransitionLogic.Dispose()
    {
        OnSceneLoaded = null;
        OnSceneLoadBegun = null;
    }
    
    private IEnumerator ProcessLoadingSceneCoroutine(string sceneName, Action onComplete)
    {
        var oldSceneName = _currentSceneName;
        var faderSceneName = "SceneTransitionFader";

        yield return LoadScene(faderSceneName);
        // The fader component is taken from the first root object of the fader scene.
        var fader = SceneManager.GetSceneByName(faderSceneName).GetRootGameObjects()[0].GetComponent<SceneTransitionFader>();
        // Transitions into or out of InitializationScene draw the fader at sorting order 200; all
        // others use 115.
        if (sceneName == "InitializationScene" || oldSceneName == "InitializationScene")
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
            // Unloading waits until the Executor reports no running execution, so the old scene is
            // still loaded while those executions finish.
            yield return new WaitWhile(() => Executor.Instance.IsExecuteInProgress);
        }

        OnSceneLoadBegun(sceneName);
        yield return UnloadScene(oldSceneName);
        _currentSceneName = sceneName;
        yield return LoadScene(_currentSceneName);
        
        if (faderSceneName != null && fader != null)
        {
            yield return fader.SetFaderVisible(false);
            yield return UnloadScene(faderSceneName);
        }
        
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
        // The handle is cleared before the callbacks, so a callback can start a new transition
        // without being rejected.
        _loadingCoroutine = null;
        onComplete?.Invoke();
        OnSceneLoaded(_currentSceneName);
        Log.Info(Log.LogType.Developer, "Loaded scene " + _currentSceneName);
    }
    
    private static IEnumerator LoadScene(string sceneName)
    {
        // Loading additively lets the fader scene and the target scene be open together.
        var operation = SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);
        operation.allowSceneActivation = true;
        while (!operation.isDone)
        {
            yield return null;
        }
    }
    
    private static IEnumerator UnloadScene(string sceneName)
    {
        // A null name ends the coroutine immediately and skips unloading.
        if (sceneName == null) yield break;
        
        var operation = SceneManager.UnloadSceneAsync(sceneName);
        while (!operation.isDone)
        {
            yield return null;
        }
    }
}
