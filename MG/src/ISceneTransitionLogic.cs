using System;

/// <summary>
/// A way of loading scenes that SceneTransition delegates to.
/// </summary>
public interface ISceneTransitionLogic
{
    event Action<string> OnSceneLoadBegun;
    event Action<string> OnSceneLoaded;

    bool IsLoadingInProgress { get; }
    string CurrentSceneName { get; }

    void LoadScene(string sceneName, Action onComplete);

    void Dispose();
}
