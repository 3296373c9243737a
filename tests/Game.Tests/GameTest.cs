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

    /// <summary>Sets the (private) fields of c, as a scene file does; returns c.</summary>
    protected static T With<T>(T c, params (string field, object value)[] fields)
    {
        foreach (var (f, v) in fields) Scenes.Set(c, f, v);
        return c;
    }

    /// <summary>An inactive win ActionList (OnEnableEvent) whose SAVEACTION step saves its own name as done in the scene's event list.</summary>
    protected static GameObject WinEvent(string name)
    {
        var win = Scenes.Obj(name, null, false);
        win.AddComponent<OnEnableEvent>().ActionSteps = new System.Collections.Generic.List<ActionStep> { new ActionStep { Steptype = STEPTYPE.SAVEACTION, String1 = name } };
        return win;
    }

    /// <summary>A UI button (with its Image) under parent.</summary>
    protected static UnityEngine.UI.Button Btn(string name, Transform parent, bool active = true)
    {
        var b = Scenes.Add<UnityEngine.UI.Button>(name, parent, active);
        b.gameObject.AddComponent<UnityEngine.UI.Image>();
        return b;
    }

    /// <summary>Moves the pointer over a world point, as the mouse would.</summary>
    protected static void PointAt(Vector3 world) => Engine.PointerPosition = CameraController.Instance.Camera.WorldToScreenPoint(world);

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

    /// <summary>
    /// The game starts with tutorials on (the casual mode's default); this player turns them off as the options let them:
    /// the settings button, then the game mode's custom mode with its Tutorial toggle off.
    /// </summary>
    protected static void TutorialsOff()
    {
        var options = Settings.Instance.GetComponentInChildren<OptionsScript>(true).transform;
        Click(InterfaceController.Instance.GetButton("SettingsButton"));
        foreach (var control in new[] { "OptionsRoot/GameMode", "GameMode/Mode3", "CustomMode/TutorialToggle", "CustomMode/Ok", "GameMode/Ok", "OptionsRoot/Ok" })
            Click(options.Find(control).gameObject);
        Until(() => !options.gameObject.activeSelf, "the options closed");
    }

    /// <summary>Fills the boot scene's map level with a location for each scene: its gate, player image and five statuses.</summary>
    protected static Map.MapLevel MapLocations(params string[] scenes)
    {
        var level = UnityEngine.Object.FindObjectOfType<Map.MapLevel>(true);
        Scenes.Set(level, "_locations", scenes.Select(scene =>
        {
            var location = Scenes.Add<Map.MapLocation>(scene, level.transform);
            var gate = Scenes.Add<PointerEventsHandler>("Gate", location.transform);
            gate.gameObject.AddComponent<PointerEnterHandler>();
            Scenes.Set(location, "_sceneID", scene);
            Scenes.Set(location, "_gateToScene", gate);
            Scenes.Set(location, "_playerImage", Scenes.Add<UnityEngine.UI.Image>("Player", location.transform));
            Scenes.Set(location, "_statuses", Enum.GetValues<Map.MapManager.LocationStatus>().Take(5).Select(status => Scenes.Set(Scenes.Set(
                new Map.MapLocation.MapLocationStatus(), "_statusName", status), "_statusImage", Scenes.Obj(status.ToString(), location.transform))).ToArray());
            return location;
        }).ToArray());
        return level;
    }

    /// <summary>No error or exception was logged.</summary>
    protected static void NoErrors() =>
        Assert.Empty(Engine.Logs.Where(l => l.Type != LogType.Log && l.Type != LogType.Warning)
            .Select(l => l.ToString()));

    readonly System.Collections.Generic.List<string> _assets = new();

    /// <summary>A data asset (JSON) under the game's Resources, as Addressables/Resources find it by key; removed after the test.</summary>
    protected void Asset(string key, string json)
    {
        var file = Path.Combine(AppContext.BaseDirectory, "Resources", key + ".json");
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllText(file, json);
        _assets.Add(file);
    }

    public void Dispose()
    {
        Engine.Reset();
        foreach (var file in _assets) File.Delete(file);
        Directory.Delete(Home, true);
    }
}
