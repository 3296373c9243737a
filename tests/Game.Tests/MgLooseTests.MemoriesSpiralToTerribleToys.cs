/*
 * Each test builds one mini-game in PlayMg's builder callback and then plays it with simulated
 * pointer input (clicks, drags, pick-and-drop, held presses). The builder creates the stage's
 * objects and hands them their fields by name through With. The tests check the win event or the
 * saved state, and each ends with NoErrors. Locals declared before PlayMg are null until the
 * builder runs, and the input steps read them afterwards. EvilPrincess and TerribleToys are
 * builders shared by two tests each; in each pair one test starts from a saved State passed as
 * PlayMg's third argument. Waits and frame counts give animations time to finish before the
 * asserts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MG.Base;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Mini-games of the loose Mg*/Mmg* files, Memories spiral .. Terrible toys hearts; builders in MgLooseTests.cs.</summary>
public partial class MgLooseTests
{
    // ---- Memories spiral ----
    [Fact]
    public void Memories_pieces_dropped_in_the_order_that_spirals_them_home_after_a_wrong_order()
    {
        const string name = "mg_memories";
        MemoryPiece[] pieces = null;
        PlayMg(name, _ =>
        {
            var stage = Stage<MgMemoriesStage>(BuildMg<MgStagedManager>(name));
            var ui = UiCanvas(stage.transform);
            var points = Many<Transform>(ui, "Point", 3);
            // The three points lie at x 0, 200 and 400 on y 0.
            for (int i = 0; i < 3; i++) At(points[i], i * 200, 0);
            var layer = Piece<Transform>(ui, "Pieces");
            pieces = Many<MemoryPiece>(layer, "Memory", 2, typeof(Image));
            // The pieces start at (-300, 250) and (-100, 250), away from every point, so each one
            // must be carried.
            for (int i = 0; i < 2; i++) At(pieces[i], i * 200 - 300, 250);
            // With _isWithWaypoints false, the stage works from the points directly, without
            // waypoints.
            With(stage, ("_isWithWaypoints", false), ("_points", points), ("_memoryPieces", pieces), ("_dragLayer", Piece<Transform>(ui, "Drag")), ("_piecesLayer", layer));
        });
        foreach (var i in new[] { 0, 1 }) { PickDrop(pieces[i], Vector3.zero); Wait(0.5f); }  // the first dropped ends outermost: wrong order
        Wait(2);
        // After the wrong order the pieces go back, and the saved state must then contain the text
        // [-1,-1].
        Assert.Contains("[-1,-1]", SaverAdapter.GetString(name));
        // The reverse order, piece 1 first and piece 0 second, is the one the test expects to win.
        foreach (var i in new[] { 1, 0 }) { PickDrop(pieces[i], Vector3.zero); Wait(0.5f); }
        AssertWon(name);
        NoErrors();
    }

    // ---- Milverton's fears ----
    [Fact]
    public void MilvertonsFears_piece_picked_up_and_dropped_on_its_point_swaps_the_occupant()
    {
        const string name = "mg_milvertonsfears";
        MgMilvertonsFearsPiece piece = null;
        MgMilvertonsFearsPoint[] points = null;
        PlayMg(name, _ =>
        {
            var stage = Stage<MgMilvertonsFearsFirstStage>(BuildMg<MgStagedManager>(name));
            var ui = UiCanvas(stage.transform);
            var group = Piece<CanvasGroup>(ui, "Group");
            points = Many<MgMilvertonsFearsPoint>(group, "Point", 2);
            var pieces = Many<MgMilvertonsFearsPiece>(group, "Piece", 2, typeof(Image));
            for (int i = 0; i < 2; i++)
            {
                At(points[i], 300 * i - 150, 0);
                At(pieces[1 - i], 300 * i - 150, 0);
                // Worked for i = 0: point 0 sits at x -150 and piece 1 is placed on it, while
                // piece 0 records point 1 as its current point and point 0 as its correct one.
                // Each piece therefore starts on the other's point, and one drop fixes both.
                With(pieces[i], ("_currentPoint", points[1 - i]), ("_correctPoint", points[i]), ("_minPlaceDistance", 50f));
            }
            piece = pieces[0];
            // the carried piece's layer, drawn over the group of pieces in place
            With(stage, ("_canvasGroup", group), ("_dragPieceRoot", Piece<Transform>(ui, "Drag")), ("_setPieces", pieces), ("_setPoints", points));
        });
        PickDrop(piece, points[0].transform.position);   // it follows the pointer, dropped on its point; the piece there takes the freed one
        AssertWon(name);
        NoErrors();
    }

    // ---- Mysterious systems (untangle) ----
    [Fact]
    public void MysteriousSystems_knot_moved_until_no_ropes_cross()
    {
        const string name = "mg_mysterioussystems";
        MysteriousKnot knot = null;
        PlayMg(name, _ =>
        {
            var mg = BuildMg<MgMysteriousSystemsManager>(name);
            var knots = Many<MysteriousKnot>(mg, "Knot", 4);
            // Rope 0 joins knots 0 and 1, from (0,0) to (200,200), and rope 1 joins knots 2 and 3,
            // from (0,200) to (200,0). The two ropes cross at (100,100).
            var at = new[] { new Vector3(0, 0), new Vector3(200, 200), new Vector3(0, 200), new Vector3(200, 0) };
            for (int i = 0; i < 4; i++)
            {
                // The collider gives each knot a radius of 40 that can be picked up with the
                // pointer.
                knots[i].gameObject.AddComponent<CircleCollider2D>().radius = 40;
                knots[i].transform.position = at[i];
                With(knots[i], ("_mysteriousSystems", mg), ("_setDropPoint", Piece<MysteriousDropPoint>(mg, "Drop" + i)), ("_correctPoint", knots[i].transform),
                    ("_knotRenderer", knots[i].gameObject.AddComponent<SpriteRenderer>()), ("_setSounds", new List<AudioClip> { null }));
            }
            knot = knots[1];
            var lines = Enumerable.Range(0, 2).Select(i => With(Piece<MysteriousLineLogic>(mg, "Rope" + i, typeof(LineRenderer)),
                ("_lineStart", knots[i * 2].transform), ("_lineEnd", knots[i * 2 + 1].transform))).ToList();
            // SetRenderer is assigned after With, from the LineRenderer added when the rope was
            // created.
            foreach (var l in lines) l.SetRenderer = l.GetComponent<LineRenderer>();
            With(mg, ("_setLines", lines), ("_setKnots", knots.ToList()), ("_visualLines", new List<LineRenderer>()), ("_connectionKnot", Piece<SpriteRenderer>(mg, "Connection")),
                ("_ropeGreenMaterial", new Material((Shader)null)), ("_ropeRedMaterial", new Material((Shader)null)));
        });
        Wait(3);
        Assert.False(PlayerInfo.Instance.IsEventDone(name, "win_" + name), "the ropes start crossed");
        // Knot 1 moves to (100,-200). Rope 0 then runs from (0,0) to (100,-200), where x+y goes
        // from 0 to -100. It never reaches rope 1's line x+y=200, so the ropes no longer cross.
        PickDrop(knot, new Vector3(100, -200));   // dropped where its rope crosses no other
        AssertWon(name);
        NoErrors();
    }

    // ---- Pursuit (rotating pieces) ----
    [Fact]
    public void Pursuit_selected_piece_rotated_back_to_position_zero()
    {
        const string name = "mg_pursuit";
        Button piece = null, rotate = null;
        PlayMg(name, _ =>
        {
            var stage = Stage<global::MgPursuitStage>(BuildMg<MgStagedManager>(name));
            var group = Piece<CanvasGroup>(UiCanvas(stage.transform), "Group");
            var puzzle = Piece<MgPursuitPuzzle>(group, "Puzzle");
            With(puzzle, ("_add", Scenes.Obj("Add", puzzle.transform, false)));
            // The select button passes index 0, the only puzzle, to SelectPuzzle.
            piece = Btn(puzzle, "Select", () => stage.SelectPuzzle(0));
            rotate = At(Btn(group, "Rotate", stage.RotatePuzzle), 300, -200);
            // The puzzle starts at rotation position 2.
            With(stage, ("_puzzles", new[] { puzzle }), ("_startRotations", new[] { 2 }), ("_canvasGroup", group), ("_progressBarCell", Piece<Image>(stage, "Progress")),
                ("_path", Piece<Image>(stage, "Path")), ("_puzzleField", Scenes.Obj("Field", stage.transform)), ("_fader", Piece<CanvasGroup>(stage, "Fader")));
        });
        // The piece is selected first, because RotatePuzzle acts on the selected puzzle.
        Click(piece);
        Click(rotate);     // position 2 turns on to 0
        AssertWon(name);
        NoErrors();
    }

    // ---- Release (blades) ----
    [Fact]
    public void Release_rows_slid_so_both_blades_drop_together_after_an_uneven_drop_fails()
    {
        const string name = "mg_release";
        MgReleaseBoard board = null;
        MgReleaseAxe blade = null;
        PlayMg(name, _ =>
        {
            var stage = Stage<MgReleaseFirstStage>(BuildMg<MgStagedManager>(name));
            var prefabs = Scenes.Obj("Prefabs", stage.transform, false).transform;
            // a row's buttons, at its ends, on the stage's button canvas
            var pack = Piece<MgReleaseButtonPack>(prefabs, "Buttons", typeof(RectTransform));
            With(pack, ("_leftButton", At(Btn(pack, "Left"), -300, 0)), ("_rightButton", At(Btn(pack, "Right"), 300, 0)));
            var row = Piece<MgReleaseRow>(prefabs, "Row");
            // The row prefab starts with an empty block list for the board to fill.
            row.Blocks = new List<MgReleaseBlock>();
            board = Piece<MgReleaseBoard>(stage, "Board");
            board.CustomCellDrawing = new bool[4, 2];
            // Only cells [0,0], [1,0] and [1,1] of the 4 by 2 grid are marked; the rest are left
            // false.
            board.CustomCellDrawing[0, 0] = board.CustomCellDrawing[1, 0] = board.CustomCellDrawing[1, 1] = true;
            var pivot = Piece<Transform>(stage, "Pivot");
            pivot.position = new Vector3(-150, 100);   // blocks of 100: columns -150..150, rows 100 and 0
            With(board, ("_pivot", pivot), ("_setBlockPrefab", Piece<MgReleaseBlock>(prefabs, "Block")), ("_setRowPrefab", row),
                ("_setButtonPackPrefab", pack), ("_buttonCanvas", UiCanvas(stage.transform).GetComponent<Canvas>()), ("_scaler", 100f), ("_rows", 2), ("_columns", 4),
                ("_blockRows", new List<MgReleaseRow>()), ("_spawnedBlocks", new List<MgReleaseBlock>()));
            var axes = Many<MgReleaseAxe>(stage, "Blade", 2);
            for (int i = 0; i < 2; i++)
            {
                // Blade 0 hangs at (-150, 200) with x index 0 and blade 1 at (-50, 200) with x
                // index 1. Both start with y -1, above the board.
                axes[i].transform.position = new Vector3(100 * i - 150, 200);
                With(axes[i], ("_setStage", stage), ("_setBoard", board), ("x", i), ("y", -1));
            }
            blade = axes[0];
            With(stage, ("_setBoard", board), ("_setAxes", axes.ToList()));
        });
        // Each slide gets 2.2 seconds to finish, with any blade drop, before the next click.
        void Right(int row) { Click(board.BlockRows[row].SetButtonPack.RightButton); Wait(2.2f); }
        // The first slide uses a plain click, because the state is checked at 1.2 seconds,
        // mid-way, rather than after the full wait.
        Click(board.BlockRows[0].SetButtonPack.RightButton);
        Wait(1.2f); // the top row slid away: one blade falls to the bottom, the other stops on the lower block
        // Blade 0 has stopped at row 1.
        Assert.Equal(1, blade.Y);
        Wait(3);    // the stage failed and restarts: the blades are back above the board
        Assert.Equal(-1, blade.Y);
        // Row 1 is slid before row 0; this is the order the test expects to end in a win.
        Right(1);
        Right(0);
        AssertWon(name);
        NoErrors();
    }

    // ---- Shooting crossbow ----
    [Fact]
    public void Shooting_slider_aims_the_crossbow_at_the_target_and_a_click_shoots()
    {
        const string name = "mg_shooting";
        Slider height = null;
        MgShootingAim aim = null;
        PlayMg(name, _ =>
        {
            var stage = Stage<MgShootingStage>(BuildMg<MgStagedManager>(name));
            var ui = UiCanvas(stage.transform);
            aim = Body<MgShootingAim>(ui, "Aim", Vector3.zero, true);
            // Three empty sprite slots for the aim.
            With(aim, ("_aimSprites", new Sprite[3]));
            var target = Scenes.Obj("Target", stage.transform);
            // The green target mark sits 50 above the origin, where the aim starts.
            With(Body<MgShootingTarget>(target.transform, "Mark", new Vector3(0, 50)), ("type", TargetType.green));
            var sliders = Many<Slider>(ui, "Slider", 3, typeof(Image));
            for (int i = 0; i < 3; i++) At(sliders[i], 350 * i - 350, -250, 250, 40);
            // The middle of the three sliders controls the height.
            height = sliders[1];
            // Every slider starts at 0.5, the middle of its range.
            With(stage, ("_aim", aim), ("_crossbow", Scenes.Obj("Crossbow", stage.transform)), ("_aimRotate", Scenes.Obj("AimRotate", stage.transform)),
                ("_arrow", Scenes.Obj("Arrow", stage.transform)), ("_targets", new[] { target }), ("_sliderValues", new[] { 0.5f, 0.5f, 0.5f }), ("_sliders", sliders),
                ("_canvasGroup", Piece<CanvasGroup>(stage, "Group")));
        });
        Drag(height, SliderPoint(height, 1));       // the height slider lowers the aim onto the target
        Wait(0.6f);
        ClickAt(aim.transform.position + new Vector3(30, 30));   // a click on the aim's ring (the target lies under its centre)
        AssertWon(name);
        NoErrors();
    }

    // ---- Shrew story rings ----
    [Fact]
    public void Shrewstory_ring_held_and_turned_turns_its_linked_ring_too()
    {
        const string name = "mg_shrewstory";
        MgShrewstoryCircle ring = null;
        PlayMg(name, _ =>
        {
            var stage = Stage<MgShrewstoryStage>(BuildMg<MgStagedManager>(name));
            // two rings round the centre, the inner one (radius 150) over the outer (300)
            var rings = Many<MgShrewstoryCircle>(stage, "Ring", 2, typeof(CircleCollider2D), typeof(SpriteRenderer));
            // Worked: ring 0 gets radius 150 and sorting order 1, and ring 1 gets radius 300 and
            // sorting order 0.
            for (int i = 0; i < 2; i++) (rings[i].GetComponent<CircleCollider2D>().radius, rings[i].GetComponent<SpriteRenderer>().sortingOrder) = (150 * (i + 1), 1 - i);
            With(rings[0], ("_connectedCircles", new[] { rings[1] }), ("_correctZ", 90f), ("_epsilonDifference", 5f), ("_isInverted", true));
            // The targets of 90 and 270 are half a turn apart. A single quarter-turn drag of the
            // inner ring has to bring both rings within 5 degrees of their targets.
            With(rings[1], ("_connectedCircles", new MgShrewstoryCircle[0]), ("_correctZ", 270f), ("_epsilonDifference", 5f));
            ring = rings[0];
            With(stage, ("_setCircles", rings), ("_isLastStage", true));
        });
        // The drag starts at (100,0), which is inside the inner ring's radius of 150, so that ring
        // is the one held.
        DragFrom(new Vector3(100, 0), new Vector3(0, 100));   // the inner ring held at its right, turned a quarter round its centre
        AssertWon(name);
        NoErrors();
    }

    // ---- Video tiles (rows/columns) ----
    [Fact]
    public void Video_tile_dragged_sideways_shifts_its_column_into_place()
    {
        const string name = "mg_video";
        MgVideoPiece tile = null;
        PlayMg(name, _ =>
        {
            var stage = Stage<MgVideoStage>(BuildMg<MgStagedManager>(name));
            var manager = Piece<MgVideoPieceManager>(stage, "Pieces");
            var prefabs = Scenes.Obj("Prefabs", stage.transform, false).transform;
            var tiles = Many<MgVideoPiece>(manager, "Tile", 2, typeof(BoxCollider2D));
            for (int i = 0; i < 2; i++)
            {
                tiles[i].GetComponent<BoxCollider2D>().size = new Vector2(100, 100);
                // Tile 0 stands at x -50 and tile 1 at x 50, matching the two column points.
                tiles[i].transform.position = new Vector3(100 * i - 50, 0);
                tiles[i].InitialPosition = new MgVideoPiecePosition { PieceX = i };
                tiles[i].CurrentPosition = new MgVideoPiecePosition { PieceX = i };
                // Each tile's correct column is the other tile's current one, so one swap solves
                // the board.
                tiles[i].CorrectPosition = new MgVideoPiecePosition { PieceX = 1 - i };
                With(tiles[i], ("_pieceImage", tiles[i].gameObject.AddComponent<SpriteRenderer>()));
            }
            tile = tiles[0];
            manager.VideoPieces = tiles.ToList();
            // A drag must move more than _minMoveDelta (10) to count.
            With(manager, ("_mgVideoStage", stage), ("_sizeXScaler", 100f), ("_sizeYScaler", 100f), ("_minMoveDelta", 10f), ("_rowSelection", Scenes.Obj("Row", prefabs)),
                ("_columnSelection", Scenes.Obj("Column", prefabs)), ("_rowPoints", new List<Vector3> { Vector3.zero }), ("_columnPoints", new List<Vector3> { new Vector3(-50, 0), new Vector3(50, 0) }),
                ("_swapSounds", new AudioClip[0]));
            With(stage, ("_videoPieceManager", manager));
        });
        Drag(tile, ScreenPoint(new Vector3(50, 0)));    // dragged sideways: its column follows and the other tile gives way
        AssertWon(name);
        NoErrors();
    }

    // ---- Mike's stuff swap ----
    [Fact]
    public void MikesStuff_pieces_sharing_colour_or_shape_swapped_into_their_slots()
    {
        const string name = "mg_mikesstuff";
        MikePieceSlots[] slots = null;
        MikePiece[] pieces = null;
        PlayMg(name, _ =>
        {
            var stage = Stage<MikesStuffStage>(BuildMg<MgStagedManager>(name));
            var manager = With(Piece<MikesPieceManager>(stage, "Manager"), ("_mikesStuffStage", stage));
            var looks = new[] { (0, 0), (1, 1), (1, 0) };   // (colour, shape) of pieces 0..2
            pieces = Many<MikePiece>(stage, "Piece", 3);
            slots = Enumerable.Range(0, 3).Select(i => Body<MikePieceSlots>(stage, "Slot" + i, new Vector3(200 * i - 200, 0), size: 120)).ToArray();
            // Slot i starts holding piece held[i]: slot 0 holds piece 2, slot 1 holds piece 0 and
            // slot 2 holds piece 1. Every slot wants piece i.
            var held = new[] { 2, 0, 1 };
            for (int i = 0; i < 3; i++)
            {
                With(pieces[i], ("_mainImage", pieces[i].gameObject.AddComponent<SpriteRenderer>()), ("_setColor", (MikePieceColor)looks[i].Item1),
                    ("_setType", (MikePieceType)looks[i].Item2), ("_highlightRing", Piece<SpriteRenderer>(pieces[i], "Ring")));
                // Each held piece is moved onto its slot's position.
                pieces[held[i]].transform.position = slots[i].transform.position;
                With(slots[i], ("_mikesPieceManager", manager), ("_heldPiece", pieces[held[i]]), ("_correctPiece", pieces[i]), ("_initialPiece", pieces[held[i]]),
                    ("_setColor", (MikePieceColor)looks[i].Item1), ("_setType", (MikePieceType)looks[i].Item2));
            }
            With(stage, ("_pieceSlots", slots.ToList()), ("_mikePieces", pieces.ToList()));
        });
        void Swap(int a, int b) { Click(slots[a]); Click(slots[b]); Wait(1.1f); }
        Unlocked();
        Swap(1, 2);     // differing in both colour and shape: refused
        Assert.Same(pieces[0], slots[1].HeldPiece);
        // Swap(0,1) exchanges piece 2 (colour 1, shape 0) with piece 0 (colour 0, shape 0), which
        // share shape 0. Slot 1 then holds piece 2. Swap(1,2) exchanges piece 2 with piece 1
        // (colour 1, shape 1), which share colour 1. Each piece ends in its own slot.
        Swap(0, 1);
        Swap(1, 2);
        AssertWon(name);
        NoErrors();
    }

    // ---- Breaking lock (bars) ----
    [Theory]
    [InlineData(0, 0)]
    [InlineData(150, 100)]   // the stage away from the origin
    public void Breakinglock_bar_dragged_until_the_target_covers_the_win_point(float x, float y)
    {
        const string name = "mg_breakinglock";
        MmgBreakinglockObject bar = null;
        PlayMg(name, _ =>
        {
            var stage = Stage<MmgBreakinglockStage>(BuildMg<MgStagedManager>(name));
            bar = Body<MmgBreakinglockObject>(stage, "Bar", Vector3.zero);
            // The 200 by 60 collider is the area that can be grabbed.
            bar.GetComponent<BoxCollider2D>().size = new Vector2(200, 60);
            var body = bar.gameObject.AddComponent<Rigidbody2D>();
            // A kinematic body with no gravity moves only where the stage drives it.
            body.bodyType = RigidbodyType2D.Kinematic;
            body.gravityScale = 0;
            var win = Scenes.Obj("WinPoint", stage.transform);
            // The win point sits 200 to the right of the stage's origin.
            win.transform.localPosition = new Vector3(200, 0);
            With(stage, ("_canvasGroup", Piece<CanvasGroup>(stage, "Group")), ("_objects", new[] { bar }), ("_target", bar), ("_winPosition", win));
            // Moving the stage after building it moves the bar and win point with it. For the case
            // (150, 100), the win point ends up at (350, 100).
            stage.transform.position = new Vector3(x, y);
        });
        Down(bar);     // the bar follows the pointer along its axis
        // Points at the win point's world position, which is why the stage offset is added.
        PointAt(new Vector3(200 + x, y));
        Wait(2);
        Up();
        AssertWon(name);
        NoErrors();
    }

    // ---- Enchantment (sun/moon) ----
    [Fact]
    public void Enchantment_steps_in_order_with_the_moon_step_under_the_moon()
    {
        const string name = "mg_enchantment";
        ClickZone[] steps = null;
        Button light = null;
        PlayMg(name, _ =>
        {
            var mg = BuildMg<MmgEnchantment>(name);
            steps = Enumerable.Range(0, 2).Select(i => Body<ClickZone>(mg, "Step" + i, new Vector3(300 * i - 150, 0), size: 120)).ToArray();
            for (int i = 0; i < 2; i++)
            {
                // Copies the loop variable, because the lambda would otherwise capture the single
                // i shared by the for loop and read its final value.
                int index = i;
                var save = new UnityEngine.Events.UnityEvent();
                save.AddListener(() => mg.Save(index));
                // A click on step i runs a single UnityEvent step that calls Save(i).
                steps[i].ActionSteps = new List<ActionStep> { new ActionStep { Steptype = STEPTYPE.UNITYEVENT, Event = save } };
            }
            light = At(Btn(UiCanvas(mg.transform), "Light", mg.ChangeLight), 0, -200);
            // The right order is step 0, then step 1. Step 1 depends on the light and needs the
            // moon (IsSun false).
            With(mg, ("_rightStructOrder", new List<MmgEnchantmentData> { new MmgEnchantmentData { Actions = steps[0] },
                new MmgEnchantmentData { Actions = steps[1], DependsOnLight = true, IsSun = false } }),
                ("animator", mg.gameObject.AddComponent<Animator>()), ("_sun", new List<ActionStep>()), ("_moon", new List<ActionStep>()), ("_loseSteps", new List<ActionStep>()));
        });
        Click(steps[0]);
        Click(steps[1]);   // the moon step under the sun: the enchantment starts over
        Frames(3);
        // After the failed order, both saved event flags are back to false.
        Assert.Contains("\"Events\":[false,false]", SaverAdapter.GetString(name));
        Unlocked();
        Click(steps[0]);
        Click(light);                // the moon rises
        Unlocked();
        Click(steps[1]);
        AssertWon(name);
        NoErrors();
    }

    // ---- Evil princess weapons ----
    [Fact]
    public void EvilPrincess_weapons_placed_in_their_zones_then_the_lever_beats_the_enemies()
    {
        const string name = "mg_evilprincess";
        MmgEvilPrincessDraggableObject[] weapons = null;
        MmgEvilPrincessDropZone[] zones = null;
        Button lever = null;
        PlayMg(name, _ => lever = EvilPrincess(name, out weapons, out zones));
        // Weapon i is dropped on zone i, the zone it belongs in.
        for (int i = 0; i < 2; i++) PickDrop(weapons[i], zones[i].transform.position);
        // An accepted weapon is reparented under its zone.
        Assert.Same(zones[1].transform, weapons[1].transform.parent);
        Click(lever);
        AssertWon(name);
        NoErrors();
    }

    [Fact]
    public void EvilPrincess_zone_holding_a_saved_weapon_turns_a_second_one_away()
    {
        const string name = "mg_evilprincess";
        MmgEvilPrincessDraggableObject[] weapons = null;
        MmgEvilPrincessDropZone[] zones = null;
        // The saved state restores a selection before any input.
        PlayMg(name, _ => EvilPrincess(name, out weapons, out zones), new MmgEvilPrincessStage.State { Selected = new[] { 1, 0, 0, 0 } });
        // The restored selection puts weapon 0 back under zone 0.
        Assert.Same(zones[0].transform, weapons[0].transform.parent);
        PickDrop(weapons[1], zones[0].transform.position);
        Assert.Same(zones[0].transform, weapons[0].transform.parent);
        // Zone 0 keeps weapon 0, and weapon 1 is not taken in.
        Assert.NotSame(zones[0].transform, weapons[1].transform.parent);
        NoErrors();
    }

    /// <summary>Two weapons on their racks, two drop zones (weapon i wins in zone i) and the lever, which is returned.</summary>
    static Button EvilPrincess(string name, out MmgEvilPrincessDraggableObject[] weapons, out MmgEvilPrincessDropZone[] zones)
    {
        var stage = Stage<MmgEvilPrincessStage>(BuildMg<MgStagedManager>(name));
        // Each weapon sits under its own rack, at (-200, -75) and (-200, 75), so a weapon's
        // starting parent is its rack.
        weapons = Enumerable.Range(0, 2).Select(i => Body<MmgEvilPrincessDraggableObject>(Scenes.Obj("Rack" + i, stage.transform).transform, "Weapon", new Vector3(-200, 150 * i - 75), true, 80)).ToArray();
        zones = Enumerable.Range(0, 2).Select(i =>
        {
            // The zones mirror the racks at x 200, with 100-wide bodies.
            var z = Body<MmgEvilPrincessDropZone>(stage, "Zone" + i, new Vector3(200, 150 * i - 75), size: 100);
            z._correctSteps = new List<ActionStep>();
            z._wrongSteps = new List<ActionStep>();
            return z;
        }).ToArray();
        var lever = At(Btn(UiCanvas(stage.transform), "Lever"), 0, -250);
        With(stage, ("_draggableObjects", weapons), ("_dropZones", zones), ("_weapons", Many<CanvasGroup>(stage, "WeaponView", 2)), ("_enemies", Many<CanvasGroup>(stage, "Enemy", 2)),
            ("_canvasGroup", Piece<CanvasGroup>(stage, "Group")), ("_winSelection", new[] { 1, 2 }), ("_leverBtn", lever),
            ("_onLeverClickSteps", new List<ActionStep>()), ("_onLeverClickEndSteps", new List<ActionStep>()));
        return lever;
    }

    // ---- Game with ghosts (shell game) ----
    [Fact]
    public void GameWithGhosts_correct_card_found_after_the_shuffle_then_the_final_card()
    {
        const string name = "mg_gamewithghosts";
        MmgGameWithGhostsManager manager = null;
        MmgGameWithGhostsCard correct = null;
        MmgGameWithGhostsFinalCard final = null;
        PlayMg(name, _ =>
        {
            var stage = Stage<MmgGameWithGhostsStage>(BuildMg<MgStagedManager>(name));
            // The stage is limited to two rounds.
            stage.MaxStages = 2;
            var indicator = Piece<MmgGameWithGhostStageIndicator>(stage, "Indicator");
            With(indicator, ("_checkMarks", Many<Image>(indicator, "Mark", 2).ToList()));
            manager = Piece<MmgGameWithGhostsManager>(UiCanvas(stage.transform), "Table");
            var top = Piece<Transform>(manager, "Top");
            var cards = Many<MmgGameWithGhostsCard>(manager, "Card", 2, typeof(Image));
            for (int i = 0; i < 2; i++)
            {
                At(cards[i], i * 200 - 100, 0);
                // Only card 0 is marked correct, and both cards draw on the shared top layer.
                With(cards[i], ("_topLayer", top), ("_setRenderer", cards[i].GetComponent<Image>()), ("_isCorrect", i == 0));
            }
            correct = cards[0];
            MmgGameWithGhostsHand Hand(string n) { var h = Piece<MmgGameWithGhostsHand>(manager, n); return With(h, ("_setHandOpen", Scenes.Obj("Open", h.transform)), ("_setHandClosed", Scenes.Obj("Closed", h.transform))); }
            final = With(At(Piece<MmgGameWithGhostsFinalCard>(manager, "FinalCard", typeof(Image)), 0, -150), ("_setManager", manager));
            // The final card starts hidden; the wait below expects it to be shown for the final
            // round.
            final.gameObject.SetActive(false);
            With(manager, ("_setStageManager", stage), ("_lHand", Hand("LeftHand")), ("_rHand", Hand("RightHand")), ("_correctCard", correct), ("_finalCard", final),
                ("_swapTime", 0.3f), ("_setCards", cards.ToList()), ("_shuffleAudio", new List<AudioClip> { null }));
            With(stage, ("_stageIndicator", indicator));
        });
        // Clicks are only made once the cards are unlocked after the shuffle.
        Until(() => !manager.CardsLocked, "the shuffle");
        Unlocked();
        Click(correct);
        Until(() => final.gameObject.activeSelf && !manager.CardsLocked, "the final round");
        Unlocked();
        Click(final);
        AssertWon(name);
        NoErrors();
    }

    // ---- Main characters swap ----
    [Fact]
    public void MainCharacters_two_figures_clicked_swap_places()
    {
        const string name = "mg_maincharacters";
        MmgMainCharactersFigure[] figures = null;
        PlayMg(name, _ =>
        {
            var stage = Stage<MmgMainCharactersStage>(BuildMg<MgStagedManager>(name));
            var group = Piece<CanvasGroup>(UiCanvas(stage.transform), "Group");
            figures = Many<MmgMainCharactersFigure>(group, "Figure", 2, typeof(Image));
            foreach (var f in figures) With(f, ("_addObj", Scenes.Obj("Add", f.transform, false)));
            // The figures start at positions {0,1} and win at {1,0}, at x -100 and 100. Swapping
            // the two figures once gives the winning order.
            With(stage, ("_figures", figures), ("_winPositions", new[] { 1, 0 }), ("_startPositions", new[] { 0, 1 }), ("_points", new[] { new Vector2(-100, 0), new Vector2(100, 0) }),
                ("_canvasGroup", group));
        });
        Click(figures[0]);
        Click(figures[1]);
        AssertWon(name);
        NoErrors();
    }

    // ---- Terrible toys hearts ----
    [Fact]
    public void TerribleToys_heart_taken_swapped_and_placed_in_the_right_slots()
    {
        const string name = "mg_terribletoys";
        MmgTerribleToysSlot[] slots = null;
        // With two slots, the two hearts sit in each other's slots and no slot is spare.
        PlayMg(name, _ => slots = TerribleToys(name, 2));
        Click(slots[0]);   // take the heart
        Click(slots[1]);   // put it here and take this one
        Unlocked();
        Click(slots[0]);   // put that one in the emptied slot
        AssertWon(name);
        NoErrors();
    }

    [Fact]
    public void TerribleToys_saved_with_a_slot_emptied_and_no_heart_held_resumes_and_is_solved()
    {
        const string name = "mg_terribletoys";
        MmgTerribleToysSlot[] slots = null;
        // the first heart was moved to the spare slot before the save
        PlayMg(name, _ => slots = TerribleToys(name, 3), new MmgTerribleToysFirstStage.State { slotHearts = new List<int> { -1, 1, 0 }, healdHeartIndex = -1 });
        Click(slots[2]);   // take it back
        Click(slots[1]);   // put it here and take this one
        Unlocked();
        Click(slots[0]);   // put that one in the emptied slot
        AssertWon(name);
        NoErrors();
    }

    /// <summary>Two hearts in the first two of slotCount slots, each slot wanting the other's heart; further slots are spare, wanting none.</summary>
    static MmgTerribleToysSlot[] TerribleToys(string name, int slotCount)
    {
        var stage = Stage<MmgTerribleToysFirstStage>(BuildMg<MgStagedManager>(name));
        var hearts = Piece<Transform>(stage, "Hearts");
        var set = Many<MmgTerribleToysHeart>(hearts, "Heart", 2);
        foreach (var h in set) With(h, ("_highlightImage", Piece<Image>(h, "Highlight")));
        // The slots lie at x -100, 100, 300 and so on, 200 apart.
        var slots = Enumerable.Range(0, slotCount).Select(i => Body<MmgTerribleToysSlot>(stage, "Slot" + i, new Vector3(200 * i - 100, 0), size: 120)).ToArray();
        for (int i = 0; i < 2; i++)
        {
            set[i].transform.localPosition = slots[i].transform.localPosition;
            // Slot i starts with heart i and wants heart 1-i, so the two hearts have to trade
            // slots.
            With(slots[i], ("_setHeart", set[i]), ("_initialHeart", set[i]), ("_correctHeart", set[1 - i]));
        }
        With(stage, ("_heartSlots", slots.ToList()), ("_setHearts", set.ToList()), ("_hearts", hearts));
        return slots;
    }
}
