using System;
using System.Collections.Generic;
using System.Linq;
using MG.Base;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Mini-games of JOBS.md rows 90..133 (Open safe .. Evil pumpkins), each played to its win.</summary>
public class Mg90to133Tests : MgTest
{
    // ---- shared builders ----
    static T With<T>(T c, params (string field, object value)[] fields) where T : Component
    {
        foreach (var (f, v) in fields) Scenes.Set(c, f, v);
        return c;
    }

    /// <summary>A staged mini-game (manager MgStagedManager) with its first stage S.</summary>
    static S Staged<S>(string mgName) where S : AMgStageControllerBase => Stage<S>(BuildMg<MgStagedManager>(mgName));

    static Button Btn(Component parent, string name) => Piece<Button>(parent, name, typeof(Image));

    /// <summary>Clicks each target, letting the game's animations end between clicks as a player would.</summary>
    static void ClickAll(params Component[] targets)
    {
        foreach (var t in targets) { Click(t); Frames(90); }
    }

    /// <summary>PlayMg, plus the pop-up slot the boot scene's achievements view lacks (a quick win earns the one-minute achievement).</summary>
    void Play(string mgName, Action<UnityEngine.SceneManagement.Scene> build, IMgStageState saved = null)
    {
        PlayMg(mgName, build, saved);
        var view = UnityEngine.Object.FindObjectOfType<AchievementsViewController>();
        var slot = Scenes.Add<AchievementsViewSlot>("Slot", view.transform);
        foreach (var f in new[] { "_name", "_description" }) Scenes.Set(slot, f, Scenes.Add<TMPro.TextMeshProUGUI>(f, slot.transform));
        Scenes.Set(slot, "_icon", Scenes.Add<Image>("Icon", slot.transform));
        view.Slots.Add(slot);
        slot.Init();
    }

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

    /// <summary>Presses the piece to pick it up, moves the pointer to the world point and presses again to drop it there.</summary>
    static void PickDrop(Component piece, Vector3 to)
    {
        PointerAt(piece.transform.position);
        Down(piece.gameObject);
        PointerAt(to);
        Frames(3);
        Press();
        Frames(60);
    }

    /// <summary>A draggable piece with a kinematic body and a box collider (plus the extra components), as trigger-based drags need.</summary>
    static C Body<C>(Component parent, string name, params Type[] extra) where C : Component
    {
        var c = Piece<C>(parent, name, extra.Concat(new[] { typeof(BoxCollider2D), typeof(Rigidbody2D) }).ToArray());
        c.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
        return c;
    }

    /// <summary>A trigger zone carrying component C at a world point.</summary>
    static C Zone<C>(Component parent, string name, Vector3 at) where C : Component
    {
        var c = Piece<C>(parent, name, typeof(BoxCollider2D));
        c.GetComponent<BoxCollider2D>().isTrigger = true;
        c.transform.position = at;
        return c;
    }

    static void Won(string mg)
    {
        try { AssertWon(mg); }
        finally { System.IO.File.WriteAllLines("/tmp/mg6/" + mg + ".log", StandIn.Engine.Logs.Select(l => l.ToString())); }
        Frames(120);
        NoErrors();
    }

    // ---- 90 Open safe ----
    [Fact]
    public void Opensafe_dragging_a_slider_pulls_its_linked_slider_and_both_land_on_the_win_values()
    {
        MG.Opensafe.MmgOpensafeSlider[] s = null;
        Play("mg_opensafe", _ =>
        {
            var stage = Staged<MG.Opensafe.MmgOpensafeStage>("mg_opensafe");
            s = Enumerable.Range(0, 2).Select(i => Piece<MG.Opensafe.MmgOpensafeSlider>(stage, "slider" + i, typeof(Slider))).ToArray();
            s[0].Dependencies = new[] { new MG.Opensafe.MmgOpensafeSlider.Dependency { Slider = s[1], Multiplier = 1 } };
            s[1].Dependencies = new MG.Opensafe.MmgOpensafeSlider.Dependency[0];
            With(stage, ("_sliders", s), ("_startState", new float[] { 0, 1 }), ("_winState", new float[] { 2, 3 }));
        });
        Down(s[0].gameObject);
        s[0].Slider.value = 2;
        Up(s[0].gameObject);
        Frames(30);
        Won("mg_opensafe");
    }

    // ---- 91 Organization former member ----
    [Fact]
    public void Organizationformermember_held_piece_turned_upright_and_dropped_on_its_target_wins()
    {
        MG.Organizationformermember.MmgOrganizationformermemberPuzzle piece = null;
        Button rotate = null, background = null;
        Play("mg_organizationformermember", _ =>
        {
            var stage = Staged<MG.Organizationformermember.MmgOrganizationformermemberStage>("mg_organizationformermember");
            var loose = Piece<CanvasGroup>(stage, "loose");
            piece = Piece<MG.Organizationformermember.MmgOrganizationformermemberPuzzle>(loose, "piece", typeof(Image));
            var target = Piece<BoxCollider2D>(stage, "target");
            target.transform.position = new Vector3(3, 2, 0);
            With(stage, ("_puzzles", new[] { piece }), ("_targets", new Collider2D[] { target }), ("_defaultAngles", new[] { 3 }),
                ("_rotateBtn", rotate = Btn(stage, "rotate")), ("_backgroundBtn", background = Btn(stage, "background")),
                ("_puzzlesGroup", loose), ("_puzzlesInPlaceGroup", Piece<CanvasGroup>(stage, "placed")), ("_stageCanvasGroup", stage.gameObject.AddComponent<CanvasGroup>()));
        });
        Down(piece.gameObject);
        ClickAll(rotate);
        PointerAt(new Vector3(3, 2, 0));
        Frames(3);
        ClickAll(background);
        Won("mg_organizationformermember");
    }

    // ---- 94 Paul's story ----
    [Fact]
    public void Paulsstory_piece_dropped_on_its_target_wins()
    {
        MgPaulsstoryPuzzle piece = null;
        Play("mg_paulsstory", _ =>
        {
            var stage = Staged<MG.Paulsstory.MgPaulsstoryStage>("mg_paulsstory");
            var loose = Piece<CanvasGroup>(stage, "loose");
            piece = Piece<MgPaulsstoryPuzzle>(loose, "piece", typeof(Image), typeof(BoxCollider2D));
            var target = Piece<BoxCollider2D>(stage, "target");
            target.transform.position = new Vector3(3, 2, 0);
            With(piece, ("_focusImage", Piece<Image>(piece, "focus")), ("_targetCollider", target));
            With(stage, ("_puzzlesData", new[] { new MG.Paulsstory.MgPaulsstoryStage.PuzzleData { Puzzle = piece } }), ("_puzzlesGroup", loose),
                ("_puzzlesInPlaceGroup", Piece<CanvasGroup>(stage, "placed")), ("_StageCanvasGroup", stage.gameObject.AddComponent<CanvasGroup>()));
        });
        PickDrop(piece, new Vector3(3, 2, 0));
        Won("mg_paulsstory");
    }

    // ---- 95 Penetration ----
    [Fact]
    public void Penetration_arrow_raises_the_stick_until_its_hole_meets_the_bar()
    {
        Button up = null;
        Play("mg_penetration", _ =>
        {
            var stage = Staged<MG.Penetration.MmgPenetrationStage>("mg_penetration");
            var stick = Piece<BoxCollider2D>(stage, "stick");
            stick.size = new Vector2(0.5f, 0.5f);
            var bar = Piece<BoxCollider2D>(stage, "bar");
            bar.transform.localPosition = new Vector3(0, 2, 0);
            With(stage, ("_sticks", new[] { stick.transform }), ("_bars", new List<BoxCollider2D> { bar }), ("_gear", Piece<Transform>(stage, "gear")),
                ("_step", 1f), ("_stepsForEachStickWin", new[] { 2 }));
            up = Btn(stage, "up");
            up.onClick.AddListener(() => stage.MoveStick(1));
        });
        ClickAll(up);
        Assert.False(SaverAdapter.CommonPlayerGetBool("replay_unlocked_mg_penetration"));
        ClickAll(up);
        Won("mg_penetration");
    }

    // ---- 96 Performing ritual ----
    /// <summary>Crystals start, dead end and end; a line of type 0 joins start and end, one of type 1 start and dead end.</summary>
    MG.Performingritual.MgPerformingritualCrystal[] Ritual()
    {
        MG.Performingritual.MgPerformingritualCrystal[] c = null;
        Play("mg_performingritual", _ =>
        {
            var stage = Stage<MG.Performingritual.MgPerformingritualStage>(BuildMg<MG.Performingritual.MgPerformingritualStagedManager>("mg_performingritual"));
            c = Enumerable.Range(0, 3).Select(i => Piece<MG.Performingritual.MgPerformingritualCrystal>(stage, "crystal" + i, typeof(Button), typeof(Image))).ToArray();
            for (int i = 0; i < 3; i++) c[i].transform.position = new Vector3(2 * i, 0, 0);
            var lines = new[] { (0, 2), (0, 1) }.Select((p, t) => With(Piece<MG.Performingritual.MgPerformingritualLine>(stage, "line" + t, typeof(RectTransform), typeof(Image)),
                ("_type", t), ("_crystals", new List<MG.Performingritual.MgPerformingritualCrystal> { c[p.Item1], c[p.Item2] }))).ToArray();
            With(c[0], ("_lines", lines.ToList()));
            With(c[1], ("_lines", new List<MG.Performingritual.MgPerformingritualLine> { lines[1] }));
            With(c[2], ("_lines", new List<MG.Performingritual.MgPerformingritualLine> { lines[0] }));
            With(stage, ("_numberOfLineTypes", 2), ("_crystals", c), ("_lines", lines), ("_startCrystal", c[0]), ("_endCrystal", c[2]),
                ("_energy", Piece<Image>(stage, "energy").transform), ("_stepsAfterFirstMove", new List<ActionStep>()), ("_resetSteps", new List<ActionStep>()));
        });
        return c;
    }

    [Fact]
    public void Performingritual_orb_hops_along_a_line_to_the_end_crystal()
    {
        var c = Ritual();
        ClickAll(c[2]);
        Won("mg_performingritual");
    }

    [Fact]
    public void Performingritual_hop_to_a_crystal_left_without_lines_fails_and_restarts_at_the_start()
    {
        var c = Ritual();
        Click(c[1]);
        Until(() => c[0].transform.parent.Find("energy").position == c[1].transform.position, "the hop to the dead end");
        Frames(200);
        Assert.Empty(Newtonsoft.Json.JsonConvert.DeserializeObject<MG.Performingritual.MgPerformingritualStage.State>(SavedState("mg_performingritual").GetSerializedCurrentStageState()).Crystals);
        Assert.Equal(c[0].transform.position, c[0].transform.parent.Find("energy").position);
        ClickAll(c[2]);
        Won("mg_performingritual");
    }

    // ---- 97 Players' final question ----
    [Fact]
    public void Playersfinal_only_answers_earned_earlier_are_open_and_choosing_one_wins()
    {
        Button[] answers = null;
        Play("mg_playersfinal", _ =>
        {
            SaverAdapter.CommonPlayerSetInt("met_dorian", 1);
            var stage = Staged<MG.Playersfinal.MgPlayersfinalQuestionStage>("mg_playersfinal");
            answers = new[] { Btn(stage, "a0"), Btn(stage, "a1") };
            With(stage, ("_buttons", answers.Select((b, i) => new MG.Playersfinal.MgPlayersfinalQuestionStage.AnswerButton
                { Button = b, ButtonImages = new[] { b.GetComponent<Image>() }, CheckSaveKey = i == 0 ? "met_dorian" : "met_paul", OnClick = new List<ActionStep>() }).ToList()),
                ("_onReset", new List<ActionStep>()));
        });
        Assert.False(answers[1].interactable);
        ClickAll(answers[0]);
        Won("mg_playersfinal");
    }

    // ---- 98 Power of light ----
    /// <summary>A 3x2 board: the main figure starts at (1,0), a free figure at (0,1); the win has the main at (1,0) and the other at (0,0).</summary>
    MG.Poweroflight.MgPoweroflightTile[,] Poweroflight()
    {
        var tiles = new MG.Poweroflight.MgPoweroflightTile[3, 2];
        Play("mg_poweroflight", _ =>
        {
            var stage = Staged<MG.Poweroflight.MgPoweroflightStage>("mg_poweroflight");
            stage.gameObject.AddComponent<CanvasGroup>();
            var board = Piece<MG.Poweroflight.MgPoweroflightBoard>(stage, "board");
            MG.Poweroflight.MgPoweroflightFigure Figure(Component parent, string name, int type, int x, int y, int id)
            {
                var f = Piece<MG.Poweroflight.MgPoweroflightFigure>(parent, name, typeof(Image));
                f.Type = type; f.DefaultX = x; f.DefaultY = y; f.Id = id;
                return f;
            }
            for (int x = 0; x < 3; x++)
                for (int y = 0; y < 2; y++)
                {
                    tiles[x, y] = Piece<MG.Poweroflight.MgPoweroflightTile>(board, $"tile{x}{y}", typeof(Image));
                    tiles[x, y].X = x; tiles[x, y].Y = y;
                    tiles[x, y].transform.position = new Vector3(x, -y, 0);
                }
            With(board, ("_pivot", Piece<Transform>(board, "pivot")), ("_offset", 1f), ("_rowsCount", 2), ("_columnsCount", 3), ("_tiles", tiles.Cast<MG.Poweroflight.MgPoweroflightTile>().ToList()),
                ("_figures", new List<MG.Poweroflight.MgPoweroflightFigure> { Figure(board, "main", 0, 1, 0, 0), Figure(board, "other", 1, 0, 1, 1) }));
            board.InitCells();
            board.WinPositions[1, 0] = Figure(stage, "winMain", 0, 1, 0, 0).GetComponent<Image>();
            board.WinPositions[0, 0] = Figure(stage, "winOther", 1, 0, 0, 1).GetComponent<Image>();
            var window = Piece<MG.Poweroflight.MgPoweroflightWindow>(stage, "window", typeof(CanvasGroup));
            With(stage, ("_typesCount", 2), ("_board", board), ("_mainRoot", Piece<Transform>(stage, "mainRoot")), ("_window", window), ("_mainTypeId", 0));
        });
        return tiles;
    }

    [Fact]
    public void Poweroflight_main_figure_picks_up_the_other_and_carries_it_to_the_win_layout()
    {
        var t = Poweroflight();
        ClickAll(t[1, 1], t[1, 0]);
        Won("mg_poweroflight");
    }

    [Fact]
    public void Poweroflight_chaining_all_figures_in_a_wrong_shape_fails_and_the_board_restarts()
    {
        var t = Poweroflight();
        ClickAll(t[0, 0]);
        var window = t[0, 0].transform.parent.parent.Find("window");
        Assert.Equal(1f, window.GetComponent<CanvasGroup>().alpha);
        ClickAll(window);
        Frames(60);
        Assert.Equal(new[] { -1, 1 }, Newtonsoft.Json.JsonConvert.DeserializeObject<MG.Poweroflight.MgPoweroflightStage.State>(SavedState("mg_poweroflight").GetSerializedCurrentStageState()).Map[0]);
        ClickAll(t[1, 1], t[1, 0]);
        Won("mg_poweroflight");
    }

    // ---- 101 Road 2 ----
    [Fact]
    public void Road2_piece_dragged_from_the_tray_into_its_road_slot_wins()
    {
        MG.Road2.DragObjectRoad2 piece = null;
        Play("mg_road2", _ =>
        {
            var stage = Staged<MG.Road2.MmgRoad2Stage>("mg_road2");
            piece = Body<MG.Road2.DragObjectRoad2>(stage, "piece", typeof(Image));
            var tray = Zone<MG.Road2.DropZoneRoad2>(stage, "tray", new Vector3(-3, 0, 0));
            var slot = Zone<MG.Road2.DropZoneRoad2>(stage, "slot", new Vector3(3, 0, 0));
            With(stage, ("_canvasGroup", stage.gameObject.AddComponent<CanvasGroup>()), ("startState", new[] { -1, -1 }), ("winState", new[] { -1, 0 }),
                ("dragObjectRoad2s", new List<MG.Road2.DragObjectRoad2> { piece }), ("dropZoneRoad2s", new List<MG.Road2.DropZoneRoad2> { tray, slot }),
                ("panelPositions", new List<MG.Road2.DropZoneRoad2> { tray }));
        });
        Assert.Equal(new Vector3(-3, 0, 0), piece.transform.position);
        PickDrop(piece, new Vector3(3, 0, 0));
        Won("mg_road2");
    }

    // ---- 103 Road to Paris ----
    [Fact]
    public void Roadtoparis_pressed_pin_moves_to_the_free_linked_point_which_is_its_place()
    {
        MG.RoadToParis.MmgRoadToParisPin pin = null;
        Play("mg_roadtoparis", _ =>
        {
            var stage = Staged<MG.RoadToParis.MmgRoadToParisStage>("mg_roadtoparis");
            var paths = Enumerable.Range(0, 2).Select(i => Piece<MG.RoadToParis.MmgRoadToParisPath>(stage, "point" + i)).ToArray();
            paths[1].transform.localPosition = new Vector3(4, 0, 0);
            paths[0].PossiblePaths = new List<MG.RoadToParis.MmgRoadToParisPath> { paths[1] };
            paths[1].PossiblePaths = new List<MG.RoadToParis.MmgRoadToParisPath> { paths[0] };
            pin = With(Piece<MG.RoadToParis.MmgRoadToParisPin>(stage, "pin"), ("_initialPath", paths[0]), ("_currentPathPoint", paths[0]),
                ("_correctPathPoint", paths[1]), ("_highlight", Scenes.Obj("highlight", stage.transform, false)));
            With(stage, ("_setPins", new[] { pin }), ("_setPaths", paths));
        });
        Down(pin.gameObject);
        Frames(120);
        Won("mg_roadtoparis");
        Assert.Equal(new Vector3(4, 0, 0), pin.transform.localPosition);
    }
}
