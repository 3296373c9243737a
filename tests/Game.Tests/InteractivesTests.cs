using System;
using System.Collections.Generic;
using System.Linq;
using Interactive.Butterflies;
using Interactives;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using InteractivesLibrary.InteractiveClicks;
using InteractivesLibrary.InteractiveGaze.Scripts;
using InteractivesLibrary.InteractiveCode;
using InteractivesLibrary.InteractiveCorrectCode.Scripts;
using Interactive.Swapper;
using Interactive.Connector;
using Interactive.DragAndClick;
using Interactive.DragAndHold;
using Interactive.Scales;
using Interactive.Shooting;
using StandIn;
using TMPro;
using Interactive.TextVariants;
using Interactives.DragDropToSlot;
using InteractivesLibrary.InteractiveDialogueDragDrop.Scripts;
using InteractivesLibrary.InteractiveDragWithWires;
using InteractivesLibrary.InteractiveSkullsOnSuitcase.Scripts;
using InteractivesLibrary.InteractiveThinkingOver.Scripts;
using Interacitve.MoveSliders;
using DialogueSystem.Data.Nodes.Answers;
using Interactive.Phone;
using Interacitve;
using Interacitve.BasicSwapperThroughAlpha;
using Interacitve.Breackingng;
using Xunit;

/// <summary>Interactives (JOBS.md rows 195-218): each family enabled in a location, played to its win action.</summary>
public class InteractivesTests : GameTest
{
    const string WinName = "win_interactive";
    GameObject _win;

    /// <summary>
    /// Boots into rm_office built as a location whose LocationController lists the win action (an inactive
    /// OnEnableEvent with a SAVEACTION step) in _areaEvents and the interactive in _areaInteractives; wire builds the
    /// interactive's parts under it. Once the location is loaded the interactive is enabled (unless the game enables
    /// it itself), as a zone opening does, and registers as the active interactive. <paramref name="saved"/> is a
    /// state saved earlier under the interactive's name.
    /// </summary>
    T Play<T>(Action<T, Transform> wire, string saved = null, bool enable = true) where T : MonoBehaviour
    {
        T it = null;
        Boot(scene =>
        {
            var location = Scenes.Add<LocationController>("Location");
            _win = Scenes.Obj(WinName, null, false);
            _win.AddComponent<OnEnableEvent>().ActionSteps = Steps(new ActionStep { Steptype = STEPTYPE.SAVEACTION, String1 = WinName });
            var none = new List<GameObject>();
            foreach (var list in new[] { "_areaMmgs", "_areaMhos", "_locationCollectibles" }) Scenes.Set(location, list, none);
            Scenes.Set(location, "_areaEvents", new List<GameObject> { _win });
            var go = new GameObject(typeof(T).Name, typeof(RectTransform));
            go.SetActive(false);
            Scenes.Set(location, "_areaInteractives", new List<GameObject> { go });
            it = go.AddComponent<T>();
            if (it is InteractiveManager) Scenes.Set(it, "_winAction", _win);
            wire(it, go.transform);
            if (saved != null) SaverAdapter.SetString(go.name, saved);
        });
        NoErrors();
        if (!enable) return it;
        it.gameObject.SetActive(true);
        Frames();
        if (it is InteractiveManager) Assert.Same(it, PlayerInfo.Instance.ActiveInteractive);
        return it;
    }

    /// <summary>Runs frames until the win action's event is done; no errors; the state saved under the object's name.</summary>
    JObject Won(Component it, bool hasState = true)
    {
        Until(() => PlayerInfo.Instance.IsEventDone(_win), "the win event");
        Assert.True(PlayerInfo.Instance.IsEventDone(BootScene.FirstSceneStandartLevel, WinName));
        NoErrors();
        return hasState ? State(it) : null;
    }

    static JObject State(Component it) => JObject.Parse(SaverAdapter.GetString(it.name));

    static List<ActionStep> Steps(params ActionStep[] steps) => steps.ToList();

    /// <summary>A UNITYEVENT step calling a.</summary>
    static ActionStep Ev(Action a)
    {
        var e = new UnityEvent();
        e.AddListener(() => a());
        return new ActionStep { Steptype = STEPTYPE.UNITYEVENT, Event = e };
    }

    static T Ui<T>(string name, Transform parent) where T : Component
    {
        var go = Scenes.Obj(name, parent);
        go.AddComponent<Image>();
        return go.AddComponent<T>();
    }

    /// <summary>A UI object with an Image and a Button whose click calls onClick (as the scene wires it).</summary>
    static GameObject Btn(string name, Transform parent, Action onClick)
    {
        var go = Scenes.Obj(name, parent);
        go.AddComponent<Image>();
        go.AddComponent<Button>().onClick.AddListener(() => onClick());
        return go;
    }

    /// <summary>A PointerEnterHandler on go with a focus child (an inactive Image), as the scene's prefabs carry.</summary>
    static PointerEnterHandler Focus(GameObject go)
    {
        var peh = go.AddComponent<PointerEnterHandler>();
        Scenes.Set(peh, "_focusParticles", new List<ParticleSystem>());
        peh.FocusObject = Ui<Image>("focus", go.transform).gameObject;
        peh.FocusObject.SetActive(false);
        return peh;
    }

    /// <summary>The cursor manager a drag interactive reads (the game's start scene carries one; its cursor art is not in the repo).</summary>
    static void Cursors()
    {
        var cm = Scenes.Add<CursorManager>("CursorManager");
        foreach (var f in new[] { "_arrowCursors", "_nonAnimatedCursors" }) Scenes.Set(cm, f, new Dictionary<CURSORTYPE, Texture2D>());
        Scenes.Set(cm, "_cursorsHotspots", new Dictionary<CURSORTYPE, Vector2>());
        Scenes.Set(cm, "_frameAnimatedCursors", new Dictionary<CURSORTYPE, List<Texture2D>>());
    }

    /// <summary>Moves the pointer over a world point, runs a frame, then presses and releases it.</summary>
    static void PressAt(Vector3 world, int holdFrames = 1)
    {
        PointTo(world, 2);
        Engine.PointerPressed = true; Frames(holdFrames);
        Engine.PointerPressed = false; Frames(2);
    }

    static void PointTo(Vector3 world, int frames)
    {
        Engine.PointerPosition = CameraController.Instance.Camera.WorldToScreenPoint(world);
        Frames(frames);
    }

    static T At<T>(string name, Transform parent, float x) where T : Component
    {
        var c = Scenes.Add<T>(name, parent);
        c.transform.position = new Vector3(x, 0);
        return c;
    }

    /// <summary>Inactive OnEnableEvents with no steps, one per area, run as an area is hit.</summary>
    static OnEnableEvent[] AreaEvents(Transform t, int n) => Enumerable.Range(0, n).Select(i =>
    {
        var e = Scenes.Add<OnEnableEvent>("areaEvent" + i, t, false);
        e.ActionSteps = Steps();
        return e;
    }).ToArray();

    /// <summary>Tiles of an _order swapper (object i at the slot _order lists it in), each a Button calling click, with children.</summary>
    static GameObject[] OrderTiles(Component swapper, Transform t, int[] order, int children, Action<GameObject> click)
    {
        var tiles = new GameObject[order.Length];
        for (int i = 0; i < order.Length; i++)
        {
            int k = i;
            tiles[i] = Btn("tile" + i, t, () => click(tiles[k]));
            tiles[i].transform.position = new Vector3(Array.IndexOf(order, i), 0);
            for (int c = 0; c < children; c++) Ui<Image>("child" + c, tiles[i].transform).gameObject.SetActive(c == 0);
        }
        Scenes.Set(swapper, "_activeObjects", tiles.ToList());
        Scenes.Set(swapper, "_order", order.ToList());
        return tiles;
    }

    static void Swap(GameObject a, GameObject b) { Click(a); Click(b); Frames(3); }

    [Fact]
    public void Dummy_wins_when_enabled()
    {
        var it = Play<InteractiveDummy>((_, _) => { });
        Won(it, false);
    }

    [Fact]
    public void Butterflies_clicked_in_order_win_after_a_wrong_click_and_a_restored_state()
    {
        var objs = new GameObject[3];
        var it = Play<InteractiveButterflies>((b, t) =>
        {
            for (int i = 0; i < 3; i++) { int k = i; objs[i] = Btn("b" + i, t, () => b.OnObjectClick(objs[k])); }
            Scenes.Set(b, "_objectsToClick", objs.Select(o => new ObjectToClick { GameObject = o, OnCorrectOrderClickSteps = Steps() }).ToArray());
            Scenes.Set(b, "_wrongClickSteps", Steps());
        }, "{\"NextObjectIndexToClick\":1}");
        Assert.False(objs[0].GetComponent<Image>().raycastTarget);
        Click(objs[2]);
        Frames(2);
        Assert.Equal(1, (int)State(it)["NextObjectIndexToClick"]);
        Click(objs[1]); Frames(2); Click(objs[2]);
        Assert.Equal(3, (int)Won(it)["NextObjectIndexToClick"]);
    }

    [Fact]
    public void Phone_keys_tapped_in_order_win_and_a_key_out_of_order_resets()
    {
        var keys = new InteractivePhoneClickObj[3];
        int wrong = 0;
        var it = Play<InteractivePhone>((p, t) =>
        {
            for (int i = 0; i < 3; i++)
            {
                int k = i;
                keys[i] = Btn("key" + i, t, () => p.OnObjectClick(keys[k])).AddComponent<InteractivePhoneClickObj>();
                foreach (var f in new[] { "_onClickSteps", "_resetSteps" }) Scenes.Set(keys[i], f, Steps());
                Scenes.Set(keys[i], "_onWrongOrderClickSteps", Steps(Ev(() => wrong++)));
            }
            Scenes.Set(p, "_allObjectsToClick", keys);
            Scenes.Set(p, "_winObjectsToClick", new[] { keys[2], keys[0] });
        });
        Click(keys[2]); Frames(2); Click(keys[2]); Frames(2);
        Assert.Equal(1, wrong);
        Assert.Equal(0, (int)State(it)["NextObjectIndexToClick"]);
        Click(keys[2]); Frames(2); Click(keys[0]);
        Assert.Equal(2, (int)Won(it)["NextObjectIndexToClick"]);
        Assert.False(keys[1].GetComponent<Image>().raycastTarget);
    }

    [Fact]
    public void Sequence_clicked_in_order_runs_the_last_number_steps_that_put_the_win_action_on()
    {
        var numbers = new GameObject[3];
        int wrong = 0;
        var it = Play<InteractiveSequence>((q, t) =>
        {
            for (int i = 0; i < 3; i++)
            {
                int k = i;
                numbers[i] = Btn("number" + i, t, () => q.ClickNumber(numbers[k]));
                numbers[i].AddComponent<ActionList>().ActionSteps = Steps();
            }
            numbers[2].GetComponent<ActionList>().ActionSteps.Add(new ActionStep { Steptype = STEPTYPE.PUTONLOCATION, Obj = _win });
            Scenes.Set(q, "_objectsToClick", numbers.ToList());
            Scenes.Set(q, "_wrongClickSteps", Steps(Ev(() => wrong++)));
        });
        Click(numbers[0]); Frames();
        Assert.False(numbers[0].activeSelf);
        Click(numbers[2]); Frames();
        Assert.Equal(1, wrong);
        Assert.True(numbers[0].activeSelf);
        foreach (var n in numbers) { Click(n); Frames(); }
        Won(it, false);
    }

    [Fact]
    public void Check_pulse_points_clicked_in_order_win_and_a_wrong_one_restarts()
    {
        var points = new ActionList[2];
        int wrong = 0;
        var it = Play<InteractiveCheckPulse>((c, t) =>
        {
            var cursor = Scenes.Add<InteractiveCursorController>("cursor", t);
            Scenes.Set(cursor, "_cursoreOrder", new List<Sprite>());
            Scenes.Set(cursor, "_image", Ui<Image>("image", cursor.transform));
            for (int i = 0; i < 2; i++)
            {
                int k = i;
                points[i] = Btn("point" + i, t, () => c.ClickNumber(points[k])).AddComponent<ActionList>();
                points[i].ActionSteps = Steps();
            }
            foreach (var (n, v) in new (string, object)[] { ("_cursor", cursor), ("_clickOrder", points.ToList()), ("_wrongClickSteps", Steps(Ev(() => wrong++))),
                ("_resetClickSteps", Steps()), ("_resetOnWrongClick", true) }) Scenes.Set(c, n, v);
        });
        Frames(4);
        UnityEngine.EventSystems.ExecuteEvents.Execute(it.gameObject, Pointer(it.gameObject, new Vector2(10, 10)), UnityEngine.EventSystems.ExecuteEvents.pointerEnterHandler);
        Frames();
        Assert.False(Cursor.visible);
        Click(points[1]); Frames();
        Assert.Equal(1, wrong);
        Click(points[0]); Frames();
        Assert.False(points[0].gameObject.activeSelf);
        Click(points[1]);
        Won(it, false);
        Assert.True(Cursor.visible);
    }

    [Fact]
    public void Clicks_in_order_win_and_a_click_out_of_order_resets()
    {
        var h = new PointerEventsHandler[2];
        int wrong = 0;
        var it = Play<InteractiveClicks>((c, t) =>
        {
            for (int i = 0; i < 2; i++) h[i] = Ui<PointerEventsHandler>("clue" + i, t);
            Scenes.Set(c, "_objectsToClick", h.Select(x => new InteractiveClicks.TrueClickObject { Handler = x, StepsOnRightClick = Steps() }).ToArray());
            Scenes.Set(c, "_isClicksInOrder", true);
            Scenes.Set(c, "_isResettable", true);
            Scenes.Set(c, "_stepsOnWrongClick", Steps(Ev(() => wrong++)));
        });
        Click(h[0]); Frames(2);
        Click(h[0]); Frames(2);
        Assert.Equal(1, wrong);
        Assert.Equal(0, (int)State(it)["CurrentId"]);
        Click(h[0]); Frames(2); Click(h[1]);
        Assert.Equal(new[] { true, true }, Won(it)["IsClicked"].ToObject<bool[]>());
    }

    [Fact]
    public void Gaze_turns_win_when_the_looked_at_object_is_clicked_and_a_wrong_one_turns_red()
    {
        var objs = new InteractiveGazeClickObject[4];
        var it = Play<InteractiveGaze>((g, t) =>
        {
            for (int i = 0; i < 4; i++)
            {
                objs[i] = Scenes.Add<InteractiveGazeClickObject>("look" + i, t, false);
                Scenes.Set(objs[i], "_canvasGroup", objs[i].gameObject.AddComponent<CanvasGroup>());
                Scenes.Set(objs[i], "_actionList", objs[i].gameObject.AddComponent<ActionList>());
                objs[i].GetComponent<ActionList>().ActionSteps = Steps();
                Scenes.Set(objs[i], "_variant", new InteractiveGazeClickObjectVariant { NormalColor = Ui<Image>("n", objs[i].transform), WrongColor = Ui<Image>("w", objs[i].transform) });
            }
            Scenes.Set(g, "_turns", new List<InteractiveGazeTurn> {
                new InteractiveGazeTurn { ClickObjects = objs.Take(2).ToList(), CorrectObject = objs[0] },
                new InteractiveGazeTurn { ClickObjects = objs.Skip(2).ToList(), CorrectObject = objs[3] } });
            Scenes.Set(g, "_wrongClickSteps", Steps());
        });
        Assert.True(objs[0].gameObject.activeSelf && !objs[2].gameObject.activeSelf);
        Click(objs[1]);
        Assert.False(objs[1].transform.Find("n").gameObject.activeSelf);
        Assert.Equal(0, (int)State(it)["CurrentTurn"]);
        Click(objs[0]); Frames(40);
        Assert.True(objs[2].gameObject.activeSelf && !objs[0].gameObject.activeSelf);
        Click(objs[3]);
        Assert.Equal(2, (int)Won(it)["CurrentTurn"]);
    }

    [Fact]
    public void Code_wheels_turned_to_the_code_win()
    {
        var wheels = new Transform[2];
        var it = Play<InteractiveCode>((c, t) =>
        {
            for (int i = 0; i < 2; i++)
            {
                wheels[i] = Ui<PointerEventsHandler>("wheel" + i, t).transform;
                for (int j = 0; j < 3; j++) Scenes.Obj("symbol" + j, wheels[i]);
            }
            Scenes.Set(c, "_objectsToClick", wheels);
            Scenes.Set(c, "_rightOrder", new[] { 1, 2 });
            Scenes.Set(c, "_defaultOrder", new[] { 0, 0 });
        });
        foreach (var w in new[] { 0, 1, 1 }) { Click(wheels[w].gameObject); Frames(30); }
        Assert.True(wheels[1].GetChild(2).gameObject.activeSelf && !wheels[1].GetChild(0).gameObject.activeSelf);
        Assert.Equal(new[] { 1, 2 }, Won(it)["Positions"].ToObject<int[]>());
    }

    [Fact]
    public void Code_lock_dials_turned_to_their_values_win()
    {
        var zones = new GameObject[2];
        var it = Play<InteractiveCodeLock>((c, t) =>
        {
            if (!ProgramAnimationsManager.Instance) Scenes.Add<ProgramAnimationsManager>("ProgramAnimationsManager");
            Scenes.Set(c, "_buttonsOfLock", Enumerable.Range(0, 2).Select(i => new InteractiveCodeLock.ButtonOfLock { ClickZone = zones[i] = Ui<Image>("dial" + i, t).gameObject,
                StatesGameObject = Enumerable.Range(0, 3).Select(j => Ui<Image>("state" + j, zones[i].transform).gameObject).ToArray(), WinValue = i + 1 }).ToList());
        });
        Assert.Equal(0f, zones[1].transform.GetChild(1).GetComponent<Image>().color.a);
        foreach (var z in new[] { 0, 1, 1 }) { Click(zones[z]); Frames(20); }
        Assert.Equal(1f, zones[1].transform.GetChild(2).GetComponent<Image>().color.a);
        Won(it, false);
    }

    [Fact]
    public void Correct_code_tiles_turned_to_their_angles_win_and_a_correct_tile_is_locked()
    {
        var tiles = new Button[2];
        var it = Play<InteractiveCorrectCode>((c, t) =>
        {
            Scenes.Set(c, "_clickObjects", Enumerable.Range(0, 2).Select(i =>
            {
                tiles[i] = Ui<Button>("tile" + i, t);
                tiles[i].image = tiles[i].GetComponent<Image>();
                var o = new InteractiveCorrectCode.ClickObject();
                Scenes.Set(o, "_clickObject", tiles[i]);
                return Scenes.Set(o, "_correctAngle", 90 * (i + 1));
            }).ToArray());
            Scenes.Set(c, "_rotationSteps", Steps());
            Scenes.Set(c, "_rotationAngle", 90);
            Scenes.Set(c, "_isCorrectAngleBlocked", true);
        });
        foreach (var i in new[] { 0, 0, 1, 1 }) { Click(tiles[i]); Frames(30); }
        Assert.Equal(90, Mathf.RoundToInt(tiles[0].transform.eulerAngles.z));
        Assert.Equal(new[] { 90, 180 }, Won(it)["CurrentAngles"].ToObject<int[]>());
    }

    [Fact]
    public void Breacking_elements_turned_right_from_the_first_lock_in_a_run_and_win()
    {
        var elements = new ElementController[2];
        Transform stick = null;
        var it = Play<InteractiveBreacking>((b, t) =>
        {
            for (int i = 0; i < 2; i++)
            {
                elements[i] = Ui<ElementController>("element" + i, t);
                foreach (var (n, v) in new (string, object)[] { ("_root", Scenes.Obj("root", elements[i].transform).transform), ("_rotateStep", 90), ("_rightAngle", 90 * (i + 1)) })
                    Scenes.Set(elements[i], n, v);
            }
            Scenes.Set(b, "_elements", elements.ToList());
            Scenes.Set(b, "_stickRoot", stick = Scenes.Obj("stick", t).transform);
            Scenes.Set(b, "_stickAngles", new List<float> { 0, 30, 60 });
        });
        foreach (var e in new[] { 1, 1 }) { Click(elements[e]); Frames(40); }
        Assert.True(elements[1].IsInRightPosition && elements[1].GetComponent<Image>().raycastTarget);
        Assert.Equal(0, Mathf.RoundToInt(stick.localEulerAngles.z));
        Click(elements[0]);
        Assert.Equal(new[] { 90, 180 }, Won(it)["ElementStates"].ToObject<int[]>());
        Assert.Equal(60, Mathf.RoundToInt(stick.localEulerAngles.z));
        Assert.False(elements[1].GetComponent<Image>().raycastTarget);
    }

    [Fact]
    public void Swapper_pairs_swapped_into_place_win()
    {
        var tiles = new InteractiveSwapperObject[3];
        var it = Play<InteractiveSwapper>((s, t) =>
        {
            for (int i = 0; i < 3; i++)
            {
                tiles[i] = Ui<InteractiveSwapperObject>("tile" + i, t);
                tiles[i].transform.localPosition = new Vector3(100 * i, 0);
                Focus(tiles[i].gameObject);
            }
            s._winOrder = tiles;
            s._defaultOrder = new[] { tiles[1], tiles[2], tiles[0] };
        });
        Assert.Equal(200, tiles[0].transform.localPosition.x, 3);
        Click(tiles[0]); Click(tiles[0]); Frames(40);
        Assert.Equal(new[] { 2, 0, 1 }, State(it)["ObjectsState"].ToObject<int[]>());
        foreach (var (a, b) in new[] { (0, 1), (1, 2) }) { Click(tiles[a]); Click(tiles[b]); Frames(40); }
        Assert.Equal(100, tiles[1].transform.localPosition.x, 3);
        Assert.Equal(new[] { 0, 1, 2 }, Won(it)["ObjectsState"].ToObject<int[]>());
    }

    [Fact]
    public void Swap_items_swapped_into_their_positions_win()
    {
        var items = new InteractiveSwapItem[2];
        var it = Play<InteractiveSwap>((w, t) =>
        {
            for (int i = 0; i < 2; i++)
            {
                int k = i;
                items[i] = Btn("item" + i, t, () => w.OnClickObject(items[k])).AddComponent<InteractiveSwapItem>();
                items[i].gameObject.AddComponent<CanvasGroup>();
                items[i].transform.position = new Vector3(i, 0);
                Scenes.Set(items[i], "_rightPosition", 1 - i);
                items[i].CurrentPosition = i;
            }
            Scenes.Set(w, "_activeObjects", items.ToList());
        });
        Click(items[0]); Click(items[0]); Frames(10);
        Assert.False(_win.activeSelf);
        Click(items[0]); Click(items[1]); Frames(30);
        Assert.Equal(1f, items[0].transform.position.x);
        Won(it, false);
    }

    [Fact]
    public void Basic_swapper_tiles_swapped_into_order_win()
    {
        GameObject[] tiles = null;
        var it = Play<InteractiveBasicSwapper>((b, t) => tiles = OrderTiles(b, t, new[] { 1, 0, 2 }, 2, b.OnClickObject));
        Click(tiles[0]);
        Assert.True(tiles[0].transform.GetChild(1).gameObject.activeSelf);
        Click(tiles[1]); Frames(3);
        Assert.Equal(0f, tiles[0].transform.position.x);
        Won(it, false);
    }

    [Fact]
    public void Basic_swapper_with_wrong_steps_runs_them_on_a_swap_that_places_nothing_and_wins_in_order()
    {
        GameObject[] tiles = null;
        int wrong = 0;
        var it = Play<InteractiveBasicSwapperWithWrongSteps>((b, t) =>
        {
            tiles = OrderTiles(b, t, new[] { 1, 0, 3, 2 }, 2, b.OnClickObject);
            Scenes.Set(b, "_wrongOrderSteps", Steps(Ev(() => wrong++)));
        });
        Swap(tiles[0], tiles[2]);
        Assert.Equal(1, wrong);
        foreach (var (a, b) in new[] { (1, 0), (2, 1), (3, 2) }) Swap(tiles[a], tiles[b]);
        Assert.Equal(1, wrong);
        Won(it, false);
    }

    [Fact]
    public void Creatures_swapped_into_order_show_their_correct_pictures_and_win()
    {
        GameObject[] tiles = null;
        Texture2D right = new Texture2D(1, 1) { name = "right" }, wrongTexture = new Texture2D(1, 1) { name = "wrong" };
        var it = Play<InteractiveCreatures>((c, t) =>
        {
            tiles = OrderTiles(c, t, new[] { 1, 0 }, 3, c.OnClickObject);
            Scenes.Set(c, "_correctSprite", new List<Texture2D> { right, right });
            Scenes.Set(c, "_incorrectSprite", new List<Texture2D> { wrongTexture, wrongTexture });
        });
        Swap(tiles[0], tiles[1]);
        Assert.Same(right, tiles[0].transform.GetChild(1).GetComponent<Image>().sprite.texture);
        Won(it, false);
    }

    [Fact]
    public void Basic_swapper_through_alpha_positions_swapped_win()
    {
        var buttons = new Button[2];
        InteractiveBasicSwapperThroughAlpha.Item[] items = null;
        var it = Play<InteractiveBasicSwapperThroughAlpha>((a, t) =>
        {
            if (!ProgramAnimationsManager.Instance) Scenes.Add<ProgramAnimationsManager>("ProgramAnimationsManager");
            var positions = Enumerable.Range(0, 2).Select(i =>
            {
                var p = new InteractiveBasicSwapperThroughAlpha.PositionButton();
                Scenes.Set(p, "_button", buttons[i] = Ui<Button>("position" + i, t));
                return Scenes.Set(p, "_correctLights", Scenes.Add<CanvasGroup>("correct", buttons[i].transform));
            }).ToArray();
            items = Enumerable.Range(0, 2).Select(i => Scenes.Set(new InteractiveBasicSwapperThroughAlpha.Item(), "_visibleByState",
                new[] { Scenes.Add<CanvasGroup>("item" + i + "at0", t), Scenes.Add<CanvasGroup>("item" + i + "at1", t) })).ToArray();
            foreach (var (n, v) in new (string, object)[] { ("_items", items), ("_positionButtons", positions), ("_defaultState", new[] { 1, 0 }), ("_winState", new[] { 0, 1 }) })
                Scenes.Set(a, n, v);
        });
        Assert.Equal(1f, items[0].VisibleByState[1].alpha);
        Click(buttons[1]); Click(buttons[0]);
        Assert.Equal(new[] { 0, 1 }, Won(it)["StatePositions"].ToObject<int[]>());
        Assert.Equal(1f, items[0].VisibleByState[0].alpha);
    }

    [Fact]
    public void Connector_pairs_linked_win_and_a_wrong_partner_only_moves_the_selection()
    {
        var pairs = new Pair[2];
        var it = Play<InteractiveConnector>((c, t) =>
        {
            Image Sign(string name)
            {
                Image img = null;
                img = Btn(name, t, () => c.OnSignClick(img)).GetComponent<Image>();
                Focus(img.gameObject);
                return img;
            }
            for (int i = 0; i < 2; i++) pairs[i] = new Pair { Part_1 = Sign("a" + i), Part_2 = Sign("b" + i), Line = Ui<Image>("line" + i, t) };
            Scenes.Set(c, "_pairs", pairs);
            Scenes.Set(c, "_intersectionDot", Scenes.Add<CanvasGroup>("dot", t));
            Scenes.Set(c, "_winPairsIndexes", new[] { 0, 1 });
        });
        Click(pairs[0].Part_1.gameObject); Click(pairs[1].Part_2.gameObject); Frames(40);
        Assert.Equal(new[] { 0, 0 }, State(it)["PairsState"].ToObject<int[]>());
        Click(pairs[1].Part_1.gameObject); Frames(40);
        Click(pairs[0].Part_2.gameObject); Click(pairs[0].Part_1.gameObject); Frames(40);
        Assert.Equal(1f, pairs[0].Line.fillAmount);
        Assert.Equal(new[] { 1, 1 }, Won(it)["PairsState"].ToObject<int[]>());
    }

    [Fact]
    public void Drag_and_click_tool_pressed_over_every_area_wins()
    {
        BoxCollider2D[] areas = null;
        var it = Play<InteractiveDragAndClick>((d, t) =>
        {
            Cursors();
            Scenes.Set(d, "_dragObject", Scenes.Add<BoxCollider2D>("tool", t, false).transform);
            Scenes.Set(d, "_areasToClick", areas = new[] { At<BoxCollider2D>("area0", t, 3), At<BoxCollider2D>("area1", t, -3) });
            Scenes.Set(d, "onEnableWithWinSteps", AreaEvents(t, 2));
        });
        PressAt(new Vector3(0, 3));
        Assert.False(SaverAdapter.HasKey(it.name));
        PressAt(areas[0].transform.position);
        Assert.False(areas[0].enabled);
        PressAt(areas[1].transform.position);
        Assert.Equal(new[] { 1, 1 }, Won(it)["AreasState"].ToObject<int[]>());
    }

    [Fact]
    public void Drag_and_hold_lens_held_over_every_area_wins()
    {
        InteractiveDragAndHoldArea[] areas = null;
        TextMeshProUGUI counter = null;
        var it = Play<InteractiveDragAndHold>((d, t) =>
        {
            Cursors();
            var mask = Ui<Image>("mask", t);
            Scenes.Set(d, "_mask", mask);
            var lens = Scenes.Add<CircleCollider2D>("lens", mask.transform, false);
            lens.gameObject.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            Scenes.Set(d, "_dragObject", lens.transform);
            Scenes.Set(d, "_shadowObject", Scenes.Obj("shadow", mask.transform).transform);
            Scenes.Set(d, "_counterText", counter = Scenes.Add<TextMeshProUGUI>("counter", t));
            Scenes.Set(d, "_areasToHold", areas = new[] { 3f, -3f }.Select(x =>
            {
                var a = At<InteractiveDragAndHoldArea>("area" + x, t, x);
                a.gameObject.AddComponent<BoxCollider2D>().isTrigger = true;
                Ui<Image>("reveal", a.transform);
                return a;
            }).ToArray());
            Scenes.Set(d, "_onEnableEvents", AreaEvents(t, 2));
            Scenes.Set(d, "_greenIndicators", new GameObject[0]);
            Scenes.Set(d, "_distanceFromAreasForGreenIndicators", new float[0]);
            Scenes.Set(d, "_waitOverZoneTime", 0.5f);
        });
        void Hover(float x, int frames) => PointTo(new Vector3(x, 0), frames);
        Hover(3, 10); Hover(0, 40);
        Assert.Equal("0/2", counter.text);
        Hover(3, 45);
        Assert.Equal("1/2", counter.text);
        Hover(-3, 45);
        Assert.Equal("2/2", counter.text);
        Assert.Equal(new[] { 1, 1 }, Won(it)["AreasState"].ToObject<int[]>());
    }

    [Fact]
    public void Scales_balanced_by_a_weight_dragged_onto_a_pan_win()
    {
        Transform weight = null, home = null;
        var it = Play<InteractiveScales>((s, t) =>
        {
            Cursors();
            Scale Pan(string name, float x, float initial) => new Scale { InitialWeight = initial, DropCollider = At<BoxCollider2D>(name, t, x) };
            Scenes.Set(s, "_crossBar", Scenes.Obj("crossBar", t).transform);
            Scenes.Set(s, "_leftScale", Pan("left", -3, 0));
            Scenes.Set(s, "_rightScale", Pan("right", 3, 4));
            home = Scenes.Obj("home", t).transform;
            weight = Ui<BoxCollider2D>("weight", home).transform;
            Focus(weight.gameObject);
            weight.gameObject.AddComponent<Button>().onClick.AddListener(() => s.OnWeightClick(weight));
            Scenes.Set(s, "_weights", new[] { new Weight { Collider = weight.GetComponent<Collider2D>(), Value = 4, Shadow = Scenes.Obj("shadow", t),
                InitialParent = home, LeftScaleParent = Scenes.Obj("leftSlot", t).transform, RightScaleParent = Scenes.Obj("rightSlot", t).transform } });
            Scenes.Set(s, "_dragLayer", Scenes.Obj("dragLayer", t).transform);
            Scenes.Set(s, "_stepsDuringScalesMovement", Steps());
        });
        Frames(40);
        Click(weight); PressAt(new Vector3(0, 5));
        Assert.Same(home, weight.parent);
        Click(weight); PressAt(new Vector3(-3, 0));
        Assert.Equal("leftSlot", weight.parent.name);
        Assert.Equal(new[] { 1 }, Won(it)["WeightsState"].ToObject<int[]>());
    }

    [Fact]
    public void Shooting_sight_fired_at_every_area_wins()
    {
        BoxCollider2D[] areas = null;
        PointerEventsHandler backscreen = null;
        var it = Play<InteractiveShooting>((s, t) =>
        {
            Cursors();
            Scenes.Set(s, "_dragObject", Scenes.Add<BoxCollider2D>("sight", t, false).transform);
            backscreen = Ui<PointerEventsHandler>("backscreen", t);
            backscreen.OnMouseEnter += _ => s.OnEnterOnBackscreen();
            backscreen.OnMouseExit += _ => s.OnExitFromBackscreen();
            Scenes.Set(s, "_dragBackscreen", backscreen.gameObject);
            Scenes.Set(s, "_bottomDragObject", Scenes.Add<Rigidbody2D>("crossbow", t));
            Scenes.Set(s, "_areasToClick", areas = new[] { At<BoxCollider2D>("target0", t, 3), At<BoxCollider2D>("target1", t, -3) });
            Scenes.Set(s, "onEnableWithWinSteps", AreaEvents(t, 2));
        });
        UnityEngine.EventSystems.ExecuteEvents.Execute(backscreen.gameObject, Pointer(backscreen.gameObject), UnityEngine.EventSystems.ExecuteEvents.pointerEnterHandler);
        PressAt(new Vector3(0, 3));
        PressAt(areas[0].transform.position);
        Assert.Equal(new[] { 1, 0 }, State(it)["AreasState"].ToObject<int[]>());
        PressAt(areas[1].transform.position);
        Assert.Equal(new[] { 1, 1 }, Won(it)["AreasState"].ToObject<int[]>());
        Assert.False(backscreen.gameObject.activeSelf);
    }

    [Fact]
    public void Text_variants_right_word_picked_for_every_field_wins_and_a_wrong_word_runs_wrong_steps()
    {
        GameObject blur = null;
        var variants = new GameObject[2];
        int wrong = 0;
        var it = Play<InteractiveTextVariants>((v, t) =>
        {
            blur = Btn("blur", t, () => v.OnBlurredTextClick(0));
            Focus(blur);
            var parent = Scenes.Obj("variants", t).transform;
            for (int i = 0; i < 2; i++)
            {
                int k = i;
                variants[i] = Btn("variant" + i, parent, () => v.OnVariantClick(k));
                Scenes.Add<TextMeshProUGUI>("text", variants[i].transform).text = "word" + i;
            }
            Scenes.Set(v, "_interactiveFields", new[] { new InteractiveTextVariant { BlurImage = blur.GetComponent<Image>(),
                TextField = Scenes.Add<TextMeshProUGUI>("field", t), VariantsParent = parent, WinIndex = 1 } });
            Scenes.Set(v, "_wrongAnswerSteps", Steps(Ev(() => wrong++)));
        });
        Frames();
        foreach (var i in new[] { 0, 1 }) { Click(blur); Frames(30); Click(variants[i]); Frames(40); }
        Assert.Equal(1, wrong);
        Assert.Equal("word1", it.transform.Find("field").GetComponent<TextMeshProUGUI>().text);
        Assert.Equal(new[] { 1 }, Won(it)["Variants"].ToObject<int[]>());
    }

    [Fact]
    public void Drag_drop_items_dropped_on_their_slots_win_and_a_drop_beside_returns_home()
    {
        var items = new InteractiveDragDropItem[2];
        var it = Play<InteractiveDragDrop>((d, t) =>
        {
            Scenes.Set(d, "_canvasGroup", d.gameObject.AddComponent<CanvasGroup>());
            var slots = new InteractiveDragDrop.DropSlot[2];
            for (int i = 0; i < 2; i++)
            {
                var slot = Ui<Image>("slot" + i, t).rectTransform;
                slot.position = new Vector3(3, 3 * i);
                slot.sizeDelta = new Vector2(2, 2);
                items[i] = Ui<InteractiveDragDropItem>("item" + i, t);
                var rect = (RectTransform)items[i].transform;
                rect.position = new Vector3(-3, 3 * i);
                rect.sizeDelta = new Vector2(2, 2);
                Scenes.Set(items[i], "_itemRect", rect);
                Scenes.Set(items[i], "_targetRect", slot);
                Scenes.Set(items[i], "_highlightFx", Ui<Image>("fx", rect));
                slots[i] = new InteractiveDragDrop.DropSlot { Slot = slot, Item = items[i] };
            }
            Scenes.Set(d, "_items", items);
            Scenes.Set(d, "_slots", slots);
        });
        void DragTo(int i, Vector3 to) { PointTo(items[i].transform.position, 1); Down(it.gameObject); PressAt(to); Frames(30); }
        DragTo(0, new Vector3(0, -3));
        Assert.Equal(-3, items[0].transform.position.x, 3);
        DragTo(0, new Vector3(3, 0));
        DragTo(1, new Vector3(3, 3));
        Assert.True(items[1].IsCorrect);
        Won(it, false);
    }

    [Fact]
    public void Puzzle_pieces_dropped_on_their_own_slots_win_and_a_wrong_slot_sends_a_piece_back()
    {
        var pieces = new DragObjectPuzzle[2];
        var it = Play<InteractivePuzzle>((p, t) =>
        {
            var slots = new DropZonePuzzle[2];
            for (int i = 0; i < 2; i++)
            {
                pieces[i] = Ui<DragObjectPuzzle>("piece" + i, t);
                pieces[i].gameObject.AddComponent<BoxCollider2D>();
                pieces[i].gameObject.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
                Scenes.Set(pieces[i], "_startCoordinates", new Vector3(-3, 3 * i));
                slots[i] = At<DropZonePuzzle>("slot" + i, t, 3);
                slots[i].transform.position = new Vector3(3, 3 * i);
                slots[i].gameObject.AddComponent<BoxCollider2D>().isTrigger = true;
                slots[i].ActionSteps = Steps();
                Scenes.Set(slots[i], "_objectToWaitingFor", pieces[i]);
                Scenes.Set(slots[i], "_puzzleController", p);
            }
            Scenes.Set(p, "_puzzlePices", pieces.ToList());
            Scenes.Set(p, "_puzzleSlots", slots.ToList());
            Cursors();
        });
        void DragTo(int i, float y) { Down(pieces[i].gameObject); PressAt(new Vector3(3, y)); Frames(); }
        DragTo(0, 3);
        Assert.Equal(new Vector3(-3, 0), pieces[0].transform.localPosition);
        DragTo(0, 0);
        Assert.False(pieces[0].enabled);
        DragTo(1, 3);
        Won(it, false);
    }

    [Fact]
    public void Sequential_drag_and_drop_stages_completed_in_turn_win_and_a_wrong_drop_runs_wrong_steps()
    {
        var pieces = new DragObjectSequentialPuzzle[2];
        var stages = new SequentialDragAndDropStage[2];
        int wrong = 0;
        var it = Play<InteractiveSequentialDragAndDrop>((q, t) =>
        {
            for (int i = 0; i < 2; i++)
            {
                stages[i] = Scenes.Add<SequentialDragAndDropStage>("stage" + i, t, false);
                pieces[i] = Ui<DragObjectSequentialPuzzle>("piece", stages[i].transform);
                pieces[i].gameObject.AddComponent<BoxCollider2D>();
                pieces[i].gameObject.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
                Focus(pieces[i].gameObject);
                Scenes.Set(pieces[i], "_startCoordinates", new Vector3(-3, 0));
                Scenes.Set(pieces[i], "_stageParent", stages[i]);
                var slot = At<DropZoneSequentialPuzzle>("slot", stages[i].transform, 3);
                slot.gameObject.AddComponent<BoxCollider2D>().isTrigger = true;
                slot.ActionSteps = Steps();
                Scenes.Set(slot, "_objectToWaitingFor", pieces[i]);
                Scenes.Set(slot, "_stageOfDropZone", stages[i]);
                Scenes.Set(stages[i], "_stageNumber", i + 1);
                Scenes.Set(stages[i], "_puzzlePiece", pieces[i]);
                Scenes.Set(stages[i], "_puzzleSlot", slot);
            }
            Scenes.Set(q, "_interactiveStages", stages.ToList());
            Scenes.Set(q, "_wrongDragSteps", Steps(Ev(() => wrong++)));
            Cursors();
        });
        void DragTo(int i, float x) { Down(pieces[i].gameObject); PressAt(new Vector3(x, 0)); Frames(); }
        DragTo(0, 0);
        Assert.Equal(1, wrong);
        Assert.Equal(-3, pieces[0].transform.localPosition.x, 3);
        DragTo(0, 3);
        Assert.Equal(1, (int)State(it)["CurrentStage"]);
        Assert.True(stages[1].gameObject.activeSelf && !stages[0].gameObject.activeSelf);
        DragTo(1, 3);
        Assert.Equal(new[] { true, true }, Won(it)["StagesState"].ToObject<bool[]>());
    }

    [Fact]
    public void Dialogue_drag_drop_turns_filled_in_turn_win()
    {
        var turns = new Turn[2];
        var it = Play<InteractiveDialogueDragDrop>((d, t) =>
        {
            for (int i = 0; i < 2; i++)
            {
                var item = DialogueLine(t, "turn" + i, out var group);
                turns[i] = new Turn { Items = new[] { item }, Slots = new[] { new DropSlot { Slot = item.TargetRect, Item = item } }, ItemsGroup = group, CharacterLines = new List<CharacterLine>() };
            }
            Scenes.Set(d, "_turns", turns);
            Scenes.Set(d, "_wrongDragSteps", Steps());
        });
        Assert.False(turns[1].ItemsGroup.gameObject.activeSelf);
        for (int i = 0; i < 2; i++) DragCard(it.gameObject);
        Assert.True(turns[1].Items[0].ItemInfo.IsCorrect);
        Assert.Equal(2, (int)Won(it)["CurrentTurn"]);
    }

    /// <summary>A turn's group with one dialogue card at (-3, 0) and its slot at (3, 0).</summary>
    static InteractiveDialogueDragDropItem DialogueLine(Transform t, string name, out CanvasGroup group)
    {
        group = Scenes.Add<CanvasGroup>(name, t);
        var slot = Ui<Image>("slot", group.transform).rectTransform;
        slot.position = new Vector3(3, 0);
        slot.sizeDelta = new Vector2(2, 2);
        var item = Ui<InteractiveDialogueDragDropItem>("line", group.transform);
        var rect = (RectTransform)item.transform;
        rect.position = new Vector3(-3, 0);
        rect.sizeDelta = new Vector2(2, 2);
        item.ItemInfo = new ItemInfo { StartPosition = new ItemPosition { XPos = -3 }, CurrentPosition = new ItemPosition { XPos = -3 } };
        foreach (var (f, v) in new (string, object)[] { ("_incorrectLight", Ui<Image>("wrong", rect)), ("_highLight", Ui<Image>("light", rect)),
            ("_itemRect", rect), ("_targetRect", slot), ("_pointerEnter", Focus(item.gameObject)) }) Scenes.Set(item, f, v);
        return item;
    }

    static void DragCard(GameObject interactive) { PointTo(new Vector3(-3, 0), 1); Down(interactive); PressAt(new Vector3(3, 0)); Frames(30); }

    [Fact]
    public void Dialogue_drag_drop_with_steps_runs_the_turn_steps_then_wins()
    {
        int steps = 0;
        var it = Play<InteractiveDialogueDragDropWithSteps>((d, t) =>
        {
            var item = DialogueLine(t, "turn", out var group);
            var turn = new TurnWithSteps();
            foreach (var (f, v) in new (string, object)[] { ("_items", new[] { item }), ("_slots", new[] { new DropSlot { Slot = item.TargetRect, Item = item } }),
                ("_itemsGroup", group), ("_actionSteps", Steps(Ev(() => steps++))) }) Scenes.Set(turn, f, v);
            Scenes.Set(d, "_turns", new[] { turn });
            Scenes.Set(d, "_wrongDragSteps", Steps());
        });
        DragCard(it.gameObject);
        Assert.Equal(1, steps);
        Assert.Equal(1, (int)Won(it)["CurrentTurn"]);
    }

    [Fact]
    public void Drag_wires_dots_dropped_on_their_zones_win_and_a_drop_off_zone_returns_the_dot()
    {
        var dots = new InteractiveDragWithWiresDot[2];
        Transform[] zones = null;
        var it = Play<InteractiveDragWithWires>((w, t) =>
        {
            zones = new[] { (-3, 1), (-3, -1), (3, 1), (3, -1) }.Select((p, i) => { var z = Scenes.Obj("zone" + i, t).transform; z.localPosition = new Vector3(p.Item1, p.Item2); return z; }).ToArray();
            for (int i = 0; i < 2; i++)
            {
                dots[i] = Ui<InteractiveDragWithWiresDot>("dot" + i, t);
                Scenes.Set(dots[i], "_shadow", Scenes.Obj("shadow", dots[i].transform));
                Scenes.Set(dots[i], "_lines", new InteractiveDragWithWiresLine[0]);
            }
            var corner = new[] { -10, 10 }.Select(c => { var x = Scenes.Obj("corner" + c, t).transform; x.localPosition = new Vector3(c, -c); return x; }).ToArray();
            foreach (var (f, v) in new (string, object)[] { ("_distanceToDrop", 1), ("_dots", dots), ("_allDropZones", zones), ("_lines", new InteractiveDragWithWiresLine[0]),
                ("_dropZonesForEveryDot", Enumerable.Range(0, 2).Select(_ => new InteractiveDragWithWires.DropZones { DropZonesT = zones.ToList() }).ToArray()),
                ("_dotWinObjects", new[] { Scenes.Obj("win0", t, false), Scenes.Obj("win1", t, false) }), ("_defaultState", zones.Take(2).ToArray()),
                ("_winState", zones.Skip(2).ToArray()), ("_topLeftCorner", corner[0]), ("_bottomRightCorner", corner[1]) }) Scenes.Set(w, f, v);
        });
        void Move(int dot, Vector3 to) { Down(dots[dot].gameObject); PointTo(to, 2); Down(dots[dot].gameObject); Frames(60); }
        Move(0, new Vector3(0, 4));
        Assert.Equal(zones[0].position, dots[0].transform.position);
        Move(0, zones[2].position);
        Assert.True(it.transform.Find("win0").gameObject.activeSelf);
        Move(1, zones[3].position);
        Assert.Equal(new[] { 2, 3 }, Won(it)["Positions"].ToObject<int[]>());
    }

    [Fact]
    public void Skulls_on_suitcase_piece_turned_so_neighbours_match_wins()
    {
        var pieces = new InteractiveSkullsOnSuitcasePiece[3];
        var it = Play<InteractiveSkullsOnSuitcase>((k, t) =>
        {
            var ids = new[] { new[] { 0, 2 }, new int[0], new[] { 1, 3 } };
            Scenes.Set(k, "_pieceGroups", Enumerable.Range(0, 3).Select(i =>
            {
                pieces[i] = Ui<InteractiveSkullsOnSuitcasePiece>("piece" + i, t);
                Scenes.Set(pieces[i], "_transforms", new[] { Scenes.Obj("left", pieces[i].transform).transform, Scenes.Obj("right", pieces[i].transform).transform });
                var g = new PieceGroup();
                Scenes.Set(g, "_piece", pieces[i]);
                return Scenes.Set(g, "_pieceInfo", new PieceInfo { CorrectItemIds = ids[i] });
            }).ToArray());
            Scenes.Set(k, "_items", Enumerable.Range(0, 4).Select(i => Scenes.Obj("skull" + i, t)).ToArray());
        });
        Click(pieces[1]); Frames(50);
        Assert.Equal(180, Mathf.RoundToInt(pieces[1].transform.eulerAngles.z));
        var infos = Won(it)["PieceInfos"];
        Assert.Equal(new[] { 0, 2 }, new[] { (int)infos[0]["CurrentLeftItemId"], (int)infos[0]["CurrentRightItemId"] });
    }

    [Fact]
    public void Thinking_over_items_placed_then_swapped_into_order_win()
    {
        var clicks = new InteractiveThinkingOverClickItem[2];
        var swaps = new InteractiveThinkingOverSwapItem[2];
        var it = Play<InteractiveThinkingOver>((o, t) =>
        {
            var clickTurn = Scenes.Add<CanvasGroup>("clickTurn", t, false);
            var swapTurn = Scenes.Add<CanvasGroup>("swapTurn", t, false);
            Scenes.Set(o, "_clickSwapDependencies", Enumerable.Range(0, 2).Select(i =>
            {
                clicks[i] = Ui<InteractiveThinkingOverClickItem>("click" + i, clickTurn.transform);
                Scenes.Set(clicks[i], "_image", clicks[i].GetComponent<Image>());
                var slot = Ui<Image>("slot" + i, clickTurn.transform);
                slot.rectTransform.sizeDelta = new Vector2(1, 1);
                swaps[i] = Scenes.Add<InteractiveThinkingOverSwapItem>("swap" + i, swapTurn.transform);
                swaps[i].transform.position = new Vector3(2 * i, 0);
                var back = Ui<Image>("back", swaps[i].transform).rectTransform;
                back.sizeDelta = new Vector2(1, 1);
                foreach (var (f, v) in new (string, object)[] { ("_emptyGraphic", swaps[i].gameObject.AddComponent<EmptyGraphic>()), ("_text", Scenes.Add<TextMeshProUGUI>("text", swaps[i].transform, false)),
                    ("_itemOnBack", back), ("_item", Scenes.Obj("item", swaps[i].transform).transform), ("_itemEndPosition", Scenes.Obj("end", swaps[i].transform).transform),
                    ("_textBack", Ui<Image>("textBack", swaps[i].transform)) }) Scenes.Set(swaps[i], f, v);
                var click = new ClickDependency();
                Scenes.Set(click, "_clickItem", clicks[i]);
                Scenes.Set(click, "_slot", slot);
                var swap = new SwapDependency();
                Scenes.Set(swap, "_swapItem", swaps[i]);
                Scenes.Set(swap, "_correctIndex", 1 - i);
                var dep = new ClickSwapDependency();
                Scenes.Set(dep, "_clickDependency", click);
                return Scenes.Set(dep, "_swapDependency", swap);
            }).ToArray());
            Scenes.Set(o, "_clickTurn", clickTurn);
            Scenes.Set(o, "_swapTurn", swapTurn);
            Scenes.Set(o, "_swapTurnStartSteps", Steps());
        });
        Click(clicks[0]); Click(clicks[1]);
        Assert.Equal(1, (int)State(it)["CurrentTurn"]);
        Frames(200);
        Assert.True(swaps[0].gameObject.activeInHierarchy);
        Click(swaps[0]); Click(swaps[1]); Frames(130);
        Assert.Equal(2f, swaps[0].transform.position.x, 3);
        Assert.Equal(new[] { 0, 1 }, Won(it)["PlacedClickItemIndexes"].ToObject<int[]>());
    }

    [Fact]
    public void Move_sliders_released_near_their_values_snap_and_win()
    {
        var sliders = new InteractiveMoveSlidersSlider[2];
        Transform dial = null;
        var it = Play<InteractiveMoveSliders>((m, t) =>
        {
            for (int i = 0; i < 2; i++)
            {
                sliders[i] = Scenes.Add<InteractiveMoveSlidersSlider>("slider" + i, t);
                Scenes.Set(sliders[i], "_slider", sliders[i].gameObject.AddComponent<Slider>());
                Scenes.Set(sliders[i], "_sliderCanvasGroup", sliders[i].gameObject.AddComponent<CanvasGroup>());
                Scenes.Set(sliders[i], "_winValue", 0.5f + 0.3f * i);
            }
            var item = new InteractiveMoveSliders.MovableItems();
            Scenes.Set(item, "_dependsOnSlider", sliders[0]);
            Scenes.Set(item, "_itemTransform", dial = Scenes.Obj("dial", t).transform);
            Scenes.Set(m, "_sliders", sliders);
            Scenes.Set(m, "_movableItems", new[] { item });
        });
        void Slide(int i, float value) { Down(sliders[i].gameObject); sliders[i].Slider.value = value; Up(sliders[i].gameObject); }
        Slide(0, 0.47f);
        Assert.Equal(0.5f, sliders[0].Slider.value);
        Assert.Equal(0, Mathf.RoundToInt(dial.eulerAngles.z));
        Assert.False(sliders[0].SliderCanvasGroup.blocksRaycasts);
        Slide(1, 0.6f);
        Assert.Equal(0.6f, State(it)["Values"][1].ToObject<float>(), 3);
        Slide(1, 0.82f);
        Assert.Equal(new[] { 0.5f, 0.8f }, Won(it)["Values"].ToObject<float[]>());
    }

    [Fact]
    public void Required_flask_items_picked_and_put_on_their_positions_win_after_a_restored_state_and_a_wrong_position()
    {
        var items = new Button[2];
        var positions = new Button[2];
        int wrong = 0;
        var it = Play<InteractiveRequiredFlask>((f, t) =>
        {
            Scenes.Set(f, "_clickGroups", Enumerable.Range(0, 2).Select(i =>
            {
                items[i] = Ui<Button>("flask" + i, t);
                positions[i] = Ui<Button>("position" + i, t);
                positions[i].image = positions[i].GetComponent<Image>();
                var g = new ClickGroup();
                foreach (var (n, v) in new (string, object)[] { ("_item", items[i]), ("_itemFocus", Scenes.Obj("focus", items[i].transform, false)),
                    ("_correctPositionIndex", i), ("_correctClickSteps", Steps()) }) Scenes.Set(g, n, v);
                return g;
            }).ToArray());
            Scenes.Set(f, "_positions", positions);
            Scenes.Set(f, "_wrongClickSteps", Steps(Ev(() => wrong++)));
        }, "{\"SetGroupsIndices\":[1]}");
        Assert.False(items[1].gameObject.activeSelf);
        Click(positions[0]);
        Assert.Equal(new[] { 1 }, State(it)["SetGroupsIndices"].ToObject<int[]>());
        Click(items[0]); Click(positions[1]); Frames();
        Assert.Equal(1, wrong);
        Click(items[0]);
        Assert.True(items[0].transform.Find("focus").gameObject.activeSelf);
        Click(positions[0]);
        Assert.Equal(new[] { 1, 0 }, Won(it)["SetGroupsIndices"].ToObject<int[]>());
    }

    [Fact]
    public void Lens_opened_from_its_icon_wins_when_targets_are_clicked_in_task_order()
    {
        InteractiveLensButton[] buttons = null;
        LensController lens = null;
        GameObject activator = null;
        var it = Play<InteractiveLens>((l, t) =>
        {
            l.gameObject.AddComponent<CanvasGroup>();
            buttons = Enumerable.Range(0, 2).Select(i =>
            {
                var b = Ui<InteractiveLensButton>("target" + i, t);
                Scenes.Set(b, "_rightAdd", Ui<Image>("right", b.transform));
                return Scenes.Set(b, "_wrongAdd", Ui<Image>("wrong", b.transform));
            }).ToArray();
            Scenes.Set(l, "_allTasks", buttons.ToList());
            Scenes.Set(l, "_rightTasks", buttons.Reverse().Select(b => new InteractiveLensStruct { Button = b }).ToList());
            lens = Ui<LensController>("Lens", new GameObject("LensCanvas", typeof(RectTransform)).transform);
            lens.gameObject.AddComponent<CanvasGroup>();
            Focus(lens.gameObject);
            var cursor = Scenes.Add<CanvasGroup>("cursor", lens.transform);
            foreach (var (n, v) in new (string, object)[] { ("_locker", Ui<PointerEventsHandler>("locker", lens.transform)), ("_masks", new List<MaskClickHandler>()),
                ("_icon", lens.GetComponent<Image>()), ("_lens", Ui<Image>("glass", lens.transform)), ("_task", Ui<Image>("task", lens.transform)),
                ("_lensRoot", Scenes.Obj("lensRoot", lens.transform).transform), ("_panelRoot", Scenes.Obj("panel", lens.transform).transform),
                ("_cursorRoot", cursor.transform), ("_iconBack", Scenes.Obj("iconBack", lens.transform).transform), ("_iconRoot", lens.transform) }) Scenes.Set(lens, n, v);
            // The lens tutorial the game's tutorial container holds (the boot scene's has none), skipped by the player.
            var tutorials = InterfaceController.Instance.Tutorials;
            var container = ScriptableObject.CreateInstance<TutorialContainer>();
            Scenes.Set(container, "_data", new List<GameObject> { Scenes.Add<TutorialController>("LensTutorial", tutorials.transform, false).gameObject });
            Scenes.Set(tutorials, "_container", container);
            tutorials.SkipAll();
            activator = Scenes.Obj("LensActivator", t.parent, false);
            Scenes.Set(activator.AddComponent<LensActivator>(), "_type", LensEventType.interactive);
            Scenes.Set(activator.GetComponent<LensActivator>(), "_interactive", l);
        }, enable: false);
        activator.SetActive(true);
        Frames();
        Assert.False(activator.activeSelf);
        Down(lens.gameObject);
        Until(() => it.gameObject.activeSelf, "the lens puzzle opening");
        Assert.Same(it, PlayerInfo.Instance.ActiveInteractive);
        Down(buttons[0].gameObject); Frames();
        Assert.False(SaverAdapter.HasKey(it.name));
        Down(buttons[1].gameObject); Frames();
        Assert.Equal(1, SaverAdapter.GetInt(it.name));
        Down(buttons[0].gameObject);
        Won(it, false);
        Assert.Equal(2, SaverAdapter.GetInt(it.name));
        Until(() => !it.gameObject.activeSelf, "the lens closing");
    }

    [Fact]
    public void Camera_panned_onto_the_target_and_clicked_wins()
    {
        GameObject button = null, target = null, shot = null;
        var it = Play<CameraInteractive>((c, t) =>
        {
            var manager = Scenes.Add<CameraManager>("CameraManager");
            button = Btn("cameraButton", manager.transform, () => manager.OnStartInteractive());
            Scenes.Set(manager, "_cameraButton", button);
            shot = Btn("shot", t, () => c.OnCameraClick());
            var box = At<BoxCollider2D>("target", t, 5);
            box.size = new Vector2(4, 4);
            (target = box.gameObject).SetActive(false);
            var start = Scenes.Add<OnEnableEvent>("start", t, false);
            start.ActionSteps = Steps(Ev(() => c.StartInteractive()));
            foreach (var (n, v) in new (string, object)[] { ("_targetObject", target), ("_back", Scenes.Obj("back", t)), ("_focusImage", Scenes.Obj("focus", t)),
                ("_focusImageTriggered", Scenes.Obj("focused", t, false)), ("_startObject", start.gameObject), ("_winSpineAnim", Scenes.Obj("winAnim", t)) }) Scenes.Set(c, n, v);
        });
        Frames();
        Click(button); Frames();
        Assert.True(target.activeSelf);
        Click(shot);
        Assert.False(_win.activeSelf);
        var start = Engine.PointerPosition;
        Engine.PointerPosition = start + new Vector2(1, 0);
        Until(() => it.transform.Find("focused").gameObject.activeSelf, "the target in focus", 60);
        Engine.PointerPosition = start;
        Click(shot);
        Won(it, false);
    }

    [Fact]
    public void Camera_wi_panned_onto_the_target_and_clicked_once_wins()
    {
        GameObject button = null, target = null;
        CameraWICanvas canvas = null;
        var it = Play<CameraWIInteractive>((c, t) =>
        {
            var manager = Scenes.Add<CameraWIManager>("CameraWIManager");
            button = Btn("cameraButton", manager.transform, () => manager.OnStartInteractive());
            Scenes.Set(manager, "_cameraButton", button);
            Scenes.Set(manager, "_cameraBlocked", Scenes.Obj("blocked", manager.transform));
            var box = At<BoxCollider2D>("target", t, 5);
            box.size = new Vector2(4, 4);
            (target = box.gameObject).SetActive(false);
            var start = Scenes.Add<OnEnableEvent>("start", t, false);
            start.ActionSteps = Steps(Ev(() => c.StartInteractive()));
            canvas = Ui<CameraWICanvas>("canvas", t);
            foreach (var (n, v) in new (string, object)[] { ("_targetObject", target), ("_focusImage", Scenes.Obj("focus", t)), ("_moveTime", 0.01f),
                ("_focusImageTriggered", Scenes.Obj("focused", t, false)), ("_startObject", start.gameObject), ("_winSpineAnim", Scenes.Obj("winAnim", t)), ("_canvas", canvas) })
                Scenes.Set(c, n, v);
        });
        Frames();
        Click(button); Frames();
        Assert.True(target.activeSelf);
        Click(canvas); Frames(30);
        Assert.False(_win.activeSelf);
        var start = Engine.PointerPosition;
        Engine.PointerPosition = start + new Vector2(1, 0);
        Until(() => it.transform.Find("focused").gameObject.activeSelf, "the target in focus", 60);
        Engine.PointerPosition = start;
        Click(canvas);
        Won(it, false);
        Assert.True(SaverAdapter.GetBool(BootScene.FirstSceneStandartLevel + "_camera_interactive"));
    }

    [Fact]
    public void Dialogue_interactive_answers_shift_bars_and_the_finish_enables_the_win_action()
    {
        var it = Play<DialogueInteractive>((d, t) =>
        {
            d.gameObject.AddComponent<CanvasGroup>();
            Scenes.Set(d, "_dialogName", "dlg_talk");
            Scenes.Set(d, "_defaultState", new List<int> { 1, 1, 1, 1 });
            Scenes.Set(d, "_scales", Enumerable.Range(0, 4).Select(i => Scenes.Set(Scenes.Add<DialogueInteractiveScale>("bar" + i, t), "_images",
                Enumerable.Range(0, 3).Select(j => Ui<Image>("cell" + j, t)).ToList())).ToList());
            Scenes.Set(d, "_winActionOnEnable", _win);
            Scenes.Set(d, "_failActionOnEnable", Scenes.Obj("fail", t, false));
            Scenes.Set(d, "_maxValue", 3);
        });
        Frames();
        new AnswerPlayerPrefs { SaveKey = "dlg_talk_interactive_3", Value = 5 }.FinishAnswer();
        it.UpdateState();
        Assert.Equal("{\"State\":[1,1,3,1]}", SaverAdapter.GetString("dlg_talk_interactive"));
        it.FinishInteractive();
        Assert.False(it.transform.Find("fail").gameObject.activeSelf);
        Won(it, false);
    }
}
