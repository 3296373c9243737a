/*
 * Each test builds one mini-game's scene inside the PlayMg setup callback, plays it with simulated
 * clicks, drags and hovers, and checks the result through Won or the saved state. The callback
 * creates pieces with the MgTest helpers, passes private fields through With, and assigns the
 * locals the test reads after PlayMg returns, so those locals stay null until setup has run. Games
 * with both a win and a fail-then-restart test build their scene once in a shared method (Ritual,
 * Poweroflight, Sandstorm, SecretInformation), and both tests call it. Body and Zone add the
 * colliders and bodies that the trigger-based drags need.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MG.Base;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Mini-games of MG/src/MG from Open safe to Who's next, and Evil pumpkins, each played to its win.</summary>
public partial class MgOpenSafeToEvilPumpkinsTests : MgTest
{
    // ---- shared builders ----
    /// <summary>A draggable piece with a kinematic body and a 100 x 100 box collider (plus the extra components), as trigger-based drags need.</summary>
    static C Body<C>(Component parent, string name, params Type[] extra) where C : Component
    {
        // The collider and body are added after the caller's extra types. The caller's game
        // component C therefore stays first, and the physics parts come after it.
        var c = Piece<C>(parent, name, extra.Concat(new[] { typeof(BoxCollider2D), typeof(Rigidbody2D) }).ToArray());
        // A kinematic body is not pulled by gravity or pushed by contacts, so the piece stays
        // where the pointer puts it while its collider can still report overlaps with trigger
        // zones.
        c.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
        // 100 x 100 matches the size Zone gives its triggers, so a piece dropped on a zone's point
        // overlaps that zone fully.
        c.GetComponent<BoxCollider2D>().size = new Vector2(100, 100);
        return c;
    }

    /// <summary>A 100 x 100 trigger zone carrying component C at a world point.</summary>
    static C Zone<C>(Component parent, string name, Vector3 at) where C : Component
    {
        var c = Piece<C>(parent, name, typeof(BoxCollider2D));
        (c.GetComponent<BoxCollider2D>().isTrigger, c.GetComponent<BoxCollider2D>().size) = (true, new Vector2(100, 100));
        // The world position is set after the collider is configured. Callers pass world points
        // such as (-300, 0, 0), and drop points later use the same values.
        c.transform.position = at;
        return c;
    }

    /// <summary>The win is recorded, and the frames after it (achievement pop-ups, panels closing) log no error.</summary>
    static void Won(string mg)
    {
        // The win is checked first. Then 120 frames run before NoErrors, so an error logged by
        // anything the win starts afterwards still fails the test.
        AssertWon(mg);
        Frames(120);
        NoErrors();
    }

    // ---- Open safe ----
    [Fact]
    public void Opensafe_dragging_a_slider_pulls_its_linked_slider_and_both_land_on_the_win_values()
    {
        // Filled inside the setup callback. The drags below read the two sliders from here.
        MG.Opensafe.MmgOpensafeSlider[] s = null;
        PlayMg("mg_opensafe", _ =>
        {
            var stage = Staged<MG.Opensafe.MmgOpensafeStage>("mg_opensafe");
            // The sliders, 400 wide, one above the other in the stage's canvas; the safe's part first on each, so it hears
            // the press before uGUI's Slider takes the pointer's value.
            var ui = UiCanvas(stage.transform);
            // Two sliders named slider0 and slider1. Their anchored y is 100 - 200 * i, so the
            // first sits at 100 and the second at -100.
            s = Enumerable.Range(0, 2).Select(i => Piece<MG.Opensafe.MmgOpensafeSlider>(ui, "slider" + i)).ToArray();
            for (int i = 0; i < 2; i++)
            {
                s[i].gameObject.AddComponent<Slider>();
                s[i].gameObject.AddComponent<Image>();
                (((RectTransform)s[i].transform).anchoredPosition, ((RectTransform)s[i].transform).sizeDelta) = (new Vector2(0, 100 - 200 * i), new Vector2(400, 40));
            }
            // Only s[0] lists a dependency, on s[1] with multiplier 1. The link in this setup runs
            // one way: s[0] pulls s[1], and s[1] lists nothing.
            s[0].Dependencies = new[] { new MG.Opensafe.MmgOpensafeSlider.Dependency { Slider = s[1], Multiplier = 1 } };
            s[1].Dependencies = new MG.Opensafe.MmgOpensafeSlider.Dependency[0];
            // Worked trace with start values (0, 1) and win values (2, 3): dragging s[0] from 0 to
            // 3 moves s[1] from 1 to 4. Dragging s[0] back to 2 is a change of -1, which moves
            // s[1] to 3, so both sliders land on the win values.
            With(stage, ("_sliders", s), ("_startState", new float[] { 0, 1 }), ("_winState", new float[] { 2, 3 }));
        });
        // After this drag s[0] reads 3, and the assertion below checks that s[1] moved by the same
        // +3.
        Drag(s[0], SliderPoint(s[0].Slider, 3));
        Assert.Equal(4, s[1].Slider.value);   // pulled along from 1 by as much
        // A change of -1 on s[0] brings s[1] from 4 down to 3.
        Drag(s[0], SliderPoint(s[0].Slider, 2));
        // The frames give the stage time to see both sliders on the win values before Won checks
        // the record.
        Frames(30);
        Won("mg_opensafe");
    }

    // ---- Organization former member ----
    [Fact]
    public void Organizationformermember_held_piece_turned_upright_and_dropped_on_its_target_wins()
    {
        // The piece and the two buttons are set in the callback, because the clicks after PlayMg
        // need them.
        MG.Organizationformermember.MmgOrganizationformermemberPuzzle piece = null;
        Button rotate = null, background = null;
        PlayMg("mg_organizationformermember", _ =>
        {
            var stage = UiStaged<MG.Organizationformermember.MmgOrganizationformermemberStage>("mg_organizationformermember");
            // The background behind everything (a click on it drops the held piece), the piece at the centre, the rotate button
            // below right. The target is a drop area whose bounds hold the dropped piece: in the pointer's plane (z 0), on the
            // Ignore Raycast layer so that clicks over it reach the background.
            ((RectTransform)(background = Btn(stage, "background")).transform).sizeDelta = new Vector2(1366, 768);
            var loose = Piece<CanvasGroup>(stage, "loose");
            piece = Piece<MG.Organizationformermember.MmgOrganizationformermemberPuzzle>(loose, "piece", typeof(Image));
            // The target is a plain non-trigger collider at (300, 200, 0). Layer 2 is Unity's
            // built-in Ignore Raycast layer.
            var target = Piece<BoxCollider2D>(stage, "target");
            (target.transform.position, target.size, target.gameObject.layer) = (new Vector3(300, 200, 0), new Vector2(100, 100), 2);
            // Each array has one entry for the single piece: one target collider and one default
            // angle of 3. The piece starts under "loose", the group given as _puzzlesGroup, and
            // "placed" is the in-place group.
            With(stage, ("_puzzles", new[] { piece }), ("_targets", new Collider2D[] { target }), ("_defaultAngles", new[] { 3 }),
                ("_rotateBtn", rotate = At(Btn(stage, "rotate"), 400, -250)), ("_backgroundBtn", background),
                ("_puzzlesGroup", loose), ("_puzzlesInPlaceGroup", Piece<CanvasGroup>(stage, "placed")), ("_stageCanvasGroup", stage.gameObject.AddComponent<CanvasGroup>()));
        });
        Click(piece);   // picks it up: it follows the pointer
        // The piece is turned with the rotate button while held and before the drop, so it is
        // upright when it reaches the target.
        ClickAll(rotate);
        ClickAt(new Vector3(300, 200, 0));   // on the background over the target
        Won("mg_organizationformermember");
    }

    // ---- Paul's story ----
    [Fact]
    public void Paulsstory_piece_dropped_on_its_target_wins()
    {
        // Read after setup by PickDrop.
        MgPaulsstoryPuzzle piece = null;
        PlayMg("mg_paulsstory", _ =>
        {
            var stage = UiStaged<MG.Paulsstory.MgPaulsstoryStage>("mg_paulsstory");
            var loose = Piece<CanvasGroup>(stage, "loose");
            // The piece starts at (-300, 0), well away from the target at (300, 200). The win
            // therefore needs a real move and cannot come from where the piece starts.
            piece = At(Piece<MgPaulsstoryPuzzle>(loose, "piece", typeof(Image), typeof(BoxCollider2D)), -300, 0);
            // A 100 x 100 collider on the piece lets it overlap the 100 x 100 target when dropped
            // on the target's point.
            piece.GetComponent<BoxCollider2D>().size = new Vector2(100, 100);
            var target = Piece<BoxCollider2D>(stage, "target");   // a drop area in the pointer's plane (z 0)
            (target.transform.position, target.size) = (new Vector3(300, 200, 0), new Vector2(100, 100));
            // Here the piece holds its own target collider and focus image, while the stage gets
            // the piece through PuzzleData.
            With(piece, ("_focusImage", Piece<Image>(piece, "focus")), ("_targetCollider", target));
            With(stage, ("_puzzlesData", new[] { new MG.Paulsstory.MgPaulsstoryStage.PuzzleData { Puzzle = piece } }), ("_puzzlesGroup", loose),
                ("_puzzlesInPlaceGroup", Piece<CanvasGroup>(stage, "placed")), ("_StageCanvasGroup", stage.gameObject.AddComponent<CanvasGroup>()));
        });
        // Picks the piece up and drops it at the target's world point.
        PickDrop(piece, new Vector3(300, 200, 0));
        Won("mg_paulsstory");
    }

    // ---- Penetration ----
    [Fact]
    public void Penetration_arrow_raises_the_stick_until_its_hole_meets_the_bar()
    {
        Button up = null;
        PlayMg("mg_penetration", _ =>
        {
            var stage = UiStaged<MG.Penetration.MmgPenetrationStage>("mg_penetration");
            // The stick is a 50 x 50 collider at the stage origin, and the bar is a 100 x 100
            // collider 200 above it.
            var stick = Piece<BoxCollider2D>(stage, "stick");
            stick.size = new Vector2(50, 50);
            var bar = At(Piece<BoxCollider2D>(stage, "bar"), 0, 200);
            bar.size = new Vector2(100, 100);
            // The step is 100 and one stick needs 2 steps. Worked numbers: 2 x 100 = 200, the
            // bar's y, so the second press brings the stick onto the bar.
            With(stage, ("_sticks", new[] { stick.transform }), ("_bars", new List<BoxCollider2D> { bar }), ("_gear", Piece<Transform>(stage, "gear")),
                ("_step", 100f), ("_stepsForEachStickWin", new[] { 2 }));
            up = At(Btn(stage, "up"), 400, -200);
            // The button calls MoveStick with +1, one step per click.
            up.onClick.AddListener(() => stage.MoveStick(1));
        });
        // One click: the stick is at 100, short of the bar at 200.
        ClickAll(up);
        // The replay key is still false, so no win has been recorded after a single step.
        Assert.False(SaverAdapter.CommonPlayerGetBool("replay_unlocked_mg_penetration"));
        ClickAll(up);
        Won("mg_penetration");
    }

    // ---- Performing ritual ----
    /// <summary>Crystals start, dead end and end; a line of type 0 joins start and end, one of type 1 start and dead end.</summary>
    MG.Performingritual.MgPerformingritualCrystal[] Ritual()
    {
        // Filled by the setup callback and returned to both Performing ritual tests.
        MG.Performingritual.MgPerformingritualCrystal[] c = null;
        PlayMg("mg_performingritual", _ =>
        {
            var stage = Stage<MG.Performingritual.MgPerformingritualStage>(UiMg<MG.Performingritual.MgPerformingritualStagedManager>("mg_performingritual"));
            // The crystals in a row above the lines and the orb.
            c = Enumerable.Range(0, 3).Select(i => At(Piece<MG.Performingritual.MgPerformingritualCrystal>(stage, "crystal" + i, typeof(Button), typeof(Image)), 300 * i - 300, 150)).ToArray();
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
        // "energy" is found under the stage, the parent of the crystals, and the test waits until
        // it sits on the dead end.
        Until(() => c[0].transform.parent.Find("energy").position == c[1].transform.position, "the hop to the dead end");
        // 200 frames leave time for the fail and the restart.
        Frames(200);
        // After the restart the saved stage state lists no crystals.
        Assert.Empty(Newtonsoft.Json.JsonConvert.DeserializeObject<MG.Performingritual.MgPerformingritualStage.State>(SavedState("mg_performingritual").GetSerializedCurrentStageState()).Crystals);
        // The orb is back on the start crystal.
        Assert.Equal(c[0].transform.position, c[0].transform.parent.Find("energy").position);
        ClickAll(c[2]);
        Won("mg_performingritual");
    }

    // ---- Players' final question ----
    [Fact]
    public void Playersfinal_only_answers_earned_earlier_are_open_and_choosing_one_wins()
    {
        // The two answer buttons, read after setup.
        Button[] answers = null;
        PlayMg("mg_playersfinal", _ =>
        {
            // Set inside the callback before the stage is created, so the key is in place once the
            // stage checks its answers.
            SaverAdapter.CommonPlayerSetInt("met_dorian", 1);
            var stage = UiStaged<MG.Playersfinal.MgPlayersfinalQuestionStage>("mg_playersfinal");
            answers = new[] { At(Btn(stage, "a0"), -150, 0), At(Btn(stage, "a1"), 150, 0) };
            // Answer 0 checks "met_dorian", which was set above. Answer 1 checks "met_paul", which
            // is never set here. The OnClick lists are empty, so a choice runs no extra steps.
            With(stage, ("_buttons", answers.Select((b, i) => new MG.Playersfinal.MgPlayersfinalQuestionStage.AnswerButton
                { Button = b, ButtonImages = new[] { b.GetComponent<Image>() }, CheckSaveKey = i == 0 ? "met_dorian" : "met_paul", OnClick = new List<ActionStep>() }).ToList()),
                ("_onReset", new List<ActionStep>()));
        });
        // The answer whose key is missing is not interactable.
        Assert.False(answers[1].interactable);
        ClickAll(answers[0]);
        Won("mg_playersfinal");
    }

    // ---- Power of light ----
    /// <summary>A 3x2 board of tiles 150 apart: the main figure starts at (1,0), a free figure at (0,1); the win has the main at (1,0) and the
    /// other at (0,0) (shown beside the board). The fail window over the board starts hidden.</summary>
    MG.Poweroflight.MgPoweroflightTile[,] Poweroflight()
    {
        // Indexed [x, y] with 3 columns and 2 rows, and returned to both Power of light tests.
        var tiles = new MG.Poweroflight.MgPoweroflightTile[3, 2];
        PlayMg("mg_poweroflight", _ =>
        {
            var stage = UiStaged<MG.Poweroflight.MgPoweroflightStage>("mg_poweroflight");
            stage.gameObject.AddComponent<CanvasGroup>();
            var board = Piece<MG.Poweroflight.MgPoweroflightBoard>(stage, "board");
            // Sets the figure's type, default cell (x, y) and id on a new piece with an Image.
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
                    // The tiles are 150 apart: x runs -150, 0, 150 and y runs 75, -75. Tile (0, 0)
                    // sits at (-150, 75), the same point as the pivot below.
                    At(tiles[x, y], 150 * x - 150, 75 - 150 * y);
                }
            // The pivot at tile (0, 0) and an offset of 150 match the tile spacing. Main is type 0
            // with id 0 at (1, 0); other is type 1 with id 1 at (0, 1).
            With(board, ("_pivot", At(Piece<Transform>(board, "pivot"), -150, 75)), ("_offset", 150f), ("_rowsCount", 2), ("_columnsCount", 3), ("_tiles", tiles.Cast<MG.Poweroflight.MgPoweroflightTile>().ToList()),
                ("_figures", new List<MG.Poweroflight.MgPoweroflightFigure> { Figure(board, "main", 0, 1, 0, 0), Figure(board, "other", 1, 0, 1, 1) }));
            // Called after the tiles and figures are set and before WinPositions is written.
            board.InitCells();
            // The win images are indexed [x, y] like the tiles: main at (1, 0) and other at (0,
            // 0). They are shown at (500, 200) and (400, 200), beside the board.
            board.WinPositions[1, 0] = At(Figure(stage, "winMain", 0, 1, 0, 0), 500, 200).GetComponent<Image>();
            board.WinPositions[0, 0] = At(Figure(stage, "winOther", 1, 0, 0, 1), 400, 200).GetComponent<Image>();
            var window = Piece<MG.Poweroflight.MgPoweroflightWindow>(stage, "window", typeof(CanvasGroup), typeof(Image));
            ((RectTransform)window.transform).sizeDelta = new Vector2(600, 400);
            (window.GetComponent<CanvasGroup>().alpha, window.GetComponent<CanvasGroup>().blocksRaycasts) = (0, false);
            // _mainTypeId 0 names the main figure's type among the two types.
            With(stage, ("_typesCount", 2), ("_board", board), ("_mainRoot", Piece<Transform>(stage, "mainRoot")), ("_window", window), ("_mainTypeId", 0));
        });
        return tiles;
    }

    [Fact]
    public void Poweroflight_main_figure_picks_up_the_other_and_carries_it_to_the_win_layout()
    {
        var t = Poweroflight();
        // The clicks end with the main figure on (1, 0) and the other on (0, 0), the cells of the
        // win images.
        ClickAll(t[1, 1], t[1, 0]);
        Won("mg_poweroflight");
    }

    [Fact]
    public void Poweroflight_chaining_all_figures_in_a_wrong_shape_fails_and_the_board_restarts()
    {
        var t = Poweroflight();
        // A click on (0, 0) gives the shape that fails.
        ClickAll(t[0, 0]);
        // The window is the stage's child, two levels above a tile (tile, board, stage).
        var window = t[0, 0].transform.parent.parent.Find("window");
        // Alpha 1 shows that the fail window is now visible.
        Assert.Equal(1f, window.GetComponent<CanvasGroup>().alpha);
        // Clicking the window dismisses it, and the board restarts.
        ClickAll(window);
        Frames(60);
        // Map[0] is column x = 0 read down its rows: (0, 0) is empty (-1) and (0, 1) holds id 1,
        // the other figure back on its default cell.
        Assert.Equal(new[] { -1, 1 }, Newtonsoft.Json.JsonConvert.DeserializeObject<MG.Poweroflight.MgPoweroflightStage.State>(SavedState("mg_poweroflight").GetSerializedCurrentStageState()).Map[0]);
        // The same two clicks as in the win test still win after the restart.
        ClickAll(t[1, 1], t[1, 0]);
        Won("mg_poweroflight");
    }

    // ---- Road 2 ----
    [Fact]
    public void Road2_piece_dragged_from_the_tray_into_its_road_slot_wins()
    {
        // Read after setup, for the start check and the drop.
        MG.Road2.DragObjectRoad2 piece = null;
        PlayMg("mg_road2", _ =>
        {
            var stage = UiStaged<MG.Road2.MmgRoad2Stage>("mg_road2");
            piece = Body<MG.Road2.DragObjectRoad2>(stage, "piece", typeof(Image));
            // The tray is at x = -300 and the slot at x = 300, both 100 x 100 triggers in the
            // pointer's plane.
            var tray = Zone<MG.Road2.DropZoneRoad2>(stage, "tray", new Vector3(-300, 0, 0));
            var slot = Zone<MG.Road2.DropZoneRoad2>(stage, "slot", new Vector3(300, 0, 0));
            // The state has one entry per drop zone, in dropZoneRoad2s order (tray, slot). The
            // start puts no piece in either zone. The win has the tray empty and piece 0 in the
            // slot.
            With(stage, ("_canvasGroup", stage.gameObject.AddComponent<CanvasGroup>()), ("startState", new[] { -1, -1 }), ("winState", new[] { -1, 0 }),
                ("dragObjectRoad2s", new List<MG.Road2.DragObjectRoad2> { piece }), ("dropZoneRoad2s", new List<MG.Road2.DropZoneRoad2> { tray, slot }),
                ("panelPositions", new List<MG.Road2.DropZoneRoad2> { tray }));
        });
        // With no zone holding it at the start, the piece sits on the tray's point, the only panel
        // position.
        Assert.Equal(new Vector3(-300, 0, 0), piece.transform.position);
        // Dropping at the slot's world point puts piece 0 in zone 1, which gives the win state
        // (-1, 0).
        PickDrop(piece, new Vector3(300, 0, 0));
        Won("mg_road2");
    }

    // ---- Road to Paris ----
    [Fact]
    public void Roadtoparis_pressed_pin_moves_to_the_free_linked_point_which_is_its_place()
    {
        // Read after setup, for the click and the final position check.
        MG.RoadToParis.MmgRoadToParisPin pin = null;
        PlayMg("mg_roadtoparis", _ =>
        {
            var stage = UiStaged<MG.RoadToParis.MmgRoadToParisStage>("mg_roadtoparis");
            // Two points at x = -200 and x = 200, each listing the other as its only possible
            // path.
            var paths = Enumerable.Range(0, 2).Select(i => At(Piece<MG.RoadToParis.MmgRoadToParisPath>(stage, "point" + i), 400 * i - 200, 0)).ToArray();
            paths[0].PossiblePaths = new List<MG.RoadToParis.MmgRoadToParisPath> { paths[1] };
            paths[1].PossiblePaths = new List<MG.RoadToParis.MmgRoadToParisPath> { paths[0] };
            // The pin starts on point 0, its initial and current point, at the same local x of
            // -200. Its correct point is point 1.
            pin = With(At(Piece<MG.RoadToParis.MmgRoadToParisPin>(stage, "pin", typeof(Image)), -200, 0), ("_initialPath", paths[0]), ("_currentPathPoint", paths[0]),
                ("_correctPathPoint", paths[1]), ("_highlight", Scenes.Obj("highlight", stage.transform, false)));
            With(stage, ("_setPins", new[] { pin }), ("_setPaths", paths));
        });
        Click(pin);
        // Frames for the pin's move to finish before the win is checked.
        Frames(120);
        Won("mg_roadtoparis");
        // The pin ends on point 1's local position, (200, 0, 0).
        Assert.Equal(new Vector3(200, 0, 0), pin.transform.localPosition);
    }

    // ---- Road map ----
    [Fact]
    public void Roadmap_folding_the_inner_column_pair_and_row_pair_leaves_the_target_map()
    {
        // The handlers for the inner column pair and the inner row pair, read after setup.
        PointerEventsHandler col = null, row = null;
        PlayMg("mg_roadmap", _ =>
        {
            var mg = UiMg<MgStagedManager>("mg_roadmap");
            // The controller type is found by its full name in the assembly that holds
            // MgStagedManager and added as a component. It is then used through
            // AMgStageControllerBase.
            var stage = (AMgStageControllerBase)Piece<Transform>(mg, "Stage").gameObject.AddComponent(typeof(MgStagedManager).Assembly.GetType("MG.RoadMap.MgRoadMapStageController"));
            // The manager has one stage controller: the one just added.
            mg.StageControllers = new[] { stage };
            // A 4x4 map of 52x50 tiles (the stage lays them out); the handler of the inner column pair as a tab above the map,
            // the one of the inner row pair left of it.
            var tiles = Enumerable.Range(0, 16).Select(i => Piece<Image>(stage, "tile" + i, typeof(RectTransform))).ToArray();
            foreach (var tile in tiles) tile.rectTransform.sizeDelta = new Vector2(52, 50);
            col = At(Piece<PointerEventsHandler>(stage, "col", typeof(Image)), 0, 150);
            row = At(Piece<PointerEventsHandler>(stage, "row", typeof(Image)), -150, 0);
            // A column count of 4 with 16 tiles gives a 4 x 4 map. The target removes rows 1 and 2
            // and columns 1 and 2, the inner pairs. The fail task list is empty.
            With(stage, ("_canvasGroup", stage.gameObject.AddComponent<CanvasGroup>()), ("_backgroundRoot", Piece<Transform>(stage, "bg")), ("_tilesRoot", Piece<Transform>(stage, "tiles")),
                ("_moveFirstRoot", Piece<Transform>(stage, "first")), ("_moveSecondRoot", Piece<Transform>(stage, "second")), ("_selectorCursor", Piece<Transform>(stage, "cursor")),
                ("_selectorRect", Piece<RectTransform>(stage, "selector")), ("_targetRemoveRows", new[] { 1, 2 }), ("_targetRemoveCols", new[] { 1, 2 }), ("_tiles", tiles),
                ("_columnsCount", 4), ("_rowsHandlers", new[] { row }), ("_colsHandlers", new[] { col }), ("_failTasks", new MG.Base.Tasks.AMgStageTask[0]));
        });
        // One fold of the column pair and one of the row pair reach the target map.
        ClickAll(col, row);
        Won("mg_roadmap");
    }

    // ---- Runaway ----
    [Fact]
    public void Runaway_walk_past_an_enemy_is_stopped_and_the_safe_way_reaches_the_last_tree()
    {
        // The three trees and the character, read after setup.
        MG.Runaway.MgRunawayTree[] trees = null;
        Transform character = null;
        PlayMg("mg_runaway", _ =>
        {
            var stage = UiStaged<MG.Runaway.MgRunawayStage>("mg_runaway");
            // Tree 0 at (-250, -200), tree 1 at (250, -200), tree 2 at (250, 300).
            var at = new[] { new Vector3(-250, -200, 0), new Vector3(250, -200, 0), new Vector3(250, 300, 0) };
            trees = at.Select((p, i) => With(Piece<MG.Runaway.MgRunawayTree>(stage, "tree" + i, typeof(Image)), ("_activeImage", Piece<CanvasGroup>(stage, "lit" + i)))).ToArray();
            for (int i = 0; i < 3; i++) trees[i].transform.position = at[i];
            // TreeRelation is a non-public nested type. It is reached by reflection and filled
            // into a typed array so the array can be passed as the stage's _relations.
            var relation = typeof(MG.Runaway.MgRunawayStage).GetNestedType("TreeRelation", System.Reflection.BindingFlags.NonPublic);
            var relations = Array.CreateInstance(relation, 3);
            // The relations are 0-2 (the direct route), 0-1 and 1-2. Each relation's single
            // waypoint is the transform of its second tree.
            foreach (var (a, b, i) in new[] { (0, 2, 0), (0, 1, 1), (1, 2, 2) })
            {
                var r = Activator.CreateInstance(relation);
                relation.GetField("TreeIds").SetValue(r, new[] { a, b });
                relation.GetField("Waypoints").SetValue(r, new[] { trees[b].transform });
                relations.SetValue(r, i);
            }
            var enemy = Piece<MG.Runaway.MgRunawayEnemy>(stage, "enemy", typeof(CanvasGroup));
            var post = Piece<Transform>(stage, "post");
            post.position = new Vector3(0, 50, 0);
            // Both patrol points are the same post at (0, 50), so the enemy stays there.
            With(enemy, ("_points", new[] { post, post }));
            // Worked numbers with a dangerous distance of 100: the 0-2 line, y = x + 50, passes
            // through the post at distance 0. The 0-1 line (y = -200) and the 1-2 line (x = 250)
            // both stay 250 away.
            With(stage, ("_trees", trees), ("_relations", relations), ("_character", character = Piece<Transform>(stage, "character")), ("_characterSpeed", 500),
                ("_enemies", new[] { enemy }), ("_dangerousDistance", 100f), ("_steps", new[] { Piece<Image>(stage, "left"), Piece<Image>(stage, "right") }),
                ("_canvasGroup", stage.gameObject.AddComponent<CanvasGroup>()));
        });
        // The direct walk to tree 2 goes through the enemy.
        Click(trees[2]);
        Frames(120);
        // The character is back on tree 0 after being stopped.
        Assert.Equal(trees[0].transform.position, character.position);
        // No win was recorded for the stopped walk.
        Assert.False(SaverAdapter.CommonPlayerGetBool("replay_unlocked_mg_runaway"));
        // The safe route goes via tree 1 to tree 2.
        ClickAll(trees[1], trees[2]);
        Won("mg_runaway");
    }

    // ---- Safe breaking ----
    [Fact]
    public void Safebreaking_turned_arrow_moves_the_dot_along_its_link_to_the_win_dot()
    {
        // The buttons and the moving arrow, read after setup.
        Button rotate = null, move = null;
        Transform dot = null;
        PlayMg("mg_safebreaking", _ =>
        {
            var stage = UiStaged<MG.Safebreaking.MmgSafebreakingStage>("mg_safebreaking");
            // Dot 0 sits at local x 0 and dot 1 at local x 300.
            var dots = Enumerable.Range(0, 2).Select(i => At(Piece<MG.Safebreaking.MmgSafebreakingDot>(stage, "dot" + i), 300 * i, 0)).ToArray();
            // Dot 0 has one link: Right, to dot 1. Dot 1 has no links.
            With(dots[0], ("_directions", new[] { MG.Safebreaking.Direction.Right }), ("_dots", new[] { dots[1] }));
            With(dots[1], ("_directions", new MG.Safebreaking.Direction[0]), ("_dots", new MG.Safebreaking.MmgSafebreakingDot[0]));
            rotate = At(Btn(stage, "rotate"), -150, -250);
            move = At(Btn(stage, "move"), 150, -250);
            rotate.onClick.AddListener(() => stage.RotateDot(1));
            move.onClick.AddListener(stage.MoveDot);
            // The arrow starts facing Down on dot 0. The win is dot 1 with the arrow facing Right.
            With(stage, ("_movingObj", dot = Piece<Image>(stage, "arrow").transform), ("_dots", dots), ("_startArrowDirection", MG.Safebreaking.Direction.Down),
                ("_winDotIndex", 1), ("_winArrowDirection", MG.Safebreaking.Direction.Right), ("_buttons", new[] { rotate, move }));
        });
        // Dot 0 has no Down link, so moving does nothing.
        ClickAll(move);
        // The arrow is still on dot 0, at the origin.
        Assert.Equal(Vector3.zero, dot.localPosition);
        // After one turn, moving follows dot 0's Right link to dot 1, which is the win dot with
        // the win direction.
        ClickAll(rotate, move);
        Won("mg_safebreaking");
    }

    // ---- Sandstorm ghosts ----
    /// <summary>Two hexagons turning 180 degrees a click: the first shows type 0 then 1, the second type 1 always; centre sticks of types 0 and 1.</summary>
    Button[] Sandstorm()
    {
        // Filled by the callback and returned to both Sandstorm ghosts tests.
        Button[] hexes = null;
        PlayMg("mg_sandstormghosts", _ =>
        {
            var stage = UiStaged<MG.Sandstormghosts.MgSandstormghostsStage>("mg_sandstormghosts");
            var centre = Piece<Transform>(stage, "centre");
            // The first hexagon's types are (0, 1) and the second's (1, 1). The hexagons sit at x
            // = -200 and x = 200.
            hexes = new[] { new[] { 0, 1 }, new[] { 1, 1 } }.Select((types, i) =>
            {
                var hex = At(Piece<MG.Sandstormghosts.MgSandstormghostsHexagon>(stage, "hex" + i, typeof(Image), typeof(Button)), 400 * i - 200, 0);
                With(hex, ("_stick", Piece<Image>(hex, "stick").transform), ("_typesRotation", types));
                // Each button sends its own hexagon to the stage's click handler.
                hex.GetComponent<Button>().onClick.AddListener(() => stage.OnHexClick(hex));
                return hex.GetComponent<Button>();
            }).ToArray();
            // With an angle step of 180, the two-entry type lists cover a full turn. Two centre
            // sticks match the two types. The fail and wrong-move step lists are empty.
            With(stage, ("_angleStep", 180), ("_hexagons", hexes.Select(h => h.GetComponent<MG.Sandstormghosts.MgSandstormghostsHexagon>()).ToArray()), ("_types", new[] { 0, 1 }),
                ("_sticks", new[] { Piece<Image>(centre, "stick0"), Piece<Image>(centre, "stick1") }), ("_centerSticksParent", centre),
                ("_onFailSteps", new List<ActionStep>()), ("_onWrongMoveSteps", new List<ActionStep>()));
        });
        return hexes;
    }

    [Fact]
    public void Sandstormghosts_each_hexagon_sends_its_stick_to_an_empty_centre_slot_and_wins()
    {
        var hexes = Sandstorm();
        // The order that fills both centre slots: the first hexagon, then the second.
        ClickAll(hexes[0], hexes[1]);
        Won("mg_sandstormghosts");
    }

    [Fact]
    public void Sandstormghosts_using_every_hexagon_with_a_slot_left_empty_fails_and_restarts()
    {
        var hexes = Sandstorm();
        // The reversed order uses both hexagons and leaves a slot empty, so the game fails.
        ClickAll(hexes[1], hexes[0]);
        Frames(60);
        var state = Newtonsoft.Json.JsonConvert.DeserializeObject<MG.Sandstormghosts.MgSandstormghostsStage.State>(SavedState("mg_sandstormghosts").GetSerializedCurrentStageState());
        // After the reset, neither hexagon counts as used.
        Assert.Equal(new[] { false, false }, state.HexagonsState);
        // The winning order still works after the restart.
        ClickAll(hexes[0], hexes[1]);
        Won("mg_sandstormghosts");
    }

    // ---- Break witch's protection ----
    [Fact]
    public void Breakwitchsprotection_moving_exactly_the_listed_hexagon_to_the_centre_wins()
    {
        // Only the first hexagon's button is kept; the test clicks nothing else.
        Button hex = null;
        PlayMg("mg_breakwitchsprotection", _ =>
        {
            var stage = UiStaged<MG.Sandstormghosts.MgBreakWitchsProtectionStage>("mg_breakwitchsprotection");
            stage.gameObject.AddComponent<CanvasGroup>();
            // The hexagons start at (200, 0) and (400, 0), and each has the origin as its centre
            // position.
            var hexes = Enumerable.Range(0, 2).Select(i => With(Piece<MG.Sandstormghosts.MgBreakWitchsProtectionHexagon>(stage, "hex" + i, typeof(Image), typeof(Button)),
                ("_startPos", new Vector2(200 * i + 200, 0)), ("_centerPos", Vector2.zero))).ToArray();
            hex = hexes[0].GetComponent<Button>();
            // The win list holds only index 0, so moving the first hexagon alone matches it.
            With(stage, ("_hexagons", hexes), ("_winHexagons", new[] { 0 }));
        });
        ClickAll(hex);
        Won("mg_breakwitchsprotection");
        // The clicked hexagon ends on its centre position.
        Assert.Equal(Vector3.zero, hex.transform.localPosition);
    }

    // ---- Scanning barrier ----
    [Fact]
    public void Scanningbarrier_launched_drone_scans_its_row_through_the_source_cell()
    {
        // The launch button and the source object, read after setup.
        MG.Scanningbarrier.MgScanningbarrierButton button = null;
        GameObject source = null;
        PlayMg("mg_scanningbarrier", _ =>
        {
            var stage = UiStaged<MG.Scanningbarrier.MgScanningbarrierStage>("mg_scanningbarrier");
            button = With(At(Piece<MG.Scanningbarrier.MgScanningbarrierButton>(stage, "launch", typeof(Image)), -400, 0), ("_complited", Piece<CanvasGroup>(stage, "done")), ("_uncomplited", Piece<CanvasGroup>(stage, "todo")));
            var enemy = Piece<Transform>(stage, "enemy");
            // The enemy drone is at (0, 300), far from the row the drone scans.
            enemy.position = new Vector3(0, 300, 0);
            // Source is a non-public nested type, so it is built by reflection in a typed
            // one-element array.
            var sourceType = typeof(MG.Scanningbarrier.MgScanningbarrierStage).GetNestedType("Source", System.Reflection.BindingFlags.NonPublic);
            var sources = Array.CreateInstance(sourceType, 1);
            var s = Activator.CreateInstance(sourceType);
            sourceType.GetField("SourceGO").SetValue(s, source = Scenes.Obj("source", stage.transform));
            // The source cell is at position (1, 0), inside the 2-column grid.
            sourceType.GetField("Position").SetValue(s, new[] { 1, 0 });
            sources.SetValue(s, 0);
            // The cells are 100 apart from the pivot. The drone enters at x = -100 and leaves at
            // 300, which passes both columns at speed 500. The enemy is beyond the dangerous
            // distance of 50.
            With(stage, ("_buttons", new[] { button }), ("_ourDrones", new[] { Piece<Transform>(stage, "drone") }), ("_ourDroneSpeed", 500), ("_enemyDrones", new[] { enemy }),
                ("_sources", sources), ("_pivot", Piece<Transform>(stage, "pivot")), ("_xOffset", 100f), ("_yOffset", 100f), ("_dangerousDistance", 50f), ("_droneAppearanceX", -100f),
                ("_droneDisppearanceX", 300f), ("_columnsCount", 2), ("_greenTile", Scenes.Obj("green", stage.transform)), ("_redTile", Scenes.Obj("red", stage.transform)),
                ("_tilesRoot", Piece<Transform>(stage, "tiles")), ("_canvasGroup", stage.gameObject.AddComponent<CanvasGroup>()));
        });
        // The source starts hidden.
        Assert.False(source.activeSelf);
        Click(button);
        Frames(120);
        Won("mg_scanningbarrier");
        // The scan has revealed the source.
        Assert.True(source.activeSelf);
    }

    // ---- Secret information ----
    /// <summary>Two slots 300 apart, each targeting the other's tile upright; the rotate button turns the picked tile by delta.</summary>
    (MG.SecretInformation.MgSecretInformationSlot[] slots, Button rotate) SecretInformation(float delta)
    {
        // The slots and the rotate button, filled in the callback and returned as a pair.
        MG.SecretInformation.MgSecretInformationSlot[] slots = null;
        Button rotate = null;
        PlayMg("mg_secretinformation", _ =>
        {
            var stage = UiStaged<MG.SecretInformation.MgSecretInformationStage>("mg_secretinformation");
            // The background behind the slots (each with its frame, taking its clicks), the slots 300 apart, the rotate button below.
            var background = Btn(stage, "background");
            ((RectTransform)background.transform).sizeDelta = new Vector2(1366, 768);
            var pieces = Piece<Transform>(stage, "pieces");
            MG.SecretInformation.MgSecretInformationItem[] items;
            (items, slots) = SwapPieces(stage, pieces);
            // The second slot is moved 300 away from the first.
            At(slots[1], 300, 0);
            foreach (var slot in slots) slot.gameObject.AddComponent<Image>();
            With(stage, ("_backgroundBtn", background), ("_canvasGroup", stage.gameObject.AddComponent<CanvasGroup>()), ("_items", items), ("_slots", slots),
                ("_rotateBtn", rotate = At(Btn(stage, "rotate"), 150, -250)), ("_deltaRotation", delta), ("_dragRoot", Piece<Transform>(stage, "drag")), ("_piecesRoot", pieces));
        });
        return (slots, rotate);
    }

    [Fact]
    public void Secretinformation_picked_tile_swapped_into_the_other_slot_and_the_other_put_down_wins()
    {
        // A step of 90 degrees is never used here, because this test does not rotate.
        var (slots, _) = SecretInformation(90f);
        // Pick up slot 0's tile, swap it into slot 1, then put the other tile down in slot 0.
        ClickAll(slots[0], slots[1], slots[0]);
        Won("mg_secretinformation");
    }

    [Fact]
    public void Secretinformation_picked_tile_turned_a_full_round_is_still_taken_upright()
    {
        // Turning by -45 eight times gives -360, a full round, so the tile ends upright again.
        var (slots, rotate) = SecretInformation(-45f);
        ClickAll(slots[0]);
        // Eight clicks of -45 degrees each.
        for (int i = 0; i < 8; i++) ClickAll(rotate);
        // The swap and the put-down are the same as in the win test.
        ClickAll(slots[1], slots[0]);
        Won("mg_secretinformation");
    }

    // ---- Secret order ----
    [Fact]
    public void Secretorder_two_items_on_related_places_swap_into_order()
    {
        // The two items, read after setup.
        MG.Secretorder.MgSecretorderItem[] items = null;
        PlayMg("mg_secretorder", _ =>
        {
            var stage = UiStaged<MG.Secretorder.MgSecretorderStage>("mg_secretorder");
            stage.gameObject.AddComponent<CanvasGroup>();
            items = Enumerable.Range(0, 2).Select(i =>
            {
                // The items are placed at local x 0 and x 300.
                var item = At(Piece<MG.Secretorder.MgSecretorderItem>(stage, "item" + i, typeof(Image)), 300 * i, 0);
                return With(item, ("_additionalImage", Piece<Image>(item, "glow")));
            }).ToArray();
            // One relation links places 0 and 1 through two waypoints. The default state is (1,
            // 0), which puts the items in swapped order.
            With(stage, ("_relations", new[] { new MG.Secretorder.MgSecretorderStage.Relation { WayPoint1 = Piece<Transform>(stage, "wp1"), WayPoint2 = Piece<Transform>(stage, "wp2"), First = 0, Second = 1 } }),
                ("_items", items), ("_defaultState", new[] { 1, 0 }));
        });
        // Item 0 starts at x = 300.
        Assert.Equal(new Vector3(300, 0, 0), items[0].transform.localPosition);
        // Clicking both related items swaps them into order.
        ClickAll(items[0], items[1]);
        Won("mg_secretorder");
        // On its place: the game sends it along a world path through its places' local positions.
        Assert.True(items[0].transform.localPosition.magnitude < 0.01f);
    }

    // ---- Secret signs ----
    [Fact]
    public void Secretsigns_hovering_a_cell_lights_its_related_cells_and_clicking_toggles_them_all()
    {
        // The cells, read after setup for the hover, the click and the checks.
        List<MG.Secretsigns.MmgSecretsignsStage.Cell> cells = null;
        PlayMg("mg_secretsigns", _ =>
        {
            var stage = UiStaged<MG.Secretsigns.MmgSecretsignsStage>("mg_secretsigns");
            cells = Enumerable.Range(0, 2).Select(i =>
            {
                var b = At(Btn(stage, "cell" + i), 300 * i - 150, 0);
                // New enter and exit events are set on the hover component here.
                var hover = b.gameObject.AddComponent<MmgSecretsignsPointerEnterExit>();
                hover.onPointerEnter = new UnityEngine.Events.UnityEvent();
                hover.onPointerExit = new UnityEngine.Events.UnityEvent();
                // Cell 0 relates to cell 1, and cell 1 relates to none.
                return new MG.Secretsigns.MmgSecretsignsStage.Cell { Button = b, ActiveObject = Piece<Image>(b, "on").gameObject, InactiveObject = Piece<Image>(b, "off").gameObject,
                    Light = Scenes.Obj("light", b.transform), relationIDs = i == 0 ? new[] { 1 } : new int[0] };
            }).ToList();
            // Both cells start off, and the win has both on.
            With(stage, ("startState", new[] { false, false }), ("winState", new[] { true, true }), ("Cells", cells));
        });
        // Hovering cell 0 lights cell 1, its related cell.
        Hover(cells[0].Button);
        Assert.True(cells[1].Light.activeSelf);
        // One click turns on cell 0 and its related cell 1, which reaches the (true, true) win
        // state.
        ClickAll(cells[0].Button);
        Won("mg_secretsigns");
        // Cell 1's "on" image ends fully opaque.
        Assert.Equal(1f, cells[1].ActiveObject.GetComponent<Image>().color.a);
    }
}
