using System;
using System.Collections.Generic;
using System.Linq;
using MG.Base;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Mini-games of JOBS.md rows 45..89 (Find a way .. Opening brother's door), each played to its win.</summary>
public class Mg45to89Tests : MgTest
{
    // ---- shared builders ----
    static T With<T>(T c, params (string field, object value)[] fields) where T : Component
    {
        foreach (var (f, v) in fields) Scenes.Set(c, f, v);
        return c;
    }

    /// <summary>A staged mini-game (manager MgStagedManager) with its first stage S.</summary>
    static S Staged<S>(string mgName) where S : AMgStageControllerBase => Stage<S>(BuildMg<MgStagedManager>(mgName));

    /// <summary>Moves the pointer over a world point, as the mouse would.</summary>
    static void PointerAt(Vector3 world) => StandIn.Engine.PointerPosition = CameraController.Instance.Camera.WorldToScreenPoint(world);

    /// <summary>A real press of the pointer (pressed for one frame, then released), as a click-to-drop game reads it.</summary>
    static void Press()
    {
        StandIn.Engine.PointerPressed = true;
        Frames(1);
        StandIn.Engine.PointerPressed = false;
        Frames(1);
    }

    /// <summary>Click-pick the piece up, move the pointer to the target and click again to drop it.</summary>
    static void PickDrop(Component piece, Vector3 to)
    {
        PointerAt(piece.transform.position);
        Down(piece.gameObject);
        PointerAt(to);
        Frames(3);
        Press();
        Frames(30);
    }

    /// <summary>Presses each target (pointer down), letting the game's animations end between presses.</summary>
    static void DownAll(params Component[] targets)
    {
        for (int i = 0; i < targets.Length; i++) { if (i > 0) Frames(90); Down(targets[i].gameObject); }
    }

    static Button Btn(Component parent, string name) => Piece<Button>(parent, name, typeof(Image));

    /// <summary>Clicks each target, letting the game's 0.3–1.5 s animations end between clicks as a player would.</summary>
    static void ClickAll(params Component[] targets)
    {
        for (int i = 0; i < targets.Length; i++) { if (i > 0) Frames(90); Click(targets[i]); }
    }

    static void Won(string mg)
    {
        try { AssertWon(mg); }
        finally { System.IO.File.WriteAllLines("/tmp/mg5-" + mg + ".log", StandIn.Engine.Logs.Select(l => l.ToString())); }
    }

    static void Clean()
    {
        System.IO.File.WriteAllLines("/tmp/mg5-last.log", StandIn.Engine.Logs.Select(l => l.ToString()));
        NoErrors();
    }

    // ---- 45 Find a way ----
    [Fact]
    public void Findaway_queued_commands_walk_the_marker_to_the_last_waypoint()
    {
        MG.Findaway.MgFindawayControlsView view = null;
        PlayMg("mg_findaway", _ =>
        {
            var stage = Staged<MG.Findaway.MgFindawayStage>("mg_findaway");
            var w = Enumerable.Range(0, 3).Select(i => Piece<MG.Findaway.MgFindawayWaypoint>(stage, "w" + i)).ToArray();
            for (int i = 0; i < 3; i++)
            {
                w[i].transform.position = new Vector3(100 * i, 0, 0);
                var next = i < 2 ? new[] { new MG.Findaway.MgFindawayStage.WaypointData { Direction = MG.Findaway.MgFindawayStage.Direction.Right, Waypoint = w[i + 1] } } : new MG.Findaway.MgFindawayStage.WaypointData[0];
                With(w[i], ("_connectedWaypoints", next));
            }
            view = Piece<MG.Findaway.MgFindawayControlsView>(stage, "controls");
            With(view, ("_canvasGroup", Piece<CanvasGroup>(view, "cg")), ("_leftBtn", Btn(view, "left")), ("_rightBtn", Btn(view, "right")),
                ("_upBtn", Btn(view, "up")), ("_downBtn", Btn(view, "down")), ("_goBtn", Btn(view, "go")), ("_easyModeTgl", Piece<Toggle>(view, "easy")),
                ("_commandsContainer", Piece<RectTransform>(view, "commands")), ("_commandImgPrefab", Piece<Image>(view, "cmd")), ("_key", Piece<Transform>(view, "key")));
            With(stage, ("_fader", Piece<CanvasGroup>(stage, "fader")), ("_stageCanvasGroup", stage.gameObject.AddComponent<CanvasGroup>()), ("_waypoints", w),
                ("_obstacles", new MG.Findaway.MgFindawayObstacle[0]), ("_commandsToPlayOnSkip", new MG.Findaway.MgFindawayStage.Direction[0]),
                ("_playerMark", Piece<CanvasGroup>(stage, "mark")), ("_controlsView", view));
        });
        Click(view.transform.Find("right"));
        Click(view.transform.Find("right"));
        Click(view.transform.Find("go"));
        Won("mg_findaway");
        Clean();
    }

    // ---- 46 Finger position ----
    [Fact]
    public void Fingerposition_tapping_a_finger_cycles_its_pose_to_the_win_pose()
    {
        Button finger = null;
        PlayMg("mg_fingerposition", _ =>
        {
            var stage = Staged<MG.Fingerposition.MmgFingerpositionStage>("mg_fingerposition");
            finger = Btn(stage, "finger");
            var poses = Enumerable.Range(0, 3).Select(i => Piece<Image>(finger, "pose" + i).gameObject).ToList();
            With(stage, ("Fingers", new List<MG.Fingerposition.MmgFingerpositionStage.Finger> { new MG.Fingerposition.MmgFingerpositionStage.Finger { ClickButton = finger, StateObjects = poses } }),
                ("startState", new[] { 0 }), ("winState", new[] { 2 }));
            stage.ClickSounds = new AudioClip[0];
        });
        ClickAll(finger, finger);
        Won("mg_fingerposition");
        Assert.Equal(1f, finger.transform.Find("pose2").GetComponent<Image>().color.a);
        Clean();
    }

    // ---- 47 Finger position 2 ----
    [Fact]
    public void Fingerposition2_tapping_a_finger_turns_it_to_the_win_angle()
    {
        Button finger = null;
        PlayMg("mg_fingerposition2", _ =>
        {
            var stage = Staged<MG.Fingerposition2.MmgFingerposition2Stage>("mg_fingerposition2");
            finger = Btn(stage, "finger");
            With(stage, ("Fingers", new List<MG.Fingerposition2.MmgFingerposition2Stage.Finger> { new MG.Fingerposition2.MmgFingerposition2Stage.Finger
                { ClickButton = finger, RotatableTransform = finger.transform, StateAngles = new List<float> { 0, 45, 90 } } }), ("startState", new[] { 0 }), ("winState", new[] { 2 }));
            stage.ClickSounds = new AudioClip[0];
        });
        ClickAll(finger, finger);
        Won("mg_fingerposition2");
        Assert.Equal(90f, finger.transform.localEulerAngles.z, 1);
        Clean();
    }

    // ---- 50 Follow traces ----
    [Fact]
    public void Followtraces_actor_clears_the_obstacle_and_walks_to_the_last_spot()
    {
        MG.FollowTraces.MgFollowTracesSpot[] spots = null;
        Button[] actions = null;
        PlayMg("mg_followtraces", _ =>
        {
            var stage = Staged<MG.FollowTraces.MgFollowTracesStageController>("mg_followtraces");
            var actor = With(Piece<MG.FollowTraces.MgFollowTracesActor>(stage, "actor"), ("_actionIcons", new Sprite[2]));
            With(actor, ("_selectionImage", Piece<Image>(actor, "sel")));
            spots = Enumerable.Range(0, 3).Select(i => Piece<MG.FollowTraces.MgFollowTracesSpot>(stage, "spot" + i)).ToArray();
            for (int i = 0; i < 3; i++) spots[i].transform.position = new Vector3(100 * i, 0, 0);
            With(spots[1], ("_spotViewForWindow", Piece<Transform>(spots[1], "view")), ("_correctActor", actor), ("_correctIndex", 1));
            var window = Piece<MG.FollowTraces.MgFollowTracesSpotWindow>(stage, "window");
            actions = new[] { Btn(window, "a0"), Btn(window, "a1") };
            var data = Array.CreateInstance(typeof(MG.FollowTraces.MgFollowTracesSpotWindow).GetNestedType("ActionData", System.Reflection.BindingFlags.NonPublic), 2);
            for (int i = 0; i < 2; i++)
            {
                object d = Activator.CreateInstance(data.GetType().GetElementType());
                d.GetType().GetField("Button").SetValue(d, actions[i]);
                d.GetType().GetField("Icon").SetValue(d, actions[i].GetComponent<Image>());
                data.SetValue(d, i);
            }
            With(window, ("_canvasGroup", window.gameObject.AddComponent<CanvasGroup>()), ("_closeBtn", Btn(window, "close")), ("_actions", data),
                ("_spotViewRoot", Piece<Transform>(window, "root")), ("_incorrectClickSteps", new List<ActionStep>()));
            window.gameObject.SetActive(false);
            With(stage, ("_canvasGroup", stage.gameObject.AddComponent<CanvasGroup>()), ("_spots", spots), ("_actors", new[] { actor }), ("_window", window));
        });
        ClickAll(spots[1], actions[1], spots[2]);
        Won("mg_followtraces");
        Clean();
    }

    // ---- 51 Friends' fears ----
    [Fact]
    public void Friendsfears_clicking_a_cell_advances_it_and_its_related_cell_to_the_win_labels()
    {
        PointerEventsHandler zone = null;
        PlayMg("mg_friendsfears", _ =>
        {
            var stage = Staged<MG.Friendsfears.MgFriendsfearsStage>("mg_friendsfears");
            var cellType = typeof(MG.Friendsfears.MgFriendsfearsStage).GetNestedType("CellVariables", System.Reflection.BindingFlags.NonPublic);
            var cells = Array.CreateInstance(cellType, 2);
            for (int i = 0; i < 2; i++)
            {
                var cell = Activator.CreateInstance(cellType);
                var z = Piece<PointerEventsHandler>(stage, "cell" + i);
                if (i == 0) zone = z;
                foreach (var (f, v) in new (string, object)[] { ("Zone", z), ("TextGO", Piece<TMPro.TextMeshProUGUI>(z, "text").gameObject),
                    ("WinBookGO", Piece<CanvasGroup>(z, "win").gameObject), ("LossBookGO", Piece<CanvasGroup>(z, "loss").gameObject), ("Relations", i == 0 ? new[] { 1 } : new int[0]) })
                    cellType.GetField(f).SetValue(cell, v);
                cells.SetValue(cell, i);
            }
            With(stage, ("_canvasGroup", stage.gameObject.AddComponent<CanvasGroup>()), ("cellInfos", cells), ("startState", new[] { 0, 0 }), ("winState", new[] { 1, 1 }),
                ("_textsIds", new List<string> { "a", "b", "c" }), ("_beforeDisappearActionSteps", new List<ActionStep>()));
        });
        ClickAll(zone);
        Won("mg_friendsfears");
        Clean();
    }

    // ---- 52 Gas trap ----
    MG.Gastrap.MgGastrapDragObject _gas;

    /// <summary>A one-row board of n tiles, one unit apart, and a two-tile piece that clears the tiles it is dropped on.</summary>
    void PlayGastrap(int n) => PlayMg("mg_gastrap", _ =>
    {
        var stage = Staged<MG.Gastrap.MgGastrapStage>("mg_gastrap");
        stage.gameObject.AddComponent<CanvasGroup>();
        var board = Piece<MG.Gastrap.MgGastrapBoard>(stage, "board");
        var tiles = Enumerable.Range(0, n).Select(x => { var t = Piece<MG.Gastrap.MgGastrapTile>(board, "tile" + x, typeof(Image)); t.X = x; t.transform.position = new Vector3(x, 0); return t; }).ToList();
        board.CustomCellDrawing = new bool[n, 1];
        With(board, ("_pivot", board.transform), ("_offset", 1f), ("_rowsCount", 1), ("_columnsCount", n), ("_tiles", tiles));
        _gas = Piece<MG.Gastrap.MgGastrapDragObject>(stage, "piece", typeof(Image));
        _gas.transform.position = new Vector3(0, -3);
        _gas.CustomCellDrawing = new bool[2, 1];
        With(_gas, ("_pivot", _gas.transform), ("_rowsCount", 1), ("_columnsCount", 2), ("_destroyingTiles", new List<List<bool>> { new List<bool> { true }, new List<bool> { true } }));
        With(stage, ("_board", board), ("_dragables", new List<MG.Gastrap.MgGastrapDragObject> { _gas }), ("_failSteps", new List<ActionStep>()));
    });

    /// <summary>Click to pick the piece up, move the pointer to column x, click to drop it.</summary>
    void DropGas(int x)
    {
        PointerAt(_gas.transform.position);
        Down(_gas.gameObject);
        PointerAt(new Vector3(x, 0));
        Frames(3);
        Down(_gas.gameObject);
    }

    [Fact]
    public void Gastrap_piece_dropped_over_every_tile_clears_the_board()
    {
        PlayGastrap(2);
        DropGas(0);
        Won("mg_gastrap");
        Clean();
    }

    [Fact]
    public void Gastrap_drop_leaving_no_room_for_the_piece_fails_and_restores_the_board()
    {
        PlayGastrap(3);
        DropGas(1);
        Frames(60);
        var map = Newtonsoft.Json.JsonConvert.DeserializeObject<MG.Gastrap.MgGastrapStage.State>(SavedState("mg_gastrap").GetSerializedCurrentStageState()).Map;
        Assert.All(map, column => Assert.True(column[0]));
        Assert.Equal(new Vector3(0, -3), _gas.transform.position);
        Assert.False(PlayerInfo.Instance.IsEventDone("mg_gastrap", "win_mg_gastrap"));
        Clean();
    }

    // ---- 53 Get out of chest ----
    MG.Getoutofchest.MgGetoutofchestDragable _chestItem;

    /// <summary>A zone path from (0,0) to the win point (3,0), the item starting at (0,0).</summary>
    void PlayChest() => PlayMg("mg_getoutofchest", _ =>
    {
        var stage = Staged<MG.Getoutofchest.MgGetoutofchestStage>("mg_getoutofchest");
        var zone = Piece<MG.Getoutofchest.MgGetoutofchestZone>(stage, "zone", typeof(BoxCollider2D));
        With(zone.GetComponent<BoxCollider2D>(), ("isTrigger", true), ("size", new Vector2(5, 1)));
        zone.transform.localPosition = new Vector3(1.5f, 0);
        _chestItem = Piece<MG.Getoutofchest.MgGetoutofchestDragable>(stage, "item", typeof(CanvasGroup), typeof(Rigidbody2D), typeof(CircleCollider2D));
        _chestItem.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
        var win = Piece<Transform>(stage, "win");
        win.localPosition = new Vector3(3, 0);
        With(stage, ("_dragable", _chestItem), ("_zones", new[] { zone }), ("_lights", new[] { Piece<Image>(stage, "light") }),
            ("_startPoint", Piece<Transform>(stage, "start")), ("_winPoint", win), ("_winDistance", 0.5f));
    });

    /// <summary>Presses on the item, then moves the pointer through the given points, a few frames each.</summary>
    static void DragThrough(Component item, params Vector3[] points)
    {
        PointerAt(item.transform.position);
        Down(item.gameObject);
        foreach (var p in points) { PointerAt(p); Frames(5); }
    }

    [Fact]
    public void Getoutofchest_item_dragged_along_the_zone_reaches_the_exit()
    {
        PlayChest();
        DragThrough(_chestItem, new Vector3(1, 0), new Vector3(2, 0), new Vector3(3, 0));
        Won("mg_getoutofchest");
        Clean();
    }

    [Fact]
    public void Getoutofchest_item_leaving_the_zone_fails_and_returns_to_the_start()
    {
        PlayChest();
        DragThrough(_chestItem, new Vector3(1, 0), new Vector3(1, 3));
        Frames(90);
        Assert.Equal(Vector3.zero, _chestItem.transform.localPosition);
        Assert.False(PlayerInfo.Instance.IsEventDone("mg_getoutofchest", "win_mg_getoutofchest"));
        Clean();
    }

    // ---- 55 Getting access card ----
    MG.Gettingaccesscard.MmgGettingaccesscardItem _card;

    /// <summary>A zone from (0,0) to the win point (3,0); the card follows the pointer and stops if it jumps more than 2 units.</summary>
    void PlayCard() => PlayMg("mg_gettingaccesscard", _ =>
    {
        var stage = Staged<MG.Gettingaccesscard.MmgGettingaccesscardStage>("mg_gettingaccesscard");
        var zone = Piece<MG.Gettingaccesscard.MmgGettingaccesscardZone>(stage, "zone", typeof(BoxCollider2D));
        With(zone.GetComponent<BoxCollider2D>(), ("isTrigger", true), ("size", new Vector2(5, 1)));
        zone.transform.localPosition = new Vector3(1.5f, 0);
        _card = Piece<MG.Gettingaccesscard.MmgGettingaccesscardItem>(stage, "card", typeof(Rigidbody2D), typeof(CircleCollider2D));
        _card.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
        var win = Piece<Transform>(stage, "win");
        win.localPosition = new Vector3(3, 0);
        With(stage, ("_canvasGroup", stage.gameObject.AddComponent<CanvasGroup>()), ("_winDistance", 0.5f), ("_maxMouseDeltaPosition", 2f),
            ("_item", _card), ("_startPoint", Piece<Transform>(stage, "start")), ("_winPoint", win));
    });

    [Fact]
    public void Gettingaccesscard_card_led_slowly_along_the_zone_reaches_the_reader()
    {
        PlayCard();
        DragThrough(_card, new Vector3(1, 0), new Vector3(2, 0), new Vector3(3, 0));
        Won("mg_gettingaccesscard");
        Clean();
    }

    [Fact]
    public void Gettingaccesscard_card_jerked_too_fast_fails_and_returns_to_the_start()
    {
        PlayCard();
        DragThrough(_card, new Vector3(3, 0));
        Frames(90);
        Assert.Equal(Vector3.zero, _card.transform.localPosition);
        Assert.False(PlayerInfo.Instance.IsEventDone("mg_gettingaccesscard", "win_mg_gettingaccesscard"));
        Clean();
    }

    // ---- 56 Holmes archive ----
    [Fact]
    public void Holmesarchive_piece_dropped_on_its_slot_then_the_note_clicked_wins()
    {
        MG.Holmesarchive.MmgHolmesarchivePiece piece = null;
        Button note = null;
        PlayMg("mg_holmesarchive", _ =>
        {
            var pieces = Staged<MG.Holmesarchive.MmgHolmesarchiveStage>("mg_holmesarchive");
            piece = Piece<MG.Holmesarchive.MmgHolmesarchivePiece>(pieces, "piece", typeof(Image), typeof(PointerEnterHandler));
            With(pieces, ("_pieces", new[] { piece }), ("_winParent", Piece<Transform>(pieces, "slots")), ("_winCoordinates", new[] { new Vector2(3, 0) }),
                ("_dragLayer", Piece<Transform>(pieces, "drag")), ("_pieceDropDistance", 0.5f));
            var click = Stage<MG.Holmesarchive.MmgHolmesarchiveOptionalClickStage>(pieces.GetComponentInParent<MgManager>(), "Click");
            note = Btn(click, "note");
            note.onClick.AddListener(click.OnNoteClick);
        });
        PickDrop(piece, new Vector3(3, 0));
        Assert.Equal(1, SavedState("mg_holmesarchive").CurrentStageIndex);
        ClickAll(note);
        Won("mg_holmesarchive");
        Clean();
    }

    // ---- 57 Into second story ----
    MG.Intosecondstory.MgIntosecondstoryStar[] _stars;

    /// <summary>Three stars; the constellation is the link 0-1.</summary>
    void PlayStars() => PlayMg("mg_intosecondstory", _ =>
    {
        var stage = Staged<MG.Intosecondstory.MgIntosecondstoryStage>("mg_intosecondstory");
        var cosmos = With(Piece<MG.Intosecondstory.MgIntosecondstoryCosmosController>(stage, "cosmos"),
            ("_positionColums", new[] { new MG.Intosecondstory.MgIntosecondstoryCosmosController.PositionColumn { Positions = new[] { Vector3.zero } } }));
        _stars = Enumerable.Range(0, 3).Select(i => Piece<MG.Intosecondstory.MgIntosecondstoryStar>(cosmos, "star" + i, typeof(Image))).ToArray();
        for (int i = 0; i < 3; i++)
        {
            _stars[i].transform.localPosition = new Vector3(i, i * i);
            With(_stars[i], ("_activeImage", Piece<Image>(_stars[i], "active")));
        }
        var line = Piece<Image>(stage, "line", typeof(RectTransform));
        line.gameObject.SetActive(false);
        With(stage, ("_cosmosController", cosmos), ("_winRelationsForStages", new[] { new MG.Intosecondstory.MgIntosecondstoryStage.WinRelations { Stars = new[] { _stars[0], _stars[1] } } }),
            ("_stars", _stars), ("_linePrefab", line.transform), ("_linesRoot", Piece<Transform>(stage, "lines")), ("_defaultCosmosPosition", new[] { 0, 0 }), ("_winCosmosPosition", new[] { 0, 0 }));
    });

    [Fact]
    public void Intosecondstory_linking_the_constellation_stars_wins()
    {
        PlayStars();
        ClickAll(_stars[0], _stars[1]);
        Won("mg_intosecondstory");
        Clean();
    }

    [Fact]
    public void Intosecondstory_a_wrong_link_using_up_the_links_fails_and_clears_the_sky()
    {
        PlayStars();
        ClickAll(_stars[0], _stars[2]);
        Frames(120);
        var state = Newtonsoft.Json.JsonConvert.DeserializeObject<MG.Intosecondstory.MgIntosecondstoryStage.State>(SavedState("mg_intosecondstory").GetSerializedCurrentStageState());
        Assert.Empty(state.Relations);
        Assert.Empty(_stars[0].transform.parent.parent.Find("lines").Cast<Transform>());
        Assert.False(PlayerInfo.Instance.IsEventDone("mg_intosecondstory", "win_mg_intosecondstory"));
        Clean();
    }

    // ---- 58 Kingdom history ----
    [Fact]
    public void Kingdomhistory_swapping_the_two_pictures_through_the_placeholder_wins()
    {
        MG.Kingdomhistory.MgKingdomhistoryObject[] places = null;
        PlayMg("mg_kingdomhistory", _ =>
        {
            var stage = Staged<MG.Kingdomhistory.MgKingdomhistoryStage>("mg_kingdomhistory");
            places = Enumerable.Range(0, 2).Select(i => Piece<MG.Kingdomhistory.MgKingdomhistoryObject>(stage, "place" + i)).ToArray();
            foreach (var p in places) Piece<Image>(Piece<Transform>(p, "picture"), "highlight");
            With(stage, ("_indexOfBackPositions", new[] { 0, 0 }), ("_objectsPlaces", places), ("_winObjectsPlaces", new[] { places[1], places[0] }),
                ("_movingBack", Piece<Transform>(stage, "back")), ("_movingBackCoordinates", new[] { Vector2.zero }), ("_placeHolder", Piece<Transform>(stage, "holder")),
                ("_counter", Piece<TMPro.TextMeshProUGUI>(stage, "counter")), ("_arrowUp", Btn(stage, "up")), ("_arrowDown", Btn(stage, "down")),
                ("_dotsHighlighters", new[] { Piece<Image>(stage, "dot") }));
        });
        DownAll(places[0], places[1], places[0]);
        Won("mg_kingdomhistory");
        Clean();
    }

    // ---- 59 Lanbevan ----
    [Fact]
    public void Lanbevan_rope_pulled_then_small_parts_clicked_in_order_wins()
    {
        MG.Lanbevan.MgLanbevanRope rope = null;
        Button[] small = null;
        PlayMg("mg_lanbevan", _ =>
        {
            var stage = Staged<MG.Lanbevan.MgLanbevanStage>("mg_lanbevan");
            rope = Piece<MG.Lanbevan.MgLanbevanRope>(stage, "rope");
            small = new[] { Btn(stage, "small0"), Btn(stage, "small1") };
            With(stage, ("_partsInWinOrder", small.Select((b, i) => new MG.Lanbevan.MgLanbevanStage.Part { SmallPart = b, BigPart = Piece<Transform>(stage, "big" + i) }).ToArray()),
                ("_rope", rope), ("_miniParts", Piece<Transform>(stage, "mini")), ("_yValues", new MG.Lanbevan.MgLanbevanStage.YValues { MinRopeY = 0, MaxRopeY = 2, MinMiniPartsY = 0, MaxMiniPartsY = 4 }));
        });
        PointerAt(rope.transform.position);
        Down(rope.gameObject);
        PointerAt(rope.transform.position + new Vector3(0, 3));
        Frames(3);
        Up(rope.gameObject);
        Assert.Equal(0f, rope.transform.parent.Find("mini").localPosition.y, 2);
        ClickAll(small[0], small[1]);
        Won("mg_lanbevan");
        Clean();
    }

    // ---- 60 Last page ----
    [Fact]
    public void Lastpage_opening_the_two_cards_of_a_pair_wins()
    {
        Button[] cards = null;
        PlayMg("mg_lastpage", _ =>
        {
            var stage = Staged<MG.Lastpage.MgLastpageStage>("mg_lastpage");
            var objs = Enumerable.Range(0, 2).Select(i => Piece<MG.Lastpage.MgLastpageObject>(stage, "card" + i, typeof(CanvasGroup), typeof(Image), typeof(Button))).ToArray();
            With(objs[0], ("_pair", objs[1]));
            With(objs[1], ("_pair", objs[0]));
            cards = objs.Select(o => { var b = o.GetComponent<Button>(); b.onClick.AddListener(() => stage.OnObjectClick(o)); return b; }).ToArray();
            With(stage, ("_objectsToClick", objs));
        });
        ClickAll(cards);
        Won("mg_lastpage");
        Clean();
    }

    // ---- 61 Light bulbs ----
    [Fact]
    public void Lightbulbs_turning_the_disk_onto_the_dark_bulb_lights_all_and_wins()
    {
        Button arrow = null;
        PlayMg("mg_lightbulbs", _ =>
        {
            var stage = Staged<MG.LightBulbs.MmgLightBulbsStage>("mg_lightbulbs");
            arrow = Btn(stage, "arrow");
            arrow.onClick.AddListener(() => stage.OnArrowClick(1));
            With(stage, ("_disk", Piece<Transform>(stage, "disk")), ("_angleStep", 120f), ("_bulbs", Enumerable.Range(0, 3).Select(i => Piece<Image>(stage, "bulb" + i)).ToArray()),
                ("_bulbsDefaultValues", new[] { 1, 0, 1 }));
        });
        ClickAll(arrow);
        Won("mg_lightbulbs");
        Clean();
    }

    // ---- 62 Lock pin ----
    [Fact]
    public void Lock_click_while_the_follower_is_in_the_trigger_unlocks_it()
    {
        MG.Lock.PinController pin = null;
        MG.Lock.PinFollower follower = null;
        PlayMg("mg_lock", _ =>
        {
            var stage = Staged<MG.Lock.MgLockController>("mg_lock");
            stage.gameObject.AddComponent<CanvasGroup>();
            stage.gameObject.AddComponent<Animator>();
            var trigger = Piece<MG.Lock.Trigger>(stage, "trigger", typeof(BoxCollider2D));
            trigger.GetComponent<BoxCollider2D>().isTrigger = true;
            trigger.transform.position = new Vector3(2, 0);
            pin = Piece<MG.Lock.PinController>(stage, "pin");
            follower = Piece<MG.Lock.PinFollower>(stage, "follower", typeof(Image), typeof(Rigidbody2D), typeof(CircleCollider2D));
            With(follower, ("_leader", pin));
            With(stage, ("_triggers", new List<GameObject> { trigger.gameObject }), ("_pin", pin), ("_follower", follower), ("_time", 5f));
        });
        PointerAt(new Vector3(2, 0));
        Until(() => follower.InTrigger, "the follower in the trigger");
        Click(pin);
        Won("mg_lock");
        Clean();
    }

    // ---- 63 Lock fitting ----
    [Fact]
    public void Lockfitting_spring_set_to_its_level_then_try_open_wins()
    {
        Button right = null, open = null;
        PlayMg("mg_lockfitting", _ =>
        {
            var stage = Staged<MG.Lockfitting.MmgLockfittingStage>("mg_lockfitting");
            var bulbs = Piece<Transform>(stage, "bulbs");
            for (int i = 0; i < 3; i++) Piece<Image>(bulbs, "bulb" + i);
            right = Btn(stage, "right");
            right.onClick.AddListener(() => stage.OnRightButtonClick(0));
            open = Btn(stage, "open");
            open.onClick.AddListener(stage.OnTryOpenClick);
            var none = new List<MG.Lockfitting.StepsList> { new MG.Lockfitting.StepsList { Steps = new List<ActionStep>() } };
            With(stage, ("_bulbsParents", new[] { bulbs }), ("_winStepsForEachPart", none), ("_failStepsForEachPart", none), ("_winState", new[] { 2 }), ("_checkwinWaitTime", 0.5f));
        });
        ClickAll(right, right, open);
        Won("mg_lockfitting");
        Clean();
    }

    // ---- 64 London map ----
    [Fact]
    public void Londonmap_linking_two_points_with_their_right_choices_wins()
    {
        MG.Londonmap.MgLondonmapPoint[] points = null;
        PlayMg("mg_londonmap", _ =>
        {
            var stage = Staged<MG.Londonmap.MgLondonmapStage>("mg_londonmap");
            points = Enumerable.Range(0, 2).Select(i =>
            {
                var p = Piece<MG.Londonmap.MgLondonmapPoint>(stage, "point" + i);
                p.transform.position = new Vector3(3 * i, 0);
                return With(p, ("_activeImage", Piece<Image>(p, "active")), ("_addImage", Piece<Image>(p, "add")), ("_choicesCanvasGroup", Piece<CanvasGroup>(p, "choices")),
                    ("_choices", new[] { Piece<MG.Londonmap.MgLondonmapChoice>(p, "choice0"), Piece<MG.Londonmap.MgLondonmapChoice>(p, "choice1") }), ("_winChoiceNum", i));
            }).ToArray();
            var line = Piece<CanvasGroup>(stage, "line", typeof(RectTransform));
            line.gameObject.SetActive(false);
            With(stage, ("_points", points), ("_winRelations", new[] { new MG.Londonmap.MgLondonmapStage.Relation { RelationLine = Piece<CanvasGroup>(stage, "relation"), Points = points } }),
                ("_pointsConnector", Piece<MG.Londonmap.MgLondonmapPointsConnector>(stage, "connector")), ("_line", line.gameObject), ("_radius", 0.5f));
        });
        ClickAll(points[0], points[0].transform.Find("choice0"), points[1], points[1].transform.Find("choice1"));
        Won("mg_londonmap");
        Clean();
    }

    // ---- 65 Long-time friendship ----
    [Fact]
    public void Longtimefriendship_swapping_the_two_items_between_springs_wins()
    {
        MG.Longtimefriendship.MmgLongtimefriendshipItem[] items = null;
        PlayMg("mg_longtimefriendship", _ =>
        {
            var stage = Staged<MG.Longtimefriendship.MmgLongtimefriendshipStage>("mg_longtimefriendship");
            var cells = Enumerable.Range(0, 2).Select(i => With(Piece<MG.Longtimefriendship.MmgLongtimefriendshipCell>(stage, "cell" + i), ("springImage", Piece<RectTransform>(stage, "spring" + i)))).ToArray();
            items = Enumerable.Range(0, 2).Select(i => Piece<MG.Longtimefriendship.MmgLongtimefriendshipItem>(stage, "item" + i, typeof(CanvasGroup))).ToArray();
            With(stage, ("_startState", new[] { 1, 0 }), ("_winState", new[] { 0, 1 }), ("_items", items), ("_cells", cells));
        });
        DownAll(items);
        Won("mg_longtimefriendship");
        Clean();
    }

    // ---- 66 Mansion owner ----
    [Fact]
    public void Mansionowner_part_clicked_with_its_thread_colour_is_coloured_and_wins()
    {
        Button second = null;
        MG.Mansionowner.MmgMansionownerObject part = null;
        PlayMg("mg_mansionowner", _ =>
        {
            var stage = Staged<MG.Mansionowner.MmgMansionownerStage>("mg_mansionowner");
            var colors = Enumerable.Range(0, 2).Select(i =>
            {
                var b = Btn(stage, "color" + i);
                With(b.gameObject.AddComponent<PointerEnterHandler>(), ("_focusObject", Piece<Image>(b, "focus").gameObject));
                b.onClick.AddListener(() => stage.ChangeThreadColor(i));
                return b.GetComponent<Image>();
            }).ToArray();
            second = colors[1].GetComponent<Button>();
            part = Piece<MG.Mansionowner.MmgMansionownerObject>(stage, "part");
            With(stage, ("_pictureParts", new[] { part }), ("_winColorIndexes", new[] { 1 }), ("_colors", colors), ("_thread", Piece<Image>(stage, "thread")),
                ("_threadSprites", new Sprite[2]), ("_animationObject", Piece<Transform>(stage, "anim")));
        });
        ClickAll(second, part);
        Won("mg_mansionowner");
        Clean();
    }

    // ---- 67 Mayor's cat ----
    Transform[][] _hand = new Transform[2][];

    /// <summary>Two rounds: the opponent shows a 1; the hand holds a 2 and a 0; the manager's progress bar has a mark per round.</summary>
    void PlayCards() => PlayMg("mg_mayorscatescaped", _ =>
    {
        var mg = BuildMg<MG.MayorsCatEscaped.MgStagedManagerWithProgressBar>("mg_mayorscatescaped");
        With(mg, ("_progressBar", With(Piece<MG.MayorsCatEscaped.ProgressBarForMgStagedManager>(mg, "progress"), ("_progressItems", new[] { Piece<Image>(mg, "p0"), Piece<Image>(mg, "p1") }))));
        for (int r = 0; r < 2; r++)
        {
            var stage = Stage<MG.MayorsCatEscaped.MgMayorsCatEscaped>(mg, "Round" + r);
            var card = Piece<MG.MayorsCatEscaped.MgMayorsCatEscapedCardView>(stage, "card", typeof(Image));
            With(card, ("_image", card.GetComponent<Image>()), ("_addImage", Piece<Image>(card, "add")));
            card.gameObject.SetActive(false);
            _hand[r] = new[] { Piece<Transform>(stage, "hand0"), Piece<Transform>(stage, "hand1") };
            With(stage, ("_opponentCardNominals", new[] { 1 }), ("_playerHandCardNominals", new[] { 2, 0 }), ("_stageCompleteSteps", new List<ActionStep>()), ("_stageFailSteps", new List<ActionStep>()),
                ("_cardsPool", With(Piece<MG.MayorsCatEscaped.MgMayorsCatEscapedCardsPool>(stage, "pool"), ("_cardPrefab", card))), ("_opponentCardsGroup", Piece<CanvasGroup>(stage, "opponent")),
                ("_playerCardsGroup", Piece<CanvasGroup>(stage, "player")), ("_playerHandCardsRoot", Piece<Transform>(stage, "handRoot")), ("_cardNominalSprites", new Sprite[3]),
                ("_opponentCardSlots", new[] { Piece<Transform>(stage, "opSlot") }), ("_playerCardSlots", new[] { Piece<Transform>(stage, "table0"), Piece<Transform>(stage, "table1") }), ("_playerHandSlots", _hand[r]));
        }
    });

    [Fact]
    public void Mayorscat_playing_cards_that_beat_the_opponent_wins_both_rounds()
    {
        PlayCards();
        ClickAll(_hand[0][0].GetChild(0));
        Until(() => _hand[1][0].childCount > 0, "the second round's hand");
        ClickAll(_hand[1][0].GetChild(0));
        Won("mg_mayorscatescaped");
        Clean();
    }

    [Fact]
    public void Mayorscat_a_losing_card_fails_and_returns_to_the_hand()
    {
        PlayCards();
        ClickAll(_hand[0][1].GetChild(0));
        Frames(210);
        Assert.Equal(1, _hand[0][1].childCount);
        var state = Newtonsoft.Json.JsonConvert.DeserializeObject<MG.MayorsCatEscaped.MgMayorsCatEscaped.State>(SavedState("mg_mayorscatescaped").GetSerializedCurrentStageState());
        Assert.DoesNotContain(true, state.CardsInHandSelected);
        Assert.False(PlayerInfo.Instance.IsEventDone("mg_mayorscatescaped", "win_mg_mayorscatescaped"));
        Clean();
    }

    // ---- 68 Message decoding ----
    MG.Messagedecoding.DragObjectMessagedecoding _symbol;

    /// <summary>One symbol for one decoding slot at (2,0), under a timer of the given seconds.</summary>
    void PlayDecoding(float seconds) => PlayMg("mg_messagedecoding", _ =>
    {
        var stage = Staged<MG.Messagedecoding.MmgMessagedecodingStage>("mg_messagedecoding");
        var zone = Piece<MG.Messagedecoding.DropZoneMessagedecoding>(stage, "zone", typeof(BoxCollider2D));
        zone.GetComponent<BoxCollider2D>().isTrigger = true;
        zone.transform.localPosition = new Vector3(2, 0);
        zone.PreviewObject = Piece<Transform>(zone, "preview").gameObject;
        _symbol = Piece<MG.Messagedecoding.DragObjectMessagedecoding>(stage, "symbol", typeof(Image), typeof(BoxCollider2D), typeof(Rigidbody2D));
        _symbol.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
        _symbol.ViewSlotNumber = 0;
        With(stage, ("_dragObjectMessagedecodings", new List<MG.Messagedecoding.DragObjectMessagedecoding> { _symbol }),
            ("_dropZoneMessagedecodings", new List<MG.Messagedecoding.DropZoneMessagedecoding> { zone }), ("_isTimerAvailable", true), ("_timerStartValue", seconds),
            ("_timerText", Piece<TMPro.TextMeshProUGUI>(stage, "timer")), ("startState", new[] { -1 }), ("winState", new[] { 0 }),
            ("_viewSlots", new List<MG.Messagedecoding.MmgMessagedecodingStage.ViewSlot> { new MG.Messagedecoding.MmgMessagedecodingStage.ViewSlot
                { PreviewPositionObject = Piece<Transform>(stage, "view").gameObject, DropZones = new List<MG.Messagedecoding.DropZoneMessagedecoding> { zone }, CompleteMark = Piece<Transform>(stage, "mark").gameObject } }),
            ("_blackScreen", Piece<CanvasGroup>(stage, "black")));
    });

    [Fact]
    public void Messagedecoding_symbol_dropped_in_its_slot_before_time_runs_out_wins()
    {
        PlayDecoding(600);
        PickDrop(_symbol, new Vector3(2, 0));
        Won("mg_messagedecoding");
        Clean();
    }

    [Fact]
    public void Messagedecoding_time_running_out_fails_and_restarts_the_timer()
    {
        PlayDecoding(1);
        Frames(150);
        var state = Newtonsoft.Json.JsonConvert.DeserializeObject<MG.Messagedecoding.MmgMessagedecodingStage.State>(SavedState("mg_messagedecoding").GetSerializedCurrentStageState());
        Assert.True(state.Timer > 0.5f);
        Assert.Equal(new[] { -1 }, state.MessagedecodingState);
        Assert.False(PlayerInfo.Instance.IsEventDone("mg_messagedecoding", "win_mg_messagedecoding"));
        Clean();
    }

    // ---- 69 Chest hammers ----
    MG.MgChest.CellController[] _chestCells;
    MG.MgChest.PlayerController _chestPlayer;

    /// <summary>Four cells under one hammer whose blades, after a click, cover cells 2, 3 and 0; cell 1 is the goal.
    /// The board is a scene root before the mini-game, so its pieces have woken when the game starts.</summary>
    void PlayHammers() => PlayMg("mg_chest", _ =>
    {
        var board = Scenes.Obj("board").transform;
        var stage = Staged<MG.MgChest.MgChestStage>("mg_chest");
        _chestCells = Enumerable.Range(0, 4).Select(i => { var c = Piece<MG.MgChest.CellController>(board, "cell" + i, typeof(Image), typeof(Button)); Piece<Image>(c, "highlight"); c.transform.position = new Vector3(i, 0); return c; }).ToArray();
        _chestPlayer = Piece<MG.MgChest.PlayerController>(board, "player", typeof(CanvasGroup));
        _chestPlayer.transform.localPosition = new Vector3(5, 5);
        var hammer = With(Piece<MG.MgChest.HammerController>(board, "hammer"), ("cells", _chestCells.ToList()), ("bladesGO", Piece<Transform>(board, "blades").gameObject), ("player", _chestPlayer));
        With(_chestPlayer, ("hammers", new[] { hammer }), ("killedImage", Piece<Image>(_chestPlayer, "killed").gameObject));
        With(stage, ("hammers", new[] { hammer }), ("cells", _chestCells), ("player", _chestPlayer), ("finalCell", _chestCells[1]), ("canvasGroup", stage.gameObject.AddComponent<CanvasGroup>()));
    });

    [Fact]
    public void Chest_moving_to_the_cell_the_blades_leave_free_reaches_the_goal()
    {
        PlayHammers();
        ClickAll(_chestCells[1]);
        Won("mg_chest");
        Clean();
    }

    [Fact]
    public void Chest_moving_under_the_blades_kills_the_player_and_restarts()
    {
        PlayHammers();
        ClickAll(_chestCells[2]);
        Frames(150);
        Assert.False(_chestPlayer.transform.Find("killed").gameObject.activeSelf);
        Assert.Equal(new Vector3(5, 5), _chestPlayer.transform.localPosition);
        Assert.False(PlayerInfo.Instance.IsEventDone("mg_chest", "win_mg_chest"));
        Clean();
    }

    // ---- 70 Collect photos ----
    [Fact]
    public void Collectphotos_swapping_the_two_misplaced_pieces_wins()
    {
        MG.MgCollectphotos.SlotElement[] pieces = null;
        PlayMg("mg_collectphotos", _ =>
        {
            var stage = Staged<MG.MgCollectphotos.MgCollectphotos>("mg_collectphotos");
            pieces = Enumerable.Range(0, 2).Select(id => With(Piece<MG.MgCollectphotos.SlotElement>(stage, "piece" + id, typeof(Image)), ("_id", id))).ToArray();
            foreach (var p in pieces) With(p, ("_add", Piece<Image>(p, "add")), ("_winAdd", Piece<Image>(p, "winAdd")));
            var slots = Enumerable.Range(0, 2).Select(i => Piece<MG.MgCollectphotos.SlotController>(stage, "slot" + i)).ToList();
            for (int i = 0; i < 2; i++)
                slots[i].Elements = new List<MG.MgCollectphotos.SlotInfo> { new MG.MgCollectphotos.SlotInfo { Root = slots[i].transform, ContainedElement = pieces[1 - i], StartID = 1 - i, ExpectedID = i } };
            With(stage, ("_slots", slots), ("_swapLayer", Piece<Transform>(stage, "swap")), ("_alpha", stage.gameObject.AddComponent<CanvasGroup>()));
        });
        ClickAll(pieces);
        Won("mg_collectphotos");
        Clean();
    }

    // ---- 71 Culprit interrogation ----
    [Fact]
    public void Culpritinterrogation_swapping_the_angles_of_two_pieces_of_a_type_wins()
    {
        MG.MgCulpritinterrogation.ElementController[] pieces = null;
        PlayMg("mg_culpritinterrogation", _ =>
        {
            var stage = Staged<MG.MgCulpritinterrogation.MgCulpritinterrogation>("mg_culpritinterrogation");
            stage.gameObject.AddComponent<CanvasGroup>();
            pieces = Enumerable.Range(0, 2).Select(i =>
            {
                var p = Piece<MG.MgCulpritinterrogation.ElementController>(stage, "piece" + i);
                p.transform.localRotation = Quaternion.Euler(0, 0, 90 * i);
                return With(p, ("_rightAngle", 90 - 90 * i), ("_root", p.transform));
            }).ToArray();
            With(stage, ("_elemtnts", pieces.ToList()));
        });
        ClickAll(pieces);
        Won("mg_culpritinterrogation");
        Clean();
    }

    // ---- 72, 73 Culprit interrogation 2 (any order, sequential) ----
    /// <summary>A clue-tapping stage S with two clues E, each with its highlight image.</summary>
    E[] PlayClues<S, E>(string mgName) where S : AMgStageControllerBase where E : Component
    {
        E[] clues = null;
        PlayMg(mgName, _ =>
        {
            var stage = Staged<S>(mgName);
            stage.gameObject.AddComponent<CanvasGroup>();
            clues = Enumerable.Range(0, 2).Select(i => Piece<E>(stage, "clue" + i, typeof(Image))).ToArray();
            foreach (var c in clues) With(c, ("_add", Piece<Image>(c, "add")));
            With(stage, ("_elemtnts", clues.ToList()));
        });
        return clues;
    }

    [Fact]
    public void Culpritinterrogation2_tapping_every_clue_wins()
    {
        ClickAll(PlayClues<MG.MgCulpritinterrogationState2.MgCulpritinterrogationState2, MG.MgCulpritinterrogationState2.ElementControllerState2>("mg_culpritinterrogation2").Reverse().ToArray());
        Won("mg_culpritinterrogation2");
        Clean();
    }

    [Fact]
    public void Culpritinterrogation2sequential_tapping_the_clues_in_order_wins()
    {
        var clues = PlayClues<MG.MgCulpritinterrogationState2Sequential.MgCulpritinterrogationState2Sequential, MG.MgCulpritinterrogationState2Sequential.ElementControllerState2Sequential>("mg_culpritinterrogation3");
        Assert.False(clues[1].GetComponent<Image>().raycastTarget);
        ClickAll(clues[0]);
        Assert.True(clues[1].GetComponent<Image>().raycastTarget);
        ClickAll(clues[1]);
        Won("mg_culpritinterrogation3");
        Clean();
    }

    // ---- 74 Demining ----
    [Fact]
    public void Demining_moving_the_piece_so_each_holder_sum_hits_its_target_wins()
    {
        MG.MgDemining.Piece piece = null;
        PlayMg("mg_demining", _ =>
        {
            var stage = Staged<MG.MgDemining.MgDemining>("mg_demining");
            var listeners = Enumerable.Range(0, 2).Select(i =>
            {
                var l = Piece<MG.MgDemining.Listener>(stage, "listener" + i);
                var h = Piece<MG.MgDemining.Holder>(l, "holder");
                h.GetComponent<PolygonCollider2D>().isTrigger = true;
                l.transform.position = new Vector3(3 * i, 0);
                return With(l, ("_targetValue", 3 * i), ("_holders", new List<MG.MgDemining.Holder> { h }));
            }).ToList();
            piece = With(Piece<MG.MgDemining.Piece>(listeners[0].Holders[0], "piece", typeof(Image), typeof(Rigidbody2D)), ("_value", 3));
            piece.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            With(stage, ("_listeners", listeners), ("_canvasGroup", stage.GetComponent<CanvasGroup>()), ("_dragLayer", Piece<Transform>(stage, "drag")));
        });
        PickDrop(piece, new Vector3(3, 0));
        Won("mg_demining");
        Clean();
    }

    // ---- 75 Different houses ----
    [Fact]
    public void Differenthouses_dropping_the_item_on_its_target_completes_the_chained_listener_and_wins()
    {
        MG.MgDifferenberdhouses.DropEventUI drop = null;
        PlayMg("mg_differenberdhouses", _ =>
        {
            var stage = Staged<MG.MgDifferenberdhouses.MgDifferenberdhouses>("mg_differenberdhouses");
            var target = Piece<DropZoneUI>(stage, "target", typeof(RectTransform));
            target.transform.position = new Vector3(3, 0);
            drop = With(Piece<MG.MgDifferenberdhouses.DropEventUI>(stage, "item", typeof(RectTransform)), ("_target", target), ("_currentLayer", stage.transform));
            var listener = With(Piece<MG.MgDifferenberdhouses.ListenerEventUI>(stage, "listener"),
                ("_listen", new List<MG.MgDifferenberdhouses.ListenEvent> { new MG.MgDifferenberdhouses.ListenEvent { Event = drop, Value = 1 } }));
            With(stage, ("_eventObjects", new List<MonoBehaviour> { drop, listener }));
            foreach (var h in new Component[] { drop, target }) With(h.GetComponent<Utilities.UIRaycastHandlerCollider2D>(), ("_autoDestroyCollider", false)); // they keep their colliders for the drop
        });
        PickDrop(drop, new Vector3(3, 0));
        Won("mg_differenberdhouses");
        Clean();
    }

    // ---- 76 Game of greats ----
    MG.MgGameofgreats.Figurine _figurine;
    MG.MgGameofgreats.Cell[] _greatCells;

    /// <summary>A figurine on cell 0 that can move along cells 1 and 2; its prescribed move is to cell 1.</summary>
    void PlayGreats() => PlayMg("mg_gameofgreats", _ =>
    {
        var stage = Staged<MG.MgGameofgreats.MgGameofgreatsController>("mg_gameofgreats");
        _greatCells = Enumerable.Range(0, 3).Select(i => Piece<MG.MgGameofgreats.Cell>(stage, "cell" + i, typeof(RectTransform))).ToArray();
        foreach (var c in _greatCells) With(c, ("_arrow", Piece<Image>(c, "arrow", typeof(RectTransform))));
        _figurine = Piece<MG.MgGameofgreats.Figurine>(_greatCells[0], "figurine", typeof(RectTransform));
        With(_figurine.GetComponent<Utilities.UIRaycastHandlerCollider2D>(), ("_autoDestroyCollider", false));
        var moves = new Utilities.ListWrapper<MG.MgGameofgreats.Cell>();
        moves.Add(_greatCells[1]);
        moves.Add(_greatCells[2]);
        With(_figurine, ("_move", new List<Utilities.ListWrapper<MG.MgGameofgreats.Cell>> { moves }), ("_startCell", _greatCells[0]), ("_rightMove", _greatCells[1]));
        With(stage, ("_figurines", new List<MG.MgGameofgreats.Figurine> { _figurine }), ("_rightMoves", new List<MG.MgGameofgreats.Figurine> { _figurine }),
            ("_map", _greatCells.ToList()), ("_canvasGroup", stage.gameObject.AddComponent<CanvasGroup>()));
    });

    [Fact]
    public void Gameofgreats_making_the_prescribed_move_wins()
    {
        PlayGreats();
        ClickAll(_figurine, _greatCells[1]);
        Won("mg_gameofgreats");
        Clean();
    }

    [Fact]
    public void Gameofgreats_a_move_off_the_sequence_fails_and_puts_the_figurine_back()
    {
        PlayGreats();
        ClickAll(_figurine, _greatCells[2]);
        Frames(150);
        Assert.Same(_greatCells[0].transform, _figurine.transform.parent);
        Assert.False(PlayerInfo.Instance.IsEventDone("mg_gameofgreats", "win_mg_gameofgreats"));
        Clean();
    }

    // ---- 77 Ghoul battle ----
    PointerEventsHandler[] _ghoulPoints;

    /// <summary>Three points on a ring, each linked to its neighbours.</summary>
    void PlayGhoul() => PlayMg("mg_ghoulbattle", _ =>
    {
        var stage = Staged<MG.MgGhoulbattle.MgGhoulbattleController>("mg_ghoulbattle");
        stage.gameObject.AddComponent<CanvasGroup>();
        _ghoulPoints = Enumerable.Range(0, 3).Select(i => Piece<PointerEventsHandler>(stage, "point" + i)).ToArray();
        With(stage, ("_points", _ghoulPoints.ToList()), ("_lines", Enumerable.Range(0, 3).Select(i => Piece<Image>(stage, "line" + i)).ToList()),
            ("_selected", Piece<Image>(stage, "selected").gameObject), ("_failObject", Scenes.Obj("fail", stage.transform, false)));
    });

    [Fact]
    public void Ghoulbattle_closing_the_loop_through_neighbouring_points_wins()
    {
        PlayGhoul();
        ClickAll(_ghoulPoints[0], _ghoulPoints[1], _ghoulPoints[2], _ghoulPoints[0]);
        Won("mg_ghoulbattle");
        Clean();
    }

    [Fact]
    public void Ghoulbattle_tapping_a_point_not_next_to_the_last_fails_and_clears_the_loop()
    {
        PlayGhoul();
        ClickAll(_ghoulPoints[0], _ghoulPoints[0]);
        Frames(60);
        Assert.True(_ghoulPoints[0].transform.parent.Find("fail").gameObject.activeSelf);
        var state = Newtonsoft.Json.JsonConvert.DeserializeObject<MG.MgGhoulbattle.MgGhoulbattleController.State>(SavedState("mg_ghoulbattle").GetSerializedCurrentStageState());
        Assert.Empty(state.Selected);
        Clean();
    }

    // ---- 78 Hexagons ----
    [Fact]
    public void Hexagons_moving_a_tile_next_to_its_partner_satisfies_both_links_and_wins()
    {
        MG.MgHexagons.HexagonElementController[] cells = null;
        PlayMg("mg_hexagons", _ =>
        {
            var stage = Staged<MG.MgHexagons.MgHexagons>("mg_hexagons");
            cells = Enumerable.Range(0, 4).Select(r =>
            {
                var c = Piece<MG.MgHexagons.HexagonElementController>(stage, "hex" + r);
                c.transform.position = new Vector3(0, -2 * r);
                var links = Enumerable.Range(0, 6).Select(k => Piece<MG.MgHexagons.HexagonConnectController>(c, "link" + k)).ToList();
                foreach (var l in links) With(l, ("_light", Piece<Image>(l, "light")));
                return With(c, ("_light", Piece<Image>(c, "light")), ("_connectionControllers", links));
            }).ToArray();
            var map = cells.Select(c => { var row = new Utilities.ListWrapper<MG.MgHexagons.HexagonElementController>(); row.Add(c); return row; }).ToList();
            With(stage, ("_startPosition", new List<int> { 1, 0, 0, 1 }), ("_winPosition", new List<int> { 0, 1, 0, 1 }), ("_map", map),
                ("_relations", new List<MG.MgHexagons.ConnectionsRelation> { new MG.MgHexagons.ConnectionsRelation { IsEven = false, Connection = new[] { 2, 0 }, Index = 4, Revers = 1 } }),
                ("_canvasGroup", stage.gameObject.AddComponent<CanvasGroup>()));
        });
        Assert.False(cells[3].HasEnoughConnections());
        PickDrop(cells[0], cells[1].transform.position);
        Won("mg_hexagons");
        Assert.True(cells[1].HasEnoughConnections() && cells[3].HasEnoughConnections());
        Clean();
    }

    // ---- 79 In catalogue ----
    [Fact]
    public void Incatalogue_swapping_the_two_items_into_their_slots_wins()
    {
        MG.SecretInformation.MgSecretInformationSlot[] slots = null;
        PlayMg("mg_incatalogue", _ =>
        {
            var stage = Staged<MG.MgInCatalogueStage.MgInCatalogueStage>("mg_incatalogue");
            var pieces = Piece<Transform>(stage, "pieces");
            var items = Enumerable.Range(0, 2).Select(i => Piece<MG.SecretInformation.MgSecretInformationItem>(pieces, "item" + i)).ToArray();
            slots = Enumerable.Range(0, 2).Select(i =>
            {
                var slot = Piece<MG.SecretInformation.MgSecretInformationSlot>(stage, "slot" + i);
                slot.transform.position = new Vector3(2 * i, 0);
                var selection = With(slot.gameObject.AddComponent<MG.SelectionController>(), ("_selectionAdd", Piece<Image>(slot, "selection")));
                return With(slot, ("_selectionController", selection), ("_targetItem", items[1 - i]));
            }).ToArray();
            With(stage, ("_canvasGroup", stage.gameObject.AddComponent<CanvasGroup>()), ("_items", items), ("_slots", slots), ("_swapRoot", Piece<Transform>(stage, "swap")), ("_piecesRoot", pieces));
        });
        ClickAll(slots);
        Won("mg_incatalogue");
        Clean();
    }

    // ---- 80 Secret passage ----
    [Fact]
    public void Secretpassage_tile_dropped_into_its_slot_completes_the_passage()
    {
        MG.MgSecretpassage.DragObject tile = null;
        PlayMg("mg_secretpassage", _ =>
        {
            var stage = Staged<MG.MgSecretpassage.MgSecretpassage>("mg_secretpassage");
            tile = Piece<MG.MgSecretpassage.DragObject>(stage, "tile", typeof(BoxCollider2D), typeof(Rigidbody2D));
            tile.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            var slot = With(Piece<MG.MgSecretpassage.TileController>(stage, "slot", typeof(BoxCollider2D)), ("_right", tile));
            slot.GetComponent<BoxCollider2D>().isTrigger = true;
            slot.transform.position = new Vector3(3, 0);
            With(stage, ("_tiles", new List<MG.MgSecretpassage.TileController> { slot }));
        });
        PickDrop(tile, new Vector3(3, 0));
        Won("mg_secretpassage");
        Clean();
    }

    // ---- 81 Traps ----
    [Fact]
    public void Traps_scrolling_the_reel_down_to_the_win_picture_wins()
    {
        MG.MgTraps.DirectionButton down = null;
        PlayMg("mg_traps", _ =>
        {
            var stage = Staged<MG.MgTraps.MgTrapsController>("mg_traps");
            var reel = Piece<MG.MgTraps.Scroller>(stage, "reel");
            var buttons = new[] { "up", "down" }.Select(n => With(Piece<MG.MgTraps.DirectionButton>(reel, n, typeof(RectTransform)), ("_enableOnStart", true))).ToArray();
            foreach (var b in buttons) With(b.GetComponent<Utilities.UIRaycastHandlerCollider2D>(), ("_autoDestroyCollider", false));
            down = buttons[1];
            var slider = Piece<Transform>(reel, "slider");
            var bottom = Piece<Transform>(slider, "bottom");
            bottom.localPosition = new Vector3(0, -2);
            With(reel, ("_images", new List<Sprite> { null, null, null }), ("_upButton", buttons[0]), ("_downButton", down), ("_winIndex", 1),
                ("_internalSettings", new MG.MgTraps.Scroller.InternalSettings { Slider = slider, Top = Piece<Transform>(slider, "top"), Bottom = bottom,
                    PlaceHolders = Enumerable.Range(0, 4).Select(i => Piece<Image>(slider, "picture" + i)).ToArray() }));
            With(stage, ("_scrollers", new[] { reel }));
        });
        ClickAll(down);
        Won("mg_traps");
        Clean();
    }

    // ---- 82 Missing people ----
    [Fact]
    public void Missingpeople_sliding_the_layer_so_the_figure_meets_its_place_wins()
    {
        Slider horizontal = null;
        PlayMg("mg_missingpeople", _ =>
        {
            var stage = Staged<MG.Missingpeople.MmgMissingpeopleStage>("mg_missingpeople");
            var layer = Piece<RectTransform>(stage, "layer");
            var target = Piece<Transform>(stage, "place");
            target.position = new Vector3(2, 0);
            horizontal = Piece<Slider>(stage, "horizontal");
            With(stage, ("_horizontalMovement", 4f), ("_verticalMovement", 4f), ("_completeDistance", 0.5f), ("_movingLayer", layer), ("_sliderHorizontal", horizontal),
                ("_sliderVertical", Piece<Slider>(stage, "vertical")), ("_items", new List<MG.Missingpeople.MmgMissingpeopleStage.Item> { new MG.Missingpeople.MmgMissingpeopleStage.Item
                    { ItemGameObject = Piece<Image>(layer, "figure").gameObject, TargetPlace = target, CompleteGameObject = Piece<Image>(stage, "found").gameObject } }));
        });
        horizontal.value = 0.5f;
        Up(horizontal.gameObject);
        Won("mg_missingpeople");
        Clean();
    }

    // ---- 83 Accuracy ----
    [Fact]
    public void Accuracy_aiming_with_both_sliders_then_shooting_on_target_wins()
    {
        Slider[] sliders = null;
        Transform aim = null;
        PointerEventsHandler shoot = null;
        PlayMg("mg_accuracy", _ =>
        {
            var stage = Staged<MG.MmgAccuracy.MmgAccuracy>("mg_accuracy");
            aim = Piece<Transform>(stage, "aim");
            var target = Piece<Transform>(stage, "target");
            target.localPosition = new Vector3(200, 125);
            sliders = new[] { Piece<Slider>(stage, "vertical"), Piece<Slider>(stage, "horizontal") };
            shoot = Piece<PointerEventsHandler>(stage, "shoot");
            With(stage, ("_aim", aim.gameObject), ("_target", target.gameObject), ("_sliderValues", new[] { 0, 0 }), ("_sliders", sliders),
                ("_canvasGroup", stage.gameObject.AddComponent<CanvasGroup>()), ("_shootObj", shoot));
        });
        sliders[0].value = 0.5f;
        // Moving one slider shakes the other axis a little, so the player nudges the slider until the aim rests on the target.
        for (int i = 0; i < 20 && (Mathf.Abs(aim.localPosition.x - 200) >= 10 || Mathf.Abs(aim.localPosition.y - 125) >= 10); i++)
        {
            sliders[1].value = 0.5f + (i % 2) * 0.0001f;
            Frames(40);
        }
        ClickAll(shoot);
        Won("mg_accuracy");
        Clean();
    }

    // ---- 84 New assignment ----
    [Fact]
    public void Newassignment_swapping_the_two_map_tiles_wins()
    {
        MG.MmgNewassignment.SwapObject swap = null;
        PlayMg("mg_newassignment", _ =>
        {
            var stage = Staged<MG.MmgNewassignment.MmgNewassignment>("mg_newassignment");
            var map = Piece<Transform>(stage, "map");
            var tiles = Enumerable.Range(0, 2).Select(i => { var t = Piece<Image>(map, "tile" + i); t.transform.localPosition = new Vector3(0, -i); return new MG.MmgNewassignment.TileInfo { RightPosition = 1 - i, Sprite = t.gameObject }; }).ToArray();
            swap = Piece<MG.MmgNewassignment.SwapObject>(stage, "swap");
            With(swap, ("_topCellIndex", 0), ("_bottomCellIndex", 1), ("_up", Piece<Transform>(swap, "up").gameObject), ("_down", Piece<Transform>(swap, "down").gameObject));
            With(stage, ("_tiles", tiles), ("_startTilesIndexes", new[] { 1, 0 }), ("_isCellReversed", new bool[2]), ("_swapObjects", new[] { swap }),
                ("_tileParentObject", map.gameObject), ("_canvasGroup", stage.gameObject.AddComponent<CanvasGroup>()));
        });
        ClickAll(swap);
        Won("mg_newassignment");
        Clean();
    }

    // ---- 85 Mushrooms ----
    PointerEventsHandler[] _dots;

    /// <summary>Dots 0..3 with links 0-1, 1-2, 2-0 and 0-3; the walker starts on dot 0.</summary>
    void PlayMushrooms() => PlayMg("mg_mushrooms", _ =>
    {
        var stage = Staged<MG.Mushrooms.MmgMushroomsStage>("mg_mushrooms");
        _dots = Enumerable.Range(0, 4).Select(i => { var d = Piece<PointerEventsHandler>(stage, "dot" + i, typeof(Image)); d.transform.localPosition = new Vector3(i, i % 2); return d; }).ToArray();
        var links = new[] { (0, 1), (1, 2), (2, 0), (0, 3) }.Select(l => new MG.Mushrooms.MmgMushroomsStage.Relation
            { Dots = new[] { _dots[l.Item1], _dots[l.Item2] }, Line = Piece<MG.Mushrooms.MmgMushroomsLine>(stage, $"line{l.Item1}{l.Item2}") }).ToArray();
        With(stage, ("_relations", links), ("_dots", _dots), ("_speed", 5f), ("_character", Piece<Transform>(stage, "walker")));
    });

    [Fact]
    public void Mushrooms_walking_every_link_once_wins()
    {
        PlayMushrooms();
        ClickAll(_dots[1], _dots[2], _dots[0], _dots[3]);
        Won("mg_mushrooms");
        Clean();
    }

    [Fact]
    public void Mushrooms_walking_into_a_dead_end_with_links_left_fails_and_restarts_on_the_first_dot()
    {
        PlayMushrooms();
        ClickAll(_dots[3]);
        Frames(150);
        var state = Newtonsoft.Json.JsonConvert.DeserializeObject<MG.Mushrooms.MmgMushroomsStage.State>(SavedState("mg_mushrooms").GetSerializedCurrentStageState());
        Assert.Equal(0, state.CurrentDot);
        Assert.DoesNotContain(true, state.CompleteRelations);
        Assert.True(_dots[1].GetComponent<Image>().raycastTarget);
        Clean();
    }

    // ---- 86 Negotiation ----
    PointerEventsHandler[] _offers;
    Image _scale;

    /// <summary>One scale at level 1 of 2 that may overflow; offer 0 adds 2, offer 1 takes 1 away.</summary>
    void PlayNegotiation() => PlayMg("mg_negotiation", _ =>
    {
        var stage = Staged<MG.Negotiation.MgNegotiationStage>("mg_negotiation");
        _offers = Enumerable.Range(0, 2).Select(i => Piece<PointerEventsHandler>(stage, "offer" + i, typeof(Image), typeof(CanvasGroup))).ToArray();
        var buttonType = typeof(MG.Negotiation.MgNegotiationStage).GetNestedType("Button", System.Reflection.BindingFlags.NonPublic);
        var buttons = Array.CreateInstance(buttonType, 2);
        for (int i = 0; i < 2; i++)
        {
            var b = Activator.CreateInstance(buttonType);
            buttonType.GetField("Input").SetValue(b, _offers[i]);
            buttonType.GetField("Relations").SetValue(b, new[] { i == 0 ? 2 : -1 });
            buttons.SetValue(b, i);
        }
        var sparkles = Piece<Animator>(stage, "sparkles");
        sparkles.runtimeAnimatorController = new RuntimeAnimatorController();
        sparkles.gameObject.SetActive(false);
        _scale = Piece<Image>(stage, "scale");
        With(stage, ("_buttons", buttons), ("_scales", new[] { _scale }), ("_platform", Piece<Transform>(stage, "platform")),
            ("_leftArrow", Piece<PointerEventsHandler>(stage, "left", typeof(Image))), ("_rightArrow", Piece<PointerEventsHandler>(stage, "right", typeof(Image))),
            ("_scalesFillAmounts", new[] { 0f, 0.5f, 1f }), ("_overflowingScales", new[] { 0 }), ("_maxScalesValue", 2), ("_distanceBetweenButtons", 1f),
            ("_visibleButtons", 2), ("_animationDuration", 0.3f), ("_failSparcles", sparkles.gameObject), ("_beginState", new[] { 1 }), ("_canvasGroup", stage.gameObject.AddComponent<CanvasGroup>()));
    });

    [Fact]
    public void Negotiation_using_every_offer_without_overflowing_the_scale_wins()
    {
        PlayNegotiation();
        ClickAll(_offers[1], _offers[0]);
        Won("mg_negotiation");
        Assert.Equal(1f, _scale.fillAmount);
        Clean();
    }

    [Fact]
    public void Negotiation_an_offer_overflowing_the_scale_fails_and_brings_the_offers_back()
    {
        PlayNegotiation();
        ClickAll(_offers[0]);
        Frames(150);
        Assert.True(_offers[0].gameObject.activeSelf);
        Assert.Equal(0.5f, _scale.fillAmount);
        Assert.False(PlayerInfo.Instance.IsEventDone("mg_negotiation", "win_mg_negotiation"));
        Clean();
    }

    // ---- 87 Negotiations ----
    MG.Negotiations.MgNegotiationsAnswer[][] _answers;
    Button _tryAgain;

    /// <summary>Two dialogues of two answers each; the right answers are 0 then 1.</summary>
    void PlayNegotiations() => PlayMg("mg_negotiations", _ =>
    {
        var stage = Staged<MG.Negotiations.MgNegotiationsStage>("mg_negotiations");
        _answers = new MG.Negotiations.MgNegotiationsAnswer[2][];
        var dialogues = Enumerable.Range(0, 2).Select(d =>
        {
            var dialogue = Piece<MG.Negotiations.MgNegotiationsDialogue>(stage, "dialogue" + d, typeof(CanvasGroup));
            dialogue.answers = _answers[d] = Enumerable.Range(0, 2).Select(a => Piece<MG.Negotiations.MgNegotiationsAnswer>(dialogue, "answer" + a)).ToArray();
            foreach (var a in dialogue.answers) a._hintCanvasGroup = Piece<CanvasGroup>(a, "hint");
            return dialogue;
        }).ToArray();
        _tryAgain = Piece<Button>(stage, "tryAgain", typeof(Image), typeof(CanvasGroup));
        With(stage, ("_dialogues", dialogues), ("_winAnswers", new[] { 0, 1 }), ("_canvasGroup", stage.gameObject.AddComponent<CanvasGroup>()), ("_tryAgainBtn", _tryAgain));
    });

    [Fact]
    public void Negotiations_answering_each_dialogue_right_wins()
    {
        PlayNegotiations();
        ClickAll(_answers[0][0], _answers[1][1]);
        Won("mg_negotiations");
        Clean();
    }

    [Fact]
    public void Negotiations_a_wrong_answer_shows_its_hint_and_try_again_restarts_the_talk()
    {
        PlayNegotiations();
        ClickAll(_answers[0][1], _answers[1][1]);
        Assert.True(_answers[0][1]._hintCanvasGroup.gameObject.activeSelf);
        Assert.False(_answers[1][1]._hintCanvasGroup.gameObject.activeSelf);
        ClickAll(_tryAgain);
        Frames(90);
        var state = Newtonsoft.Json.JsonConvert.DeserializeObject<MG.Negotiations.MgNegotiationsStage.State>(SavedState("mg_negotiations").GetSerializedCurrentStageState());
        Assert.Equal(0, state.CurDialogue);
        Assert.True(_answers[0][0].gameObject.activeSelf);
        Assert.False(PlayerInfo.Instance.IsEventDone("mg_negotiations", "win_mg_negotiations"));
        Clean();
    }

    // ---- 88 Old arcade ----
    [Fact]
    public void Oldarcade_runner_jumping_the_obstacle_reaches_the_finish()
    {
        Button play = null, joystick = null;
        Transform ground = null;
        PlayMg("mg_oldarcade", _ =>
        {
            var stage = Staged<MG.Oldarcade.MmgOldarcadeStage>("mg_oldarcade");
            RectTransform Tile(string name, Transform parent, float x) { var t = Piece<RectTransform>(parent, name); t.sizeDelta = new Vector2(1, 1); t.localPosition = new Vector3(x, 0); return t; }
            ground = Piece<Transform>(stage, "ground");
            var back = Piece<Transform>(stage, "back");
            var obstacle = Piece<BoxCollider2D>(stage, "obstacle");
            With(obstacle, ("isTrigger", true), ("size", new Vector2(0.2f, 0.2f)));
            obstacle.gameObject.SetActive(false);
            var runner = Piece<MG.Oldarcade.MmgOldarcadeCharacter>(stage, "runner", typeof(CanvasGroup), typeof(Rigidbody2D));
            runner.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(0.2f, 0.2f);
            runner.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            runner.transform.localPosition = new Vector3(-0.5f, 0);
            play = Btn(stage, "play");
            play.onClick.AddListener(stage.OnPlayButtonClick);
            joystick = Btn(stage, "joystick");
            joystick.onClick.AddListener(stage.OnJoystickClick);
            With(stage, ("_character", runner), ("_parentForInstantiatedGroundTiles", ground), ("_parentForInstantiatedBackTiles", back),
                ("_startGroundTile", Tile("start", ground, 0)), ("_finishGroundTile", Tile("finish", ground, 0)), ("_groundPrototype", Tile("tile", ground, 0)),
                ("_movingBack", Tile("backTile", back, 0)), ("_obstaclesPrototypes", new[] { obstacle.gameObject }), ("_winImage", Piece<Image>(stage, "win")),
                ("_joystickAnimator", joystick.gameObject.AddComponent<Animator>()), ("_playButtonAnimator", play.gameObject.AddComponent<Animator>()),
                ("_numberOfGroundTiles", 3), ("_groundSpeed", 100f), ("_backSpeed", 100f), ("_minDistanceBetweenObstacles", 5f), ("_maxDistanceBetweenObstacles", 5f),
                ("_jumpHeight", 2f), ("_jumpTime", 1.5f));
        });
        Click(play);
        var hurdle = ground.GetComponentsInChildren<BoxCollider2D>().Single();
        Until(() => hurdle.transform.position.x < -0.1f, "the obstacle to come close");
        Click(joystick);
        Won("mg_oldarcade");
        Clean();
    }

    // ---- 89 Opening brother's door ----
    [Fact]
    public void Openingbrothersdoor_turning_a_dial_turns_its_connected_dial_into_the_win_angles()
    {
        MG.Openingbrothersdoor.MmgOpeningbrothersdoorObject[] dials = null;
        PlayMg("mg_openingbrothersdoor", _ =>
        {
            var stage = Staged<MG.Openingbrothersdoor.MmgOpeningbrothersdoorStage>("mg_openingbrothersdoor");
            dials = Enumerable.Range(0, 2).Select(i => Piece<MG.Openingbrothersdoor.MmgOpeningbrothersdoorObject>(stage, "dial" + i)).ToArray();
            With(stage, ("_objectsInfo", new[] {
                new MG.Openingbrothersdoor.MmgOpeningbrothersdoorStage.RotatingObjectInfo { RotatingObject = dials[0], StartAngle = 0, WinAngle = 180, ConnectedObjects = new[] { dials[1] } },
                new MG.Openingbrothersdoor.MmgOpeningbrothersdoorStage.RotatingObjectInfo { RotatingObject = dials[1], StartAngle = 90, WinAngle = 270, ConnectedObjects = new MG.Openingbrothersdoor.MmgOpeningbrothersdoorObject[0] } }));
        });
        ClickAll(dials[0], dials[0]);
        Won("mg_openingbrothersdoor");
        Assert.Equal(270f, dials[1].transform.localEulerAngles.z, 1);
        Clean();
    }

    // ---- 49 Fixing generator ----
    [Fact]
    public void Fixinggenerator_connector_dragged_into_place_lights_the_path_to_the_end()
    {
        MG.Fixinggenerator.MgFixinggeneratorDragable second = null;
        PlayMg("mg_fixinggenerator", _ =>
        {
            var stage = Staged<MG.Fixinggenerator.MgFixinggeneratorStage>("mg_fixinggenerator");
            // Two connectors on line 0: the first links contacts 0-1 on the right side, the second (at rest) links 1-2 only from its lower slot.
            var connectors = Enumerable.Range(0, 2).Select(c =>
            {
                var d = Piece<MG.Fixinggenerator.MgFixinggeneratorDragable>(stage, "connector" + c, typeof(Image));
                var slots = Enumerable.Range(0, 2).Select(k => { var t = Piece<Transform>(stage, $"slot{c}{k}"); t.position = new Vector3(2 * c, -k); return t; }).ToArray();
                return new MG.Fixinggenerator.DragableProperties { isRightSide = c == 0, LineNum = 0, Positions = slots, Relation = new[] { 1, 0 }, Dragable = d };
            }).ToArray();
            second = connectors[1].Dragable;
            var lights = Enumerable.Range(0, 3).Select(k => { var l = Piece<MG.Fixinggenerator.MgFixinggeneratorLight>(stage, "light" + k); return With(l, ("_correct", Piece<CanvasGroup>(l, "on")), ("_unCorrect", Piece<CanvasGroup>(l, "off"))); }).ToArray();
            With(stage, ("_dragables", connectors), ("_connections", new MG.Fixinggenerator.StaticConnectionProprties[0]), ("_beginNum", 0), ("_endNum", 2), ("_rowsCount", 3),
                ("_skipPosition", new[] { 0, 1 }), ("_lightColumns", new[] { new MG.Fixinggenerator.MgFixinggeneratorStage.LightColumn { Column = lights } }));
        });
        // A real drag: the press starts it, the pointer moves down to the lower slot, the release drops it there.
        PointerAt(second.transform.position);
        StandIn.Engine.PointerPressed = true;
        Down(second.gameObject);
        PointerAt(new Vector3(2, -1));
        Frames(3);
        StandIn.Engine.PointerPressed = false;
        Frames(3);
        Won("mg_fixinggenerator");
        Assert.Equal(1f, second.transform.parent.Find("light2/on").GetComponent<CanvasGroup>().alpha);
        Clean();
    }
}
