/*
 * Drives one mini-game per fact, mostly end to end. Each fact builds a small stage in code inside
 * the callback it passes to PlayMg. Pieces are created with Piece, Btn, Body and Zone, placed with
 * At, and the stage's fields are wired by name through With. The fact then feeds input through
 * clicks, drags, presses, hovers and frame steps, and checks the result with Won, AssertWon and
 * plain asserts on transforms, colours and saved flags. Setup helpers such as Snakecatch, Ride,
 * Trespasser, PastTwo and Pursuit build one shared layout that several facts reuse with different
 * moves. Objects built inside a callback reach the fact body through locals declared before
 * PlayMg. Those locals are filled only once setup has run. The player flag replay_unlocked_<id>
 * staying false is used as proof that a game is not yet won.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MG.Base;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Mini-games Setting trap .. Who's next and Evil pumpkins, with the larger ones of the rest (Paul's trips, Riding a horse, Past two, Pursuit 2); second part of MgOpenSafeToEvilPumpkinsTests.</summary>
public partial class MgOpenSafeToEvilPumpkinsTests
{
    // ---- Setting trap ----
    [Fact]
    public void Settingtrap_tapping_a_fallen_item_matching_the_task_fills_the_bar()
    {
        // Declared outside the setup callback so the fact body can click the circle and read the
        // bar's padding after PlayMg has run the callback.
        Button circle = null;
        RectMask2D bar = null;
        PlayMg("mg_settingtrap", _ =>
        {
            var stage = UiStaged<MG.Settingtrap.MgSettingtrapStage>("mg_settingtrap");
            // The click circle sits at (0, -200). Both focus image lists are empty, so neither a
            // right nor a wrong click has an image to highlight.
            var click = With(At(Piece<MG.Settingtrap.MgSettingtrapClickObject>(stage, "circle", typeof(Image), typeof(Button)), 0, -200),
                ("_correctClickFocusImages", new Image[0]), ("_wrongClickFocusImages", new Image[0]));
            circle = click.GetComponent<Button>();
            // The button's onClick is wired by hand to the click object's OnClick, so ClickAll on
            // the button reaches the game's click handling.
            circle.onClick.AddListener(click.OnClick);
            // The falling item is the only prefab, kept under its own "prefabs" parent. It travels
            // to y -1000 over 10 seconds and counts as removable once it is 100 from where it
            // started.
            var falling = With(Piece<MG.Settingtrap.MgSettingtrapFallingObject>(Scenes.Obj("prefabs", stage.transform, false).transform, "falling", typeof(CanvasGroup)),
                ("_endPosition", new Vector2(0, -1000)), ("_duration", 10f), ("_distanceFromStartToBecomeRemovable", 100f));
            bar = At(Piece<RectMask2D>(stage, "bar"), 0, 250);
            // RectMask2D padding is (left, bottom, right, top), so w = 100 clips the top of the
            // bar. The last assert expects w to reach 0, meaning the bar is full after the single
            // needed click.
            bar.padding = new Vector4(0, 0, 0, 100);
            // One task image and one click circle. A single needed click finishes the game. Spawns
            // are at least 0.5 seconds apart, three wrong clicks are allowed, and there are no
            // progress events or wrong-click steps.
            With(stage, ("_taskImages", new[] { At(Piece<Image>(stage, "task"), -400, 250) }), ("_clickCircles", new[] { click }), ("_numberOfNeededClicks", 1), ("_minTimeBetweenSpawning", 0.5f),
                ("_progressBar", bar), ("_fallingObjectPrefabs", new[] { falling.gameObject }), ("_fallingObjectsParent", Piece<Transform>(stage, "sky")), ("_progressEvents", new MG.Settingtrap.MgSettingtrapStage.ProgressEvent[0]),
                ("_stepsOnEachWrongClick", new List<ActionStep>()), ("_numberOfWrongClicks", 3));
        });
        // Waits so that items spawn and fall before the click; clicking too early could find
        // nothing under the circle to match the task.
        Frames(120);
        ClickAll(circle);
        Won("mg_settingtrap");
        // Read after the win: the bar's top padding has gone from 100 to 0.
        Assert.Equal(0f, bar.padding.w);
    }

    // ---- Shaman village ----
    [Fact]
    public void Shamanvillage_swapping_tokens_between_connected_rings_matches_their_types()
    {
        // Filled by the setup callback with one token per ring, in ring order.
        MG.Shamanvillage.MmgShamanvillageCircle[] tokens = null;
        PlayMg("mg_shamanvillage", _ =>
        {
            var stage = UiStaged<MG.Shamanvillage.MmgShamanvillageStage>("mg_shamanvillage");
            // Two rings at x -200 and 200 (400 * i - 200), each a CanvasGroup parent for its
            // token.
            var rings = Enumerable.Range(0, 2).Select(i => At(Piece<CanvasGroup>(stage, "ring" + i), 400 * i - 200, 0)).ToArray();
            tokens = rings.Select(r =>
            {
                // Each token carries a PointerEnterHandler whose focus object is a child image,
                // and a "correct place" add object created under it.
                var t = Piece<MG.Shamanvillage.MmgShamanvillageCircle>(r, "token", typeof(PointerEnterHandler), typeof(Image));
                t.GetComponent<PointerEnterHandler>().FocusObject = Piece<Image>(t, "focus").gameObject;
                return With(t, ("_correctPlaceAdd", Scenes.Obj("ok", t.transform)));
            }).ToArray();
            // Ring i has type i but holds the token of type 1 - i, so both tokens start on the
            // wrong ring. The one connection links ring 0 and ring 1, so a swap between them puts
            // each token on the ring of its type. The rotation step is 90 degrees.
            With(stage, ("_bigCircleRotationStep", 90f), ("_bigCircles", Enumerable.Range(0, 2).Select(i => new MG.Shamanvillage.MmgShamanvillageStage.BigCircle
                { CircleTransform = rings[i].transform, BigCircleType = i, SmallCircles = new[] { tokens[i] }, SmallCirclesTypes = new[] { 1 - i } }).ToArray()),
                ("_connections", new[] { new MG.Shamanvillage.MmgShamanvillageStage.Connection { PointABigCircleIndex = 0, PointBBigCircleIndex = 1 } }));
        });
        // Clicking the two tokens in turn swaps them across the connection, which satisfies both
        // rings at once.
        ClickAll(tokens);
        Won("mg_shamanvillage");
    }

    // ---- Ships ----
    [Fact]
    public void Ships_selected_ship_moves_to_a_lit_neighbour_dot_which_is_its_goal()
    {
        Button ship = null, goal = null;
        PlayMg("mg_ships", _ =>
        {
            var stage = UiStaged<MG.Ships.MmgShipsStage>("mg_ships");
            // Two dots at x -150 and 150. Each gets a Button so it can be clicked once it lights
            // up.
            var dots = Enumerable.Range(0, 2).Select(i => At(Piece<MG.Ships.MmgShipsDotController>(stage, "dot" + i, typeof(Image), typeof(Button)), 300 * i - 150, 0)).ToArray();
            // Each dot's only neighbour is the other one, so from dot 0 the one reachable move is
            // to dot 1.
            for (int i = 0; i < 2; i++) With(dots[i], ("_adjacentDots", new[] { dots[1 - i] }));
            // The ship starts on dot 0 and is the win object, with dot 1 as its win position;
            // reaching dot 1 alone is enough to win.
            var piece = With(Piece<MG.Ships.MmgShipsMovingObjController>(stage, "ship", typeof(PointerEnterHandler), typeof(Image), typeof(Button)),
                ("_startPosition", dots[0]), ("_isWinObj", true), ("_winPosition", dots[1]));
            piece.GetComponent<PointerEnterHandler>().FocusObject = Piece<Image>(piece, "focus").gameObject;
            (ship = piece.GetComponent<Button>()).onClick.AddListener(() => stage.OnMovingObjClick(piece));
            (goal = dots[1].GetComponent<Button>()).onClick.AddListener(() => stage.OnDotClick(dots[1]));
            // No rotating objects, so only the moving ship and the two dots take part.
            With(stage, ("_movingObjects", new[] { piece }), ("_rotatingObjects", new MG.Ships.MmgShipsRotatingObjController[0]), ("_dots", dots));
        });
        // Selecting the ship is expected to light its neighbour dots.
        ClickAll(ship);
        // A lit dot becomes clickable: its image's raycastTarget turns on after the ship is
        // selected, not before.
        Assert.True(goal.GetComponent<Image>().raycastTarget);
        ClickAll(goal);
        Won("mg_ships");
    }

    // ---- Signal to Dorian ----
    [Fact]
    public void Signaltodorian_click_rotates_three_pieces_and_the_ray_lands_on_the_board()
    {
        MG.Signaltodorian.MgSignaltodorianClickObject click = null;
        PlayMg("mg_signaltodorian", _ =>
        {
            var stage = UiStaged<MG.Signaltodorian.MgSignaltodorianStage>("mg_signaltodorian");
            // A 100 x 100 board collider centred at (250, -100), the same place as piece 1 below,
            // where the ray has to land.
            var board = At(Piece<BoxCollider2D>(stage, "board"), 250, -100);
            board.size = new Vector2(100, 100);
            // Three pieces: two on the line y -100 at x -250 and 250, and a third at (0, 200) that
            // becomes the stage's centre object.
            var at = new[] { new Vector3(-250, -100, 0), new Vector3(250, -100, 0), new Vector3(0, 200, 0) };
            var pieces = at.Select((p, i) =>
            {
                var cg = Piece<CanvasGroup>(stage, "piece" + i);
                cg.transform.localPosition = p;
                var rays = new MG.Signaltodorian.MgSignaltodorianLightRay[0];
                // Only piece 0 carries a light ray, so the ray has to reach the board by the
                // pieces turning.
                if (i == 0)
                {
                    var ray = Piece<MG.Signaltodorian.MgSignaltodorianLightRay>(cg, "ray", typeof(BoxCollider2D), typeof(Image), typeof(Rigidbody2D));
                    ray.GetComponent<BoxCollider2D>().size = new Vector2(50, 50);
                    // gravityScale 0 keeps the ray's Rigidbody2D from falling under physics; it
                    // moves only with its piece.
                    ray.GetComponent<Rigidbody2D>().gravityScale = 0;
                    rays = new[] { ray };
                }
                return new MG.Signaltodorian.MgSignaltodorianStage.MovingObject { Object = cg, LightRays = rays };
            }).ToArray();
            // Two click objects at x -150 and 150, y 50. Only the first is clicked in this test.
            var clicks = Enumerable.Range(0, 2).Select(i => At(Piece<MG.Signaltodorian.MgSignaltodorianClickObject>(stage, "click" + i, typeof(CanvasGroup), typeof(Image)), 300 * i - 150, 50)).ToArray();
            click = clicks[0];
            // The first two pieces are the moving objects; the third is passed separately as the
            // centre object.
            With(stage, ("_boardCollider", board), ("_movingObjects", pieces.Take(2).ToArray()), ("_movingObjectInCenter", pieces[2]), ("_clickObjects", clicks));
        });
        // After a few idle frames the game must not be won: the ray starts off the board.
        Frames(10);
        Assert.False(SaverAdapter.CommonPlayerGetBool("replay_unlocked_mg_signaltodorian"));
        // A single click on the first click object has to be enough to bring the ray onto the
        // board collider.
        ClickAll(click);
        Won("mg_signaltodorian");
    }

    // ---- Skeleton arms ----
    [Fact]
    public void Skeletonarms_swapping_two_items_lights_both_slots_chains()
    {
        Button[] items = null;
        PlayMg("mg_skeletonarms", _ =>
        {
            var stage = UiStaged<MG.SkeletonArms.MmgSkeletonarmsStage>("mg_skeletonarms");
            items = Enumerable.Range(0, 2).Select(i =>
            {
                // Items are buttons. Each click hands the item's Image to the stage's OnItemClick,
                // and the child focus image marks the hovered one.
                var b = Piece<Button>(stage, "item" + i, typeof(Image), typeof(PointerEnterHandler));
                b.GetComponent<PointerEnterHandler>().FocusObject = Piece<Image>(b, "focus").gameObject;
                b.onClick.AddListener(() => stage.OnItemClick(b.GetComponent<Image>()));
                return b;
            }).ToArray();
            // Slot i sits at x 300 * i - 150 and owns chain i above it (y 150). That chain targets
            // item 1 - i, so each slot asks for the other item.
            var slots = Enumerable.Range(0, 2).Select(i => With(At(Piece<MG.SkeletonArms.MmgSkeletonarmsSlot>(stage, "slot" + i), 300 * i - 150, 0),
                ("_connectedChains", new[] { With(At(Piece<MG.SkeletonArms.MmgSkeletonarmsChain>(stage, "chain" + i, typeof(Image)), 300 * i - 150, 150), ("_targetItems", new[] { items[1 - i].GetComponent<Image>() })) }))).ToArray();
            // The stage's item list holds the images, in the same order as the buttons.
            With(stage, ("_items", items.Select(b => b.GetComponent<Image>()).ToArray()), ("_slots", slots));
        });
        // Clicking item 0 and then item 1 swaps them, which meets both chains' targets.
        ClickAll(items[0], items[1]);
        Won("mg_skeletonarms");
        // After the win, item 0 is parented under slot 1, the slot whose chain asked for it.
        Assert.Equal("slot1", items[0].transform.parent.name);
    }

    // ---- Snake catch ----
    /// <summary>A 5x5 hex map of sprites 100 apart: the figurine at 12, a lose cell at 11 (its first way out), a win cell at 13, a free cell at 6,
    /// obstacles elsewhere; the active cells take clicks through their colliders.</summary>
    MG.Snakecatch.CellController[] Snakecatch()
    {
        // Returned so the facts below can click cells by their index in the 5 x 5 grid, read row
        // by row.
        MG.Snakecatch.CellController[] map = null;
        PlayMg("mg_snakecatch", _ =>
        {
            var stage = Staged<MG.Snakecatch.SnakecatchController>("mg_snakecatch");
            // Only these four indices become active cells. Every other index is an obstacle, so
            // the figurine on 12 has few neighbours to use.
            var types = new Dictionary<int, MG.Snakecatch.cellType> { [6] = MG.Snakecatch.cellType.empty, [11] = MG.Snakecatch.cellType.lose, [12] = MG.Snakecatch.cellType.figurine, [13] = MG.Snakecatch.cellType.win };
            map = Enumerable.Range(0, 25).Select(i =>
            {
                // Obstacle cells are plain CellControllers with no position, collider or animator;
                // they are never clicked.
                if (!types.ContainsKey(i)) return With(Piece<MG.Snakecatch.CellController>(stage, "cell" + i), ("_type", MG.Snakecatch.cellType.obstacle));
                // Cell i goes to column i % 5 and row i / 5, at (col * 100 - 200, 200 - row *
                // 100). For example 12 lands on (0, 0), 11 on (-100, 0), 13 on (100, 0) and 6 on
                // (-100, 100).
                var cell = With(At(Piece<MG.Snakecatch.ActiveCellController>(stage, "cell" + i, typeof(Animator), typeof(BoxCollider2D)), i % 5 * 100 - 200, 200 - i / 5 * 100), ("_type", types[i]), ("_clickSounds", new List<AudioClip>()),
                    ("_enterFirurineAnimationName", "enter"), ("_exitFirurineAnimationName", "exit"), ("_blockCellAnimationName", "block"));
                // 90 x 90 colliders on a 100 spacing leave a gap between neighbours, so a click at
                // a cell's centre hits only that cell.
                cell.GetComponent<BoxCollider2D>().size = new Vector2(90, 90);
                // The animator gets three 0.2 second clips whose names match the enter, exit and
                // block names set on the cell.
                cell.GetComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController(new AnimationClip("enter", 0.2f), new AnimationClip("exit", 0.2f), new AnimationClip("block", 0.2f));
                return (MG.Snakecatch.CellController)cell;
            }).ToArray();
            // The grid size is 5 x 5. Cell 13 is the only win cell and cell 11 the only lose cell;
            // _map keeps the same index order as the returned array.
            With(stage, ("_columns", 5), ("_rows", 5), ("_winCells", new List<MG.Snakecatch.ActiveCellController> { (MG.Snakecatch.ActiveCellController)map[13] }),
                ("_loseCells", new List<MG.Snakecatch.CellController> { map[11] }), ("_map", map));
        });
        return map;
    }

    [Fact]
    public void Snakecatch_blocking_the_way_to_the_lose_cell_sends_the_figurine_to_the_win_cell()
    {
        var map = Snakecatch();
        // Clicking the lose cell blocks it, so the figurine's only other way out is the win cell
        // 13.
        ClickAll(map[11]);
        Won("mg_snakecatch");
    }

    [Fact]
    public void Snakecatch_leaving_the_lose_way_open_lets_the_figurine_out_and_the_map_restarts()
    {
        var map = Snakecatch();
        // Cell 6 is not on the figurine's way out, so blocking it leaves cell 11 open and the
        // figurine escapes through it.
        ClickAll(map[6]);
        // Gives the escape and the restart time to play out before the map is read.
        Frames(60);
        // After the restart the figurine is back on 12, and cell 6 is empty again: the restart
        // undid the block placed there.
        Assert.Equal(MG.Snakecatch.cellType.figurine, map[12].Type);
        Assert.Equal(MG.Snakecatch.cellType.empty, map[6].Type);
        // On the restarted map the winning move from the first fact still works.
        ClickAll(map[11]);
        Won("mg_snakecatch");
    }

    // ---- Snatchy notes ----
    [Fact]
    public void Snatchynotes_piece_turned_upright_and_dragged_onto_its_slot_wins()
    {
        MG.SnatchyNote.DragObjectPuzzleMG piece = null;
        PlayMg("mg_snatchynotes", _ =>
        {
            var stage = UiStaged<MG.SnatchyNote.MmgSnatchyNotesStage>("mg_snatchynotes");
            // The piece starts at (-300, 0) turned 270 degrees. A plain click turns it upright
            // before it can be placed.
            piece = With(At(Body<MG.SnatchyNote.DragObjectPuzzleMG>(stage, "piece", typeof(Image)), -300, 0), ("clickSounds", new List<AudioClip>()), ("startRotation", 270f));
            // The slot is a drop zone at (300, 200) that accepts only this piece.
            var slot = With(Zone<MG.SnatchyNote.DropZonePuzzleMG>(stage, "slot", new Vector3(300, 200, 0)), ("_objectToWaitingFor", piece));
            stage.PuzzlePieces = new List<MG.SnatchyNote.DragObjectPuzzleMG> { piece };
            stage.PuzzleSlots = new List<MG.SnatchyNote.DropZonePuzzleMG> { slot };
            // The stage's canvasGroup is set by hand, so the stage has one to work with from the
            // start.
            stage.canvasGroup = stage.gameObject.AddComponent<CanvasGroup>();
        });
        Click(piece);   // a click without a drag turns it
        // One click turns 270 to 0 (a quarter turn more, wrapping at 360). The assert compares to
        // one decimal place.
        Assert.Equal(0f, piece.transform.localEulerAngles.z, 1);
        // Dragged onto the slot's screen point. The piece is upright now, so the slot can take it.
        Drag(piece, ScreenPoint(new Vector3(300, 200, 0)));
        Frames(30);
        Won("mg_snatchynotes");
    }

    [Fact]
    public void Snatchynotes_reset_sends_a_placed_piece_back_to_its_start()
    {
        MG.SnatchyNote.DragObjectPuzzleMG[] pieces = null;
        PlayMg("mg_snatchynotes", _ =>
        {
            var stage = UiStaged<MG.SnatchyNote.MmgSnatchyNotesStage>("mg_snatchynotes");
            // Two pieces with start coordinates (-300, 200) and (-300, -100). Their current layer
            // is the stage, so a reset has somewhere to put them back.
            pieces = Enumerable.Range(0, 2).Select(i => With(Body<MG.SnatchyNote.DragObjectPuzzleMG>(stage, "piece" + i, typeof(Image)), ("clickSounds", new List<AudioClip>()),
                ("_startCoordinates", new Vector3(-300, 200 - 300 * i, 0)), ("_currentLayer", stage.transform))).ToArray();
            stage.PuzzlePieces = pieces.ToList();
            // Slot i sits at (300, 200 - 300 * i) and waits for piece i, level with that piece's
            // start.
            stage.PuzzleSlots = pieces.Select((piece, i) => With(Zone<MG.SnatchyNote.DropZonePuzzleMG>(stage, "slot" + i, new Vector3(300, 200 - 300 * i, 0)), ("_objectToWaitingFor", piece))).ToList();
            stage.canvasGroup = stage.gameObject.AddComponent<CanvasGroup>();
        });
        // Only piece 0 is placed, so the game is not won and the reset still applies.
        Drag(pieces[0], ScreenPoint(new Vector3(300, 200, 0)));
        Frames(30);
        // The placed piece snaps exactly onto its slot's position.
        Assert.Equal(new Vector3(300, 200, 0), pieces[0].transform.position);
        // The shared reset button is clicked; the wait that follows lets the reset finish before
        // positions are read.
        Click(MgReset);
        Wait(2);
        // Piece 0 is back on its _startCoordinates.
        Assert.Equal(new Vector3(-300, 200, 0), pieces[0].transform.position);
    }

    // ---- Staff complaints ----
    [Fact]
    public void Staffcomplaints_only_a_tile_beside_the_gap_slides_into_it()
    {
        Button[] tiles = null;
        PlayMg("mg_staffcomplaints", _ =>
        {
            var stage = UiStaged<MG.Staffcomplaints.MmgStaffcomplaintsStage>("mg_staffcomplaints");
            var board = Piece<CanvasGroup>(stage, "board");
            // A 2 x 2 board of 150 steps. Read row by row, index 0 is (-75, 75), 1 is (75, 75), 2
            // is (-75, -75) and 3 is (75, -75). Tiles fill 0, 1 and 2, and slot 3 is the gap.
            var at = new[] { new Vector3(-75, 75, 0), new Vector3(75, 75, 0), new Vector3(-75, -75, 0) };
            tiles = at.Select((p, i) =>
            {
                var b = Btn(board, "tile" + i);
                b.transform.localPosition = p;
                // Each tile hands its own transform to OnTileClick, which decides whether it may
                // slide.
                b.onClick.AddListener(() => stage.OnTileClick(b.transform));
                return b;
            }).ToArray();
            // The gap index 3 matches the empty bottom-right cell. Win slots {0, 1, 3} require
            // tile 2 to end in the gap.
            With(stage, ("_numberOfRows", 2), ("_numberOfColumns", 2), ("_tiles", tiles.Select(t => t.transform).ToArray()), ("_emptySlotIndex", 3),
                ("_winSlotIndexes", new[] { 0, 1, 3 }), ("_tileMoveAudios", new List<AudioClip>()));
        });
        // Tile 0 is diagonal to the gap, not beside it, so the click must leave it where it is.
        ClickAll(tiles[0]);
        Assert.Equal(new Vector3(-75, 75, 0), tiles[0].transform.localPosition);
        // Tile 2 is directly left of the gap, so it slides into slot 3 and that move wins.
        ClickAll(tiles[2]);
        Won("mg_staffcomplaints");
        Assert.Equal(new Vector3(75, -75, 0), tiles[2].transform.localPosition);
    }

    // ---- Starting mechanism ----
    [Fact]
    public void Startingmechanism_turning_the_maze_brings_the_exit_under_the_ball_which_falls_onto_it()
    {
        Button turn = null;
        PlayMg("mg_startingmechanism", _ =>
        {
            // A world-space stage rather than a UI one: the maze and ball are plain transforms and
            // 2D physics bodies.
            var stage = Staged<MG.StartingMechanism.MmgStartingMechanismStage>("mg_startingmechanism");
            var maze = Piece<Transform>(stage, "maze");
            var exit = Piece<BoxCollider2D>(maze, "exit");
            // The exit collider sits 2 units right of the maze's centre, inside the maze, so it
            // turns with the maze.
            exit.transform.localPosition = new Vector3(2, 0, 0);
            var ball = Piece<MG.StartingMechanism.MmgStartingMechanismBall>(stage, "ball", typeof(CircleCollider2D), typeof(Rigidbody2D));
            // FreezeAll stops physics from moving or turning the ball on its own. Any fall has to
            // come from the stage's handling after the maze turns.
            ball.GetComponent<Rigidbody2D>().constraints = RigidbodyConstraints2D.FreezeAll;
            turn = At(Btn(UiCanvas(stage.transform), "turn"), 400, -200);   // the maze and ball in the world, the button on the screen
            // Each click asks the stage to turn the maze by one step in the -1 direction.
            turn.onClick.AddListener(() => stage.RotateTheMaze(-1));
            // No holes, so the only thing the ball can reach is the exit.
            With(stage, ("_maze", maze), ("_ball", ball), ("_holes", new MG.StartingMechanism.MmgStartingMechanismHole[0]), ("_exitCollider", exit));
        });
        // One turn is expected to bring the exit under the ball.
        ClickAll(turn);
        Won("mg_startingmechanism");
    }

    // ---- Stash ----
    [Fact]
    public void Stash_swapped_items_and_one_turned_by_its_slot_button_win()
    {
        MG.Stash.MmgStashSlot[] slots = null;
        PlayMg("mg_stash", _ =>
        {
            var stage = UiStaged<MG.Stash.MmgStashStage>("mg_stash");
            // Two bare item transforms, one per slot.
            var items = Enumerable.Range(0, 2).Select(i => Piece<Image>(stage, "item" + i).transform).ToArray();
            slots = Enumerable.Range(0, 2).Select(i =>
            {
                var slot = At(Piece<MG.Stash.MmgStashSlot>(stage, "slot" + i, typeof(Image)), 300 * i - 150, 0);
                // Slot i at x 300 * i - 150 targets item 1 - i at rotation 90 * i, so slot 0 wants
                // 0 degrees and slot 1 wants 90. Its rotate button sits 120 below it and turns by
                // 90.
                return With(slot, ("_targetItem", items[1 - i]), ("_targetRotation", 90f * i), ("_rotateBtn", At(Btn(slot, "rotate"), 0, -120)), ("_deltaRotation", 90f), ("_selectionAdd", Piece<Image>(slot, "glow")));
            }).ToArray();
            With(stage, ("_canvasGroup", stage.gameObject.AddComponent<CanvasGroup>()), ("_items", items), ("_slots", slots));
        });
        // Clicking slot 0 and then slot 1 swaps the two items, so each slot holds its target item.
        ClickAll(slots[0], slots[1]);
        // Not won yet, because the item now in slot 1 is at 0 degrees and that slot wants 90.
        Assert.False(SaverAdapter.CommonPlayerGetBool("replay_unlocked_mg_stash"));
        // Btn created the rotate button as a child named "rotate", so Find reaches it. One 90
        // degree turn meets slot 1's target.
        ClickAll(slots[1].transform.Find("rotate"));
        Won("mg_stash");
    }

    [Fact]
    public void Stash_item_turned_onto_a_negative_target_angle_wins()
    {
        Button rotate = null;
        PlayMg("mg_stash", _ =>
        {
            var stage = UiStaged<MG.Stash.MmgStashStage>("mg_stash");
            var item = Piece<Image>(stage, "item").transform;
            var slot = At(Piece<MG.Stash.MmgStashSlot>(stage, "slot", typeof(Image)), 0, 0);
            // The target is -90 with 90 degree steps, so the angle check has to treat 270 as the
            // same angle.
            With(slot, ("_targetItem", item), ("_targetRotation", -90f), ("_rotateBtn", rotate = At(Btn(slot, "rotate"), 0, -120)), ("_deltaRotation", 90f), ("_selectionAdd", Piece<Image>(slot, "glow")));
            With(stage, ("_canvasGroup", stage.gameObject.AddComponent<CanvasGroup>()), ("_items", new[] { item }), ("_slots", new[] { slot }));
        });
        ClickAll(rotate, rotate, rotate);   // three quarter turns: 270, the same as -90
        Won("mg_stash");
    }

    // ---- Study legends ----
    [Fact]
    public void Studylegends_piece_dropped_on_its_map_cell_fills_the_cell()
    {
        MG.Studylegends.PuzzlePiece piece = null;
        PlayMg("mg_studylegends", _ =>
        {
            var stage = UiStaged<MG.Studylegends.StudylegendsController>("mg_studylegends");
            // The stage gets a CanvasGroup, which this game's controller uses.
            stage.gameObject.AddComponent<CanvasGroup>();
            // The piece and its cell are 100 x 100 polygons: the piece takes the press through its collider.
            var square = new[] { new Vector2(-50, -50), new Vector2(50, -50), new Vector2(50, 50), new Vector2(-50, 50) };
            // The piece starts at (-300, 0). A kinematic Rigidbody2D lets its polygon collider
            // take the press and move without being pushed by physics.
            piece = At(Piece<MG.Studylegends.PuzzlePiece>(stage, "piece", typeof(CanvasGroup), typeof(PolygonCollider2D), typeof(Rigidbody2D)), -300, 0);
            (piece.GetComponent<Rigidbody2D>().bodyType, piece.GetComponent<PolygonCollider2D>().points) = (RigidbodyType2D.Kinematic, square);
            // The cell's collider is a trigger of the same square, so the piece can overlap it
            // instead of colliding.
            var cell = Piece<MG.Studylegends.PuzzleCell>(stage, "cell", typeof(PolygonCollider2D));
            (cell.GetComponent<PolygonCollider2D>().isTrigger, cell.GetComponent<PolygonCollider2D>().points) = (true, square);
            cell.transform.position = new Vector3(300, 200, 0);
            // The cell and the piece name each other, and the stage's only cell is this one, so
            // one correct drop completes the map.
            With(cell, ("_image", Piece<Image>(cell, "image")), ("_piece", piece));
            With(piece, ("_dropZone", cell));
            With(stage, ("_cellsObjects", new List<MonoBehaviour> { cell }));
        });
        // Picks the piece up and drops it at the cell's world position (300, 200).
        PickDrop(piece, new Vector3(300, 200, 0));
        Won("mg_studylegends");
        // A piece that fills its cell is hidden afterwards.
        Assert.False(piece.gameObject.activeSelf);
    }

    // ---- Subdue ghoul ----
    /// <summary>One slider 400 wide over 0..5, starting at start, whose target is target give or take errorRange.</summary>
    Slider PlaySubdueghoul(float target, float errorRange, float start = 0)
    {
        // Returned so the facts can drag the slider and read its value.
        Slider slider = null;
        PlayMg("mg_subdueghoul", _ =>
        {
            var stage = Staged<MG.SubdueGhoul.MgSubdueGhoul>("mg_subdueghoul");
            // The slider lives on a UI canvas under the world-space stage.
            slider = Piece<Slider>(UiCanvas(stage.transform), "slider", typeof(Image));
            ((RectTransform)slider.transform).sizeDelta = new Vector2(400, 40);
            // Line builds a SinewaveLine one unit long with 0.1 points per unit, used for both the
            // live wave and the target wave.
            MG.SubdueGhoul.SinewaveLine Line(string name) => With(Piece<MG.SubdueGhoul.SinewaveLine>(stage, name, typeof(LineRenderer)), ("_length", 1f), ("_pointsPerLength", 0.1f));
            // A single parameter with range 0 to 5. It is judged against target plus or minus
            // errorRange, and its control is the slider's ValueSliderControl.
            With(stage, ("_parameters", new[] { new MG.SubdueGhoul.MgSubdueGhoul.ParameterData { MinMax = new Vector2(0, 5), Target = target, Default = start, ValueErrorRange = errorRange,
                Control = With(Piece<MG.SubdueGhoul.ValueSliderControl>(stage, "control"), ("_slider", slider)) } }), ("_sineWaveRenderer", Line("wave")), ("_sineWaveTargetRenderer", Line("target")));
        });
        return slider;
    }

    [Fact]
    public void Subdueghoul_slider_set_to_the_target_frequency_matches_the_wave()
    {
        var slider = PlaySubdueghoul(2, 0.1f);
        Drag(slider, SliderPoint(slider, 4));   // pressed at its middle (2.5) and dragged away from the target
        Frames(30);
        // At 4 the slider is 2 away from the target 2, far outside 0.1, so the game must not be
        // won.
        Assert.False(SaverAdapter.CommonPlayerGetBool("replay_unlocked_mg_subdueghoul"));
        // Dragged to exactly 2. The following frames let the wave settle on the match before the
        // win is checked.
        Drag(slider, SliderPoint(slider, 2));
        Frames(60);
        Won("mg_subdueghoul");
    }

    [Fact]
    public void Subdueghoul_slider_starts_at_its_default_and_a_target_near_zero_is_not_won_before_play()
    {
        // Target 0.3 with range 0.5 covers 0 itself. A slider left at 0 would match at once, so
        // the default of 4 has to be applied before play.
        var slider = PlaySubdueghoul(0.3f, 0.5f, start: 4);
        Frames(60);
        // Still reads the default 4 after a second of frames, compared to one decimal place.
        Assert.Equal(4f, slider.value, 1);
        Assert.False(SaverAdapter.CommonPlayerGetBool("replay_unlocked_mg_subdueghoul"));
        // Dragged to 0.3, inside the range, which wins.
        Drag(slider, SliderPoint(slider, 0.3f));
        Frames(60);
        Won("mg_subdueghoul");
    }

    // ---- Tarot cards ----
    [Fact]
    public void Tarotcards_wrong_card_turns_the_wheel_and_cards_in_the_shown_order_win()
    {
        Button[] cards = null;
        Transform wheel = null;
        PlayMg("mg_tarotcards", _ =>
        {
            var stage = UiStaged<MG.Tarotcards.MgTarotcardsStage>("mg_tarotcards");
            cards = Enumerable.Range(0, 2).Select(i =>
            {
                // Card i sits at x 300 * i - 150, y -200. It shows big card sprite i and has its
                // own cap image, "cap" + i.
                var card = With(At(Piece<MG.Tarotcards.MgTarotcardsSmallCard>(stage, "card" + i, typeof(Image), typeof(Button)), 300 * i - 150, -200), ("_bigCardSpriteIndex", i), ("_cap", Piece<Image>(stage, "cap" + i)));
                card.GetComponent<Button>().onClick.AddListener(() => stage.OnSmallCardClick(card));
                return card.GetComponent<Button>();
            }).ToArray();
            // One rotating group, the "wheel", turned in steps of 90 degrees. The big card has two
            // sprite slots, one per small card.
            With(stage, ("_bigCard", With(Piece<MG.Tarotcards.MgTarotcardsBigCard>(stage, "big", typeof(Image)), ("_sprites", new Sprite[2]))), ("_smallCards", cards.Select(c => c.GetComponent<MG.Tarotcards.MgTarotcardsSmallCard>()).ToArray()),
                ("_rotatingGroups", new[] { wheel = Piece<Transform>(stage, "wheel") }), ("_rotationStep", 90f));
        });
        // Clicking card 1 first goes against the shown order, which starts at card 0.
        ClickAll(cards[1]);
        Frames(60);
        // The wrong card turns the wheel one step, to 90 degrees.
        Assert.Equal(90f, wheel.localEulerAngles.z, 1);
        // The card's parent is the stage, where "cap1" was created. Its alpha is 1 after the wrong
        // pick.
        Assert.Equal(1f, cards[1].transform.parent.Find("cap1").GetComponent<Image>().color.a);
        // Card 0 and then card 1 follow the shown order, which wins.
        ClickAll(cards[0], cards[1]);
        Won("mg_tarotcards");
    }

    // ---- Team's things ----
    [Fact]
    public void Teamsthings_pieces_slid_through_the_centre_swap_their_ring_places()
    {
        Button[] pieces = null;
        PlayMg("mg_teamsthings", _ =>
        {
            var stage = UiStaged<MG.Teamsthings.MmgTeamsthingsStage>("mg_teamsthings");
            pieces = Enumerable.Range(0, 2).Select(i =>
            {
                // Pieces at (-200, 200) and (200, 200). Each click hands the piece's transform to
                // OnObjectClick.
                var b = At(Piece<Button>(stage, "piece" + i, typeof(CanvasGroup), typeof(Image)), 400 * i - 200, 200);
                Piece<Image>(b, "focus");
                b.onClick.AddListener(() => stage.OnObjectClick(b.transform));
                return b;
            }).ToArray();
            // The win state lists the two pieces in swapped order, and the centre transform is
            // where a piece passes through.
            With(stage, ("_objectsToMove", pieces.Select(p => p.transform).ToArray()), ("_winState", new[] { pieces[1].transform, pieces[0].transform }),
                ("_centerPosition", Piece<Transform>(stage, "centre")));
        });
        // Three clicks, piece 0, piece 1, piece 0, are needed for the two to trade places through
        // the single centre.
        ClickAll(pieces[0], pieces[1], pieces[0]);
        Won("mg_teamsthings");
        // Piece 0 ends on piece 1's starting place, (200, 200).
        Assert.Equal(new Vector3(200, 200, 0), pieces[0].transform.localPosition);
    }

    // ---- Toad on leaves ----
    /// <summary>One row of leaves 150 apart: the start, a plain leaf, the end.</summary>
    MG.Toadonleaves.MmgToadonleavesTile[] Toad()
    {
        // Returned in column order, so the facts can click leaves by their x.
        MG.Toadonleaves.MmgToadonleavesTile[] tiles = null;
        PlayMg("mg_toadonleaves", _ =>
        {
            var stage = UiStaged<MG.Toadonleaves.MmgToadonleavesStage>("mg_toadonleaves");
            stage.gameObject.AddComponent<CanvasGroup>();
            var board = Piece<MG.Toadonleaves.MmgToadonleavesBoard>(stage, "board");
            // Types {2, 0, 1} by column: leaf 0 is the start, leaf 1 plain and leaf 2 the end. The
            // leaves sit at x -150, 0 and 150, each tile's X being its column.
            tiles = new[] { 2, 0, 1 }.Select((type, x) =>
            {
                var t = At(Piece<MG.Toadonleaves.MmgToadonleavesTile>(board, "leaf" + x, typeof(CanvasGroup), typeof(Image)), 150 * x - 150, 0);
                t.Type = type; t.X = x;
                return t;
            }).ToArray();
            // The board's pivot at x -150 and offset 150 match the leaf positions set above, on
            // one row of three columns.
            With(board, ("_pivot", At(Piece<Transform>(board, "pivot"), -150, 0)), ("_offset", 150f), ("_rowsCount", 1), ("_columnsCount", 3), ("_tiles", tiles.ToList()));
            With(stage, ("_board", board), ("_character", Piece<CanvasGroup>(stage, "toad")));
        });
        return tiles;
    }

    [Fact]
    public void Toadonleaves_hopping_over_every_leaf_to_the_end_wins()
    {
        var leaves = Toad();
        // Hops onto leaf 1 and then leaf 2, visiting every leaf before the end.
        ClickAll(leaves[1], leaves[2]);
        Won("mg_toadonleaves");
    }

    [Fact]
    public void Toadonleaves_stranded_on_a_leaf_with_no_leaf_in_reach_fails_and_the_pond_restarts()
    {
        var leaves = Toad();
        // Jumps to the end first, skipping leaf 1, and then back to leaf 1, where no leaf is left
        // in reach.
        ClickAll(leaves[2], leaves[1]);
        // Leaves time for the failure and the restart to play out.
        Frames(120);
        // After the restart the start and end leaves are active again.
        Assert.True(leaves[0].gameObject.activeSelf && leaves[2].gameObject.activeSelf);
        // The leaf's parent is the board and the board's parent is the stage, where "toad" was
        // created. The toad is back on leaf 0.
        Assert.Equal(leaves[0].transform.localPosition, leaves[0].transform.parent.parent.Find("toad").localPosition);
        // The winning route from the previous fact still works after the restart.
        ClickAll(leaves[1], leaves[2]);
        Won("mg_toadonleaves");
    }

    // ---- Who's next ----
    [Fact]
    public void Whosnext_piece_dropped_on_its_target_wins()
    {
        PuzzleImage piece = null;
        PlayMg("mg_whosnext", _ =>
        {
            var stage = UiStaged<MG.WhosNext.MgWhosNextPuzzleStage>("mg_whosnext");
            // The piece starts in the "loose" group; placed pieces belong in the "placed" group
            // passed below.
            var loose = Piece<CanvasGroup>(stage, "loose");
            piece = At(Piece<PuzzleImage>(loose, "piece", typeof(Image), typeof(BoxCollider2D)), -300, 0);
            // A 100 x 100 collider for the press on the piece, at (-300, 0).
            piece.GetComponent<BoxCollider2D>().size = new Vector2(100, 100);
            var target = Piece<BoxCollider2D>(stage, "target");   // a drop area in the pointer's plane (z 0)
            (target.transform.position, target.size) = (new Vector3(300, 200, 0), new Vector2(100, 100));
            With(piece, ("_targetCollider", target));
            // The stage's only puzzle is this piece, so dropping it on its target completes the
            // game.
            With(stage, ("_puzzles", new[] { piece }), ("_puzzlesGroup", loose), ("_puzzlesInPlaceGroup", Piece<CanvasGroup>(stage, "placed")));
        });
        // Picks the piece up and drops it at the target's position.
        PickDrop(piece, new Vector3(300, 200, 0));
        Won("mg_whosnext");
    }

    // ---- Evil pumpkins ----
    [Fact]
    public void Evilpumpkins_lighting_the_candle_a_pumpkin_needs_wins()
    {
        Button candle = null;
        PlayMg("mg_evilpumpkins", _ =>
        {
            var stage = UiStaged<MG.MmgEvilPumpkinsStageController>("mg_evilpumpkins");
            // The candle toggle sits at (-200, 0). Its Light is a "flame" object created under the
            // stage.
            var toggle = With(At(Piece<MG.MmgEvilPumpkinsToggle>(stage, "candle", typeof(Image), typeof(Button)), -200, 0), ("Light", Scenes.Obj("flame", stage.transform, false)));
            candle = toggle.GetComponent<Button>();
            // The pumpkin watches only this candle and needs one lit toggle, so a single click
            // wins.
            var pumpkin = With(Piece<MG.MmgEvilPumpkinsPumkin>(stage, "pumpkin"), ("_addLight", Piece<Image>(stage, "glow")), ("toggles", new List<MG.MmgEvilPumpkinsToggle> { toggle }),
                ("activeTogglesCountToWin", 1));
            With(stage, ("Candles", new List<MG.MmgEvilPumpkinsToggle> { toggle }), ("Pumpkins", new List<MG.MmgEvilPumpkinsPumkin> { pumpkin }),
                ("canvasGroup", stage.gameObject.AddComponent<CanvasGroup>()));
        });
        ClickAll(candle);
        Won("mg_evilpumpkins");
        // The candle's parent is the stage, where "flame" was made. The flame is shown after the
        // candle is lit.
        Assert.True(candle.transform.parent.Find("flame").gameObject.activeSelf);
    }

    // ---- Trip ----
    [Fact]
    public void Trip_piece_slides_right_until_the_board_edge_onto_the_finish()
    {
        // Filled in the order up, right, down, left, the order of the offsets below.
        PointerEventsHandler[] arrows = null;
        PlayMg("mg_trip", _ =>
        {
            var stage = UiStaged<MG.Trip.MmgTripStage>("mg_trip");
            var board = Piece<MG.Trip.MmgTripScheme>(stage, "board");
            // Scheme [3, 1] is three columns by one row: Start in column 0, Empty in column 1,
            // Finish in column 2.
            board.Scheme = new MG.Trip.CellType[3, 1] { { MG.Trip.CellType.Start }, { MG.Trip.CellType.Empty }, { MG.Trip.CellType.Finish } };
            Transform Corner(string name, float x, float y) { var t = Piece<Transform>(board, name); t.localPosition = new Vector3(x, y, 0); return t; }
            // The corners span x 0 to 300 and y 0 to 100 in board space, so each cell is 100 wide.
            // Cell centres fall at x 50, 150 and 250, all at y 50.
            board.UpperLeftCorner = Corner("ul", 0, 100); board.BottomLeftCorner = Corner("bl", 0, 0); board.UpperRightCorner = Corner("ur", 300, 100); board.BottomRightCorner = Corner("br", 300, 0);
            var piece = Piece<MG.Trip.MmgTripObject>(stage, "piece", typeof(CanvasGroup));
            var parent = Piece<Transform>(piece, "arrows");
            // The arrows around the piece, clockwise from the one above it.
            var around = new[] { new Vector2(0, 80), new Vector2(80, 0), new Vector2(0, -80), new Vector2(-80, 0) };
            // Arrow i sits 80 from the piece in its direction, with a 60 x 60 rect.
            arrows = Enumerable.Range(0, 4).Select(i => At(Piece<PointerEventsHandler>(parent, "arrow" + i, typeof(Image)), around[i].x, around[i].y)).ToArray();
            foreach (var arrow in arrows) ((RectTransform)arrow.transform).sizeDelta = new Vector2(60, 60);
            // The piece and the stage both hold the arrows. The stage also gets the arrows'
            // parent.
            With(piece, ("_arrows", arrows));
            With(stage, ("_movingObject", piece), ("_board", board), ("_arrowsParent", parent));
        });
        // At the start the piece is in the leftmost column, so the left arrow is hidden.
        Assert.False(arrows[3].gameObject.activeSelf);
        // One press on the right arrow slides the piece through the empty cell to the board's
        // edge, which is the finish.
        ClickAll(arrows[1]);
        Won("mg_trip");
        // The arrow's parent's parent is the piece. It ends on the finish cell's centre, (250,
        // 50).
        Assert.Equal(new Vector3(250, 50, 0), arrows[1].transform.parent.parent.localPosition);
    }

    // ---- Video chronicle ----
    [Fact]
    public void Videochronicle_lever_switches_the_layer_and_swapping_two_tiles_wins()
    {
        MG.Videochronicle.MgVideochronicleItem[] tiles = null;
        PointerEventsHandler lever = null;
        Image second = null;
        PlayMg("mg_videochronicle", _ =>
        {
            var stage = UiStaged<MG.Videochronicle.MgVideochronicleStage>("mg_videochronicle");
            var grid = Piece<Transform>(stage, "grid");
            tiles = Enumerable.Range(0, 2).Select(i =>
            {
                // Tile i sits at x 300 * i - 150 with index 1 - i, so each tile starts in the
                // other's slot.
                var t = At(Piece<MG.Videochronicle.MgVideochronicleItem>(grid, "tile" + i, typeof(PointerEnterHandler)), 300 * i - 150, 0);
                return With(t, ("_index", 1 - i), ("_selectionAdd", Piece<Image>(t, "glow")), ("_image", Piece<Image>(t, "image")), ("_pointerEnterHandler", t.GetComponent<PointerEnterHandler>()));
            }).ToArray();
            // One image per layer and a lever at (-300, -200). Neither layer blocks any spot, and
            // all step lists are empty.
            With(stage, ("_canvasGroup", stage.gameObject.AddComponent<CanvasGroup>()), ("_tiles", tiles), ("_gridRoot", grid), ("_swapRoot", Piece<Transform>(stage, "swap")),
                ("_firstLayer", new[] { Piece<Image>(stage, "first") }), ("_secondLayer", new[] { second = Piece<Image>(stage, "second") }), ("_lever", lever = At(Piece<PointerEventsHandler>(stage, "lever", typeof(Image)), -300, -200)),
                ("_blockSpotsOnFirstLayer", new int[0]), ("_blockSpotsOnSecondLayer", new int[0]), ("_stageCompleteSteps", new List<ActionStep>()),
                ("_onLeverDown", new List<ActionStep>()), ("_onLeverUp", new List<ActionStep>()));
        });
        // The lever switches the stage to the second layer.
        ClickAll(lever);
        // The second layer's image is fully shown after the switch.
        Assert.Equal(1f, second.color.a);
        // Swapping the two misplaced tiles puts both in their own slots.
        ClickAll(tiles[0], tiles[1]);
        Won("mg_videochronicle");
    }

    [Fact]
    public void Videochronicle_a_tile_hidden_in_its_place_stays_unclickable_on_a_layer_with_blocked_slots()
    {
        MG.Videochronicle.MgVideochronicleItem[] tiles = null;
        PointerEventsHandler lever = null;
        PlayMg("mg_videochronicle", _ =>
        {
            var stage = UiStaged<MG.Videochronicle.MgVideochronicleStage>("mg_videochronicle");
            var grid = Piece<Transform>(stage, "grid");
            // Tiles 0 and 1 sit in each other's slots; tile 2 starts in its own, so it is hidden.
            tiles = new[] { 1, 0, 2 }.Select((index, i) =>
            {
                var t = At(Piece<MG.Videochronicle.MgVideochronicleItem>(grid, "tile" + i, typeof(PointerEnterHandler)), 300 * i - 300, 0);
                return With(t, ("_index", index), ("_selectionAdd", Piece<Image>(t, "glow")), ("_image", Piece<Image>(t, "image")), ("_pointerEnterHandler", t.GetComponent<PointerEnterHandler>()));
            }).ToArray();
            // Both layers have no images. Only the second layer blocks a spot, spot 1.
            With(stage, ("_canvasGroup", stage.gameObject.AddComponent<CanvasGroup>()), ("_tiles", tiles), ("_gridRoot", grid), ("_swapRoot", Piece<Transform>(stage, "swap")),
                ("_firstLayer", new Image[0]), ("_secondLayer", new Image[0]), ("_lever", lever = At(Piece<PointerEventsHandler>(stage, "lever", typeof(Image)), -300, -200)),
                ("_blockSpotsOnFirstLayer", new int[0]), ("_blockSpotsOnSecondLayer", new[] { 1 }), ("_stageCompleteSteps", new List<ActionStep>()),
                ("_onLeverDown", new List<ActionStep>()), ("_onLeverUp", new List<ActionStep>()));
        });
        // Switches to the second layer, where spot 1 is blocked.
        ClickAll(lever);
        // Tile 2 is clicked first and then tile 1. Tile 2 is hidden in its own place and must not
        // take part in a swap.
        ClickAll(tiles[2], tiles[1]);
        // Tile 2 has not moved from x 300.
        Assert.Equal(300f, tiles[2].transform.localPosition.x);
    }

    // ---- Paul's trips ----
    [Fact]
    public void Paultrips_dots_listed_then_the_wrong_address_struck_then_the_right_one_found()
    {
        MG.PaulTrips.MgPaulTripsDot[] dots = null;
        MG.PaulTrips.MgPaulTripsNotetext[] notes = null;
        PlayMg("mg_paultrips", _ =>
        {
            // A staged game of three stages, each built as its own stage object under one manager.
            var mg = UiMg<MgStagedManager>("mg_paultrips");
            var s1 = Stage<MG.PaulTrips.MgPaulTripsStage1>(mg, "Stage1");
            var s2 = Stage<MG.PaulTrips.MgPaulTripsStage2>(mg, "Stage2");
            var s3 = Stage<MG.PaulTrips.MgPaulTripsStage3>(mg, "Stage3");
            // Two addresses. Stage 2 strikes the first and stage 3 searches for the second, so all
            // three stages share this list.
            var addresses = new[] { "Rue Royale", "Rue Blanche" };
            // The dots on the map at the left, the notes' lines at the right; the overlays and arrows lie in the middle.
            dots = Enumerable.Range(0, 2).Select(i => With(At(Piece<MG.PaulTrips.MgPaulTripsDot>(s1, "dot" + i, typeof(CanvasGroup), typeof(Image)), 200 * i - 400, 100),
                ("_disabledDotImage", Piece<Image>(s1, "off" + i)))).ToArray();
            // The note lines sit at x 350, y 100 and -20, each with a strike line and a select
            // circle.
            notes = Enumerable.Range(0, 2).Select(i => With(At(Piece<MG.PaulTrips.MgPaulTripsNotetext>(s1, "note" + i, typeof(TMPro.TextMeshProUGUI), typeof(CanvasGroup)), 350, 100 - 120 * i),
                ("_strikeLine", Piece<Image>(s1, "strike" + i)), ("_selectCircle", Piece<Image>(s1, "circle" + i)))).ToArray();
            // The first stage gets the map, the dots, the addresses, the notes and four arrow
            // buttons.
            With(s1, ("_map", Piece<Transform>(s1, "map")), ("_dots", dots), ("_addresses", addresses), ("_noteTexts", notes), ("_leftArrow", Btn(s1, "left")),
                ("_upArrow", Btn(s1, "up")), ("_rightArrow", Btn(s1, "right")), ("_downArrow", Btn(s1, "down")));
            // Stage 2 expects only the first address to be struck.
            With(s2, ("_addressesToStrike", new[] { addresses[0] }), ("_noteTexts", notes));
            // Stage 3 expects only the second address to remain, and that address is the one to
            // find.
            With(s3, ("_dots", dots), ("_addresses", addresses), ("_noteTexts", notes), ("_addressesLeftAfterPreviousStages", new[] { addresses[1] }),
                ("_localizationKeysFromNotesTable", new[] { "note_blanche" }), ("_addressToFind", addresses[1]));
        });
        // Clicking both dots lists both addresses in the notes.
        ClickAll(dots);
        // The second line shows "2) " and the second address, so lines are numbered from 1.
        Assert.Equal("2) Rue Blanche", notes[1].TextMeshPro.text);
        // Clicking the first note strikes the address stage 2 wants gone.
        ClickAll(notes[0]);
        Frames(30);
        // The note's parent is the first stage, where "strike0" was made. Its fill reaches 1 once
        // the strike has played.
        Assert.Equal(1f, notes[0].transform.parent.Find("strike0").GetComponent<Image>().fillAmount);
        // Clicking the dot of the remaining address finds it.
        ClickAll(dots[1]);
        Won("mg_paultrips");
    }

    // ---- Riding a horse ----
    /// <summary>Lanes at y 0 and 300 (the horse starts on the upper one), a 1000-unit road ridden at 500 a second, a rock on the upper lane; one life.</summary>
    PointerEventsHandler[] Ride()
    {
        // The start button and the lower lane button, returned in that order.
        PointerEventsHandler start = null, lower = null;
        PlayMg("mg_ridingahorse", _ =>
        {
            var stage = UiStaged<MG.Ridingahorse.MgRidingahorseStage>("mg_ridingahorse");
            var background = Piece<Transform>(stage, "background");
            var rock = Piece<BoxCollider2D>(background, "rock");
            rock.size = new Vector2(100, 100);
            // A 100 x 100 rock at (800, 300), on the upper lane.
            rock.transform.position = new Vector3(800, 300, 0);
            var end = Piece<Transform>(stage, "end");
            // The end of the ride is 1000 to the right of the horse, so at 500 a unit per second
            // it takes about two seconds.
            end.position = new Vector3(1000, 0, 0);
            var road = With(Piece<MG.Ridingahorse.MgRidingahorseRoadView>(stage, "road"), ("_endOfRide", end), ("_background", background), ("_trees", Piece<Transform>(stage, "trees")),
                ("_progrssBar", Piece<Slider>(stage, "progress")));
            // The rock is the only obstacle; there are no mosquitos and no fences.
            var watcher = With(Piece<MG.Ridingahorse.MgRidingahorseObstaclesWatcher>(stage, "watcher"), ("_rocks", new Collider2D[] { rock }), ("_mosquitos", new Collider2D[0]), ("_fences", new Collider2D[0]));
            var horse = Piece<BoxCollider2D>(stage, "horse", typeof(RectTransform), typeof(CanvasGroup), typeof(Animator));
            // The horse's 100 x 100 collider is what meets the rock.
            horse.size = new Vector2(100, 100);
            // The lanes' buttons at the left of the road (the horse at x 0), the start button below the road.
            var ways = new[] { 0, 300 }.Select((y, i) => { var w = Piece<PointerEventsHandler>(stage, "way" + i, typeof(Image)); w.transform.position = new Vector3(-400, y, 0); return w; }).ToArray();
            // The lane buttons are at x -400, y 0 and 300; the first, at y 0, is the lower lane.
            lower = ways[0];
            start = At(Piece<PointerEventsHandler>(stage, "start", typeof(CanvasGroup), typeof(Image)), 0, -250);
            // An event with no animators and no functions, used for the failure and so doing
            // nothing visible.
            var none = new MG.Ridingahorse.MgRidingahorseStage.EventView { Animators = new GameObject[0], Functions = new string[0] };
            // Speed 500 and one life. No obstacle adds and no difficult obstacles.
            With(stage, ("_obstaclesWatcher", watcher), ("_roadView", road), ("_obstacleAdds", new MG.Ridingahorse.MgRidingahorseStage.ObstacleAdds[0]), ("_startButton", start),
                ("_ways", ways), ("_characterCollider", horse), ("_characterAnimator", horse.GetComponent<Animator>()), ("_speed", 500f), ("_lifesCount", 1), ("_failEvent", none),
                ("_difficultObstacles", new MG.Ridingahorse.MgRidingahorseStage.EventView[0]));
        });
        return new[] { start, lower };
    }

    [Fact]
    public void Ridingahorse_switching_to_the_free_lane_rides_past_the_rock_to_the_end()
    {
        var b = Ride();
        // The ride starts on the upper lane, where the rock is.
        Click(b[0]);
        Frames(5);
        // Switching to the lower lane within a few frames gets the horse clear of the rock.
        Click(b[1]);
        // Enough frames to cover the 1000 units at 500 a second.
        Frames(240);
        Won("mg_ridingahorse");
    }

    [Fact]
    public void Ridingahorse_riding_into_the_rock_costs_the_last_life_and_the_ride_restarts()
    {
        var b = Ride();
        Click(b[0]);
        // The horse stays on the upper lane and reaches the rock.
        Frames(150);
        // After the only life is lost, the start button is shown again.
        Assert.Equal(1f, b[0].GetComponent<CanvasGroup>().alpha);
        // The start button's parent is the stage, where "background" lives. The background is back
        // at x 0, so the ride restarted from the beginning.
        Assert.Equal(0f, b[0].transform.parent.Find("background").position.x);
        // Waits until input is taken again before replaying the winning route.
        Unlocked();
        Click(b[0]);
        Frames(5);
        Click(b[1]);
        Frames(240);
        Won("mg_ridingahorse");
    }

    // ---- Tracker ----
    [Fact]
    public void Tracker_eye_handle_dragged_round_its_arc_to_the_top_aligns_the_image()
    {
        MG.Tracker.MgTrackerDragableWithEyes eye = null;
        Transform image = null;
        PlayMg("mg_tracker", _ =>
        {
            var stage = UiStaged<MG.Tracker.MgTrackerStage>("mg_tracker");
            // This local At shadows the helper of the same name and sets a world position instead.
            Transform At(string name, float x, float y) { var t = Piece<Transform>(stage, name); t.position = new Vector3(x, y, 0); return t; }
            // The eye handle turns about the centre at the origin, with its value range 0 to 1.
            eye = With(Piece<MG.Tracker.MgTrackerDragableWithEyes>(stage, "eye", typeof(Image)), ("_center", At("centre", 0, 0)), ("_pupil", At("pupil", 0, 0)), ("_minMax", new[] { 0f, 1f }));
            // The handle starts on its bottom position, (100, 0).
            eye.transform.position = new Vector3(100, 0, 0);
            // ImageProperties is a non-public nested type, so the one-element array and its
            // element are built through reflection.
            var images = Array.CreateInstance(typeof(MG.Tracker.MgTrackerStage).GetNestedType("ImageProperties", System.Reflection.BindingFlags.NonPublic), 1);
            var props = Activator.CreateInstance(images.GetType().GetElementType());
            // The image to move is the "photo" transform, also kept for the asserts.
            props.GetType().GetField("ImageT").SetValue(props, image = At("photo", 0, 0));
            // XDelta 1 ties the photo's x to the handle's value.
            props.GetType().GetField("XDelta").SetValue(props, 1f);
            images.SetValue(props, 0);
            // The dragable runs from bottom (100, 0) to top (0, 100) and moves on X. The win value
            // is 1, the top end.
            With(stage, ("_images", images), ("_dragables", new[] { new MG.Tracker.DragableProperties { BottomPosition = At("bottom", 100, 0), TopPosition = At("top", 0, 100), Dragable = eye, Type = MG.Tracker.DRAGABLETYPE.X } }),
                ("_winValues", new[] { 1f }), ("_canvasGroup", stage.gameObject.AddComponent<CanvasGroup>()));
        });
        // With the handle at the bottom, the photo starts offset 100 to the left.
        Assert.Equal(-100f, image.localPosition.x, 1);
        Drag(eye, ScreenPoint(new Vector3(2, 100, 0)));   // round the arc to just right of the top
        Frames(30);
        Won("mg_tracker");
        // At the top the photo is back within 5 of x 0.
        Assert.True(Math.Abs(image.localPosition.x) < 5);
    }

    // ---- Trespasser ----
    /// <summary>Sprites: ladder slots on floors 100 apart from y -200 at x 0 (the top one empty, its ladder in a spare slot at x 400), the player
    /// at the foot (drawn above the slots), one life (or lives), the enemy throwing stones from 200 above the player's floor at x = enemyX.</summary>
    Component[] Trespasser(float enemyX, int lives = 1)
    {
        // Player, top slot, spare slot, first heart, in that order.
        Component[] parts = null;
        PlayMg("mg_trespasser", _ =>
        {
            var stage = Staged<MG.Trespasser.MgTrespasserStage>("mg_trespasser");
            // A local At that makes a named transform and sets its world position.
            Transform At(string name, float x, float y) { var t = Piece<Transform>(stage, name); t.position = new Vector3(x, y, 0); return t; }
            // Four ladders, one per climb.
            var ladders = Enumerable.Range(0, 4).Select(i => Piece<MG.Trespasser.MgTrespasserLadder>(stage, "ladder" + i)).ToList();
            // Slots 0 to 3 are the floors at x 0, y -200 to 100, and slot 4 is the spare at (400,
            // 100). Slots 0 to 2 hold ladders 0 to 2, the top slot 3 is empty, and the spare holds
            // ladder 3.
            var slots = new[] { (0f, -200f), (0f, -100f), (0f, 0f), (0f, 100f), (400f, 100f) }.Select((p, i) => With(Piece<MG.Trespasser.MgTrespasserLadderSlot>(At("slot" + i, p.Item1, p.Item2), "slot", typeof(BoxCollider2D)),
                ("_ladderSlotSprite", Piece<SpriteRenderer>(stage, "mark" + i)), ("_heldLadder", i == 3 ? null : ladders[i == 4 ? 3 : i]))).ToList();
            // 80 x 80 colliders take the clicks on the slots.
            foreach (var slot in slots) slot.GetComponent<BoxCollider2D>().size = new Vector2(80, 80);
            // The player moves 100 a step between -600 and 600.
            var player = With(Body<MG.Trespasser.MgTrespasserPlayer>(stage, "player", typeof(Animator), typeof(SpriteRenderer)), ("_leftRangeTransform", At("left", -600, 0)),
                ("_rightRangeTransform", At("right", 600, 0)), ("_moveDistance", 100f));
            (player.transform.position, player.GetComponent<SpriteRenderer>().sortingOrder) = (new Vector3(0, -200, 0), 1);
            // The animator the player uses is its own.
            With(player, ("_setAnimator", player.GetComponent<Animator>()));
            // The stone projectile is the enemy's prefab, kept under its own "prefabs" parent.
            var stone = Zone<MG.Trespasser.MgTrespasserProjectile>(Scenes.Obj("prefabs", stage.transform, false).transform, "stone", Vector3.zero);
            // Both ends of the enemy's range are at enemyX, so it stays over that x and throws
            // from there. A move takes 0.5 seconds.
            var enemy = With(Piece<MG.Trespasser.MgTrespasserEnemy>(At("enemyPost", enemyX, 0), "enemy", typeof(Animator)), ("_movementTime", 0.5f), ("_leftRangeTransform", At("eLeft", enemyX, 0)),
                ("_rightRangeTransform", At("eRight", enemyX, 0)), ("_setProjectile", stone.gameObject));
            // The animator the enemy uses is its own.
            With(enemy, ("_setAnimator", enemy.GetComponent<Animator>()));
            var heart = Scenes.Obj("heart", stage.transform);
            // The first heart plus lives - 1 more named heart1 and on. With lives 2, heart1 is the
            // extra one. Snaps count within 0.5 of a point, and the move point is at the top, (0,
            // 200).
            With(stage, ("_setPlayer", player), ("_setEnemy", enemy), ("_minSnapDistance", 0.5f), ("_healthSlot", new[] { heart }.Concat(Enumerable.Range(1, lives - 1).Select(i => Scenes.Obj("heart" + i, stage.transform))).ToList()), ("_setLadders", ladders),
                ("_ladderSlots", slots), ("_movePoint", At("top", 0, 200)));
            parts = new Component[] { player, slots[3], slots[4], heart.transform };
        });
        return parts;
    }

    [Fact]
    public void Trespasser_moving_the_spare_ladder_up_and_climbing_four_floors_wins()
    {
        // The enemy sits at x 10000, far from the ladders, so no stone reaches the climb.
        var p = Trespasser(10000);
        // A click on the spare slot takes ladder 3.
        Click(p[2]);   // takes the spare ladder
        Frames(5);
        // The top slot now holds a ladder, so all four floors have one.
        ClickAll(p[1]);      // sets it in the top slot
        // Four rounds, one per ladder, from floor y -200 up past y 100.
        for (int floor = 0; floor < 4; floor++)
        {
            // Waits until input is taken again before each round.
            Unlocked();
            Click(p[0]);   // takes the player
            Press();             // the next press climbs the ladder under it
            Frames(90);
        }
        Won("mg_trespasser");
    }

    [Fact]
    public void Trespasser_a_stone_hitting_the_last_life_fails_and_the_climb_restarts()
    {
        // The enemy sits straight above the player at x 0, so stones fall on it.
        var p = Trespasser(0);
        var heart = p[3].gameObject;
        // With one life, the first hit hides the only heart.
        Until(() => !heart.activeSelf, "the stone hit");
        // The heart comes back when the climb restarts.
        Until(() => heart.activeSelf, "the restart");
        // The player is back at the foot, (0, -200).
        Assert.Equal(new Vector3(0, -200, 0), p[0].transform.position);
        // The saved stage state, read back as JSON, holds the restored single life.
        Assert.Equal(1, Newtonsoft.Json.JsonConvert.DeserializeObject<MG.Trespasser.MgTrespasserStage.State>(SavedState("mg_trespasser").GetSerializedCurrentStageState()).PlayerHealth);
    }

    [Fact]
    public void Trespasser_a_stone_hits_again_after_the_cooldown_when_the_player_was_set_down_off_the_ladders()
    {
        // Two lives, so the first hit takes the extra heart and the game goes on.
        var p = Trespasser(0, 2);
        var heart = p[3].gameObject;
        // heart1 sits next to the first heart under the stage and is the one the first hit hides.
        Until(() => !p[3].transform.parent.Find("heart1").gameObject.activeSelf, "the first hit");
        Click(p[0]);                          // takes the player within the second the hits are locked
        Hover(new Vector3(30, -200, 0), 5);   // still under the stones, clear of the ladder
        Press();                              // sets it down there: no ladder to climb
        // The second stone has to land after the cooldown, since the player stands under the enemy
        // and off the ladder.
        Until(() => !heart.activeSelf, "the second hit", 600);
    }

    // ---- Traces examination ----
    [Fact]
    public void Tracesexamination_trace_found_clue_dragged_to_its_slot_and_bubbles_linked_win()
    {
        MG.TracesExamination.MgTracesExaminationStage1Item trace = null;
        MG.TracesExamination.MgTracesExaminationStage2Controller s2 = null;
        PointerEventsHandler[] bubbles = null;
        PlayMg("mg_tracesexamination", _ =>
        {
            var mg = UiMg<MgStagedManager>("mg_tracesexamination");
            var s1 = Stage<MG.TracesExamination.MgTracesExaminationStage1Controller>(mg, "Stage1");
            s2 = Stage<MG.TracesExamination.MgTracesExaminationStage2Controller>(mg, "Stage2");
            var s3 = Stage<MG.TracesExamination.MgTracesExaminationStage3Controller>(mg, "Stage3");
            // A local Rect that makes a named RectTransform and sets its world position.
            RectTransform Rect(Component parent, string name, float x, float y) { var r = Piece<RectTransform>(parent, name); r.position = new Vector3(x, y, 0); return r; }
            // Stage 1's trace low in the middle; stage 2's pieces above it, its own picture taking the presses over them; stage 3's bubbles at the bottom.
            trace = With(At(Piece<MG.TracesExamination.MgTracesExaminationStage1Item>(s1, "trace", typeof(BoxCollider2D)), 0, -150), ("_revealableTrace", Piece<SpriteRenderer>(s1, "print")), ("_addEffect", Piece<SpriteRenderer>(s1, "glow")));
            // The trace sits at (0, -150) with a 100 x 100 collider. The stage's magnifying glass
            // and zoomed background take part in finding it.
            With(s1, ("_magnifyingGlass", Piece<SpriteRenderer>(s1, "glass")), ("_magnifiedBackground", Piece<Transform>(s1, "zoomed")), ("_traces", new[] { trace }));
            trace.GetComponent<BoxCollider2D>().size = new Vector2(100, 100);
            // An Image on stage 2 itself, 900 x 300 at (0, 100), covering the clue and its slot.
            var area = s2.gameObject.AddComponent<Image>();
            (area.rectTransform.anchoredPosition, area.rectTransform.sizeDelta) = (new Vector2(0, 100), new Vector2(900, 300));
            var clue = Piece<MG.TracesExamination.MgTracesExaminationStage2Item>(s2, "clue");
            // The clue's rect sits at (-300, 0) and its target at (300, 200).
            With(clue, ("_itemRect", Rect(clue, "rect", -300, 0)), ("_targetRect", Rect(s2, "slot", 300, 200)));
            With(s2, ("_stageCanvasGroup", s2.gameObject.AddComponent<CanvasGroup>()), ("_items", new[] { clue }));
            // Two bubbles at y -280, x -200 and 200, each with an Image to take the click.
            bubbles = Enumerable.Range(0, 2).Select(i => Piece<PointerEventsHandler>(Rect(s3, "bubble" + i, 400 * i - 200, -280), "bubble", typeof(Image))).ToArray();
            // Stage 3's back button, animator and canvas group are made here. Its two arrows are
            // draggable UI pieces.
            With(s3, ("_stageCanvasGroup", s3.gameObject.AddComponent<CanvasGroup>()), ("_animator", s3.gameObject.AddComponent<Animator>()), ("_backButton", Btn(s3, "back")),
                ("_arrows", Enumerable.Range(0, 2).Select(i => Piece<MG.TracesExamination.DraggableArrowUI>(s3, "arrow" + i, typeof(RectTransform), typeof(CanvasGroup))).ToArray()), ("_bubbles", bubbles));
        });
        // Finds the only trace, which ends the first stage.
        ClickAll(trace);
        // Waits until input is taken again after the stage change.
        Unlocked();
        Click(s2.transform.Find("clue/rect"));   // picks the clue up
        ClickAt(new Vector3(300, 200, 0));             // and puts it down in its slot
        // Leaves time for the second stage to finish and the third to come up.
        Frames(90);
        // Linking the two bubbles is the third stage's task.
        ClickAll(bubbles[0], bubbles[1]);
        Frames(60);
        Won("mg_tracesexamination");
    }

    // ---- Past two ----
    /// <summary>
    /// Sprites along a ground (its top at y -50): the figure falls from its spawn at x -550 onto it and walks right at 100 a second. The map
    /// tiles are 300 x 300 cells in slots at x -150, 150 and 450, each a trigger (the tiles find each other by it when one is dragged, and the
    /// figure's tile by its shape) with its art and lock sprites: the one at -150 holds a death trap on the path, the one at 150 the exit,
    /// the one at 450 is locked. The figure and the tiles are on the project's layers that don't collide (Figure, Tiles): Figurine reads an
    /// Obstacle off every trigger it enters.
    /// </summary>
    Component[] PastTwo(bool message = false)
    {
        Component[] parts = null;
        PlayMg("mg_pasttwo", _ =>
        {
            var stage = Staged<MG.PastTwo.MgPastTwoController>("mg_pasttwo");
            // The figure is on the Figure layer with a 40 x 40 collider. It walks at 100 with
            // gravity 300.
            var figure = With(Piece<MG.PastTwo.Figurine>(stage, "figure", typeof(BoxCollider2D), typeof(Rigidbody2D)), ("_direction", MG.PastTwo.Direction.left), ("_walkSpeed", 100), ("_gravity", 300));
            (figure.GetComponent<BoxCollider2D>().size, figure.gameObject.layer) = (new Vector2(40, 40), BootScene.Layers.Figure);
            // The ground centre is at y -75 and its height 50, which puts its top at y -50; it is
            // 1200 wide, spanning x -600 to 600.
            var ground = Piece<BoxCollider2D>(stage, "ground");
            (ground.transform.position, ground.size) = (new Vector3(0, -75, 0), new Vector2(1200, 50));
            // The animation names go with a Spine skeleton made under the figure.
            figure._animation = new MG.PastTwo.PlyerAnimationsNames { walk = "walk", fall = "fall", win = "win", death = "death", animator = Piece<Spine.Unity.SkeletonAnimation>(figure, "skeleton") };
            // Three slots at x -150, 150 and 450.
            var slots = new[] { -150f, 150f, 450f }.Select((x, i) => At(Piece<Transform>(stage, "slot" + i), x, 0)).ToList();
            // Tile 0 holds the death trap, tile 1 the exit, and tile 2, locked, has no obstacle,
            // so its type is unused.
            var tiles = new[] { MG.PastTwo.ObstacleType.deathTrigger, MG.PastTwo.ObstacleType.winTrigger, default }.Select((type, i) =>
            {
                // Body gives each tile a BoxCollider2D, which is turned into a 300 x 300 trigger
                // on the Tiles layer.
                var tile = Body<MG.PastTwo.MapPiceController>(slots[i], "tile" + i, typeof(PointerEnterHandler));
                (tile.GetComponent<BoxCollider2D>().isTrigger, tile.GetComponent<BoxCollider2D>().size, tile.gameObject.layer) = (true, new Vector2(300, 300), BootScene.Layers.Tiles);
                // Each tile has one art sprite and a lock sprite; only the tile in the last slot
                // starts locked.
                With(tile, ("_lockSprite", Piece<SpriteRenderer>(tile, "lock")), ("_sprites", new List<SpriteRenderer> { Piece<SpriteRenderer>(tile, "art") }), ("_isLocked", i == 2));
                // Tiles 0 and 1 get a 40 x 100 obstacle at their slot's x, on the figure's path.
                if (i < 2) With(Zone<MG.PastTwo.Obstacle>(tile, "obstacle", new Vector3(slots[i].position.x, 0, 0)), ("_type", type)).GetComponent<BoxCollider2D>().size = new Vector2(40, 100);
                return tile;
            }).ToList();
            // The win object is the exit tile's obstacle. There is no loot.
            With(stage, ("_player", figure), ("_mapPices", tiles), ("_slots", slots), ("_spawn", At(Piece<Transform>(stage, "spawn"), -550, 0)), ("_winObject", tiles[1].transform.Find("obstacle")),
                ("_loot", new List<MG.PastTwo.Obstacle>()));
            // Figure, trap tile, exit tile, locked tile; the message window is appended as the
            // fifth part when built.
            parts = new Component[] { figure, tiles[0], tiles[1], tiles[2] };
            if (!message) return;
            // The exit's message: hidden, above the interface, clear of the tiles.
            var ui = UiCanvas(stage.transform);
            // Sorting order 120 draws the message canvas above the rest.
            ui.GetComponent<Canvas>().sortingOrder = 120;
            // The message window sits at (0, 300), above the tiles.
            var window = At(Piece<MG.PastTwo.MessageWindowController>(ui, "message", typeof(Image), typeof(CanvasGroup)), 0, 300, 300, 100);
            (window.GetComponent<CanvasGroup>().alpha, window.GetComponent<CanvasGroup>().blocksRaycasts) = (0, false);
            // The window's _alpha is its own CanvasGroup, which starts hidden and lets clicks
            // through.
            With(stage, ("_message", With(window, ("_alpha", window.GetComponent<CanvasGroup>()))));
            parts = parts.Append(window).ToArray();
        });
        return parts;
    }

    [Fact]
    public void Pasttwo_swapping_the_exit_tile_into_the_figures_way_wins()
    {
        var p = PastTwo();
        // The locked tile is clicked, and the hover then moves the pointer away.
        Click(p[3]);   // the locked tile takes no click: it stays in its slot as the pointer moves on
        Hover(new Vector3(0, 250, 0), 5);
        // The locked tile's local position is still zero within its slot.
        Assert.Equal(Vector3.zero, p[3].transform.localPosition);
        // The exit tile is picked up and dropped on the trap tile's position.
        Click(p[2]);   // the exit's tile follows the pointer
        ClickAt(p[1].transform.position);
        Frames(30);
        // The exit tile now stands in slot -150, in the figure's way, and the tiles have swapped.
        Assert.Equal(new Vector3(-150, 0, 0), p[2].transform.position);
        Won("mg_pasttwo");
    }

    [Fact]
    public void Pasttwo_exit_message_clicked_away_wins_and_frees_the_input()
    {
        var p = PastTwo(message: true);
        Click(p[2]);
        // The exit goes into the figure's way, as in the previous fact.
        ClickAt(p[1].transform.position);
        // The message blocks raycasts once it is shown.
        Until(() => p[4].GetComponent<CanvasGroup>().blocksRaycasts, "the exit's message");
        // Clicking the message sends it away.
        Click(p[4]);
        AssertWon("mg_pasttwo");
        Unlocked();
        // Nothing logged an error on the way.
        NoErrors();
    }

    [Fact]
    public void Pasttwo_walking_into_the_death_trap_fails_and_the_figure_starts_again()
    {
        var p = PastTwo();
        // The trap's tile covers x -300 to 0. The figure gets past -250 into it.
        Until(() => p[0].transform.position.x > -250, "the walk into the trap's tile");
        // Back near the spawn at -550 after the failure.
        Until(() => p[0].transform.position.x < -500, "the restart at the spawn");
        // The trap failed the game, so the replay flag stays false.
        Assert.False(SaverAdapter.CommonPlayerGetBool("replay_unlocked_mg_pasttwo"));
        NoErrors();
    }

    // ---- Pursuit 2 ----
    /// <summary>One row of hexes: the start (0,0), the goal (1,0), a hole (2,0), or the types given; more adds to the stage.</summary>
    MG.Pursuit2.MgPursuitActiveTile[] Pursuit(int[] types = null, Action<MG.Pursuit2.MgPursuitStage> more = null)
    {
        MG.Pursuit2.MgPursuitActiveTile[] tiles = null;
        PlayMg("mg_pursuit2", _ =>
        {
            var stage = UiStaged<MG.Pursuit2.MgPursuitStage>("mg_pursuit2");
            var map = Piece<MG.Pursuit2.MgPursuitMapController>(stage, "map");
            var board = Piece<MG.Pursuit2.MgPursuitBoard>(map, "board");
            // Default types {0, 0, 2}: the start and goal are plain and (2, 0) is the hole. The
            // hexes sit at x -200, 0 and 200.
            tiles = (types ?? new[] { 0, 0, 2 }).Select((type, x) =>
            {
                var t = Piece<MG.Pursuit2.MgPursuitActiveTile>(board, "hex" + x, typeof(Image));
                t.X = x; t.Type = type;
                t.transform.localPosition = new Vector3(200 * x - 200, 0, 0);
                return With(t, ("_darkTile", Piece<CanvasGroup>(t, "dark")));
            }).ToArray();
            // One custom cell drawing entry per hex on the single row.
            board.CustomCellDrawing = new int[tiles.Length, 1];
            With(board, ("_rowsCount", 1), ("_columnsCount", tiles.Length), ("_tiles", tiles.Cast<MG.Pursuit2.MgPursuitTile>().ToList()));
            // No enemies and no events by default. The win position is (1, 0) and the hero starts
            // at (0, 0).
            With(stage, ("_board", board), ("_calculator", Piece<MG.Pursuit2.MgPursuitTilesCalculator>(stage, "calculator")), ("_mapController", map),
                ("_enemies", new MG.Pursuit2.MgPursuitEnemy[0]), ("_character", Piece<CanvasGroup>(board, "hero")), ("_events", new MG.Pursuit2.MgPursuitStage.MgEvent[0]),
                ("_winPosition", new MG.Pursuit2.Position(1, 0)), ("_defaultPosition", new MG.Pursuit2.Position(0, 0)));
            // Runs last, so it can override the enemies and events set just above.
            more?.Invoke(stage);
        });
        return tiles;
    }

    [Fact]
    public void Pursuit2_walking_to_the_goal_hex_wins()
    {
        var hexes = Pursuit();
        ClickAll(hexes[1]);
        Won("mg_pursuit2");
    }

    [Fact]
    public void Pursuit2_enemy_walled_in_by_an_event_without_animation_stays_put_and_the_goal_wins()
    {
        // The enemy on (3,0) is seen from the start; the event's block on (2,0) leaves it no step.
        var hexes = Pursuit(new[] { 0, 0, 0, 3 }, stage => With(stage,
            ("_enemies", new[] { Piece<MG.Pursuit2.MgPursuitEnemy>(stage, "enemy", typeof(CanvasGroup)) }),
            ("_events", new[] { new MG.Pursuit2.MgPursuitStage.MgEvent { ThreeCellsLockIds = new MG.Pursuit2.Position[0], ItemIds = new MG.Pursuit2.Position[0],
                UseAreaIds = new MG.Pursuit2.Position[0], BlockIds = new[] { new MG.Pursuit2.Position(2, 0) } } })));
        // The enemy has no free step, so it stays put and walking to the goal still wins.
        ClickAll(hexes[1]);
        Won("mg_pursuit2");
    }

    [Fact]
    public void Pursuit2_walking_into_a_hole_fails_and_the_hero_starts_again()
    {
        var hexes = Pursuit();
        // The hero's parent is the board, which holds the hexes.
        var hero = hexes[0].transform.parent.Find("hero");
        // Waits until input is taken before walking into the hole.
        Unlocked();
        Click(hexes[2]);
        // The hero reaches the hole's hex.
        Until(() => hero.position == hexes[2].transform.position, "the walk into the hole");
        // After the failure the hero is back on the start hex.
        Until(() => hero.position == hexes[0].transform.position, "the restart");
        // The hole failed the game, so the replay flag stays false.
        Assert.False(SaverAdapter.CommonPlayerGetBool("replay_unlocked_mg_pursuit2"));
        NoErrors();
    }
}
