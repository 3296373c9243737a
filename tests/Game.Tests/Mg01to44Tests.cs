using System;
using System.Collections.Generic;
using System.Linq;
using MG.Base;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Mini-games of JOBS.md rows 1..44 (Album .. Final riddle), each played to its win in its own scene.</summary>
public class Mg01to44Tests : MgTest
{
    // ---- shared builders ----
    /// <summary>A staged mini-game mgName with one stage S.</summary>
    static S One<S>(string mgName) where S : AMgStageControllerBase => Stage<S>(BuildMg<MgStagedManager>(mgName));

    static S With<S>(S c, params (string field, object value)[] fields)
    {
        foreach (var (f, v) in fields) Scenes.Set(c, f, v);
        return c;
    }

    static T[] Many<T>(Component parent, string prefix, int count, params Type[] extra) where T : Component =>
        Enumerable.Range(0, count).Select(i => Piece<T>(parent, prefix + i, extra)).ToArray();

    static bool Won(string mgName) => PlayerInfo.Instance.IsEventDone(mgName, "win_" + mgName);

    static string StageJson(string mgName, int stage = 0) => SavedState(mgName).GetSerializedStageState(stage);

    static void Wait(float seconds) => Frames((int)(seconds * 60) + 2);

    /// <summary>A button under parent whose click calls action, as a scene's persistent onClick listener does.</summary>
    static Button Btn(Component parent, string name, UnityEngine.Events.UnityAction action)
    {
        var b = Piece<Button>(parent, name, typeof(Image));
        b.onClick.AddListener(action);
        return b;
    }

    // ---- row 13: Breaking lock 3 ----
    [Fact]
    public void Row13_Breakinglock3_lockparts_touched_in_order()
    {
        const string name = "mg_breakinglock3";
        Button left = null, touch = null;
        PlayMg(name, _ =>
        {
            var stage = One<MG.Breakinglock3.MmgBreakinglock3Stage>(name);
            left = Btn(stage, "Left", () => stage.MovePicklock(-1));
            touch = Btn(stage, "Touch", stage.TryLockpart);
            With(stage, ("_picklock", Piece<Transform>(stage, "Picklock")), ("_picklockPositions", new[] { Vector2.zero, Vector2.right }),
                ("_lockparts", new[] { 1, 0 }.Select(order => new MG.Breakinglock3.MmgBreakinglock3Stage.Lockpart { ClickOrderIndex = order, OnPicklockTouchSteps = new(), ResetSteps = new() }).ToArray()));
        });
        Click(touch);      // the picklock starts at the last part, which comes first
        Frames(5);
        Click(left);
        Wait(0.5f);
        Click(touch);
        AssertWon(name);
        NoErrors();
    }

    // ---- row 43: Figures and shadows ----
    [Fact]
    public void Row43_Figures_swapped_into_win_order()
    {
        const string name = "mg_figures";
        Button[] figures = null;
        PlayMg(name, _ =>
        {
            var stage = One<MG.Figures.MmgFiguresStage>(name);
            figures = Enumerable.Range(0, 2).Select(i =>
            {
                var f = Piece<Button>(stage, "Figure" + i, typeof(Image), typeof(PointerEnterHandler));
                Piece<Image>(f, "Focus").gameObject.SetActive(false);
                f.transform.localPosition = new Vector3(i * 100, 0);
                f.onClick.AddListener(() => stage.OnFigureClick(f.transform));
                return f;
            }).ToArray();
            With(stage, ("_figures", figures.Select(f => f.transform).ToArray()), ("_shadows", Many<Transform>(stage, "Shadow", 2)),
                ("_winFiguresOrder", figures.Reverse().Select(f => f.transform).ToArray()));
        });
        Click(figures[0]);
        Click(figures[1]);
        Wait(0.6f);
        AssertWon(name);
        NoErrors();
    }

    /// <summary>An array of the (private) serializable class nested in owner, one element per field set.</summary>
    static Array Nested(Type owner, string type, params (string field, object value)[][] elements)
    {
        var t = owner.GetNestedType(type, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);
        var array = Array.CreateInstance(t, elements.Length);
        for (int i = 0; i < elements.Length; i++) array.SetValue(With(Activator.CreateInstance(t, true), elements[i]), i);
        return array;
    }

    // ---- row 12: Book shelf ----
    [Fact]
    public void Row12_Bookshelf_books_swapped_into_order()
    {
        const string name = "mg_bookshelf";
        MG.BookShelf.SwapObject[] books = null;
        PlayMg(name, _ =>
        {
            var stage = One<MG.BookShelf.BookShelfController>(name);
            books = Many<MG.BookShelf.SwapObject>(stage, "Book", 2);
            for (int i = 0; i < 2; i++)
            {
                books[i].transform.localPosition = new Vector3(i * 50, 0);
                With(books[i], ("_rightPosition", i), ("_currentPosition", i), ("_fade", Piece<CanvasGroup>(books[i], "Fade")), ("_add", Scenes.Obj("Add", books[i].transform, false)));
            }
            With(stage, ("_objects", books.ToList()), ("_startObjectsIndexes", new[] { 1, 0 }), ("_objectsParent", stage.transform), ("_canvasGroup", Piece<CanvasGroup>(stage, "Group")));
        });
        Click(books[0]);
        Wait(0.4f);
        Click(books[1]);
        Wait(1);
        AssertWon(name);
        NoErrors();
    }

    // ---- row 17: CCTV cameras ----
    [Fact]
    public void Row17_Cctvcameras_cell_cycled_to_win_value()
    {
        const string name = "mg_cctvcameras";
        PointerEventsHandler up = null;
        PlayMg(name, _ =>
        {
            var stage = One<MG.Cctvcameras.MmgCctvcamerasStage>(name);
            up = Piece<PointerEventsHandler>(stage, "Up");
            With(stage, ("startState", new[] { 0 }), ("winState", new[] { 1 }), ("_canvasGroup", Piece<CanvasGroup>(stage, "Group")),
                ("cellVariablesInfos", Nested(typeof(MG.Cctvcameras.MmgCctvcamerasStage), "CellVariables",
                    new[] { ("IncrementClickZone", (object)up), ("Variables", Many<CanvasGroup>(stage, "Value", 2)) })));
        });
        Click(up);
        Wait(0.3f);
        AssertWon(name);
        NoErrors();
    }

    // ---- row 20: Cleansing snakes ----
    [Fact]
    public void Row20_Cleansingsnakes_first_object_unblocks_the_next()
    {
        const string name = "mg_cleansingsnakes";
        MG.Cleansingsnakesandyourself.ClickObjectCleansingsnakesandyourself[] objects = null;
        PlayMg(name, _ =>
        {
            var stage = One<MG.Cleansingsnakesandyourself.MmgCleansingsnakesandyourselfStage>(name);
            objects = Many<MG.Cleansingsnakesandyourself.ClickObjectCleansingsnakesandyourself>(stage, "Object", 2);
            With(objects[0], ("_blockClickObjects", new List<MG.Cleansingsnakesandyourself.ClickObjectCleansingsnakesandyourself> { objects[1] }));
            With(stage, ("_clickObjectCleansingsnakesandyourselfs", objects.ToList()));
        });
        Assert.False(objects[1].gameObject.activeSelf, "blocked until the first is done");
        Down(objects[0].gameObject);
        Frames(3);
        Assert.True(objects[1].gameObject.activeSelf);
        Down(objects[1].gameObject);
        AssertWon(name);
        NoErrors();
    }

    // ---- row 39: Fight (trace symbol) ----
    [Fact]
    public void Row39_Fight_symbol_traced_from_either_end_after_a_wrong_point()
    {
        const string name = "mg_fight";
        Button[] points = null;
        PlayMg(name, _ =>
        {
            var stage = One<MG.Fight.MmgFightStage>(name);
            var controllers = Many<MG.Fight.PointController>(stage, "Point", 3, typeof(Image));
            foreach (var c in controllers) With(c, ("_passedImage", Piece<Image>(c, "Passed").gameObject));
            points = controllers.Select(c => c.GetComponent<Button>()).ToArray();
            var strokes = Many<Image>(stage, "Stroke", 2).Select(i => i.gameObject).ToArray();
            foreach (var st in strokes) st.SetActive(false);
            With(stage, ("_canvasGroup", Piece<CanvasGroup>(stage, "Group")), ("_allPoints", controllers), ("_pointsInOrderToClick", controllers.ToArray()),
                ("_strokesInOrderToAppear", strokes));
        });
        Click(points[1]);  // wrong: the symbol starts at an end; the stage restarts
        Wait(1.5f);
        Assert.Contains("\"NextPointId\":0", SavedState(name).GetSerializedStageState(0));
        foreach (var p in points.Reverse()) { Click(p); Frames(15); }
        AssertWon(name);
        NoErrors();
    }

    // ---- row 15: Bridge crossing ----
    [Fact]
    public void Row15_Bridgecrossing_stones_swapped_into_place()
    {
        const string name = "mg_bridgecrossing";
        Button stone = null;
        PlayMg(name, _ =>
        {
            var stage = One<MG.Bridgecrossing.MgBridgecrossingStage>(name);
            var stones = Many<MG.Bridgecrossing.MgBridgecrossingStone>(stage, "Stone", 2);
            for (int i = 0; i < 2; i++)
            {
                stones[i].transform.localPosition = new Vector3(0, i * 100);
                With(stones[i], ("_correctPositionAdd", Piece<Image>(stones[i], "Add")));
            }
            var first = stones[0];
            stone = first.gameObject.AddComponent<Button>();
            stone.onClick.AddListener(() => stage.OnStoneClick(first));
            With(stage, ("_stones", stones), ("_swapIndexes", Enumerable.Range(0, 2).Select(_ => new MG.Bridgecrossing.MgBridgecrossingStage.StonesSwapIndexes { SwapIndexes = new[] { 0, 1 } }).ToArray()));
        });
        Click(stone);   // two stones start swapped; a click swaps them back
        Wait(1.5f);
        AssertWon(name);
        NoErrors();
    }

    // ---- row 16: CCTV recording tiles ----
    [Fact]
    public void Row16_CCTVRecording_tiles_swapped_into_place()
    {
        const string name = "mg_cctvrecording";
        MG.CCTVRecording.MgCCTVRecordingItem[] tiles = null;
        PlayMg(name, _ =>
        {
            var stage = One<MG.CCTVRecording.MgCCTVRecordingStage>(name);
            tiles = Many<MG.CCTVRecording.MgCCTVRecordingItem>(stage, "Tile", 2);
            for (int i = 0; i < 2; i++)
            {
                tiles[i].transform.localPosition = new Vector3(i * 100, 0);
                With(tiles[i], ("_image", tiles[i].gameObject.AddComponent<Image>()), ("_pointerEnterHandler", tiles[i].gameObject.AddComponent<PointerEnterHandler>()),
                    ("_selectionAdd", Piece<Image>(tiles[i], "Selection")));
            }
            With(stage, ("_canvasGroup", Piece<CanvasGroup>(stage, "Group")), ("_tiles", tiles), ("_tilesDefaultIndexes", new[] { 1, 0 }),
                ("_gridRoot", stage.transform), ("_swapRoot", Piece<Transform>(stage, "Swap")));
        });
        Click(tiles[0]);
        Click(tiles[1]);
        Wait(1);
        AssertWon(name);
        NoErrors();
    }

    // ---- row 25: Crest puzzle ----
    [Fact]
    public void Row25_Crest_pieces_of_a_type_swapped_into_place()
    {
        const string name = "mg_crest";
        MG.Crest.MgCrestPuzzle[] pieces = null;
        PlayMg(name, _ =>
        {
            var stage = One<MG.Crest.MgCrestStage>(name);
            pieces = Many<MG.Crest.MgCrestPuzzle>(stage, "Piece", 2);
            for (int i = 0; i < 2; i++)
            {
                pieces[i].transform.localPosition = new Vector3(i * 100, 0);
                Piece<Image>(pieces[i], "Focus").gameObject.SetActive(false);
            }
            With(stage, ("_puzzleTypes", new[] { new MG.Crest.MgCrestStage.PuzzleType { WinOrder = pieces, DefaultOrder = pieces.Reverse().ToArray() } }));
        });
        Down(pieces[0].gameObject);
        Down(pieces[1].gameObject);
        Wait(0.6f);
        AssertWon(name);
        NoErrors();
    }

    // ---- row 22: Clues location ----
    [Fact]
    public void Row22_Clueslocation_win_tile_swapped_inside()
    {
        const string name = "mg_clueslocation";
        Button inner = null;
        PlayMg(name, _ =>
        {
            var stage = One<MG.Clueslocation.MgClueslocationStage>(name);
            var tiles = Many<MG.Clueslocation.MgClueslocationTile>(stage, "Tile", 2, typeof(Image));
            With(tiles[0], ("_isWinTile", true), ("_winAdd", Scenes.Obj("WinAdd", tiles[0].transform, false)));
            var outside = tiles[1];
            inner = outside.gameObject.AddComponent<Button>();  // the non-win tile starts in the inner slot
            inner.onClick.AddListener(() => stage.OnTileClick(outside));
            With(stage, ("_tiles", tiles), ("_externalSlots", Many<Transform>(stage, "Outer", 1)),
                ("_internalSlots", new[] { new MG.Clueslocation.MgClueslocationStage.InternalSlot { InternalSlotTransform = Piece<Transform>(stage, "Inner"), ExternalSlotsIndexes = new[] { 0 } } }));
        });
        Click(inner);
        Wait(0.6f);
        AssertWon(name);
        NoErrors();
    }

    // ---- row 24: Corners chips ----
    [Fact]
    public void Row24_Corners_chip_moved_into_its_corner()
    {
        const string name = "mg_corners";
        PointerEventsHandler chip = null, left = null;
        PlayMg(name, _ =>
        {
            var stage = One<MG.Corners.MmgCornersStage>(name);
            var board = Piece<MG.Corners.MmgCornersScheme>(stage, "Board");
            board.Scheme = new int[5, 5];
            foreach (var (col, row) in new[] { (0, 0), (0, 1), (1, 0), (2, 1) }) board.Scheme[col, row] = 1;
            (board.UpperLeftCorner, board.UpperRightCorner, board.BottomLeftCorner) = (Piece<Transform>(board, "UL"), Piece<Transform>(board, "UR"), Piece<Transform>(board, "BL"));
            board.UpperRightCorner.localPosition = new Vector3(500, 0);
            board.BottomLeftCorner.localPosition = new Vector3(0, -500);
            var chips = Many<MG.Corners.MmgCornersChip>(stage, "Chip", 4);
            foreach (var c in chips)
            {
                var handler = Piece<PointerEventsHandler>(c, "Chip", typeof(PointerEnterHandler));
                var focus = Piece<Image>(handler, "Focus").gameObject;
                handler.GetComponent<PointerEnterHandler>().FocusObject = focus;
                focus.SetActive(false);
                var arrows = Many<PointerEventsHandler>(c, "Arrow", 4);
                With(c, ("_chipType", 1), ("_chip", handler), ("_arrows", arrows));
                (chip, left) = (handler, arrows[3]);   // the last chip sits at column 2, row 1
            }
            With(stage, ("_chips", chips), ("_board", board));
        });
        Click(chip);
        Assert.True(left.gameObject.activeSelf, "the free cell to the left is offered");
        Click(left);
        Wait(0.4f);
        AssertWon(name);
        NoErrors();
    }

    // ---- row 26: Criminal symbols ----
    [Fact]
    public void Row26_Criminalsymbols_figurine_slid_to_its_place()
    {
        const string name = "mg_criminalsymbols";
        MG.Criminalsymbols.FigurineController figurine = null;
        MG.Criminalsymbols.DirectionButton right = null;
        PlayMg(name, _ =>
        {
            var stage = One<MG.Criminalsymbols.CriminalsymbolsController>(name);
            var row = new Utilities.ListWrapper<GameObject>();
            for (int x = 0; x < 3; x++) row.Add(Scenes.Obj("Cell" + x, stage.transform));
            figurine = Piece<MG.Criminalsymbols.FigurineController>(stage, "Figurine", typeof(SpriteRenderer), typeof(BoxCollider2D));
            var buttons = Many<MG.Criminalsymbols.DirectionButton>(stage, "Move", 4, typeof(SpriteRenderer), typeof(BoxCollider2D));
            right = buttons[3];
            With(figurine, ("_importantForWin", true), ("_winX", 2), ("_moveUp", buttons[0]), ("_moveDown", buttons[1]), ("_moveLeft", buttons[2]), ("_moveRight", right));
            With(stage, ("_figurines", new[] { figurine }), ("_map", new List<Utilities.ListWrapper<GameObject>> { row }));
        });
        Click(figurine);
        Assert.True(right.GetComponent<Collider2D>().enabled, "only the free direction is offered");
        Click(right);
        AssertWon(name);
        NoErrors();
    }

    // ---- row 28: Debunker's past ----
    [Fact]
    public void Row28_Debunkerspast_row_shifted_restores_picture()
    {
        const string name = "mg_debunkerspast";
        Button shift = null;
        // The game starts shuffled at random; the player's save holds a picture one row shift from whole.
        PlayMg(name, _ =>
        {
            var stage = One<MG.Debunkerspast.MmgDebunkerspastStage>(name);
            var grid = Piece<CanvasGroup>(stage, "Tiles");
            var tiles = Many<Transform>(grid, "Tile", 4);
            for (int i = 0; i < 4; i++) tiles[i].localPosition = new Vector3(i % 2 * 100, -(i / 2) * 100);
            var arrow = Piece<MG.Debunkerspast.MmgDebunkerspastArrow>(stage, "RowArrow");
            With(arrow, ("_direction", 1));
            shift = arrow.gameObject.AddComponent<Button>();
            shift.onClick.AddListener(() => stage.OnArrowClick(arrow));
            With(stage, ("_numberOfRows", 2), ("_numberOfColumns", 2), ("_tiles", tiles), ("_onArrowClickSounds", new[] { AudioClip.Create("click", 1, 1, 44100, false) }));
        }, new MG.Debunkerspast.MmgDebunkerspastStage.State { TileIndexes = new[] { 1, 0, 2, 3 } });
        Click(shift);
        Wait(0.5f);
        AssertWon(name);
        NoErrors();
    }

    // ---- row 37: Escape (sliding figurine) ----
    [Fact]
    public void Row37_Escape_out_of_moves_restarts_then_slide_to_exit()
    {
        const string name = "mg_escape";
        MG.Criminalsymbols.DirectionButton[] moves = null;
        PlayMg(name, _ =>
        {
            var stage = One<MG.Escape.EscapeController>(name);
            Utilities.ListWrapper<MG.Escape.EventCell> Row(int y, int count)
            {
                var row = new Utilities.ListWrapper<MG.Escape.EventCell>();
                for (int x = 0; x < 3; x++) row.Add(x < count ? Piece<MG.Escape.EventCell>(stage, $"Cell{x}{y}") : null);
                return row;
            }
            var player = Piece<MG.Escape.FigurineController>(stage, "Player", typeof(BoxCollider2D));
            moves = Many<MG.Criminalsymbols.DirectionButton>(stage, "Move", 4, typeof(SpriteRenderer), typeof(BoxCollider2D));
            With(player, ("_winX", 2), ("_moveUp", moves[0]), ("_moveDown", moves[1]), ("_moveLeft", moves[2]), ("_moveRight", moves[3]),
                ("_sprites", new List<SpriteRenderer> { Piece<SpriteRenderer>(player, "Sprite") }));
            var counter = Piece<MG.Escape.Counter>(stage, "Counter");
            With(counter, ("_start", 2), ("_text", Piece<TextMeshPro>(counter, "Text")));
            With(stage, ("_player", player), ("_counter", counter), ("_mapp", new List<Utilities.ListWrapper<MG.Escape.EventCell>> { Row(0, 3), Row(1, 1) }));
        });
        Click(moves[1]);   // down and back up: the two moves are spent away from the exit
        Wait(1.1f);
        Click(moves[0]);
        Wait(2);
        Assert.Contains("\"FigurineInfo\":[0,0,0,2]", SavedState(name).GetSerializedStageState(0));
        Click(moves[3]);
        AssertWon(name);
        NoErrors();
    }

    // ---- row 29: Deduction arrows ----
    [Fact]
    public void Row29_Deduction_arrow_drawn_between_circles()
    {
        const string name = "mg_deduction";
        MG.Deduction.MgDeductionCircle[] circles = null;
        PlayMg(name, _ =>
        {
            var stage = One<MG.Deduction.MgDeductionStage>(name);
            circles = Many<MG.Deduction.MgDeductionCircle>(stage, "Circle", 2);
            circles[1].transform.localPosition = new Vector3(200, 0);
            var arrow = Piece<MG.Deduction.MgDeductionArrow>(stage, "Arrow");
            arrow.gameObject.SetActive(false);
            With(stage, ("_circles", circles), ("_arrows", new[] { arrow }));
        });
        Down(circles[0].gameObject);   // the arrow follows the pointer to the next circle
        Frames(2);
        UnityEngine.EventSystems.ExecuteEvents.Execute(circles[1].gameObject, Pointer(circles[1].gameObject), UnityEngine.EventSystems.ExecuteEvents.pointerEnterHandler);
        Down(circles[1].gameObject);
        AssertWon(name);
        NoErrors();
    }

    // ---- row 27: Dark creatures ----
    [Fact]
    public void Row27_Darkcreatures_weapon_held_on_the_monsters_path()
    {
        const string name = "mg_darkcreatures";
        Transform end = null, weapon = null;
        StandIn.Engine.PointerPosition = new Vector2(300, 0);
        PlayMg(name, _ =>
        {
            var stage = One<MG.Darkcreatures.MgDarkcreaturesStage>(name);
            var monsters = Piece<MG.Darkcreatures.MgDarkcreaturesMonstersController>(stage, "Monsters");
            var prefabs = Scenes.Obj("Prefabs", stage.transform, false);
            var monster = Piece<MG.Darkcreatures.MgDarkcreaturesMonster>(prefabs.transform, "Monster", typeof(CanvasGroup));
            monster.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(100, 100);
            var dragable = Piece<MG.Darkcreatures.MgDarkcreaturesDragable>(stage, "Weapon", typeof(CanvasGroup));
            dragable.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(100, 100);
            (end, weapon) = (Piece<Transform>(stage, "End"), dragable.transform);
            end.position = 2 * CameraController.Instance.Camera.ScreenToWorldPoint(StandIn.Engine.PointerPosition);
            With(monsters, ("_monsterPrefabs", new[] { monster }), ("_endPositions", new[] { end }), ("_spawnDelay", 10f), ("_speedOfMonsters", 1200f),
                ("_minDistanceToDestroyable", 1f), ("_maxDistanceToDestroyable", 100000f));
            With(stage, ("_destroyCountToWin", 1f), ("_scale", Piece<Image>(stage, "Scale")), ("_damageImages", Piece<CanvasGroup>(stage, "Damage")),
                ("_monsterController", monsters), ("_dragable", dragable));
        });
        Assert.Equal(end.position / 2, weapon.position);   // the weapon follows the pointer, half way along the monsters' path
        AssertWon(name);
        NoErrors();
    }

    /// <summary>A lazy drag as the player makes it: press on the piece, move the pointer over the zone, press again to drop.</summary>
    static void DropOn(GameObject piece, Component zone)
    {
        Down(piece);
        StandIn.Engine.PointerPosition = CameraController.Instance.Camera.WorldToScreenPoint(zone.transform.position);
        Frames(3);
        StandIn.Engine.PointerPressed = true;
        Frames(1);
        StandIn.Engine.PointerPressed = false;
        Frames(1);
    }

    /// <summary>A trigger zone T at position, and a piece P with a collider and a body that meets such zones.</summary>
    static T Zone<T>(Component parent, string name, Vector3 position) where T : Component
    {
        var zone = Piece<T>(parent, name);
        zone.transform.position = position;
        var box = zone as BoxCollider2D ?? zone.gameObject.AddComponent<BoxCollider2D>();
        (box.isTrigger, box.size) = (true, new Vector2(50, 50));
        return zone;
    }

    static P Dragged<P>(Component parent, string name) where P : Component
    {
        var piece = Piece<P>(parent, name);
        piece.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(50, 50);
        piece.gameObject.AddComponent<Rigidbody2D>();
        return piece;
    }

    // ---- row 31: Demonic ball ----
    [Fact]
    public void Row31_Demonicball_ball_dragged_into_its_slot()
    {
        const string name = "mg_demonicball";
        MG.Demonicball.DragObjectDemonicball ball = null;
        MG.Demonicball.DropZoneDemonicball zone = null;
        PlayMg(name, _ =>
        {
            var stage = One<MG.Demonicball.MgDemonicballStage>(name);
            ball = Dragged<MG.Demonicball.DragObjectDemonicball>(stage, "Ball");
            zone = Zone<MG.Demonicball.DropZoneDemonicball>(stage, "Zone", new Vector3(3, 2));
            var correct = Scenes.Obj("Correct", stage.transform, false);
            With(stage, ("startState", new[] { -1 }), ("winState", new[] { 0 }), ("_canvasGroup", stage.gameObject.AddComponent<CanvasGroup>()),
                ("dragObjectDemonicballs", new List<MG.Demonicball.DragObjectDemonicball> { ball }), ("dropZoneDemonicballs", new List<MG.Demonicball.DropZoneDemonicball> { zone }),
                ("_slots", new[] { new MG.Demonicball.MgDemonicballStage.Slot { DropZones = new[] { zone }, CorrectIndicatorGameObjects = new[] { correct }, WrongIndicatorGameObjects = new GameObject[0] } }),
                ("_correctDragObjectsSet", new[] { new MG.Demonicball.MgDemonicballStage.CorrectDragObjectsSet { DragObjects = new[] { ball } } }));
        });
        DropOn(ball.gameObject, zone);
        AssertWon(name);
        NoErrors();
    }

    // ---- row 32: Direct ray mirrors ----
    [Fact]
    public void Row32_Directray_mirror_held_into_the_beam_reflects_it_to_the_finish()
    {
        const string name = "mg_directray";
        MG.Directray.MirrorController mirror = null;
        PlayMg(name, _ =>
        {
            var stage = One<MG.Directray.MmgDirectray>(name);
            var ray = Piece<MG.Directray.Raycaster>(stage, "Ray");
            With(ray, ("_reflections", 3), ("_length", 1000f), ("_layerDetection", (LayerMask)(1 << 8)));
            mirror = Piece<MG.Directray.MirrorController>(stage, "Mirror", typeof(Image));
            mirror.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(20, 20);
            (mirror.tag, mirror.gameObject.layer) = ("Respawn", 8);   // mirrors and the finish sit on the beam's layer
            var points = new[] { -100, -50, 50, 100 }.Select((x, i) => { var t = Piece<Transform>(stage, "Point" + i); t.localPosition = new Vector3(x, 100); return t; }).ToArray();
            With(mirror, ("point0", points[0]), ("point1", points[1]), ("point2", points[2]), ("point3", points[3]), ("_winPositionT", 0.5f));
            var finish = Piece<BoxCollider2D>(stage, "Finish");
            (finish.size, finish.transform.localPosition, finish.tag, finish.gameObject.layer) = (new Vector2(20, 20), new Vector3(0, -100), "Finish", 8);
            With(stage, ("_raycaster", ray), ("_mirrors", new List<MG.Directray.MirrorController> { mirror }));
        });
        StandIn.Engine.PointerPosition = CameraController.Instance.Camera.WorldToScreenPoint(new Vector3(0, 100));
        Down(mirror.gameObject);   // the held mirror follows the pointer along its track, over the beam
        Frames(3);
        Up(mirror.gameObject);
        AssertWon(name);
        NoErrors();
    }

    // ---- row 33: Distracting machine ----
    [Fact]
    public void Row33_Distractingmachine_long_conductor_swapped_in_then_tested()
    {
        const string name = "mg_distractingmachine";
        MG.Distractingmachine.SlotController[] slots = null;
        Button test = null;
        PlayMg(name, _ =>
        {
            var stage = One<MG.Distractingmachine.MgDistractingmachineController>(name);
            stage.gameObject.AddComponent<CanvasGroup>();
            T Conductor<T>(string n, float x, float width) where T : MG.Distractingmachine.ConductorBehaviour
            {
                var c = Piece<T>(stage, n);
                c.transform.position = new Vector3(x, 0);
                c.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(width, 20);
                if (c is MG.Distractingmachine.TargetController t) With(t, ("_conductorImage", Piece<Image>(t, "Conductor")), ("_targetImage", Piece<Image>(t, "Target")));
                return c;
            }
            var start = Conductor<MG.Distractingmachine.TargetController>("Start", 0, 40);
            var target = Conductor<MG.Distractingmachine.TargetController>("Target", 200, 40);
            slots = new[] { (100, 20f), (1000, 180f) }.Select((p, i) =>
            {
                var slot = Piece<MG.Distractingmachine.SlotController>(stage, "Slot" + i, typeof(Image));
                slot.transform.position = new Vector3(p.Item1, 0);
                var element = Conductor<MG.Distractingmachine.ElementData>("Element" + i, p.Item1, p.Item2);
                element.transform.SetParent(slot.transform, true);
                return With(slot, ("_currentElement", element), ("_add", Piece<Image>(slot, "Add")));
            }).ToArray();
            test = Btn(stage, "Test", stage.OnButtonPressed);
            With(stage, ("_otherConductors", new List<MG.Distractingmachine.TargetController> { target }), ("_slots", slots.ToList()),
                ("_startConductor", start), ("_swapLayer", Piece<Transform>(stage, "Swap")));
        });
        Click(slots[0]);
        Wait(0.4f);
        Click(slots[1]);   // the long conductor now bridges the start and the target
        Wait(1.5f);
        Click(test);
        AssertWon(name);
        NoErrors();
    }

    // ---- row 35: Drag with wires ----
    [Fact]
    public void Row35_DragWithWires_dot_picked_and_dropped_on_its_zone()
    {
        const string name = "mg_dragwithwires";
        MG.DragWithWires.MmgDragWithWiresDot dot = null;
        Transform target = null;
        PlayMg(name, _ =>
        {
            var stage = One<MG.DragWithWires.MmgDragWithWires>(name);
            dot = Piece<MG.DragWithWires.MmgDragWithWiresDot>(stage, "Dot", typeof(Image));
            With(dot, ("_shadow", Scenes.Obj("Shadow", dot.transform)));
            var zones = Many<Transform>(stage, "Zone", 2);
            target = zones[1];
            target.position = new Vector3(300, 200);
            var (topLeft, bottomRight) = (Piece<Transform>(stage, "TopLeft"), Piece<Transform>(stage, "BottomRight"));
            (topLeft.position, bottomRight.position) = (new Vector3(-1000, 1000), new Vector3(1000, -1000));
            With(stage, ("_dots", new[] { dot }), ("_allDropZones", zones), ("_defaultState", new[] { zones[0] }), ("_winState", new[] { target }),
                ("_dropZonesForEveryDot", new[] { new MG.DragWithWires.MmgDragWithWires.DropZones { DropZonesT = zones.ToList() } }),
                ("_dotWinObjects", new[] { Scenes.Obj("Win", stage.transform, false) }), ("_topLeftCorner", topLeft), ("_bottomRightCorner", bottomRight));
        });
        Down(dot.gameObject);   // picked up: it follows the pointer
        StandIn.Engine.PointerPosition = CameraController.Instance.Camera.WorldToScreenPoint(target.position);
        Frames(3);
        Down(dot.gameObject);   // dropped over its zone
        AssertWon(name);
        NoErrors();
    }

    // ---- row 36: Enigma deciphering gears ----
    [Fact]
    public void Row36_Enigmadeciphering_wire_pushes_gear_onto_win_cell()
    {
        const string name = "mg_enigmadeciphering";
        Button push = null;
        PlayMg(name, _ =>
        {
            var stage = One<MG.Enigmadeciphering.MgEnigmadecipheringStage>(name);
            var gear = Piece<MG.Enigmadeciphering.MgEnigmadecipheringGear>(stage, "Gear");
            With(gear, ("_correctPositionImage", Piece<Image>(gear, "Correct")));
            var (topLeft, bottomRight) = (Piece<Transform>(stage, "TopLeft"), Piece<Transform>(stage, "BottomRight"));
            bottomRight.localPosition = new Vector3(300, -100);
            var data = Piece<MG.Enigmadeciphering.MgEnigmadecipheringButton>(stage, "PushRight");
            With(data, ("_movementType", MG.Enigmadeciphering.MovementType.LeftToRight), ("_length", 3));
            data.transform.localPosition = new Vector3(-20, -50);
            push = data.gameObject.AddComponent<Button>();
            push.onClick.AddListener(() => stage.OnButtonClick(data));
            With(stage, ("_speed", 600f), ("_gears", new[] { gear }), ("_wire", Piece<Transform>(stage, "Wire")), ("_topLeftCorner", topLeft), ("_bottomRightCorner", bottomRight),
                ("_rowsCounter", 1), ("_columnsCounter", 3), ("_canvasGroupForResetAndSkip", Piece<CanvasGroup>(stage, "Group")), ("_defaultState", new[] { 0 }), ("_winCellIndexes", new[] { 2 }));
        });
        Click(push);
        AssertWon(name);
        Assert.Equal(new Vector3(250, -50), UnityEngine.Object.FindObjectOfType<MG.Enigmadeciphering.MgEnigmadecipheringGear>().transform.position);
        NoErrors();
    }

    // ---- row 38: Evidence slots ----
    [Fact]
    public void Row38_Evidence_items_dragged_into_slots_stage_by_stage()
    {
        const string name = "mg_evidence";
        var pieces = new List<(MG.Evidence.DragObjectEvidence item, MG.Evidence.DropZoneEvidence zone)>();
        PlayMg(name, _ =>
        {
            pieces.Clear();
            var mg = BuildMg<MG.Evidence.MmgEvidenceManager>(name);
            With(mg, ("_panelCanvasGroup", Piece<CanvasGroup>(mg, "Panel")));
            for (int i = 0; i < 2; i++)
            {
                var stage = Stage<MG.Evidence.MmgEvidenceStage>(mg, "Stage" + i);
                var item = Dragged<MG.Evidence.DragObjectEvidence>(stage, "Item");
                var zone = Zone<MG.Evidence.DropZoneEvidence>(stage, "Slot", new Vector3(3 + i, 2));
                With(zone, ("_currectLight", Scenes.Obj("Correct", zone.transform, false)));
                With(stage, ("_canvasGroup", Piece<CanvasGroup>(stage, "Group")), ("dragObjectEvidences", new List<MG.Evidence.DragObjectEvidence> { item }),
                    ("dropZoneEvidences", new List<MG.Evidence.DropZoneEvidence> { zone }), ("startState", new[] { -1 }), ("winState", new[] { 0 }));
                pieces.Add((item, zone));
            }
        });
        DropOn(pieces[0].item.gameObject, pieces[0].zone);
        Until(() => SavedState(name).CurrentStageIndex == 1, "the second stage");
        Assert.True(pieces[0].zone.transform.Find("Correct").gameObject.activeSelf, "the slot lights up as correct");
        DropOn(pieces[1].item.gameObject, pieces[1].zone);
        AssertWon(name);
        NoErrors();
    }

    // ---- row 40: Fight with raccoon ----
    [Fact]
    public void Row40_FightWithRaccoon_mistimed_press_loses_then_timed_attack_wins()
    {
        const string name = "mg_fightwithraccoon";
        Button attack = null;
        MG.FightWithRaccoon.MgFightWithRaccoonArrow arrow = null;
        PlayMg(name, _ =>
        {
            var stage = One<MG.FightWithRaccoon.MgFightWithRaccoonStage>(name);
            MG.FightWithRaccoon.ActionGroup Group(bool isAttack)
            {
                var zone = Piece<Transform>(stage, isAttack ? "AttackZone" : "DefendZone");
                var a = Piece<MG.FightWithRaccoon.MgFightWithRaccoonArrow>(zone, "Arrow");
                a.transform.localPosition = new Vector3(-100, 0);
                var target = Piece<Transform>(zone, "Target");
                target.localPosition = new Vector3(100, 0);
                With(a, ("_target", target));
                if (isAttack) arrow = a;
                var b = Piece<Button>(stage, isAttack ? "Attack" : "Defend", typeof(Image));
                if (isAttack) attack = b;
                return With(new MG.FightWithRaccoon.ActionGroup(), ("_isAttack", isAttack), ("_button", b), ("_arrow", a));
            }
            var names = new MG.FightWithRaccoon.AnimationNames();
            object boxed = names;
            foreach (var (f, v) in new[] { ("_static", "static"), ("_donalAttack", "attack"), ("_racoonAttackHit", "hit"), ("_racoonAttackMiss", "miss") }) Scenes.Set(boxed, f, v);
            With(stage, ("_actionGroups", new[] { Group(true), Group(false) }), ("_healthBar", Piece<Image>(stage, "Health")), ("_main", Piece<Spine.Unity.SkeletonAnimation>(stage, "Fighters")),
                ("_animationNames", (MG.FightWithRaccoon.AnimationNames)boxed), ("_maxHealth", 2f));
        });
        Click(attack);   // pressed before the arrow reaches the zone: the raccoon hits, health runs out, the fight restarts
        Until(() => StageJson(name).Contains("\"Health\":0.0"), "the hit");
        Until(() => StageJson(name).Contains("\"Health\":1.0"), "the restart");
        Until(() => arrow.IsInZone(20f), "the arrow in the zone");
        Click(attack);
        AssertWon(name);
        NoErrors();
    }

    // ---- row 42: Fight with kelpie hexes ----
    [Fact]
    public void Row42_Fightwithkelpie_dead_end_restarts_then_token_reaches_target()
    {
        const string name = "mg_fightwithkelpie";
        MG.Fightwithkelpie.MgFightwithkelpieHex[] hexes = null;
        PlayMg(name, _ =>
        {
            var stage = One<MG.Fightwithkelpie.MgFightwithkelpieStage>(name);
            stage.gameObject.AddComponent<CanvasGroup>();
            // A row of hexes: dead end, start, two steps, the target, one beyond; neighbours' colliders overlap.
            hexes = new[] { -0.8f, 0f, 0.8f, 1.6f, 2.4f }.Select((x, i) =>
            {
                var hex = Piece<MG.Fightwithkelpie.MgFightwithkelpieHex>(stage, "Hex" + i, typeof(Image), typeof(Button), typeof(PolygonCollider2D));
                hex.transform.position = new Vector3(x, 0);
                Piece<Image>(hex, "Sprite");
                hex.GetComponent<Button>().onClick.AddListener(() => stage.OnHexClick(hex));
                return hex;
            }).ToArray();
            var token = Piece<MG.Fightwithkelpie.MgFightwithkelpieMovingObject>(stage, "Token");
            With(token, ("_indexOfSpriteLeftBehind", 1), ("_targetHex", hexes[3]), ("_defaultHex", hexes[1]));
            With(stage, ("_redIndicator", Piece<Image>(stage, "Moves")), ("_numberOfMovesAllowed", 5), ("_changingSprites", new Sprite[2]),
                ("_movingObjects", new[] { token }), ("_hexes", hexes), ("_redFilter", Piece<Image>(stage, "Red")), ("_blackFilter", Piece<Image>(stage, "Black")));
        });
        void Move(int from, int to) { Click(hexes[from].GetComponent<Button>()); Wait(0.4f); Click(hexes[to].GetComponent<Button>()); Wait(0.4f); }
        Move(1, 0);   // into the dead end: no move is left, the fight restarts
        Until(() => hexes[1].OccupyingObject != null && StageJson(name).Contains("\"ObjectsPositions\":[1],\"MovesCounter\":0"), "the token back at the start");
        Move(1, 2);
        Click(hexes[3].GetComponent<Button>());
        AssertWon(name);
        NoErrors();
    }

    // ---- row 41: Fighting the dragon scales ----
    [Fact]
    public void Row41_Fightingthedragon_weight_dragged_onto_its_spring()
    {
        const string name = "mg_fightingthedragon";
        MG.Fightingthedragon.DragObjectFightingthedragon weight = null;
        MG.Fightingthedragon.DropZoneFightingthedragon pan = null;
        PlayMg(name, _ =>
        {
            var stage = One<MG.Fightingthedragon.MmgFightingthedragonStage>(name);
            weight = Dragged<MG.Fightingthedragon.DragObjectFightingthedragon>(stage, "Weight");
            pan = Zone<MG.Fightingthedragon.DropZoneFightingthedragon>(stage, "Pan", new Vector3(3, 2));
            With(stage, ("startState", new[] { -1 }), ("winState", new[] { 0 }), ("_canvasGroup", Piece<CanvasGroup>(stage, "Group")),
                ("dragObjectFightingthedragons", new List<MG.Fightingthedragon.DragObjectFightingthedragon> { weight }),
                ("dropZoneFightingthedragons", new List<MG.Fightingthedragon.DropZoneFightingthedragon> { pan }));
        });
        DropOn(weight.gameObject, pan);
        AssertWon(name);
        Assert.Equal(2f - 100f, pan.transform.localPosition.y, 3);   // the spring gives under the weight
        NoErrors();
    }

    // ---- row 1: Album 1 ----
    [Fact]
    public void Row01_Album_reveal_then_route_wrong_turn_restarts_route()
    {
        const string name = "mg_album1";
        MG.Album.MgAlbum1Stage1Item item = null;
        PointerEventsHandler[] tiles = null;
        PlayMg(name, _ =>
        {
            var mg = BuildMg<MgStagedManager>(name);
            var reveal = Stage<MG.Album.MgAlbum1Stage1Controller>(mg, "Reveal");
            item = Piece<MG.Album.MgAlbum1Stage1Item>(reveal, "Item", typeof(Image));
            With(item, ("_icon", Piece<Image>(item, "Icon")), ("_taskTargetIcon", Piece<Image>(item, "Target")));
            var fx = Piece<ParticleSystem>(Scenes.Obj("Prefabs", reveal.transform, false).transform, "ClickFx");
            With(reveal, ("_canvasGroup", Piece<CanvasGroup>(reveal, "Group")), ("_items", new[] { item }), ("_clickFxPrefab", fx));

            var route = Stage<MG.Album.MgAlbum1Stage2Controller>(mg, "Route");
            tiles = Many<PointerEventsHandler>(route, "Tile", 6, typeof(Image), typeof(PointerEnterHandler));   // two rows of three
            With(route, ("_columnsCount", 3), ("_mapTiles", tiles), ("_correctOrder", new[] { tiles[0], tiles[1], tiles[2] }),
                ("_tileHighlightersGroup", Piece<CanvasGroup>(route, "Highlights")), ("_tileHighlighters", Many<Image>(route, "Highlight", 4)));
        });
        Click(item);
        Until(() => SavedState(name).CurrentStageIndex == 1, "the route stage");
        Frames(5);
        Click(tiles[3]);   // down instead of right, onto the border: the route restarts
        Until(() => StageJson(name, 1).Contains("\"Steps\":[]"), "the route restart");
        Frames(30);
        Click(tiles[1]);
        Click(tiles[2]);
        AssertWon(name);
        NoErrors();
    }

    // ---- row 11: Bloody altar ----
    [Fact]
    public void Row11_Bloodyaltar_figures_slide_together_obstacle_holds_one()
    {
        const string name = "mg_bloodyaltar";
        Button right = null;
        PlayMg(name, _ =>
        {
            var stage = One<MG.Bloodyaltar.MmgBloodyaltarStage>(name);
            var corners = new[] { (0, 0), (300, 0), (0, 200), (300, 200) }.Select((c, i) => { var t = Piece<Transform>(stage, "Corner" + i); t.localPosition = new Vector3(c.Item1, c.Item2); return t; }).ToArray();
            right = Btn(stage, "Right", () => stage.OnArrowClick("right"));
            MG.Bloodyaltar.MmgBloodyaltarStage.BoardPosition At(int x, int y) => new MG.Bloodyaltar.MmgBloodyaltarStage.BoardPosition(x, y);
            With(stage, ("_bottomLeftCorner", corners[0]), ("_bottomRightCorner", corners[1]), ("_topLeftCorner", corners[2]), ("_topRightCorner", corners[3]),
                ("_rowsCount", 2), ("_columnsCount", 3), ("_figures", Many<Transform>(stage, "Figure", 2)), ("_obstacles", Many<Transform>(stage, "Obstacle", 1)),
                ("_figuresStartPositions", new List<MG.Bloodyaltar.MmgBloodyaltarStage.BoardPosition> { At(0, 0), At(0, 1) }),
                ("_destinations", new List<MG.Bloodyaltar.MmgBloodyaltarStage.BoardPosition> { At(1, 0), At(0, 1) }),
                ("_obstaclesPositions", new List<MG.Bloodyaltar.MmgBloodyaltarStage.BoardPosition> { At(1, 1) }));
        });
        Click(right);   // the lower figure slides right, the upper one is held by the obstacle
        AssertWon(name);
        NoErrors();
    }

    // ---- row 7: Barbed wire ----
    [Fact]
    public void Row07_Barbedwire_wires_cut_in_order()
    {
        const string name = "mg_barbedwire";
        var zones = new List<MG.BarbedWire.MmgBarbedwireClickZone>();
        PlayMg(name, _ =>
        {
            zones.Clear();
            var stage = One<MG.BarbedWire.MmgBarbedwireStage>(name);
            var wires = Many<MG.BarbedWire.MmgBarbedwireWire>(stage, "Wire", 2);
            foreach (var wire in wires)
            {
                var zone = Piece<MG.BarbedWire.MmgBarbedwireClickZone>(wire, "Zone", typeof(Image));
                With(zone, ("completeGO", Scenes.Obj("Cut", zone.transform)));
                var after = Scenes.Obj("AfterCut", wire.transform, false).AddComponent<OnEnableEvent>();
                With(wire, ("clickZones", new[] { zone }), ("onEnableEventAfterComplete", after), ("_canvasGroup", wire.gameObject.AddComponent<CanvasGroup>()));
                zones.Add(zone);
            }
            With(stage, ("Wires", wires.ToList()), ("canvasGroup", Piece<CanvasGroup>(stage, "Group")));
        });
        Click(zones[0].GetComponent<Button>());
        Wait(0.3f);
        Assert.False(zones[0].transform.parent.gameObject.activeSelf, "the cut wire is gone");
        Click(zones[1].GetComponent<Button>());
        AssertWon(name);
        NoErrors();
    }

    // ---- row 14: Breaking the iron maiden ----
    [Fact]
    public void Row14_Breakingtheironmaiden_number_moves_token_to_finish()
    {
        const string name = "mg_breakingtheironmaiden";
        MG.Breakingtheironmaiden.MmgBreakingtheironmaidenNumber two = null;
        PlayMg(name, _ =>
        {
            var stage = One<MG.Breakingtheironmaiden.MmgBreakingtheironmaidenStage>(name);
            var board = Piece<MG.Breakingtheironmaiden.MmgBreakingtheironmaidenScheme>(stage, "Board");
            board.Scheme = new[,] { { MG.Breakingtheironmaiden.CellType.Start }, { MG.Breakingtheironmaiden.CellType.Right }, { MG.Breakingtheironmaiden.CellType.Finish } };
            board.StartDirection = MG.Breakingtheironmaiden.CellType.Right;
            (board.UpperLeftCorner, board.UpperRightCorner, board.BottomLeftCorner) = (Piece<Transform>(board, "UL"), Piece<Transform>(board, "UR"), Piece<Transform>(board, "BL"));
            (board.UpperRightCorner.localPosition, board.BottomLeftCorner.localPosition) = (new Vector3(300, 0), new Vector3(0, -100));
            var numbers = new[] { 1, 2 }.Select(n => new MG.Breakingtheironmaiden.MmgBreakingtheironmaidenStage.Number { NumberObject = Piece<MG.Breakingtheironmaiden.MmgBreakingtheironmaidenNumber>(stage, "Number" + n), Value = n, ArrowAngle = 90 * n }).ToArray();
            two = numbers[1].NumberObject;
            With(stage, ("_numbers", numbers), ("_arrow", Piece<Transform>(stage, "Arrow")), ("_movingObject", Piece<Transform>(stage, "Token")), ("_board", board));
        });
        Click(two);   // two cells along the path: the finish
        AssertWon(name);
        NoErrors();
    }

    // ---- row 8: Basement labyrinth ----
    [Fact]
    public void Row08_Basementlabyrinth_enemy_restarts_key_opens_door_to_exit()
    {
        const string name = "mg_basementlabyrinth";
        Button down = null, right = null;
        PlayMg(name, _ =>
        {
            var stage = One<MG.Basementlabyrinth.MgBasementlabyrinthStage>(name);
            // Four cells in the top row (start, key, door, exit) and an enemy below the start.
            var board = stage.GetComponent<MG.Basementlabyrinth.MgBasementlabyrinthScheme>();
            board.Scheme = new bool[4, 2];
            foreach (var (c, r) in new[] { (0, 0), (1, 0), (3, 0), (0, 1) }) board.Scheme[c, r] = true;
            (board.Start, board.Finish) = (new MG.Basementlabyrinth.Position(), new MG.Basementlabyrinth.Position { Column = 3 });
            (board.TopLeftCorner, board.TopRightCorner, board.BottomLeftCorner) = (Piece<Transform>(stage, "TL"), Piece<Transform>(stage, "TR"), Piece<Transform>(stage, "BL"));
            (board.TopRightCorner.localPosition, board.BottomLeftCorner.localPosition) = (new Vector3(400, 0), new Vector3(0, -200));
            var hero = Dragged<MG.Basementlabyrinth.MgBasementlabyrinthCharacter>(stage, "Hero");
            var key = Zone<BoxCollider2D>(stage, "Key", new Vector3(150, -50));
            var enemy = Zone<BoxCollider2D>(stage, "Enemy", new Vector3(50, -150));
            down = Btn(stage, "Down", () => stage.OnArrowClick("DOWN"));
            right = Btn(stage, "Right", () => stage.OnArrowClick("RIGHT"));
            With(stage, ("_character", hero), ("_enemiesParentCanvasGroup", Piece<CanvasGroup>(stage, "Enemies")),
                ("_keysAndDoors", new[] { new MG.Basementlabyrinth.KeyDoor { Key = key, CellBlockedByDoor = new MG.Basementlabyrinth.Position { Column = 2 }, StepsOnKeyFound = new(), StepsOnReset = new() } }),
                ("_enemies", new[] { new MG.Basementlabyrinth.Enemy { EnemyColliders = new List<Collider2D> { enemy }, SpineAnimator = Piece<Spine.Unity.SkeletonGraphic>(enemy, "Spine"), ClipName = "walk" } }));
        });
        Click(down);   // onto the enemy: the maze restarts
        Wait(0.6f);
        Assert.Contains("\"CharPos\":[0,1]", StageJson(name));
        Until(() => StageJson(name).Contains("\"CharPos\":[0,0]"), "the restart");
        Frames(40);
        foreach (var _ in Enumerable.Range(0, 3)) { Click(right); Wait(0.6f); }   // the key on the way opens the door
        AssertWon(name);
        NoErrors();
    }

    // ---- row 2: Alive and dead rings ----
    [Fact]
    public void Row02_Aliveanddead_tile_sent_in_once_the_centre_is_turned()
    {
        const string name = "mg_aliveanddead";
        Button tile = null, rotate = null;
        PlayMg(name, _ =>
        {
            var stage = One<MG.Aliveanddead.MgAliveanddeadStage>(name);
            var t = Piece<MG.Aliveanddead.MgAliveanddeadTile>(stage, "Tile", typeof(Image), typeof(Button));
            t.transform.localPosition = new Vector3(0, 200);
            With(t, ("_centerWinAngle", 90));
            tile = t.GetComponent<Button>();
            tile.onClick.AddListener(() => stage.OnTileClick(t));
            rotate = Btn(stage, "Rotate", () => stage.RotateCenter(1));
            With(stage, ("_angleStep", 90), ("_centerObject", Piece<Transform>(stage, "Centre")), ("_tilesParent", stage.transform),
                ("_layers", new[] { new MG.Aliveanddead.Layer { DistanceToMove = 100, Tiles = new[] { t } } }));
        });
        Click(tile);   // the centre does not face it yet: the tile comes back
        Wait(0.7f);
        Assert.Contains("\"Layers\":[[]]", StageJson(name));
        Click(rotate);
        Wait(0.4f);
        Click(tile);
        AssertWon(name);
        NoErrors();
    }

    // ---- row 5: Ardent fight ----
    [Fact]
    public void Row05_Ardentfight_bad_circle_through_restarts_then_tapping_bad_ones_wins()
    {
        const string name = "mg_ardentfight";
        MG.Ardentfight.MgArdentfightCircleStage circles = null;
        CanvasGroup fight = null;
        UnityEngine.Random.InitState(3);
        PlayMg(name, _ =>
        {
            var stage = One<MG.Ardentfight.MgArdentfightStage>(name);
            circles = Piece<MG.Ardentfight.MgArdentfightCircleStage>(stage, "Circles", typeof(CanvasGroup));
            var prefabs = Scenes.Obj("Prefabs", stage.transform, false).transform;
            var (good, bad) = (Piece<MG.Ardentfight.MgArdentfightCircle>(prefabs, "Good"), Piece<MG.Ardentfight.MgArdentfightCircle>(prefabs, "Bad"));
            With(good, ("_isGood", true));
            With(circles, ("_innerCircle", Scenes.Obj("Inner", circles.transform)), ("_spawnDelay", 1f), ("_maxRadius", 300f), ("_scales", Many<Image>(circles, "Scale", 3)),
                ("_setCircles", new[] { good, bad }), ("_goodCirclesPercent", 50), ("_goodCirclesCount", 1));
            fight = Piece<CanvasGroup>(stage, "Fight");
            MG.Ardentfight.MgArdentfightStage.BattleEvent[] Events() => new[] { new MG.Ardentfight.MgArdentfightStage.BattleEvent { actionSteps = new() } };
            With(stage, ("_ourMaxHp", 1f), ("_ourScale", Piece<Image>(stage, "Ours")), ("_enemyScale", Piece<Image>(stage, "Enemy")), ("_circleStages", new[] { circles }),
                ("_canvasGroup", fight), ("_onCircleStageWin", Events()), ("_onBadCircleClick", Events()));
        });
        // Untouched, a bad circle reaches the centre: the last hit point is lost and the fight restarts.
        Until(() => fight.alpha < 1, "the restart after a bad circle got through");
        Until(() =>
        {
            foreach (var c in circles.GetComponentsInChildren<MG.Ardentfight.MgArdentfightCircle>()) if (c.name.StartsWith("Bad")) Down(c.gameObject);
            return Won(name);
        }, "the win, tapping every bad circle", 6000);
        AssertWon(name);
        NoErrors();
    }

    // ---- row 19: Chess burglary plan ----
    [Fact]
    public void Row19_Chess_wrong_cell_restarts_then_right_cell_wins()
    {
        const string name = "mg_chess";
        MG.Chessburglaryplan.ChessFigurine piece = null;
        Cell[] cells = null;
        PlayMg(name, _ =>
        {
            var stage = One<MG.Chessburglaryplan.ChessburglaryplanContoller>(name);
            cells = Enumerable.Range(0, 2).Select(i =>
            {
                var cell = Piece<Cell>(stage, "Cell" + i, typeof(BoxCollider2D));
                cell.transform.position = new Vector3(0, 100 * (i + 1));
                return With(cell, ("_add", Piece<SpriteRenderer>(cell, "Add")), ("_position", cell.transform));
            }).ToArray();
            var line = new Utilities.ListWrapper<Cell>();
            foreach (var c in cells) line.Add(c);
            piece = Piece<MG.Chessburglaryplan.ChessFigurine>(stage, "Rook", typeof(BoxCollider2D));
            With(piece, ("_sprite", Piece<SpriteRenderer>(piece, "Sprite")), ("_shadow", Piece<SpriteRenderer>(piece, "Shadow")),
                ("_move", new List<Utilities.ListWrapper<Cell>> { line }), ("_rightMove", cells[1]));
            With(stage, ("_figurines", new List<MG.Chessburglaryplan.ChessFigurine> { piece }), ("_map", cells.ToList()));
        });
        Click(piece);
        Wait(0.4f);
        Click(cells[0]);   // one cell short of the planned square: the plan restarts
        Until(() => piece.transform.position != Vector3.zero, "the move");
        Until(() => piece.transform.position == Vector3.zero && !LockController.Instance.IsLocked, "the piece back at its start");
        Click(piece);
        Wait(0.4f);
        Click(cells[1]);
        AssertWon(name);
        NoErrors();
    }

    // ---- row 9: Battle with ghosts near arch ----
    [Fact]
    public void Row09_Battlewithghosts_tile_clicked_when_the_rings_meet()
    {
        const string name = "mg_battlewithghosts";
        Transform inner = null, outer = null;
        Button tile = null;
        PlayMg(name, _ =>
        {
            var stage = One<MG.Battlewithghostsneararch.MgBattlewithghostsneararchStage>(name);
            stage.gameObject.AddComponent<CanvasGroup>();
            var lap = Piece<MG.Battlewithghostsneararch.MgBattlewithghostsneararchLap>(stage, "Lap", typeof(CanvasGroup));
            (inner, outer) = (Piece<Transform>(lap, "Inner"), Piece<Transform>(lap, "Outer"));
            var ghost = Piece<Image>(outer, "Ghost");
            Piece<Image>(ghost, "Shine");
            Piece<Image>(ghost, "Wrong");
            Piece<Image>(Piece<Transform>(inner, "Mark"), "Pair");
            tile = ghost.gameObject.AddComponent<Button>();
            tile.onClick.AddListener(() => lap.OnItemClick(ghost));
            With(lap, ("_innerCircle", inner), ("_outerCircle", outer));
            With(stage, ("_fullCircleTime", 4f), ("_laps", new[] { lap }));
        });
        Until(() => Mathf.Abs(Mathf.DeltaAngle(inner.localEulerAngles.z, outer.localEulerAngles.z)) < 5, "the rings meeting");
        Click(tile);
        AssertWon(name);
        NoErrors();
    }

    // ---- row 4: On the boat ----
    [Fact]
    public void Row04_Ontheboat_crash_sinks_boat_then_lane_change_passes_barrier()
    {
        const string name = "mg_ontheboat";
        Button right = null;
        CanvasGroup black = null;
        PlayMg(name, _ =>
        {
            var stage = One<MG.Applymakeup.MgOntheboatStage>(name);
            var prefabs = Scenes.Obj("Prefabs", stage.transform, false).transform;
            right = Piece<Button>(stage, "Right", typeof(Image));
            black = Piece<CanvasGroup>(stage, "Black");
            black.alpha = 0;
            With(stage, ("_backRootGameObject", Scenes.Obj("Back", stage.transform)), ("_blackScreen", black), ("_forestPrefabs", new[] { Piece<Image>(prefabs, "Tree").gameObject }),
                ("_barriersList", new List<MG.Applymakeup.MgOntheboatStage.Barrier> { new MG.Applymakeup.MgOntheboatStage.Barrier { BarrierPrefab = Piece<Image>(prefabs, "Rock").gameObject, PosHeight = 3, PosWidth = 1 } }),
                ("_forestFrequency", 5f), ("_moveFrontSpeed", 2f), ("_fieldHeight", 6f), ("_startPlayerHealth", 1), ("_barriersRoot", Piece<Transform>(stage, "Barriers")),
                ("_buttonLeft", Piece<Button>(stage, "Left", typeof(Image))), ("_buttonRight", right), ("_healthIndicators", new List<Image> { Piece<Image>(stage, "Life") }),
                ("_badHealthScreen", Piece<CanvasGroup>(stage, "Hurt")), ("_wayFillIndicator", Piece<Image>(stage, "Way")), ("_wayPlayerMovableIndicator", Piece<Transform>(stage, "Boat")));
        });
        // Staying in the middle lane, the boat hits the rock, loses its only life and the run restarts.
        Until(() => black.alpha > 0.9f, "the restart");
        Until(() => black.alpha == 0, "the restarted run");
        Click(right);
        AssertWon(name);
        NoErrors();
    }

    // ---- row 3: Apply make-up ----
    [Fact]
    public void Row03_Applymakeup_item_from_menu_dragged_onto_face()
    {
        const string name = "mg_applymakeup";
        MG.Applymakeup.MmgApplymakeupDropDownMenu menu = null;
        MG.Applymakeup.DragObjectApplymakeup brush = null;
        MG.Applymakeup.DropZoneApplymakeup cheek = null;
        PlayMg(name, _ =>
        {
            var stage = One<MG.Applymakeup.MmgApplymakeupStage>(name);
            menu = Piece<MG.Applymakeup.MmgApplymakeupDropDownMenu>(stage, "Menu");
            var items = Piece<CanvasGroup>(menu, "Items");
            brush = Dragged<MG.Applymakeup.DragObjectApplymakeup>(items, "Brush");
            cheek = Zone<MG.Applymakeup.DropZoneApplymakeup>(stage, "Cheek", new Vector3(3, 2));
            With(brush, ("_dropZone", cheek));
            With(menu, ("_movableObjectsCanvasGroup", items), ("_movableObjects", new[] { brush.gameObject }));
            With(stage, ("_dragObjectApplymakeups", new List<MG.Applymakeup.DragObjectApplymakeup> { brush }), ("_canvasGroup", Piece<CanvasGroup>(stage, "Group")));
        });
        Down(menu.gameObject);   // the menu slides out
        Wait(0.5f);
        Assert.Equal(100f, brush.transform.localPosition.x, 3);
        DropOn(brush.gameObject, cheek);
        AssertWon(name);
        NoErrors();
    }

    // ---- row 10: Battle with trickster ----
    [Fact]
    public void Row10_Battlewithtrickster_losing_move_restarts_then_capture_wins()
    {
        const string name = "mg_battlewithtrickster";
        Transform board = null;
        PlayMg(name, _ =>
        {
            var stage = One<MG.Battlewithtrickster.MmgBattlewithtricksterStage>(name);
            board = Piece<Transform>(stage, "Board");
            var prefabs = Scenes.Obj("Prefabs", stage.transform).transform;
            GameObject Icon(string n) => Piece<Image>(prefabs, n).gameObject;
            MG.Battlewithtrickster.MmgBattlewithtricksterStage.IntArray Row(params int[] cells) => new MG.Battlewithtrickster.MmgBattlewithtricksterStage.IntArray(cells);
            // One row of five: the player's piece at the left end, the trickster's at the right; the trickster moves first.
            With(stage, ("_fieldWidth", 5), ("_fieldHeight", 1), ("_canvasGroup", Piece<CanvasGroup>(stage, "Group")),
                ("_cellRoot", Piece<PointerEventsHandler>(board, "Cell", typeof(Image)).gameObject), ("_playerIcon", Icon("Player")), ("_enemyIcon", Icon("Enemy")),
                ("_selectedIcon", Icon("Selected")), ("_select1", Icon("Select1")), ("_select2", Icon("Select2")), ("_selectEnemy", Icon("SelectEnemy")),
                ("_playerScoreText", Piece<TextMeshProUGUI>(stage, "PlayerScore")), ("_enemyScoreText", Piece<TextMeshProUGUI>(stage, "EnemyScore")),
                ("_defaultState", new[] { Row(1, 0, 0, 0, 2) }), ("_winState", new[] { Row(1, 1, 1, 1, 1) }));
        });
        GameObject Cell(int column) => board.GetComponentsInChildren<PointerEventsHandler>().Where(c => c.name.EndsWith("(Clone)")).ElementAt(column).gameObject;
        void PlayerMove(int from, int to)
        {
            Until(() => StageJson(name).Contains("\"MoveState\":1") && !LockController.Instance.IsLocked, "the player's turn");
            Click(Cell(from));
            Click(Cell(to));
        }
        PlayerMove(0, 1);   // the trickster fills the row next and takes the player's pieces: the battle restarts
        Until(() => StageJson(name).Contains("[1,2,2,2,2]"), "the trickster's capture");
        Until(() => StageJson(name).Contains("[1,0,0,2,2]"), "the restart and the trickster's first move");
        PlayerMove(0, 2);   // a jump that captures and leaves the trickster no move
        AssertWon(name);
        NoErrors();
    }

    // ---- row 34: Door breaking circuit ----
    [Fact]
    public void Row34_Doorbreaking_piece_turned_into_circuit_then_wire_end_snapped()
    {
        const string name = "mg_doorbreaking";
        MG.Doorbreaking.MmgDoorbreakingRotatingObject piece = null;
        MG.Doorbreaking.MmgDoorbreakingDragObject wireEnd = null;
        PlayMg(name, _ =>
        {
            var stage = One<MG.Doorbreaking.MmgDoorbreakingStage>(name);
            MG.Doorbreaking.MmgDoorbreakingSignObject Sign(Component parent, string n, Vector3 at, MG.Doorbreaking.Sign sign)
            {
                var o = Piece<MG.Doorbreaking.MmgDoorbreakingSignObject>(parent, n, typeof(BoxCollider2D));
                (o.transform.localPosition, o.GetComponent<BoxCollider2D>().size) = (at, new Vector2(40, 40));
                return With(o, ("_sign", sign), ("_highlighter", Scenes.Obj("Highlight", o.transform)));
            }
            // The source terminal, a piece whose terminal meets it once turned, the door's terminal far off.
            var begin = Sign(stage, "Begin", new Vector3(-60, 0), MG.Doorbreaking.Sign.Plus);
            begin.gameObject.AddComponent<Rigidbody2D>();
            piece = Piece<MG.Doorbreaking.MmgDoorbreakingRotatingObject>(stage, "Piece");
            var terminal = Sign(piece, "Terminal", new Vector3(-30, 0), MG.Doorbreaking.Sign.Minus);
            var wire = Piece<MG.Doorbreaking.MmgDoorbreakingWire>(stage, "Wire");
            With(wire, ("_point0", wire.transform), ("_point1", wire.transform), ("_point2", wire.transform), ("_point3", wire.transform));
            wireEnd = Piece<MG.Doorbreaking.MmgDoorbreakingDragObject>(stage, "WireEnd", typeof(BoxCollider2D), typeof(Rigidbody2D));
            (wireEnd.transform.localPosition, wireEnd.GetComponent<BoxCollider2D>().size) = (new Vector3(300, -300), new Vector2(40, 40));
            With(wireEnd, ("_sign", MG.Doorbreaking.Sign.Plus), ("_highlighter", Scenes.Obj("Highlight", wireEnd.transform)), ("_wire", wire),
                ("_connections", new[] { piece }), ("_angles", new[] { 0 }), ("_positions", new[] { new Vector2(-30, 30) }));
            With(stage, ("_dragObjects", new[] { wireEnd }), ("_beginSignObject", begin), ("_endSignObject", Sign(stage, "End", new Vector3(1000, 1000), MG.Doorbreaking.Sign.Minus)),
                ("_rotatingObjectsInfo", new[] { new MG.Doorbreaking.MmgDoorbreakingStage.RotatingObjectsInfo { RotatingObject = piece, RotatingObjectAdd = Piece<Image>(piece, "Add"),
                    StartAngle = 120, SignObjects = new[] { terminal } } }),
                ("_endGreenLamp", Piece<Image>(stage, "Green")), ("_endRedLamp", Piece<Image>(stage, "Red")), ("_connectionVfx", Scenes.Obj("Vfx", stage.transform, false)));
        });
        Click(piece);   // turned by a third, its terminal meets the source
        Wait(0.7f);
        Down(wireEnd.gameObject);
        StandIn.Engine.PointerPosition = CameraController.Instance.Camera.WorldToScreenPoint(new Vector3(-30, 30));
        Frames(3);
        StandIn.Engine.PointerPressed = true;
        Frames(1);
        StandIn.Engine.PointerPressed = false;
        AssertWon(name);
        NoErrors();
    }

    // ---- row 30: Defense dots ----
    [Fact]
    public void Row30_Defense_dots_picked_and_dropped_into_the_symbol()
    {
        const string name = "mg_defense";
        MG.Defense.MgDefenseDotController[] dots = null;
        PlayMg(name, _ =>
        {
            var mg = BuildMg<MG.Defense.MgDefense>(name);
            var (topLeft, bottomRight) = (Piece<Transform>(mg, "TopLeft"), Piece<Transform>(mg, "BottomRight"));
            bottomRight.position = new Vector3(400, -100);   // one row of four cells
            dots = Many<MG.Defense.MgDefenseDotController>(mg, "Dot", 2, typeof(BoxCollider2D));
            foreach (var d in dots) With(d, ("_mgManager", mg));
            // The symbol: the first dot left of the second, on the same row.
            var symbol = ScriptableObject.CreateInstance<MG.Defense.WinPositions>();
            symbol.Combinations = new() { new() { new() { new() { MG.Defense.DOTPOSITION.LEFT, MG.Defense.DOTPOSITION.EQUAL } }, new() { new() { MG.Defense.DOTPOSITION.RIGHT, MG.Defense.DOTPOSITION.EQUAL } } } };
            With(mg, ("_topLeftCorner", topLeft), ("_bottomRightCorner", bottomRight), ("_rowsCounter", 1), ("_columnsCounter", 4), ("_dots", dots.Select(d => d.transform).ToList()),
                ("_symbols", new List<SpriteRenderer> { Piece<SpriteRenderer>(mg, "Symbol") }), ("_symbolsLights", new List<SpriteRenderer> { Piece<SpriteRenderer>(mg, "Light") }),
                ("_progressBar", Piece<RectMask2D>(mg, "Progress")), ("_stagesWinActions", new List<MG.Defense.StageWinSteps> { new MG.Defense.StageWinSteps { Steps = new() } }),
                ("_winPositions", symbol));
        });
        // The dots start on random cells: the player moves them until the symbol forms.
        for (int move = 0; move < 3 && !Won(name); move++)
        {
            var cells = Newtonsoft.Json.Linq.JObject.Parse(SaverAdapter.GetString(name))["State"].ToObject<int[]>();
            var (dot, cell) = cells[0] != 0 && cells[1] != 0 ? (0, 0) : (1, Enumerable.Range(0, 4).Last(c => !cells.Contains(c)));
            Down(dots[dot].gameObject);   // picked up, it follows the pointer
            StandIn.Engine.PointerPosition = CameraController.Instance.Camera.WorldToScreenPoint(new Vector3(50 + 100 * cell, -50));
            Frames(3);
            Down(dots[dot].gameObject);   // dropped on the cell
            Until(() => !LockController.Instance.IsLocked, "the dot settling");
            Frames(5);
        }
        AssertWon(name);
        NoErrors();
    }

    // ---- row 18: Dice merge chain (Raldator MergeDice) ----
    [Fact]
    public void Row18_Chain_three_dice_dragged_over_and_merged()
    {
        const string name = "mg_chain";
        PlayMg(name, _ =>
        {
            var stage = One<MG.Chain.MgChainStageController>(name);
            var manager = Piece<Raldator.MergeDice.GameManager>(stage, "Dice");
            // The board: a camera canvas with a row of three cells.
            var board = new GameObject("Board", typeof(RectTransform)).transform;
            board.SetParent(manager.transform, false);
            var canvas = board.gameObject.AddComponent<Canvas>();
            (canvas.renderMode, canvas.worldCamera) = (RenderMode.ScreenSpaceCamera, CameraController.Instance.Camera);
            var grid = board.gameObject.AddComponent<Raldator.MergeDice.GameGrid>();
            With(grid, ("_raycaster", board.gameObject.AddComponent<GraphicRaycaster>()), ("width", 3), ("height", 1), ("cellSize", 100f));
            var factory = Piece<Raldator.MergeDice.GameTileFactory>(manager, "Factory");
            With(factory, ("_parent", board));
            var gameBoard = board.gameObject.AddComponent<Raldator.MergeDice.GameBoard>();
            With(gameBoard, ("_grid", grid), ("_tileFactory", factory), ("_canvasGroup", board.gameObject.AddComponent<CanvasGroup>()));
            var line = Piece<Raldator.MergeDice.SelectionLineRenderer>(manager, "Line", typeof(LineRenderer));
            With(line, ("lineRenderer", line.GetComponent<LineRenderer>()));
            var mode = Piece<Raldator.MergeDice.DiceGameMode>(manager, "Mode");
            With(mode, ("_gameBoard", gameBoard), ("_lineRenderer", line));
            With(manager, ("_tileFactory", factory), ("_gameTileManager", Piece<Raldator.MergeDice.GameTileManager>(manager, "Tiles")), ("_gameMode", mode),
                ("_sfxPlayer", Piece<Raldator.MergeDice.SFXPlayer>(manager, "Sfx")));
            // The die: every new one starts at the first level.
            var die = new GameObject("Die", typeof(RectTransform));
            die.transform.SetParent(Scenes.Obj("Prefabs", stage.transform, false).transform, false);
            ((RectTransform)die.transform).sizeDelta = new Vector2(100, 100);
            var image = die.AddComponent<Image>();
            die.AddComponent<Raldator.MergeDice.DiceGameTile>();
            With(die.AddComponent<Raldator.MergeDice.DiceLevelBehaviour>(), ("_levels", new List<Raldator.MergeDice.DiceLevel> { new() { Color = Color.white }, new() { Color = Color.red } }), ("_graphic", image));
            With(stage, ("_canvasGroup", Piece<CanvasGroup>(stage, "Group")), ("_gameManager", manager), ("_gameTilePrefab", die.GetComponent<Raldator.MergeDice.GameTile>()),
                ("_diceGoals", Nested(typeof(MG.Chain.MgChainStageController), "DiceGoal", new[] { ("Level", (object)0), ("Count", 3), ("View", With(Piece<MG.Chain.MgChainGoalView>(stage, "Goal"), ("_txtCounter", Piece<TextMeshProUGUI>(stage, "Counter")))) })));
        });
        Frames(10);
        // Press on the first die and drag over the other two, then release.
        StandIn.Engine.PointerPressed = true;
        foreach (var x in new[] { -100, 0, 100 })
        {
            StandIn.Engine.PointerPosition = CameraController.Instance.Camera.WorldToScreenPoint(new Vector3(x, 0));
            Frames(2);
        }
        StandIn.Engine.PointerPressed = false;
        AssertWon(name);
        NoErrors();
    }

    // ---- row 23: Connections (notes) ----
    [Fact]
    public void Row23_Connections_two_notes_chosen_and_connected()
    {
        const string name = "mg_connections";
        GateToZzController gate = null;
        MmgConnectionsSmallNoteController[] notes = null;
        Button[] choose = null;
        Button find = null;
        PlayMg(name, _ =>
        {
            // The game sits in a zoom zone of the location, opened through its gate.
            var zone = Scenes.Obj("zz_connections", null, false);
            zone.AddComponent<CanvasGroup>();
            var zz = zone.AddComponent<ZZController>();
            var fader = Scenes.Obj("Fader", null, false);
            fader.AddComponent<Image>();
            fader.AddComponent<Button>();
            gate = Scenes.Add<GateToZzController>("Gate");
            gate.ZoomZone = zone;
            var mg = BuildMg<MgStagedManager>(name, zone.transform);
            mg.tag = Tags.ACTION;
            With(zz, ("_gate", gate.gameObject), ("_fader", fader), ("_actionsInZone", new List<GameObject> { mg.gameObject }));
            var stage = Stage<MG.Connections.MmgConnectionsStage>(mg);
            choose = new Button[2];
            notes = Enumerable.Range(0, 2).Select(i =>
            {
                var big = Piece<MmgConnectionsBigNoteController>(stage, "BigNote" + i);
                var chooseButton = Btn(big, "Choose", big.ChooseNote);
                choose[i] = chooseButton;
                With(big, ("_chooseButton", chooseButton.gameObject), ("_removeButton", Btn(big, "Remove", big.RemoveNote).gameObject));
                big.gameObject.SetActive(false);
                var small = Piece<MmgConnectionsSmallNoteController>(stage, "Note" + i);
                return With(small, ("_bigNote", big), ("_checkMarkObject", Scenes.Obj("Check", small.transform, false)));
            }).ToArray();
            find = Piece<Button>(stage, "Find", typeof(Image));
            With(stage, ("_notes_1", new[] { 0 }), ("_notes_2", new[] { 1 }), ("_notes", notes), ("_conclusions", new[] { Piece<CanvasGroup>(stage, "Conclusion") }),
                ("_findConnectionsButton", find), ("_inquiryCoordinates", new[] { new Vector2(-100, 0), new Vector2(100, 0) }));
        });
        Down(gate.gameObject);
        Wait(0.6f);
        for (int i = 0; i < 2; i++)
        {
            Down(notes[i].gameObject);   // the note opens; the player chooses it for the inquiry
            Wait(0.5f);
            Click(choose[i]);
            Wait(0.5f);
        }
        Assert.True(find.interactable, "two notes chosen");
        Click(find);
        AssertWon(name);
        NoErrors();
    }

    // ---- row 6: Author's dream letters ----
    [Fact]
    public void Row06_Authordream_letters_pressed_in_order()
    {
        const string name = "mg_authordream";
        Button[] buttons = null;
        PlayMg(name, _ =>
        {
            var stage = One<MG.Authordream.MmgAuthordreamStage>(name);
            var letters = Many<Transform>(stage, "Letter", 2);
            foreach (var l in letters) Piece<TextMeshProUGUI>(l, "Text");
            buttons = new[] { "A", "B" }.Select(t =>
            {
                var b = Piece<Button>(stage, "Button" + t, typeof(Image));
                var text = Piece<TextMeshProUGUI>(b, "Text");
                text.text = t;
                b.onClick.AddListener(() => stage.OnButtonClick(text));
                return b;
            }).ToArray();
            With(stage, ("_lettersInPressOrder", "AB"), ("_movingLetters", letters), ("_movingLettersParentCanvas", Piece<CanvasGroup>(stage, "Moving")),
                ("_positions", Enumerable.Range(0, 2).Select(i => new MG.Authordream.MmgAuthordreamStage.Position { Waypoints = Many<Transform>(stage, "Way" + i, 1) }).ToArray()));
        });
        Click(buttons[0]);
        Wait(1);
        Click(buttons[1]);
        Wait(1);
        AssertWon(name);
        NoErrors();
    }

    // ---- row 21: Clicks in the right order ----
    [Fact]
    public void Row21_Clicks_in_right_order_wrong_click_resets()
    {
        const string name = "mg_clicks";
        MG.ClicksInTheRightOrder.MmgClicksInTheRightOrderObject[] pieces = null;
        PlayMg(name, _ =>
        {
            var stage = One<MG.ClicksInTheRightOrder.MmgClicksInTheRightOrderStage>(name);
            pieces = Many<MG.ClicksInTheRightOrder.MmgClicksInTheRightOrderObject>(stage, "Piece", 2, typeof(CanvasGroup));
            With(stage, ("_clicksInTheRightOrder", pieces.Select(p => new MG.ClicksInTheRightOrder.MmgClicksInTheRightOrderStage.CorrectClick { ObjToClick = p, ActionSteps = new() }).ToArray()),
                ("_wrongClicks", Enumerable.Range(0, 3).Select(_ => new MG.ClicksInTheRightOrder.MmgClicksInTheRightOrderStage.WrongClick { ActionSteps = new() }).ToArray()));
        });
        Click(pieces[0]);
        Frames(5);
        Click(pieces[0]);   // wrong: the second piece comes next; the stage restarts
        Frames(10);
        Assert.Contains("\"ClicksCounter\":0", SavedState(name).GetSerializedStageState(0));
        Click(pieces[0]);
        Frames(5);
        Click(pieces[1]);
        AssertWon(name);
        NoErrors();
    }

    // ---- row 44: Final riddle ----
    [Fact]
    public void Row44_Finalriddle_pieces_rotated_home()
    {
        const string name = "mg_finalriddle";
        MG.Finalriddle.MgFinalriddleItem[] items = null;
        PlayMg(name, _ =>
        {
            var stage = One<MG.Finalriddle.MgFinalriddleStage>(name);
            items = Many<MG.Finalriddle.MgFinalriddleItem>(stage, "Item", 3);
            foreach (var i in items) With(i, ("_winGroup", Piece<CanvasGroup>(i, "Win")));
            With(stage, ("_items", items), ("_longWays", Many<Transform>(stage, "Long", 3)), ("_circleWays", Many<Transform>(stage, "Circle", 3)),
                ("_defaultState", new[] { 1, 2, 0 }));
        });
        Click(items[1]);   // slot 0 holds item 1: the three pieces rotate
        Wait(1.2f);
        Assert.False(Won(name));
        Click(items[2]);
        Wait(1.2f);
        AssertWon(name);
        NoErrors();
    }
}
