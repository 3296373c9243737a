using System;
using System.Collections.Generic;
using System.Linq;
using HOSystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Hidden-object jobs (JOBS.md rows 219-239): an ho_ scene (LocationController + HOController) played with pointer events.</summary>
public class HOTests : GameTest
{
    const string Ho = "ho_test";
    HOController _ho;
    GameObject _win;

    static T Stage<T>(T stage, string name = "s1") where T : HOStageBase
    {
        stage.StageName = name;
        stage.WinActionList = new List<ActionStep>();
        return stage;
    }

    /// <summary>A scene object the player clicks: a collider and the click-found component.</summary>
    static GameObject Item(string name, Transform parent = null)
    {
        var go = Scenes.Obj(name, parent);
        go.AddComponent<BoxCollider2D>();
        go.AddComponent<OnHOSpriteFoundClickEvent>().disableAfterFoundObjects = new List<GameObject>();
        return go;
    }

    /// <summary>A stage finding its tasks' objects, pictured in the item panel by "&lt;task&gt;ItemPanelObject".</summary>
    static HOStageWithItemPanel ItemStage(string name, params HOTask[] tasks)
    {
        foreach (var t in tasks) Scenes.Obj(t.TaskName + "ItemPanelObject");
        return Stage(new HOStageWithItemPanel { TaskList = tasks.ToList() }, name);
    }

    static HOTask Task(string name, params GameObject[] objects) => new HOTask(name) { ListTaskGameObjects = objects.ToList() };

    /// <summary>The win ActionList: saves its own name as done in the scene's event list.</summary>
    static GameObject WinEvent(string name)
    {
        var win = Scenes.Obj(name, null, false);
        win.AddComponent<OnEnableEvent>().ActionSteps = new List<ActionStep> { new ActionStep { Steptype = STEPTYPE.SAVEACTION, String1 = name } };
        return win;
    }

    static LocationController Location(params GameObject[] events)
    {
        var location = Scenes.Add<LocationController>("Location");
        foreach (var f in new[] { "_areaMmgs", "_areaMhos", "_areaInteractives", "_locationCollectibles" }) Scenes.Set(location, f, new List<GameObject>());
        Scenes.Set(location, "_areaEvents", events.ToList());
        return location;
    }

    /// <summary>Boots, then loads the ho_ scene that <paramref name="stages"/> fills (objects, then the stages of its HOController).</summary>
    void PlayHo(Func<HOStageBase[]> stages, HOWINTYPE winType = HOWINTYPE.WithoutDialogWindow, Action more = null)
    {
        Boot(null, (Ho, scene =>
        {
            WirePanels();
            _win = WinEvent("win_ho_test");
            Location(_win);
            _ho = Scenes.Add<HOController>("HOController");
            _ho.WinObject = _win;
            _ho.WinType = winType;
            _ho.HOStages = stages().ToList();
            more?.Invoke();
        }));
        GoTo(Ho);
        Frames(2);
    }

    /// <summary>Persistent parts the boot scene lacks (asked of the lead): the HOManager panels' serialized parts,
    /// the tutorials (the player has skipped them) and ProgramAnimationsManager.</summary>
    static void WirePanels()
    {
        if (!ProgramAnimationsManager.Instance) Scenes.Add<ProgramAnimationsManager>("ProgramAnimationsManager");
        var tutorials = UnityEngine.Object.FindObjectOfType<TutorialCanvas>();
        var container = ScriptableObject.CreateInstance<TutorialContainer>();
        Scenes.Set(container, "_data", new[] { "HOTaskListTutorial", "HOhintTutorial", "MGinfoTutorial", "MGSkipResetTutorial" }
            .Select(n => Scenes.Add<TutorialController>(n, tutorials.transform, false).gameObject).ToList());
        Scenes.Set(tutorials, "_container", container);
        tutorials.SkipAll();
        var achievements = UnityEngine.Object.FindObjectOfType<AchievementsViewController>();
        var slot = Scenes.Add<AchievementsViewSlot>("Slot", achievements.transform);
        foreach (var f in new[] { "_name", "_description" }) Scenes.Set(slot, f, Scenes.Add<TextMeshProUGUI>(f, slot.transform));
        Scenes.Set(slot, "_icon", Scenes.Add<Image>("Icon", slot.transform));
        achievements.Slots.Add(slot);
        slot.Init();
        var items = HOManager.Instance.ItemPanel;
        Scenes.Set(items, "_itemsRoot", Scenes.Obj("Items", items.transform).transform);
        Scenes.Set(items, "_lockSpritePrefab", Scenes.Obj("Lock", items.transform, false));
        Scenes.Set(items, "_counterPrefab", Scenes.Add<TextMeshProUGUI>("Counter", items.transform, false).gameObject);
        items._arrowLeftButton = Scenes.Add<Button>("Left", items.transform);
        items._arrowRightButton = Scenes.Add<Button>("Right", items.transform);
        var tasks = HOManager.Instance.TaskPanel;
        Scenes.Set(tasks, "_labelsRoot", Scenes.Add<RectTransform>("Labels", tasks.transform));
        Scenes.Set(tasks, "_labelPrefab", Scenes.Add<TextMeshProUGUI>("Label", tasks.transform, false).gameObject);
        var mini = HOManager.Instance.MiniTaskPanel;
        mini.root.AddComponent<CanvasGroup>();
        With(mini, ("_labelsRoot", Scenes.Add<RectTransform>("Labels", mini.root.transform)), ("_labelPrefab", Scenes.Add<TextMeshProUGUI>("Label", mini.transform, false).gameObject),
            ("_lockSpritePrefab", Scenes.Obj("Lock", mini.transform, false)), ("_counterPrefab", Scenes.Add<TextMeshProUGUI>("Counter", mini.transform, false).gameObject));
        HOManager.Instance.MissclickPrefab.AddComponent<Animator>();
        HOMissClickManager.Init();
        HOManager.Instance.FindParticlePrefab = Scenes.Add<ParticleSystem>("FindParticles", HOManager.Instance.transform, false).gameObject;
        var dialog = HOManager.Instance.DialogWin;
        dialog.gameObject.AddComponent<CanvasGroup>();
        var ok = Scenes.Add<Button>("Ok", dialog.transform);
        ok.onClick.AddListener(dialog.PressOkButton);
        Scenes.Set(dialog, "WinItemIconImage", Scenes.Add<Image>("Icon", dialog.transform));
        Scenes.Set(dialog, "_buttons", new[] { ok });
    }

    static string Dump => string.Join("\n", StandIn.Engine.Logs.Where(l => l.Type != LogType.Log && l.Type != LogType.Warning && !(l.Exception is DllNotFoundException)).Select(l => l.ToString() + l.Exception?.StackTrace));
    bool Won => PlayerInfo.Instance.IsEventDone(_win);
    static bool ReplayUnlocked => SaverAdapter.CommonPlayerGetBool("replay_unlocked_" + Ho);

    [Fact] // 219
    public void HO_scene_runner_plays_its_stages_in_order_and_wins_through_the_dialog()
    {
        GameObject a = null, b = null;
        PlayHo(() =>
        {
            a = Item("a"); b = Item("b");
            return new HOStageBase[] { ItemStage("s1", Task("ta", a)), ItemStage("s2", Task("tb", b)) };
        }, HOWINTYPE.Standart);
        Assert.Same(_ho, HOManager.CurrentHO);
        Assert.False(b.GetComponent<Collider2D>().enabled); // the second stage waits for the first

        Down(a);
        Until(() => b.GetComponent<Collider2D>().enabled, "the second stage" + Dump);
        Assert.Equal(1, SaverAdapter.GetInt(Ho + "_0"));
        Down(b);
        Until(() => HOManager.Instance.DialogWin.gameObject.activeSelf, "the win dialog");
        Assert.True(ReplayUnlocked);
        Assert.False(Won);
        Frames(60);
        Click(HOManager.Instance.DialogWin.transform.Find("Ok"));
        Until(() => Won, "the win event");
        Assert.Null(HOManager.CurrentHO);
        Assert.True(Dump == "", Dump); NoErrors();
    }

    static GameObject Zone(string name)
    {
        var zone = Scenes.Obj(name);
        zone.AddComponent<BoxCollider2D>();
        return zone;
    }

    static HOMark Mark(string name, HOMARKTYPE type, params GameObject[] unlocks) =>
        new HOMark { MarkName = name, MarkType = type, UnlockObjects = unlocks.ToList(), UnlockOtherMarks = new List<string>() };

    /// <summary>Picks the object up with a pointer press, moves the pointer over <paramref name="to"/> and presses again to drop it.</summary>
    static void DragTo(GameObject item, Vector3 to)
    {
        Down(item);
        StandIn.Engine.PointerPosition = CameraController.Instance.Camera.WorldToScreenPoint(to);
        Frames(2);
        StandIn.Engine.PointerPressed = true;
        Frames(2);
        StandIn.Engine.PointerPressed = false;
        Frames();
    }

    static int Saved => SaverAdapter.GetInt(Ho + "_0");
    static bool Input(GameObject go) => go.GetComponent<Collider2D>().enabled;

    [Fact] // 220
    public void Item_panel_stage_counts_pictured_items_and_unlocks_a_marked_one()
    {
        GameObject key1 = null, key2 = null, cup = null, drawer = null;
        PlayHo(() =>
        {
            key1 = Item("key1"); key2 = Item("key2"); cup = Item("cup");
            drawer = Zone("drawerClickZone");
            drawer.AddComponent<OnHOMarkExecuteClickEvent>().MarkName = "drawer";
            var stage = ItemStage("s1", Task("keys", key1, key2), Task("cup", cup));
            stage.MarkList.Add(Mark("drawer", HOMARKTYPE.CLICK, cup));
            return new HOStageBase[] { stage };
        });
        var panel = HOManager.Instance.ItemPanel;
        var counter = HOManager.Instance.FindObjectsByName("keysCounter");
        Assert.Equal("x2", counter.GetComponent<TextMeshProUGUI>().text);
        Assert.True(panel.IsTaskLock("cup"));
        Assert.False(Input(cup)); // locked until the drawer is opened

        Down(key1);
        Frames(60);
        Assert.Equal(1, Saved);
        Assert.False(counter.activeSelf);
        Down(drawer);
        Assert.Equal(1 | 8, Saved);
        Assert.False(panel.IsTaskLock("cup"));
        Assert.True(Input(cup));
        Down(key2);
        Down(cup);
        Until(() => Won, "the win event");
        Assert.True(ReplayUnlocked);
        Assert.True(Dump == "", Dump); NoErrors();
    }

    static GameObject Label(string task) => HOManager.Instance.FindObjectsByName(task + "LabelText");

    [Fact] // 221
    public void Task_panel_stages_list_named_tasks_and_swap_in_the_thirteenth_then_the_13th_task_stage()
    {
        GameObject[] items = null, last = null;
        PlayHo(() =>
        {
            items = Enumerable.Range(0, 13).Select(i => Item("item" + i)).ToArray();
            last = new[] { Item("coin1"), Item("coin2") };
            return new HOStageBase[]
            {
                Stage(new HOStageWithTaskPanel { TaskList = items.Select(o => Task("t" + o.name, o)).ToList() }, "s1"),
                Stage(new HOStage13Task { Task = Task("coins", last) }, "s2"),
            };
        });
        Assert.False(Label("titem12").activeSelf);
        Assert.False(Input(items[12])); // only the twelve listed tasks can be found

        Down(items[0]);
        Frames(60);
        Assert.False(Label("titem0").activeSelf);
        Assert.True(Label("titem12").activeSelf);
        Assert.True(Input(items[12]));
        foreach (var item in items.Skip(1)) Down(item);
        Until(() => Label("coins") != null, "the 13th task stage");
        Assert.EndsWith(" x2", Label("coins").GetComponent<TextMeshProUGUI>().text);
        Down(last[0]);
        Down(last[1]);
        Until(() => Won, "the win event");
        Assert.Equal((1 << 15) - 1, Saved);
        Assert.True(Dump == "", Dump); NoErrors();
    }

    static T With<T>(T c, params (string field, object value)[] fields) where T : Component
    {
        foreach (var (field, value) in fields) Scenes.Set(c, field, value);
        return c;
    }

    /// <summary>A scene part of a universal HO: a UI object with a collider and a canvas group.</summary>
    static T Part<T>(string name, Transform parent = null) where T : Component
    {
        var go = Scenes.Obj(name, parent);
        go.AddComponent<BoxCollider2D>();
        go.AddComponent<CanvasGroup>();
        return go.AddComponent<T>();
    }

    static T UStage<T>(string name, Transform parent, params (string, object)[] fields) where T : AUniversalHOStageBase =>
        With(With(Scenes.Add<T>(name, parent), ("_stageName", name), ("_winEffectsList", new AdditionalHideEffectsList())), fields);

    static UniversalHOStageClassicTask UTask(string name, Transform parent, params AUniversalHOStageClassicEvent[] events)
    {
        var task = Scenes.Add<UniversalHOStageClassicTask>(name + "Task", parent);
        task.TaskName = name;
        return With(task, ("_requiredEvents", events));
    }

    /// <summary>Boots to the location "rm_office" holding a universal HO "ho_uni" (listed in its _areaMhos) whose stages <paramref name="stages"/> builds.</summary>
    UniversalHOController PlayUniversal(Func<Transform, AUniversalHOStageBase[]> stages, UniversalHOController.HOType type = UniversalHOController.HOType.HO)
    {
        UniversalHOController ho = null;
        Boot(scene =>
        {
            WirePanels();
            Scenes.Add<DraggableObjectsController>("DraggableObjects");
            _win = WinEvent("win_ho_uni");
            ho = Scenes.Add<UniversalHOController>("ho_uni");
            ho.WinObject = _win;
            ho.WinType = HOWINTYPE.WithoutDialogWindow;
            With(ho, ("_name", "ho_uni"), ("_hOType", type), ("_stages", stages(ho.transform).ToList()));
            var location = Location(_win);
            Scenes.Set(location, "_areaMhos", new List<GameObject> { ho.gameObject });
        });
        Frames(2);
        return ho;
    }

    [Fact] // 234
    public void Universal_HO_in_a_location_runs_click_and_drag_events_then_a_one_button_stage()
    {
        UniversalHOStageClassicEventClickObject key = null;
        UniversalHOStageClassicEventDragDropObject lamp = null;
        UniversalHOStageClassicEventDragDropZone hook = null;
        Button button = null;
        var ho = PlayUniversal(root =>
        {
            var s1 = UStage<UniversalHOStageClassic>("s1", root);
            key = Part<UniversalHOStageClassicEventClickObject>("key");
            lamp = With(Part<UniversalHOStageClassicEventDragDropObject>("lamp"), ("_disableWhileDraggingObjects", new GameObject[0]));
            hook = Part<UniversalHOStageClassicEventDragDropZone>("hook");
            hook.transform.position = new Vector3(300, 200, 0);
            var click = With(Scenes.Add<UniversalHOStageClassicEventClick>("keyEvent", s1.transform), ("_clickObject", key),
                ("_lockedEvents", new AUniversalHOLockedObject[] { lamp, hook }));
            var drag = With(Scenes.Add<UniversalHOStageClassicEventDragDrop>("lampEvent", s1.transform), ("_dragObject", lamp), ("_dropZone", hook));
            Scenes.Set(s1, "_tasks", new[] { UTask("key", s1.transform, click), UTask("lamp", s1.transform, drag) });
            button = Scenes.Add<Button>("ring");
            return new AUniversalHOStageBase[] { s1, UStage<UniversalHOStageTemplate>("s2", root, ("_button", button)) };
        });
        Assert.True(ho == HOManager.CurrentHO, Dump);
        Assert.False(Input(lamp.gameObject)); // the lamp waits for the key

        Down(key.gameObject);
        Frames();
        Assert.True(Input(lamp.gameObject));
        DragTo(lamp.gameObject, hook.transform.position);
        Until(() => button.interactable, "the one-button stage");
        Assert.Contains("[true,true]", SaverAdapter.GetString("ho_uni"));
        Click(button);
        Until(() => Won, "the win event");
        Assert.True(SaverAdapter.CommonPlayerGetBool("replay_unlocked_ho_uni"));
        Assert.True(Dump == "", Dump); NoErrors();
    }

    /// <summary>A zoom zone "zz_name" (inactive) opened by its gate "gate_name".</summary>
    static ZZController ZoomZone(string name, out GameObject gate)
    {
        var zone = Scenes.Add<ZZController>("zz_" + name, null, false);
        zone.gameObject.AddComponent<CanvasGroup>();
        zone.Fader = Scenes.Obj("zz_fader", null, false);
        zone.Fader.AddComponent<Image>();
        zone.Fader.AddComponent<Button>();
        var g = Scenes.Add<GateToZzController>("gate_" + name);
        g.ZoomZone = zone.gameObject;
        zone.Gate = gate = g.gameObject;
        return zone;
    }

    [Fact] // 233
    public void Mini_HO_in_a_zoom_zone_loads_when_the_zone_opens_and_wins_on_its_listed_items()
    {
        MiniHOController mini = null;
        GameObject gate = null, cup = null, pen = null;
        Boot(scene =>
        {
            WirePanels();
            _win = WinEvent("win_mini_desk");
            var zone = ZoomZone("desk", out gate);
            mini = Scenes.Add<MiniHOController>("mini_desk", zone.transform);
            cup = Item("cup", mini.transform); cup.AddComponent<Image>();
            pen = Item("pen", mini.transform); pen.AddComponent<Image>();
            mini.WinObject = _win;
            mini.WinType = HOWINTYPE.WithoutDialogWindow;
            mini.miniPanelRoot = Scenes.Obj("PanelRoot", mini.transform).transform;
            mini.Stages = new List<MiniHOStageBase> { new MiniHOStageWithTaskPanel { StageName = "s1", WinActionList = new List<ActionStep>(),
                TaskList = new List<HOTask> { Task("cup", cup), Task("pen", pen) }, MarkList = new List<HOMark>() } };
            Scenes.Add<OnMiniHOLoadOnEnableEvent>("loader", zone.transform).MiniHOController = mini;
            zone.ActionsInZone.Add(mini.gameObject);
            Scenes.Set(Location(_win), "_areaMhos", new List<GameObject> { mini.gameObject });
        });
        Frames(2);
        Assert.Null(HOManager.CurrentHO);

        Down(gate);
        Until(() => HOManager.CurrentHO == mini, "the mini HO loaded");
        Assert.True(cup.GetComponent<Image>().raycastTarget, Dump);
        Assert.NotNull(Label("pen"));
        Down(cup);
        Down(pen);
        Until(() => Won, "the win event");
        Assert.Equal(3, SaverAdapter.GetInt("mini_desk_0"));
        Assert.Null(HOManager.CurrentHO);
        Assert.True(Dump == "", Dump); NoErrors();
    }

    [Fact] // 238
    public void Miss_clicks_on_empty_space_are_recorded_and_cost_the_coins_and_the_no_miss_achievement()
    {
        GameObject vase = null, floor = null;
        PlayHo(() => { vase = Item("vase"); return new HOStageBase[] { ItemStage("s1", Task("vase", vase)) }; }, more: () =>
        {
            Scenes.Add<WIGetMoneyManager>("WIGetMoneyManager");
            floor = Scenes.Add<HOMissClicksZone>("floor").gameObject;
        });
        var back = GameObject.Find("BackMissClickArea");
        Assert.NotNull(back.GetComponent<HOMissClickArea>());

        Down(back);
        Assert.True(SaverAdapter.GetBool(Ho + "_missclicked"));
        var effect = HOManager.Instance.GetComponentsInChildren<Animator>().Single(); // one of the pooled miss-click effects plays
        Down(floor);
        Down(floor);
        Assert.Equal(2, SaverAdapter.GetInt(Ho + "_missclickcount"));
        Frames(60);
        Assert.False(effect.gameObject.activeSelf);

        Down(vase);
        Until(() => Won, "the win event");
        Assert.Equal(2, SaverAdapter.CommonPlayerGetInt(Ho + "_receivedcoins")); // 3 without a miss
        Assert.False(SaverAdapter.HasKey(Ho + "_missclickcount"));
        Assert.False(SaverAdapter.CommonPlayerHasKey("Achievement_" + (int)ACHIEVEMENTTYPE.NOMISSCLICKHO));
        Assert.True(Dump == "", Dump); NoErrors();
    }

    [Fact] // 225
    public void Drag_drop_stage_takes_an_item_dropped_on_its_zone_and_returns_one_dropped_elsewhere()
    {
        GameObject key = null, lockZone = null;
        PlayHo(() =>
        {
            key = Zone("key");
            lockZone = Zone("lock");
            lockZone.transform.position = new Vector3(200, 100, 0);
            lockZone.AddComponent<OnHOSpriteForceFoundClickEvent>();
            var drag = key.AddComponent<DraggableObject>();
            drag.DropZone = lockZone;
            drag.DropEvent.AddListener(lockZone.GetComponent<OnHOSpriteForceFoundClickEvent>().SpriteFound);
            var stage = Stage(new HOStageDragDrop { MarkList = new List<HOMark>(),
                TaskList = { } }, "s1");
            stage.TaskList = new List<HOStageDragDrop.HOTaskDragDrop> { new HOStageDragDrop.HOTaskDragDrop("unlock") { DropItemGameObjects = key, DropZoneGameObjects = lockZone } };
            Scenes.Set(stage, "_panelMode", HOStageDragDrop.PanelMode.TaskPanel);
            return new HOStageBase[] { stage };
        }, more: () => Scenes.Add<DraggableObjectsController>("DraggableObjects"));
        Assert.NotNull(Label("unlock"));

        DragTo(key, new Vector3(-300, -200, 0));
        Assert.Equal(Vector3.zero, key.transform.position); // dropped off the zone: back in place
        Assert.Equal(0, Saved);
        DragTo(key, lockZone.transform.position);
        Assert.False(Input(key));
        Assert.Equal(1, Saved);
        Until(() => Won, "the win event");
        Assert.True(Dump == "", Dump); NoErrors();
    }

    [Fact] // 223
    public void Pair_search_saves_a_pair_picked_together_and_drops_a_wrong_pair()
    {
        GameObject[] o = null;
        SpriteRenderer[] lights = null;
        PlayHo(() =>
        {
            o = new[] { "a1", "a2", "b1", "b2" }.Select(n => Item(n)).ToArray();
            lights = o.Select(x => Scenes.Add<SpriteRenderer>(x.name + "Light")).ToArray();
            HOPairTask Pair(string name, int i) => new HOPairTask(name) { Object1 = o[i], Light1 = lights[i].gameObject, Object2 = o[i + 1], Light2 = lights[i + 1].gameObject };
            return new HOStageBase[] { Stage(new HOStagePairSearch { PairTaskList = new List<HOPairTask> { Pair("a", 0), Pair("b", 2) } }) };
        });
        void Pick(int i) { Down(o[i]); Frames(30); }

        Pick(0);
        Assert.Equal(1f, lights[0].color.a);
        Pick(2); // a1 and b1 are no pair
        Assert.Equal(0f, lights[0].color.a);
        Assert.Equal(0f, lights[2].color.a);
        Assert.Equal(0, Saved);
        Pick(0);
        Pick(1);
        Assert.Equal(1, Saved);
        Assert.False(Input(o[0]));
        Pick(3);
        Pick(2);
        Until(() => Won, "the win event");
        Assert.True(Dump == "", Dump); NoErrors();
    }
}
