using System;
using System.IO;
using System.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// Base of the job tests: each test boots the game from host/'s boot scene with its saves under a fresh temporary
/// home, lets the game load the job's scene (a builder registered under the scene's name), plays it with pointer
/// events and runs frames. The engine is reset and the home deleted afterwards.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected readonly string Home = Directory.CreateTempSubdirectory("mg-home-").FullName;

    /// <summary>Boots to the first standard-level scene, whose content <paramref name="firstScene"/> builds.</summary>
    protected void Boot(Action<Scene> firstScene = null, params (string name, Action<Scene> build)[] scenes)
    {
        var all = firstScene == null ? scenes : scenes.Append((BootScene.FirstSceneStandartLevel, firstScene)).ToArray();
        Assert.True(BootScene.Boot(Home, 3000, all), "the game did not reach the player's first scene");
    }

    /// <summary>Switches to another scene through the game's SceneTransition and waits until it is loaded.</summary>
    protected void GoTo(string sceneName)
    {
        SceneTransition.SwitchToScene(sceneName);
        Assert.True(Engine.RunUntil(() => !SceneTransition.Instance.IsLoadingInProgress && SceneTransition.Instance.CurrentSceneName == sceneName, 3000),
            "scene " + sceneName + " was not loaded");
    }

    protected static void Frames(int count = 1) => Engine.Step(count);

    protected static void Until(Func<bool> condition, string what, int maxFrames = 3000) =>
        Assert.True(Engine.RunUntil(condition, maxFrames), "timed out waiting for " + what);

    protected static PointerEventData Pointer(GameObject target = null, Vector2 position = default) =>
        new PointerEventData(EventSystem.current) { position = position, pointerPress = target };

    protected static void Click(GameObject target) => ExecuteEvents.Execute(target, Pointer(target), ExecuteEvents.pointerClickHandler);
    protected static void Click(Component target) => Click(target.gameObject);

    protected static void Down(GameObject target, Vector2 position = default) => ExecuteEvents.Execute(target, Pointer(target, position), ExecuteEvents.pointerDownHandler);
    protected static void Up(GameObject target, Vector2 position = default) => ExecuteEvents.Execute(target, Pointer(target, position), ExecuteEvents.pointerUpHandler);

    /// <summary>Begin drag, drag to <paramref name="to"/>, end drag, as the event system sends them.</summary>
    protected static void Drag(GameObject target, Vector2 from, Vector2 to)
    {
        var data = Pointer(target, from);
        data.pointerDrag = target;
        ExecuteEvents.Execute(target, data, ExecuteEvents.beginDragHandler);
        data.delta = to - from;
        data.position = to;
        ExecuteEvents.Execute(target, data, ExecuteEvents.dragHandler);
        Frames();
        ExecuteEvents.Execute(target, data, ExecuteEvents.endDragHandler);
    }

    /// <summary>No error or exception was logged.</summary>
    protected static void NoErrors() =>
        Assert.Empty(Engine.Logs.Where(l => l.Type != LogType.Log && l.Type != LogType.Warning)
            .Select(l => l.ToString()));

    public void Dispose()
    {
        Engine.Reset();
        Directory.Delete(Home, true);
    }
}
