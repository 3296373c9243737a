using System;
using System.Collections.Generic;
using System.Linq;
using MG.Base;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Mini-games of JOBS.md rows 134..165 (002_MG/src/DorvaFen), each played to its win in its own scene.</summary>
public class DorvaFenTests : MgTest
{
    // ---- shared builders ----
    static S One<S>(string mgName) where S : AMgStageControllerBase => Stage<S>(BuildMg<MgStagedManager>(mgName));

    static T With<T>(T c, params (string field, object value)[] fields)
    {
        foreach (var (f, v) in fields) Scenes.Set(c, f, v);
        return c;
    }

    static T[] Many<T>(Component parent, string prefix, int count, params Type[] extra) where T : Component =>
        Enumerable.Range(0, count).Select(i => Piece<T>(parent, prefix + i, extra)).ToArray();

    static void Wait(float seconds) => Frames((int)(seconds * 60) + 2);

    static Button Btn(Component parent, string name, UnityEngine.Events.UnityAction action)
    {
        var b = Piece<Button>(parent, name, typeof(Image));
        b.onClick.AddListener(action);
        return b;
    }

    // ---- row 134: Album 7 rotation ----
    [Fact]
    public void Row134_AlbumSeven_piece_rotated_upright()
    {
        const string name = "mg_album_7";
        DorvaFen.mg_album_7.Scripts.MgAlbumSevenPuzzlePiece piece = null;
        PlayMg(name, _ =>
        {
            var stage = One<DorvaFen.mg_album_7.Scripts.MgAlbumSevenStage>(name);
            piece = Piece<DorvaFen.mg_album_7.Scripts.MgAlbumSevenPuzzlePiece>(stage, "Piece");
            var info = With(new DorvaFen.mg_album_7.Scripts.PuzzlePieceInfo(), ("_startAngle", 300));
            With(piece, ("_puzzlePieceInfo", info), ("_pointerEnterHandler", Piece<PointerEnterHandler>(piece, "Enter")));
            With(stage, ("_puzzlePieces", new List<DorvaFen.mg_album_7.Scripts.MgAlbumSevenPuzzlePiece> { piece }), ("_puzzle", Piece<CanvasGroup>(stage, "Puzzle")));
        });
        Click(piece);
        Wait(1.2f);
        AssertWon(name);
        NoErrors();
    }

    // ---- row 147: Invitation differences ----
    [Fact]
    public void Row147_Invitation_difference_found()
    {
        const string name = "mg_invitation";
        DorvaFen.mg_invitation.Scripts.MgInvitationZone zone = null;
        PlayMg(name, _ =>
        {
            var stage = One<DorvaFen.mg_invitation.Scripts.MgInvitationStage>(name);
            zone = With(Piece<DorvaFen.mg_invitation.Scripts.MgInvitationZone>(stage, "Zone"), ("_emptyGraphic", Piece<EmptyGraphic>(stage, "Graphic")), ("_correctImage", Piece<Image>(stage, "Correct")));
            With(stage, ("_zoneGroups", new[] { With(new DorvaFen.mg_invitation.Scripts.ZoneGroups(), ("_zones", new[] { zone })) }),
                ("_differencesLeft", Piece<TMPro.TextMeshProUGUI>(stage, "Left")), ("_gameGroup", Piece<CanvasGroup>(stage, "Group")),
                ("_redSparkle", Piece<Image>(stage, "Sparkle")), ("_back", Piece<PointerEventsHandler>(stage, "Back")));
        });
        Click(zone);
        AssertWon(name);
        NoErrors();
    }

    // ---- row 148: List matching rotation ----
    [Fact]
    public void Row148_ListMatching_piece_turned_upright()
    {
        const string name = "mg_listmatching";
        DorvaFen.mg_listmatching.Scripts.MgListMatchingPuzzlePiece piece = null;
        var saved = new DorvaFen.mg_listmatching.Scripts.MgListMatchingStage.State();
        saved.PuzzlePieceInfo.Add(new() { StartAngle = 270, CurrentAngle = 270 });
        PlayMg(name, _ =>
        {
            var stage = One<DorvaFen.mg_listmatching.Scripts.MgListMatchingStage>(name);
            piece = Piece<DorvaFen.mg_listmatching.Scripts.MgListMatchingPuzzlePiece>(stage, "Piece", typeof(PointerEnterHandler));
            With(piece, ("_puzzlePieceInfo", new DorvaFen.mg_listmatching.Scripts.PuzzlePieceInfo()));
            With(stage, ("_puzzlePieces", new List<DorvaFen.mg_listmatching.Scripts.MgListMatchingPuzzlePiece> { piece }), ("_puzzle", Piece<CanvasGroup>(stage, "Puzzle")));
        }, saved);
        Click(piece);
        Wait(1.2f);
        AssertWon(name);
        NoErrors();
    }

    // ---- row 157: Bypass trap ----
    static DorvaFen.mmg_bypasstrap.Scripts.MmgBypassTrapItem[] BypassTrap(string name) =>
        BuildHoles(One<DorvaFen.mmg_bypasstrap.Scripts.MmgBypassTrapStage>(name));

    static DorvaFen.mmg_bypasstrap.Scripts.MmgBypassTrapItem[] BuildHoles(DorvaFen.mmg_bypasstrap.Scripts.MmgBypassTrapStage stage)
    {
        var holes = Many<DorvaFen.mmg_bypasstrap.Scripts.MmgBypassTrapItem>(stage, "Hole", 2);
        for (int i = 0; i < 2; i++)
            With(holes[i], ("_isCorrect", i == 1), ("_spike", Piece<Image>(holes[i], "Spike")), ("_holeActive", Piece<Image>(holes[i], "Active")),
                ("_spikeTopPosition", Piece<Transform>(holes[i], "Top")), ("_emptyGraphic", Piece<EmptyGraphic>(holes[i], "Graphic")));
        With(stage, ("_clickItems", holes), ("_dangerScreen", Piece<Image>(stage, "Danger")), ("_back", Piece<Image>(stage, "Back")));
        return holes;
    }

    [Fact]
    public void Row157_BypassTrap_safe_hole_clicked()
    {
        const string name = "mg_bypasstrap";
        DorvaFen.mmg_bypasstrap.Scripts.MmgBypassTrapItem[] holes = null;
        PlayMg(name, _ => holes = BypassTrap(name));
        Click(holes[1]);
        AssertWon(name);
        NoErrors();
    }

    [Fact]
    public void Row157_BypassTrap_wrong_hole_fires_spikes_and_resets()
    {
        const string name = "mg_bypasstrap";
        DorvaFen.mmg_bypasstrap.Scripts.MmgBypassTrapItem[] holes = null;
        PlayMg(name, _ => holes = BypassTrap(name));
        Click(holes[0]);
        Wait(0.3f);
        Assert.False(holes[1].transform.Find("Active").gameObject.activeSelf);   // the spikes are out
        Wait(2.5f);
        Assert.True(holes[1].transform.Find("Active").gameObject.activeSelf);    // reset: holes open again
        Assert.False(PlayerInfo.Instance.IsEventDone(name, "win_" + name));
        Assert.False(LockController.Instance.IsLocked);
        Click(holes[1]);
        AssertWon(name);
        NoErrors();
    }

    // ---- row 146: Investigation board (two stages, each a swap board) ----
    static DorvaFen.mg_investigationboard.Scripts.MgInvestigationBoardSwapItem[] BoardStage<S>(MgManager mg, string stageName) where S : AMgStageControllerBase
    {
        var stage = Stage<S>(mg, stageName);
        var swap = Piece<DorvaFen.mg_investigationboard.Scripts.MgInvestigationBoardSwapController>(stage, "Swap");
        var containers = Many<DorvaFen.mg_investigationboard.Scripts.MgInvestigationBoardContainer>(stage, "Container", 2);
        var items = containers.Select(c => With(Piece<DorvaFen.mg_investigationboard.Scripts.MgInvestigationBoardSwapItem>(c, "Item"),
            ("_pointerEnterHandler", Piece<PointerEnterHandler>(c, "Enter")), ("_swapItemInfo", new DorvaFen.mg_investigationboard.Scripts.SwapItemInfo()),
            ("_greenLight", Scenes.Obj("Green", c.transform, false)), ("_redLight", Scenes.Obj("Red", c.transform, false)))).ToArray();
        for (int i = 0; i < 2; i++) With(containers[i], ("_swapItem", items[i]));
        With(swap, ("_tempParent", stage.transform), ("_board", Piece<PointerEventsHandler>(stage, "Board")),
            ("_containersInfo", containers.Select((c, i) => new DorvaFen.mg_investigationboard.Scripts.ContainersInfo { Container = c, CorrectContainer = containers[1 - i] }).ToList()));
        With(stage, ("_swapController", swap));
        return items;
    }

    [Fact]
    public void Row146_InvestigationBoard_notes_then_photos_swapped_into_place()
    {
        const string name = "mg_investigationboard";
        DorvaFen.mg_investigationboard.Scripts.MgInvestigationBoardSwapItem[] first = null, second = null;
        PlayMg(name, _ =>
        {
            var mg = BuildMg<MgStagedManager>(name);
            first = BoardStage<DorvaFen.mg_investigationboard.Scripts.MgInvestigationBoardFirstStage>(mg, "Stage1");
            second = BoardStage<DorvaFen.mg_investigationboard.Scripts.MgInvestigationBoardSecondStage>(mg, "Stage2");
            With(second[0].GetComponentInParent<DorvaFen.mg_investigationboard.Scripts.MgInvestigationBoardSecondStage>(),
                ("_bottleAssy", Scenes.Obj("Bottle", mg.transform)), ("_bottleAssyPosition", Piece<Transform>(mg, "BottlePos")));
        });
        foreach (var items in new[] { first, second })
        {
            Click(items[0]);
            Click(items[1]);
            Wait(1.5f);
        }
        AssertWon(name);
        NoErrors();
    }

    // ---- row 149: London criminals swap ----
    [Fact]
    public void Row149_LondonCriminals_items_swapped_and_boards_open()
    {
        const string name = "mg_londoncriminals";
        DorvaFen.mg_londoncriminals.Scripts.SwapItem[] items = null;
        PlayMg(name, _ =>
        {
            var swap = Scenes.Add<DorvaFen.mg_londoncriminals.Scripts.SwapController>("Swap");   // wakes before the manager starts the stage
            var stage = One<MgLondonCriminalsStage>(name);
            var containers = Many<DorvaFen.mg_londoncriminals.Scripts.Container>(stage, "Container", 2);
            items = containers.Select(c => With(Piece<DorvaFen.mg_londoncriminals.Scripts.SwapItem>(c, "Item"),
                ("_pointerEnterHandler", Piece<PointerEnterHandler>(c, "Enter")), ("_swapItemInfo", new DorvaFen.mg_londoncriminals.Scripts.SwapItemInfo()),
                ("_back", Scenes.Obj("Back", c.transform, false)), ("_highLight", Scenes.Obj("High", c.transform, false)))).ToArray();
            for (int i = 0; i < 2; i++) With(containers[i], ("_swapItem", items[i]));
            With(swap, ("_tempParent", stage.transform), ("_leftBoard", Piece<PointerEventsHandler>(stage, "LeftClick")), ("_rightBoard", Piece<PointerEventsHandler>(stage, "RightClick")),
                ("_containersInfo", containers.Select((c, i) => new DorvaFen.mg_londoncriminals.Scripts.ContainersInfo { Container = c, CorrectContainer = containers[1 - i] }).ToList()));
            var left = Scenes.Obj("Left", stage.transform);
            left.transform.position = new Vector3(-300, 0);
            With(stage, ("_swapController", swap), ("_leftBoard", left), ("_rightBoard", Scenes.Obj("Right", stage.transform)),
                ("_leftBoardClosedPosition", Piece<Transform>(stage, "LeftClosed")), ("_rightBoardClosedPosition", Piece<Transform>(stage, "RightClosed")),
                ("_horizontalNote", Piece<PointerEventsHandler>(stage, "HNote")), ("_verticalNote", Piece<PointerEventsHandler>(stage, "VNote")),
                ("_openNote", Piece<PointerEventsHandler>(stage, "OpenNote", typeof(CanvasGroup))), ("_docs", Piece<PointerEventsHandler>(stage, "Docs")),
                ("_openDocs", Piece<PointerEventsHandler>(stage, "OpenDocs", typeof(CanvasGroup))), ("_noteBbt", new List<ActionStep>()), ("_docsBbt", new List<ActionStep>()));
        });
        Click(items[0]);
        Click(items[1]);
        Wait(2f);
        AssertWon(name);
        NoErrors();
    }

    // ---- row 163: Suitcase lock swap ----
    [Fact]
    public void Row163_SuitcaseLock_items_swapped_into_place()
    {
        const string name = "mg_suitcaselock";
        DorvaFen.mmg_suitcaselock.Scripts.MmgSuitcaseLockSwapItem[] items = null;
        PlayMg(name, _ =>
        {
            var stage = One<DorvaFen.mmg_suitcaselock.Scripts.MmgSuitcaseLockStage>(name);
            var containers = Enumerable.Range(0, 2).Select(i => Scenes.Obj("Container" + i, stage.transform)).ToArray();
            items = containers.Select(c => With(Piece<DorvaFen.mmg_suitcaselock.Scripts.MmgSuitcaseLockSwapItem>(c.transform, "Item"),
                ("_image", Piece<Image>(c.transform, "Image")), ("_info", new DorvaFen.mmg_suitcaselock.Scripts.SwapItemInfo()),
                ("_correctLight", Scenes.Obj("Correct", c.transform, false)), ("_highLight", Scenes.Obj("High", c.transform, false)))).ToArray();
            With(stage, ("_swapItemsGroup", Piece<CanvasGroup>(stage, "Group")), ("_swapItemContainers", Enumerable.Range(0, 2).Select(i =>
                new DorvaFen.mmg_suitcaselock.Scripts.SwapItemContainer { Container = containers[i], CorrectIndex = 1 - i }).Select((c, i) => With(c, ("_swapItem", items[i]))).ToArray()));
        });
        Click(items[0]);
        Click(items[1]);
        Wait(1f);
        AssertWon(name);
        NoErrors();
    }

    // ---- row 151: Road from branches ----
    [Fact]
    public void Row151_RoadFromBranches_piece_put_into_its_gap()
    {
        const string name = "mg_roadfrombranches";
        DorvaFen.mg_roadfrombranches.Scripts.MgRoadFromBranchesItem pick = null, patch = null;
        PlayMg(name, _ =>
        {
            var stage = One<DorvaFen.mg_roadfrombranches.Scripts.MgRoadFromBranchesStage>(name);
            DorvaFen.mg_roadfrombranches.Scripts.MgRoadFromBranchesItem Item(string n, DorvaFen.mg_roadfrombranches.Scripts.ItemType type) =>
                With(Piece<DorvaFen.mg_roadfrombranches.Scripts.MgRoadFromBranchesItem>(stage, n), ("_pointerEnterHandler", Piece<PointerEnterHandler>(stage, n + "Enter")),
                    ("_itemInfo", new DorvaFen.mg_roadfrombranches.Scripts.MgRoadFromBranchesItemInfo()), ("_fade", Scenes.Obj(n + "Fade", stage.transform)),
                    ("_outline", Scenes.Obj(n + "Outline", stage.transform, false)), ("_pickImage", Scenes.Obj(n + "Image", stage.transform)), ("_itemType", type));
            pick = Item("Pick", DorvaFen.mg_roadfrombranches.Scripts.ItemType.Pick);
            patch = Item("Patch", DorvaFen.mg_roadfrombranches.Scripts.ItemType.Patch);
            With(stage, ("_canvasGroup", Piece<CanvasGroup>(stage, "Group")), ("_pickController", Piece<DorvaFen.mg_roadfrombranches.Scripts.MgRoadFromBranchesPickController>(stage, "Picker")),
                ("_itemsInfo", new List<DorvaFen.mg_roadfrombranches.Scripts.ItemsInfo> { new() { PickItem = pick, PatchItem = patch } }));
        });
        Click(pick);
        Click(patch);
        Wait(0.5f);
        AssertWon(name);
        NoErrors();
    }

    // ---- row 158: Curiosities swap ----
    [Fact]
    public void Row158_Curiosities_pieces_swapped_into_their_places()
    {
        const string name = "mg_curiosities";
        DorvaFen.mmg_curiosities.Scripts.Slot[] slots = null;
        PlayMg(name, _ =>
        {
            var stage = One<DorvaFen.mmg_curiosities.Scripts.MmgCuriositiesStage>(name);
            var pieces = Many<DorvaFen.mmg_curiosities.Scripts.Piece>(stage, "Piece", 2);
            slots = Many<DorvaFen.mmg_curiosities.Scripts.Slot>(stage, "Slot", 2);
            for (int i = 0; i < 2; i++)
            {
                With(pieces[i], ("_xIndex", i));
                With(slots[i], ("_xIndex", i), ("_heldPiece", pieces[1 - i]), ("_initialPiece", pieces[1 - i]), ("_correctPiece", pieces[i]));
            }
            With(stage, ("_setSlots", slots.ToList()), ("_setPieces", pieces.ToList()), ("_setPieceManager", With(Piece<DorvaFen.mmg_curiosities.Scripts.PieceManager>(stage, "Manager"),
                ("_frontLayer", stage.transform), ("_pieceLayer", stage.transform))));
        });
        Down(slots[0].gameObject);
        Down(slots[1].gameObject);
        Wait(1.2f);
        AssertWon(name);
        NoErrors();
    }

    // ---- row 160: Portal setup lenses ----
    [Fact]
    public void Row160_PortalSetup_lens_turned_to_pass_the_light()
    {
        const string name = "mg_portalsetup";
        DorvaFen.mmg_portalsetup.Scripts.MmgPortalSetupLens lens = null;
        PlayMg(name, _ =>
        {
            var stage = One<DorvaFen.mmg_portalsetup.Scripts.MmgPortalSetupStage>(name);
            lens = With(Piece<DorvaFen.mmg_portalsetup.Scripts.MmgPortalSetupLens>(stage, "Lens"), ("_rotationPoint", Piece<Transform>(stage, "Point")),
                ("_rayGroups", new DorvaFen.mmg_portalsetup.Scripts.RayGroup[0]));
            With(stage, ("_rotationAngle", 90), ("_lensSequence", new[] { With(new DorvaFen.mmg_portalsetup.Scripts.LensGroup(), ("_lens", lens), ("_correctAngle", 90)) }));
        });
        Click(lens);
        AssertWon(name);
        NoErrors();
    }

    // ---- row 164: Sun rays lenses ----
    [Fact]
    public void Row164_Sunrays_lens_turned_to_light_the_flower()
    {
        const string name = "mg_sunrays";
        DorvaFen.mmg_sunrays.Scripts.MmgSunraysLens lens = null;
        PlayMg(name, _ =>
        {
            var stage = One<DorvaFen.mmg_sunrays.Scripts.MmgSunraysStage>(name);
            lens = With(Piece<DorvaFen.mmg_sunrays.Scripts.MmgSunraysLens>(stage, "Lens"), ("_rotationPoint", Piece<Transform>(stage, "Point")),
                ("_lensInfo", new DorvaFen.mmg_sunrays.Scripts.MmgSunraysLensInfo()), ("_lensRotations", new List<DorvaFen.mmg_sunrays.Scripts.LensRotation>()));
            var rotation = With(Piece<DorvaFen.mmg_sunrays.Scripts.MmgSunraysLensRotationController>(stage, "Rotation"),
                ("_lensConditions", new List<DorvaFen.mmg_sunrays.Scripts.LensCondition>()), ("_turnSequences", new List<DorvaFen.mmg_sunrays.Scripts.TurnSequence> {
                    new() { Lens = lens, CorrectAngles = new() { 90 }, FlowerDim = Piece<CanvasGroup>(stage, "Dim"), FlowerLit = Piece<CanvasGroup>(stage, "Lit") } }));
            With(stage, ("_rotationController", rotation), ("_lenses", new List<DorvaFen.mmg_sunrays.Scripts.MmgSunraysLens> { lens }));
        });
        Click(lens);
        Wait(1f);
        AssertWon(name);
        NoErrors();
    }

    // ---- row 165: Theremin playing ----
    [Fact]
    public void Row165_Theremin_arrow_sequence_repeated()
    {
        const string name = "mg_thereminplaying";
        DorvaFen.mmg_thereminplaying.Scripts.MmgThereminPlayingArrow[] arrows = null;
        PlayMg(name, _ =>
        {
            var stage = One<DorvaFen.mmg_thereminplaying.Scripts.MmgThereminPlayingStage>(name);
            arrows = Many<DorvaFen.mmg_thereminplaying.Scripts.MmgThereminPlayingArrow>(stage, "Arrow", 2);
            for (int i = 0; i < 2; i++) With(arrows[i], ("_arrowType", (DorvaFen.mmg_thereminplaying.Scripts.ArrowType)i), ("_wrongArrow", Scenes.Obj("Wrong" + i, stage.transform, false)));
            With(stage, ("_clickArrows", arrows.ToList()), ("_arrows", new List<GameObject> { Scenes.Obj("Shown0", stage.transform, false), Scenes.Obj("Shown1", stage.transform, false) }),
                ("_arrowSequence", new List<DorvaFen.mmg_thereminplaying.Scripts.ArrowType> { DorvaFen.mmg_thereminplaying.Scripts.ArrowType.Right, DorvaFen.mmg_thereminplaying.Scripts.ArrowType.Left }),
                ("_clickArrowsGroup", Piece<CanvasGroup>(stage, "Group")), ("_finalMelody", AudioClip.Create("melody", 100, 1, 1000, false)));
        });
        Click(arrows[1]);
        Wait(0.5f);
        Click(arrows[0]);
        AssertWon(name);
        NoErrors();
    }

    // ---- row 144: Hostage release ----
    [Fact]
    public void Row144_HostageRelease_good_circles_let_through()
    {
        const string name = "mg_hostagerelease";
        PlayMg(name, _ =>
        {
            var stage = One<DorvaFen.mg_hostagerelease.Scripts.MgHostageReleaseManager>(name);
            With(stage, ("_passIndicator", Piece<Image>(stage, "Pass")));
            var prefabs = Scenes.Obj("Prefabs", stage.transform, false);   // the circle prefab, an asset
            var good = With(Piece<HostageCircle>(prefabs.transform, "Good"), ("_isGood", true));
            With(Piece<HostageCircleManager>(stage, "Circles"), ("_hostageReleaseManager", stage), ("_innerCircle", Scenes.Obj("Inner", stage.transform)),
                ("_spawnDelay", 0.2f), ("_maxRadius", 100f), ("_setCircles", new List<HostageCircle> { good }));
        });
        AssertWon(name);
        NoErrors();
    }

    // ---- row 142: Fight with Harley Quin ----
    static DorvaFen.mg_fightwithharleyquin.Scripts.MgFightWithHarleyQuinClickItem[] HarleyQuin(string name, out Image playerHealth)
    {
        var stage = One<DorvaFen.mg_fightwithharleyquin.Scripts.MgFightWithHarleyQuinStage>(name);
        var items = Many<DorvaFen.mg_fightwithharleyquin.Scripts.MgFightWithHarleyQuinClickItem>(stage, "Item", 2);
        foreach (var item in items) With(item, ("_image", item.gameObject.AddComponent<Image>()));
        var group = With(new DorvaFen.mg_fightwithharleyquin.Scripts.ClickGroup(), ("_wrongItems", new Sprite[1]), ("_correctSteps", new List<ActionStep>()), ("_wrongSteps", new List<ActionStep>()));
        With(stage, ("_playerProgressBar", playerHealth = Piece<Image>(stage, "Player")), ("_enemyProgressBar", Piece<Image>(stage, "Enemy")), ("_clickSequence", new[] { group }),
            ("_clickItems", items), ("_task", Piece<Image>(stage, "Task")), ("_gameGroup", Piece<CanvasGroup>(stage, "Group")));
        return items;
    }

    [Fact]
    public void Row142_HarleyQuin_right_item_picked()
    {
        const string name = "mg_fightwithharleyquin";
        DorvaFen.mg_fightwithharleyquin.Scripts.MgFightWithHarleyQuinClickItem[] items = null;
        PlayMg(name, s => items = HarleyQuin(name, out _));
        Click(items[0]);
        AssertWon(name);
        NoErrors();
    }

    [Fact]
    public void Row142_HarleyQuin_wrong_item_costs_the_last_hp_and_restarts_the_fight()
    {
        const string name = "mg_fightwithharleyquin";
        DorvaFen.mg_fightwithharleyquin.Scripts.MgFightWithHarleyQuinClickItem[] items = null;
        Image health = null;
        PlayMg(name, _ => items = HarleyQuin(name, out health));
        Click(items[1]);
        Assert.Equal(0f, health.fillAmount);
        Wait(2f);
        Assert.Equal(1f, health.fillAmount);   // reset: full health again
        Assert.False(PlayerInfo.Instance.IsEventDone(name, "win_" + name));
        Click(items[0]);
        AssertWon(name);
        NoErrors();
    }

    /// <summary>A click-to-pick-up ("lazy") drag: click the piece, point at the target (pointer enter), press there.</summary>
    static void LazyDrop(Component piece, Component target)
    {
        Click(piece);
        DropOn(target);
    }

    static void DropOn(Component target, int hoverFrames = 0)
    {
        Frames(2);
        UnityEngine.EventSystems.ExecuteEvents.Execute(target.gameObject, Pointer(target.gameObject), UnityEngine.EventSystems.ExecuteEvents.pointerEnterHandler);
        Frames(hoverFrames);
        StandIn.Engine.PointerPressed = true;
        Frames(2);
        StandIn.Engine.PointerPressed = false;
        Frames(2);
    }

    // ---- row 153: Story of sorrow ----
    static DorvaFen.mg_storyofsorrow.Scripts.MgStoryOfSorrowSlot[] StoryOfSorrow(string name, out DorvaFen.mg_storyofsorrow.Scripts.MgStoryOfSorrowItem item)
    {
        var stage = One<DorvaFen.mg_storyofsorrow.Scripts.MgStoryOfSorrowStage>(name);
        item = With(Piece<DorvaFen.mg_storyofsorrow.Scripts.MgStoryOfSorrowItem>(stage, "Item"), ("_emptyGraphic", Piece<EmptyGraphic>(stage, "Graphic")));
        var slots = Many<DorvaFen.mg_storyofsorrow.Scripts.MgStoryOfSorrowSlot>(stage, "Slot", 2);
        foreach (var slot in slots) With(slot, ("_slot", Piece<Image>(slot, "Image")), ("_wrongLight", Piece<Image>(slot, "Wrong")));
        With(stage, ("_groups", new[] { With(new DorvaFen.mg_storyofsorrow.Scripts.Group(), ("_item", item)) }), ("_slots", slots),
            ("_items", Piece<CanvasGroup>(stage, "Items")), ("_wrongPlacement", new List<ActionStep>()), ("_baseZone", Piece<DorvaFen.mg_storyofsorrow.Scripts.MgStoryOfSorrowSlot>(stage, "Base")));
        return slots;
    }

    [Fact]
    public void Row153_StoryOfSorrow_item_dropped_in_its_slot()
    {
        const string name = "mg_storyofsorrow";
        DorvaFen.mg_storyofsorrow.Scripts.MgStoryOfSorrowSlot[] slots = null;
        DorvaFen.mg_storyofsorrow.Scripts.MgStoryOfSorrowItem item = null;
        PlayMg(name, s => slots = StoryOfSorrow(name, out item));
        LazyDrop(item, slots[0]);
        AssertWon(name);
        NoErrors();
    }

    [Fact]
    public void Row153_StoryOfSorrow_wrong_final_layout_fails_and_returns_the_items()
    {
        const string name = "mg_storyofsorrow";
        DorvaFen.mg_storyofsorrow.Scripts.MgStoryOfSorrowSlot[] slots = null;
        DorvaFen.mg_storyofsorrow.Scripts.MgStoryOfSorrowItem item = null;
        PlayMg(name, s => slots = StoryOfSorrow(name, out item));
        LazyDrop(item, slots[1]);
        Assert.True(slots[1].transform.Find("Wrong").gameObject.activeSelf);
        Wait(1.5f);
        Assert.Equal(-1, item.ItemInfo.CurrentSlotId);   // reset: back out of the slots
        Assert.False(slots[1].transform.Find("Wrong").gameObject.activeSelf);
        Assert.False(PlayerInfo.Instance.IsEventDone(name, "win_" + name));
        NoErrors();
    }

    // ---- row 150: Marksmanship (cracks stage, then branching targets) ----
    static MgMarksmenshipTarget Target(Component parent, string name, bool correct, params MgMarksmenshipTarget[] children) =>
        With(Piece<MgMarksmenshipTarget>(parent, name, typeof(Image)), ("_isCorrect", correct), ("_childTargets", children), ("_image", null));

    static MgMarksmenshipTarget[] Marksmanship(string name)
    {
        var mg = BuildMg<MgStagedManager>(name);
        var first = Stage<MgMarksmanshipFirstStage>(mg, "Stage1");
        var bomb = With(Piece<MgMarksmenshipBomb>(first, "Bomb"), ("_fullBomb", Scenes.Obj("Full", first.transform)), ("_emptyBomb", Scenes.Obj("Empty", first.transform, false)));
        var target = Target(first, "Target", true);
        var crack = With(Piece<MgMarksmenshipCrack>(first, "Crack"), ("_crackTarget", target));
        crack.gameObject.SetActive(false);
        With(first, ("_crackCount", 1), ("_setBombs", new List<MgMarksmenshipBomb> { bomb }), ("_setCracks", new List<MgMarksmenshipCrack> { crack }),
            ("_setTargets", new List<MgMarksmenshipTarget> { target }), ("_bombStepsContainers", new[] { new BombsStepsContainer { Steps = new() } }),
            ("_correctActionSteps", new List<ActionStep>()), ("_wrongActionSteps", new List<ActionStep>()));
        var second = Stage<DorvaFen.mg_marksmanship.Scripts.MgMarksmanshipMultipleWaysStage>(mg, "Stage2");
        var good = Target(second, "Good", true);
        var bad = Target(second, "Bad", false);
        var fork = Target(second, "Fork", false, good, bad);
        With(second, ("_targets", new[] { fork, good, bad }), ("_onClickSteps", new List<ActionStep>()), ("_wrongClickSteps", new List<ActionStep>()));
        foreach (var t in new[] { target, fork, good, bad }) With(t, ("_image", t.GetComponent<Image>()));
        return new[] { target, fork, good, bad };
    }

    [Fact]
    public void Row150_Marksmanship_crack_shot_then_the_right_branch()
    {
        const string name = "mg_marksmanship";
        MgMarksmenshipTarget[] targets = null;
        PlayMg(name, s => targets = Marksmanship(name));
        foreach (var t in targets.Take(3))
        {
            Click(t);
            Wait(0.5f);
        }
        AssertWon(name);
        NoErrors();
    }

    [Fact]
    public void Row150_Marksmanship_a_wrong_branch_fails_and_closes_the_branches()
    {
        const string name = "mg_marksmanship";
        MgMarksmenshipTarget[] targets = null;
        PlayMg(name, s => targets = Marksmanship(name));
        Click(targets[0]);
        Wait(0.5f);
        Click(targets[1]);
        Assert.True(targets[3].gameObject.activeSelf);
        Click(targets[3]);
        Wait(0.5f);
        Assert.False(targets[3].gameObject.activeSelf);   // reset: the branches are closed, the fork open again
        Assert.True(targets[1].GetComponent<Image>().raycastTarget);
        Assert.Equal(1, SavedState(name).CurrentStageIndex);
        Assert.False(PlayerInfo.Instance.IsEventDone(name, "win_" + name));
        NoErrors();
    }

    // ---- row 152: Sorcerer's interference ----
    [Fact]
    public void Row152_SorcerersInterference_hands_sequence_repeated()
    {
        const string name = "mg_sorcerersinterference";
        PointerEventsHandler left = null;
        PlayMg(name, s =>
        {
            var stage = One<DorvaFen.mg_sorcerersinterference.Scripts.SorcerersInterferenceStage>(name);
            left = Piece<PointerEventsHandler>(stage, "Left", typeof(DorvaFen.mg_sorcerersinterference.Scripts.Arrow));
            var input = With(new DorvaFen.mg_sorcerersinterference.Scripts.InputController(), ("_arrows", new List<PointerEventsHandler> { left }));
            var prefabs = Scenes.Obj("Prefabs", stage.transform, false);
            var cell = Piece<DorvaFen.mg_sorcerersinterference.Scripts.Cell>(prefabs.transform, "Cell");
            With(cell, ("_answerArrow", Scenes.Obj("Answer", cell.transform)));
            var cells = With(Piece<DorvaFen.mg_sorcerersinterference.Scripts.AnswerCellChanger>(stage, "Cells"), ("_cell", cell));
            var answers = With(new DorvaFen.mg_sorcerersinterference.Scripts.AnswerSelectionController(), ("_input", input), ("_answerCellChanger", cells),
                ("_turns", new List<DorvaFen.mg_sorcerersinterference.Scripts.Turn> { With(new DorvaFen.mg_sorcerersinterference.Scripts.Turn(),
                    ("_turnSequence", new List<DorvaFen.mg_sorcerersinterference.Scripts.ArrowType> { DorvaFen.mg_sorcerersinterference.Scripts.ArrowType.Left })) }),
                ("_arrows", new List<DorvaFen.mg_sorcerersinterference.Scripts.ClickArrow> { new() { Arrow = Piece<Image>(stage, "LeftImage"), ArrowHighlight = Piece<Image>(stage, "LeftLit") } }));
            object names = new DorvaFen.mg_sorcerersinterference.Scripts.AnimationNames();
            foreach (var f in names.GetType().GetFields()) f.SetValue(names, f.Name);
            With(stage, ("_canvasGroup", Piece<CanvasGroup>(stage, "Group")), ("_progressBar", Piece<Slider>(stage, "Progress")), ("_answerSelection", answers),
                ("animationNames", names), ("_finalActionSteps", new List<ActionStep>()));
            foreach (var f in new[] { "_main", "_handLeft", "_handRight", "_handLeftDown", "_handRightDown" })
                With(stage, (f, Piece<Spine.Unity.SkeletonAnimation>(stage, f)));
        });
        Wait(0.5f);
        Click(left);
        AssertWon(name);
        NoErrors();
    }

    // ---- row 155: Unknown villain rings ----
    [Fact]
    public void Row155_UnknownVillain_dialogue_then_ring_clicked()
    {
        const string name = "mg_unknownvillain";
        DorvaFen.mg_unknownvillain.Scripts.MgUnknownVillainContainer ring = null;
        PlayMg(name, s =>
        {
            var mg = BuildMg<MgStagedManager>(name);
            var stage = Stage<DorvaFen.mg_unknownvillain.Scripts.MgUnknownVillainStage>(mg);
            ring = With(Piece<DorvaFen.mg_unknownvillain.Scripts.MgUnknownVillainContainer>(stage, "Ring"), ("_correctLight", Scenes.Obj("Correct", stage.transform, false)),
                ("_wrongLight", Scenes.Obj("Wrong", stage.transform, false)), ("_innerCircle", Scenes.Obj("Inner", stage.transform)), ("_outerCircle", Scenes.Obj("Outer", stage.transform)),
                ("_pointerEnterHandler", Piece<PointerEnterHandler>(stage, "Enter")));
            var line = With(new DorvaFen.mg_unknownvillain.Scripts.CharacterLine(), ("_lineVoice", AudioClip.Create("line", 100, 1, 1000, false)), ("_lineBbT", "line"));
            var dialogue = With(new DorvaFen.mg_unknownvillain.Scripts.DialogueSequence(), ("_charactersLines", new List<DorvaFen.mg_unknownvillain.Scripts.CharacterLine> { line }));
            var turn = With(new DorvaFen.mg_unknownvillain.Scripts.Turn(), ("_turnSequence", new List<DorvaFen.mg_unknownvillain.Scripts.MgUnknownVillainContainer> { ring }),
                ("_dialogueSequences", new List<DorvaFen.mg_unknownvillain.Scripts.DialogueSequence> { dialogue }), ("_containersPack", Piece<CanvasGroup>(stage, "Pack")), ("_correctAnswersCount", 1));
            With(stage, ("_selectionController", new DorvaFen.mg_unknownvillain.Scripts.MgUnknownVillainSelectionController()), ("_turns", new List<DorvaFen.mg_unknownvillain.Scripts.Turn> { turn }),
                ("_screens", Piece<CanvasGroup>(stage, "Screens")), ("_manager", mg));
        });
        Wait(0.5f);
        Click(ring);
        AssertWon(name);
        NoErrors();
    }

    /// <summary>The pop-up slot the boot scene's achievements view lacks (asked of the lead, as the other mini-game helpers do).</summary>
    static void AchievementSlot()
    {
        var view = UnityEngine.Object.FindObjectOfType<AchievementsViewController>();
        var slot = Scenes.Add<AchievementsViewSlot>("Slot", view.transform);
        foreach (var f in new[] { "_name", "_description" }) Scenes.Set(slot, f, Scenes.Add<TMPro.TextMeshProUGUI>(f, slot.transform));
        Scenes.Set(slot, "_icon", Scenes.Add<Image>("Icon", slot.transform));
        view.Slots.Add(slot);
        slot.Init();
    }

    static void PointAt(Vector3 world) => StandIn.Engine.PointerPosition = CameraController.Instance.Camera.WorldToScreenPoint(world);

    // ---- row 156: Breaking lock 2 ----
    [Fact]
    public void Row156_BreakingLock2_hairpin_turned_to_the_cell_angle()
    {
        const string name = "mg_breakinglock2";
        PointerEventsHandler hairpin = null;
        PlayMg(name, s =>
        {
            var stage = One<DorvaFen.mmg_breakinglock2.Scripts.MmgBreakingLock2Stage>(name);
            hairpin = Piece<PointerEventsHandler>(stage, "Hairpin");
            With(stage, ("_hairClip", hairpin), ("_cells", new[] { Piece<Transform>(stage, "Cell") }), ("_brooch", Piece<Transform>(stage, "Brooch")), ("_boltez", Piece<Transform>(stage, "Boltez")),
                ("_well", Piece<Transform>(stage, "Well")), ("_hairClipGroup", Piece<CanvasGroup>(stage, "HairGroup")), ("_arrows", Piece<CanvasGroup>(stage, "Arrows")),
                ("_cellsGroup", Piece<CanvasGroup>(stage, "Cells")), ("_cellsMoving", new AudioClip[1]));
        });
        var angle = Newtonsoft.Json.JsonConvert.DeserializeObject<DorvaFen.mmg_breakinglock2.Scripts.MmgBreakingLock2Stage.State>(SavedState(name).GetSerializedStageState(0)).CorrectAngles[0] * Mathf.Deg2Rad;
        PointAt(new Vector3(Mathf.Cos(angle), Mathf.Sin(angle)) * 3);   // the cell's angle, seen from the hairpin
        Click(hairpin);
        Wait(6f);
        AssertWon(name);
        NoErrors();
    }

    /// <summary>A drag of target sending the given deltas as drag events, then its end.</summary>
    static void DragBy(GameObject target, params Vector2[] deltas)
    {
        var data = Pointer(target);
        data.pointerDrag = target;
        UnityEngine.EventSystems.ExecuteEvents.Execute(target, data, UnityEngine.EventSystems.ExecuteEvents.beginDragHandler);
        foreach (var d in deltas)
        {
            data.delta = d;
            data.position += d;
            UnityEngine.EventSystems.ExecuteEvents.Execute(target, data, UnityEngine.EventSystems.ExecuteEvents.dragHandler);
            Frames();
        }
        UnityEngine.EventSystems.ExecuteEvents.Execute(target, data, UnityEngine.EventSystems.ExecuteEvents.endDragHandler);
    }

    // ---- row 159: Improve altar ----
    [Fact]
    public void Row159_ImproveAltar_figure_slid_to_its_corner()
    {
        const string name = "mg_improvealtar";
        DorvaFen.mmg_improvealtar.Scripts.Figure figure = null;
        PlayMg(name, s =>
        {
            var stage = One<DorvaFen.mmg_improvealtar.Scripts.MmgImproveAltarStageController>(name);
            var corners = Many<DorvaFen.mmg_improvealtar.Scripts.Corner>(stage, "Corner", 2);
            corners[1].transform.localPosition = new Vector3(100, 0);
            var blue = DorvaFen.mmg_improvealtar.Scripts.FigureType.Blue;
            var none = DorvaFen.mmg_improvealtar.Scripts.FigureType.None;
            With(corners[0], ("_cornerInfo", new DorvaFen.mmg_improvealtar.Scripts.CornerInfo { StartFigureType = blue, CorrectFigureType = none }), ("_endCorners", new List<DorvaFen.mmg_improvealtar.Scripts.Corner> { corners[1] }));
            With(corners[1], ("_cornerInfo", new DorvaFen.mmg_improvealtar.Scripts.CornerInfo { StartFigureType = none, CorrectFigureType = blue }), ("_endCorners", new List<DorvaFen.mmg_improvealtar.Scripts.Corner> { corners[0] }));
            figure = With(Piece<DorvaFen.mmg_improvealtar.Scripts.Figure>(stage, "Figure"), ("_particle", Piece<ParticleSystem>(stage, "Particle")), ("_outline", Scenes.Obj("Outline", stage.transform, false)), ("_figureType", blue));
            With(stage, ("_figures", With(Piece<DorvaFen.mmg_improvealtar.Scripts.FiguresController>(stage, "Figures"), ("_corners", corners.ToList()),
                ("_figures", new List<DorvaFen.mmg_improvealtar.Scripts.Figure> { figure }), ("_speed", 1f))), ("_crystal", Piece<CanvasGroup>(stage, "Crystal")));
        });
        DragBy(figure.gameObject, new Vector2(20, 0), new Vector2(20, 0));
        Wait(1f);
        AssertWon(name);
        NoErrors();
    }

    // ---- row 161: Proof (phone pages) ----
    [Fact]
    public void Row161_Proof_page_turned_and_clues_dropped_into_slots()
    {
        const string name = "mg_proof";
        DorvaFen.mmg_proof.Scripts.PuzzleGroup[] groups = null;
        PlayMg(name, s =>
        {
            var stage = One<DorvaFen.mmg_proof.Scripts.MmgProofStage>(name);
            groups = Enumerable.Range(0, 2).Select(i => With(new DorvaFen.mmg_proof.Scripts.PuzzleGroup(),
                ("_button", With(Piece<DorvaFen.mmg_proof.Scripts.MmgProofPhoneButton>(stage, "Button" + i), ("_add", Piece<Image>(stage, "Add" + i)))),
                ("_piece", With(Piece<DorvaFen.mmg_proof.Scripts.MmgProofPiece>(stage, "Piece" + i), ("_image", Piece<Image>(stage, "PieceImage" + i)))),
                ("_slot", With(Piece<DorvaFen.mmg_proof.Scripts.MmgProofSlot>(stage, "Slot" + i), ("_item", Piece<Image>(stage, "Item" + i)))),
                ("_page", Piece<CanvasGroup>(stage, "Page" + i)))).ToArray();
            With(stage, ("_puzzleGroups", groups), ("_phone", Piece<CanvasGroup>(stage, "Phone")));
        });
        Click(groups[1].GetButton);
        Wait(1f);
        Assert.True(groups[1].GetPage.gameObject.activeSelf);
        foreach (var g in groups.Reverse()) LazyDrop(g.GetPiece, g.GetSlot);
        AssertWon(name);
        NoErrors();
    }

    // ---- row 162: Restore paintings ----
    [Fact]
    public void Row162_RestorePaintings_fragment_dropped_on_an_occupied_frame_swaps()
    {
        const string name = "mg_restorepaintings";
        DorvaFen.mmg_restorepaintings.Scripts.SwapContainer[] frames = null;
        PlayMg(name, s =>
        {
            var stage = One<DorvaFen.mmg_restorepaintings.Scripts.MmgRestorePaintingsStage>(name);
            frames = Enumerable.Range(0, 2).Select(i => new DorvaFen.mmg_restorepaintings.Scripts.SwapContainer { CorrectIndex = 1 - i,
                SwapItem = With(Piece<DorvaFen.mmg_restorepaintings.Scripts.MmgRestorePaintingSwapItem>(stage, "Fragment" + i), ("_image", Piece<Image>(stage, "FragmentImage" + i))),
                Container = With(Piece<DorvaFen.mmg_restorepaintings.Scripts.MmgRestorePaintingsContainer>(stage, "Frame" + i), ("_swapItemBase", Piece<Transform>(stage, "Base" + i)),
                    ("_painting", Piece<Image>(stage, "Painting" + i))) }).ToArray();
            With(stage, ("_swapContainers", frames), ("_tempParent", stage.transform), ("_paintings", Piece<CanvasGroup>(stage, "Paintings")));
        });
        LazyDrop(frames[0].SwapItem, frames[1].Container);   // the fragment there is picked up in exchange
        DropOn(frames[0].Container);
        AssertWon(name);
        NoErrors();
    }

    // ---- row 145: Interim result notebook ----
    [Fact]
    public void Row145_InterimResult_page_turned_and_photo_dropped_in_its_slot()
    {
        const string name = "mg_interimresult";
        DorvaFen.mg_interimresult.Scripts.MgInterimResultPiece photo = null;
        DorvaFen.mg_interimresult.Scripts.MgInterimResultSlot slot = null;
        Button right = null;
        CanvasGroup[] pages = null;
        PlayMg(name, s =>
        {
            var stage = One<DorvaFen.mg_interimresult.Scripts.MgInterimResultStage>(name);
            var ui = new GameObject("Notebook", typeof(RectTransform));
            ui.transform.SetParent(stage.transform, false);
            var scroll = Piece<ScrollRect>(ui.transform, "Scroll");
            var content = Scenes.Obj("Content", Scenes.Obj("Viewport", scroll.transform).transform).GetComponent<RectTransform>();
            scroll.content = content;
            photo = With(Piece<DorvaFen.mg_interimresult.Scripts.MgInterimResultPiece>(content, "Photo"), ("_image", Piece<Image>(content, "PhotoImage")));
            slot = With(Piece<DorvaFen.mg_interimresult.Scripts.MgInterimResultSlot>(ui.transform, "Slot"), ("_text", Piece<TMPro.TextMeshProUGUI>(ui.transform, "Text")));
            pages = Many<CanvasGroup>(ui.transform, "Page", 2);
            With(stage, ("_puzzlesGroups", new[] { With(new DorvaFen.mg_interimresult.Scripts.PuzzlesGroups(), ("_piece", photo), ("_slot", slot)) }), ("_pages", pages),
                ("_photoScroll", scroll), ("_slider", Piece<Slider>(ui.transform, "Slider")), ("_upButton", Piece<Button>(ui.transform, "Up")), ("_downButton", Piece<Button>(ui.transform, "Down")),
                ("_leftButton", Piece<Button>(ui.transform, "Left")), ("_rightButton", right = Piece<Button>(ui.transform, "Right")),
                ("_verticalLayout", content.gameObject.AddComponent<VerticalLayoutGroup>()), ("_noteBook", ui.AddComponent<CanvasGroup>()));
        });
        Click(right);
        Wait(1f);
        Assert.True(pages[1].gameObject.activeSelf);
        LazyDrop(photo, slot);
        Wait(0.5f);
        AssertWon(name);
        NoErrors();
    }

    // ---- row 154: To koalas maze (two stages) ----
    static (DorvaFen.mg_tokoalas.Scripts.MgToKoalasMovingCharacter, Transform, DorvaFen.mg_tokoalas.Scripts.MgToKoalasCross) Maze<S>(MgManager mg, string stageName, float y, bool withCross)
        where S : AMgStageControllerBase
    {
        var stage = Stage<S>(mg, stageName);
        var start = Piece<Transform>(stage, "Start");
        start.position = new Vector3(0, y);
        var end = Piece<BoxCollider2D>(stage, "End", typeof(DorvaFen.mg_tokoalas.Scripts.MgToKoalasMazeEnd));
        end.isTrigger = true;
        end.size = Vector2.one * 0.5f;
        end.transform.position = new Vector3(3, y);
        var body = Piece<Rigidbody2D>(stage, "Character", typeof(CircleCollider2D));
        body.bodyType = RigidbodyType2D.Kinematic;
        body.GetComponent<CircleCollider2D>().radius = 0.1f;
        var character = With(body.gameObject.AddComponent<DorvaFen.mg_tokoalas.Scripts.MgToKoalasMovingCharacter>(), ("_rigidbody", body), ("_image", Piece<Image>(stage, "Image")));
        var crosses = new List<DorvaFen.mg_tokoalas.Scripts.MgToKoalasCross>();
        if (withCross)
        {
            var box = Piece<BoxCollider2D>(stage, "Cross");
            box.isTrigger = true;
            box.transform.position = new Vector3(1.5f, y);
            crosses.Add(With(box.gameObject.AddComponent<DorvaFen.mg_tokoalas.Scripts.MgToKoalasCross>(), ("_crossAngle", new DorvaFen.mg_tokoalas.Scripts.CrossAngle()), ("_collider", box)));
        }
        With(stage, ("_character", character), ("_crossesGroup", Piece<CanvasGroup>(stage, "Crosses")), ("_mazeStart", start), ("_mazeEnd", end.transform), ("_crosses", crosses));
        if (stage is DorvaFen.mg_tokoalas.Scripts.MgToKoalasFirstStage) With(stage, ("_maze", Piece<CanvasGroup>(stage, "Maze")));
        return (character, end.transform, crosses.FirstOrDefault());
    }

    static void DragTo(Component character, Vector3 world)
    {
        var data = Pointer(character.gameObject, CameraController.Instance.Camera.WorldToScreenPoint(world));
        UnityEngine.EventSystems.ExecuteEvents.Execute(character.gameObject, data, UnityEngine.EventSystems.ExecuteEvents.dragHandler);
        Wait(1f);
        UnityEngine.EventSystems.ExecuteEvents.Execute(character.gameObject, data, UnityEngine.EventSystems.ExecuteEvents.endDragHandler);
    }

    [Fact]
    public void Row154_ToKoalas_character_led_through_a_crossing_to_the_end_twice()
    {
        const string name = "mg_tokoalas";
        (DorvaFen.mg_tokoalas.Scripts.MgToKoalasMovingCharacter character, Transform end, DorvaFen.mg_tokoalas.Scripts.MgToKoalasCross cross) first = default, second = default;
        PlayMg(name, s =>
        {
            var mg = BuildMg<MgStagedManager>(name);
            first = Maze<DorvaFen.mg_tokoalas.Scripts.MgToKoalasFirstStage>(mg, "Stage1", 0, true);
            second = Maze<DorvaFen.mg_tokoalas.Scripts.MgToKoalasSecondStage>(mg, "Stage2", 5, false);
        });
        DragTo(first.character, first.end.position);
        Assert.Equal(90, first.cross.GetCrossAngle.CurrentAngle);   // the crossing turned as the character went through
        Wait(1f);
        DragTo(second.character, second.end.position);
        AssertWon(name);
        NoErrors();
    }

    /// <summary>A UI root (RectTransform) under parent, so the objects built under it are UI objects.</summary>
    static Transform Ui(Component parent, string name)
    {
        var ui = new GameObject(name, typeof(RectTransform));
        ui.transform.SetParent(parent.transform, false);
        return ui.transform;
    }

    static T Trigger<T>(Transform parent, string name, Vector3 position) where T : Collider2D
    {
        var c = Piece<T>(parent, name);
        c.isTrigger = true;
        c.transform.position = position;
        return c;
    }

    // ---- row 136: Castle scheme ----
    [Fact]
    public void Row136_CastleScheme_piece_slides_through_a_free_slot_to_the_wall()
    {
        const string name = "mg_castlescheme";
        DorvaFen.mg_castlescheme.Scripts.MgCastleSchemePiece piece = null;
        PlayMg(name, s =>
        {
            var stage = One<DorvaFen.mg_castlescheme.Scripts.MgCastleSchemeStage>(name);
            var ui = Ui(stage, "Scheme");
            var slots = new[] { 0f, 2f }.Select((x, i) => Trigger<BoxCollider2D>(ui, "Slot" + i, new Vector3(x, 0)).gameObject.AddComponent<DorvaFen.mg_castlescheme.Scripts.MgCastleSchemeSlot>()).ToArray();
            Trigger<BoxCollider2D>(ui, "Wall", new Vector3(3.5f, 0));
            var add = Piece<Image>(ui, "Add");
            add.rectTransform.sizeDelta = Vector2.one * 0.5f;   // the scheme's scale: slots 2 units apart
            piece = With(Piece<DorvaFen.mg_castlescheme.Scripts.MgCastleSchemePiece>(ui, "Piece", typeof(CircleCollider2D), typeof(Rigidbody2D)), ("_add", add));
            piece.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            piece.GetComponent<CircleCollider2D>().radius = 0.1f;
            With(stage, ("_pieceGroups", new[] { With(new DorvaFen.mg_castlescheme.Scripts.PieceGroup(), ("_piece", piece), ("_correctSlotId", 1)) }), ("_slots", slots),
                ("_slotsGroup", Piece<CanvasGroup>(stage, "Slots")), ("_pieceMovementSpeed", 6f));
        });
        PointAt(Vector3.zero);
        Click(piece);
        Frames(2);
        PointAt(new Vector3(2, 0));   // flicked to the right
        StandIn.Engine.PointerPressed = true;
        Frames(2);
        StandIn.Engine.PointerPressed = false;
        Wait(1f);
        AssertWon(name);
        NoErrors();
    }

    // ---- row 137: Coin distribution ----
    [Fact]
    public void Row137_CoinDistribution_sliders_aim_at_the_target_and_the_throw_hits()
    {
        const string name = "mg_coindistribution";
        Slider[] sliders = null;
        PointerEventsHandler back = null;
        PlayMg(name, s =>
        {
            var stage = One<DorvaFen.mg_coindistribution.Scripts.MgCoinDistributionStage>(name);
            var ui = Ui(stage, "Field");
            back = Piece<PointerEventsHandler>(ui, "Back");
            ((RectTransform)back.transform).sizeDelta = Vector2.one * 400;
            var aimImage = Piece<Image>(ui, "AimImage");
            aimImage.rectTransform.sizeDelta = Vector2.one * 20;
            sliders = Many<Slider>(ui, "Slider", 3);
            var target = With(new DorvaFen.mg_coindistribution.Scripts.TargetGroup { EndSteps = new() }, ("Target", Piece<Transform>(ui, "Target")), ("_windDirection", 1));
            With(stage, ("_sliders", sliders), ("_aim", With(Piece<DorvaFen.mg_coindistribution.Scripts.MgCoinDistributionAim>(ui, "Aim"), ("_image", aimImage))), ("_targetGroups", new[] { target }),
                ("_backInput", back), ("_stageGroup", Piece<CanvasGroup>(stage, "Group")), ("_windBarFill", Piece<Image>(Ui(stage, "WindBar"), "Fill")),
                ("_windAnimations", new[] { new DorvaFen.mg_coindistribution.Scripts.WindAnimations { RightWindAnimations = new(), LeftWindAnimations = new() } }));
        });
        sliders[0].value = 0.5f;   // up to the target's height
        sliders[1].value = 0.5f;   // across to it
        Click(back);
        AssertWon(name);
        NoErrors();
    }

    // ---- row 138: Constance's story (two stages: story, then swaps) ----
    static (PointerEventsHandler next, DorvaFen.mg_constancesstory.Scripts.MgConstancesStorySwapItem[] items) StoryStage<S>(MgManager mg, string stageName, object animationNames)
        where S : AMgStageControllerBase
    {
        var stage = Stage<S>(mg, stageName);
        var swap = With(Piece<DorvaFen.mg_constancesstory.Scripts.MgConstancesStorySwapController>(stage, "Swap"), ("_tempParent", stage.transform), ("_wrongZone", Piece<PointerEventsHandler>(stage, "WrongZone")));
        var containers = Many<DorvaFen.mg_constancesstory.Scripts.MgConstancesStoryContainer>(stage, "Container", 2);
        var items = containers.Select(c => With(Piece<DorvaFen.mg_constancesstory.Scripts.MgConstancesStorySwapItem>(c, "Picture"), ("_pointerEnterHandler", Piece<PointerEnterHandler>(c, "Enter")),
            ("_swapItemInfo", new DorvaFen.mg_constancesstory.Scripts.MgConstancesStorySwapItemInfo()), ("_outLine", Scenes.Obj("Outline", c.transform)), ("_light", Scenes.Obj("Light", c.transform)),
            ("_correctOutLine", Scenes.Obj("CorrectOutline", c.transform, false)), ("_correctLight", Scenes.Obj("CorrectLight", c.transform, false)), ("_clickLight", Scenes.Obj("Click", c.transform, false)))).ToArray();
        for (int i = 0; i < 2; i++) With(containers[i], ("_swapItem", items[i]));
        var next = Piece<PointerEventsHandler>(stage, "Next");
        var dialogue = With(Piece<DorvaFen.mg_constancesstory.Scripts.DialogueTranscription>(stage, "Transcription"), ("_textField", Piece<TMPro.TextMeshProUGUI>(stage, "Text")),
            ("_nextDialogueLineButton", next), ("_previousDialogueLineButton", Piece<PointerEventsHandler>(stage, "Previous")), ("_nextDialogueLineButtonLight", Scenes.Obj("NextLight", stage.transform, false)),
            ("_dialogues", new List<DorvaFen.mg_constancesstory.Scripts.Dialogue> { With(new DorvaFen.mg_constancesstory.Scripts.Dialogue(), ("_audioClips", new List<AudioClip>()), ("_localizationKeys", new List<string> { "line" })) }));
        foreach (var f in animationNames.GetType().GetFields()) f.SetValue(animationNames, f.FieldType == typeof(string) ? f.Name : new[] { "lipsync" });
        With(stage, ("_swapElements", Piece<CanvasGroup>(stage, "SwapElements")), ("_dialoguePanel", Piece<CanvasGroup>(stage, "DialoguePanel")), ("_swapController", swap),
            ("_containersInfo", containers.Select((c, i) => new DorvaFen.mg_constancesstory.Scripts.ContainersInfo { Container = c, CorrectContainer = containers[1 - i] }).ToList()),
            (typeof(S) == typeof(DorvaFen.mg_constancesstory.Scripts.MgConstancesStoryFirstStage) ? "_firstStageAnimationNames" : "_secondStageAnimationNames", animationNames),
            ("_main", Piece<Spine.Unity.SkeletonAnimation>(stage, "Constance")), ("_dialogueTranscription", dialogue));
        return (next, items);
    }

    [Fact]
    public void Row138_ConstancesStory_story_heard_then_pictures_swapped_twice()
    {
        const string name = "mg_constancesstory";
        (PointerEventsHandler next, DorvaFen.mg_constancesstory.Scripts.MgConstancesStorySwapItem[] items)[] stages = null;
        PlayMg(name, s =>
        {
            var mg = BuildMg<DorvaFen.mg_constancesstory.Scripts.MgConstancesStoryStagedManager>(name);
            stages = new[] { StoryStage<DorvaFen.mg_constancesstory.Scripts.MgConstancesStoryFirstStage>(mg, "Stage1", new DorvaFen.mg_constancesstory.Scripts.FirstStageAnimationNames()),
                StoryStage<DorvaFen.mg_constancesstory.Scripts.MgConstancesStorySecondStage>(mg, "Stage2", new DorvaFen.mg_constancesstory.Scripts.SecondStageAnimationNames()) };
            With(stages[1].next.transform.parent.GetComponent<DorvaFen.mg_constancesstory.Scripts.MgConstancesStorySecondStage>(), ("_onEnableEvent", mg.WinAction.GetComponent<OnEnableEvent>()));
        });
        foreach (var (next, items) in stages)
        {
            Click(next);          // the story's last line: on to the pictures
            Wait(2f);
            Click(items[0]);
            Click(items[1]);
            Wait(2f);
        }
        AssertWon(name);
        NoErrors();
    }

    // ---- row 139: Doctor's notes ----
    [Fact]
    public void Row139_DoctorNotes_note_placed_then_the_last_page_turned()
    {
        const string name = "mg_doctornotes";
        DorvaFen.mg_doctornotes.Scripts.MgDoctorNotesPiece piece = null;
        DorvaFen.mg_doctornotes.Scripts.MgDoctorNotesSlot slot = null;
        Button right = null;
        PlayMg(name, s =>
        {
            var stage = One<DorvaFen.mg_doctornotes.Scripts.MgDoctorNotesStage>(name);
            piece = With(Piece<DorvaFen.mg_doctornotes.Scripts.MgDoctorNotesPiece>(stage, "Piece"), ("_image", Piece<Image>(stage, "PieceImage")));
            slot = With(Piece<DorvaFen.mg_doctornotes.Scripts.MgDoctorNotesSlot>(stage, "Slot"), ("_text", Piece<TMPro.TextMeshProUGUI>(stage, "Text")));
            var group = With(new DorvaFen.mg_doctornotes.Scripts.MgDoctorNotesStage.PuzzlesGroups(), ("_piece", piece), ("_slot", slot));
            With(stage, ("_puzzlesGroups", new[] { group }), ("_pages", Many<CanvasGroup>(stage, "Page", 2)), ("_leftButton", Piece<Button>(stage, "Left")), ("_rightButton", right = Piece<Button>(stage, "Right")),
                ("_pagesAnimation", Enumerable.Range(0, 2).Select(_ => new DorvaFen.mg_doctornotes.Scripts.MgDoctorNotesStage.PageAnimation { ForwardSteps = new(), BackSteps = new() }).ToArray()),
                ("_noteBook", Piece<CanvasGroup>(stage, "Notebook")), ("_isClickStage", true));
        });
        Assert.False(right.interactable);   // the last page opens once every note is placed
        LazyDrop(piece, slot);
        Click(right);
        AssertWon(name);
        NoErrors();
    }

    // ---- row 140: Dog assembling ----
    [Fact]
    public void Row140_DogAssembling_bone_turned_upright_and_dropped_on_the_skeleton()
    {
        const string name = "mg_dogassembling";
        DorvaFen.mg_dogassembling.Scripts.MgDogAssemblingPuzzlePiece bone = null;
        DorvaFen.mg_dogassembling.Scripts.MgDogAssemblingBaseZone zone = null;
        Button right = null;
        PlayMg(name, s =>
        {
            var stage = One<DorvaFen.mg_dogassembling.Scripts.MgDogAssemblingStage>(name);
            var holder = Piece<Transform>(stage, "BoneHolder");
            bone = With(Piece<DorvaFen.mg_dogassembling.Scripts.MgDogAssemblingPuzzlePiece>(holder, "Bone", typeof(PointerEnterHandler)),
                ("_puzzlePieceInfo", new DorvaFen.mg_dogassembling.Scripts.PuzzlePieceInfo()), ("_image", Piece<Image>(holder, "Image")), ("_parent", holder));
            zone = Piece<DorvaFen.mg_dogassembling.Scripts.MgDogAssemblingBaseZone>(stage, "Zone");
            var main = Piece<Spine.Unity.SkeletonAnimation>(stage, "Dog");
            main.gameObject.SetActive(false);
            With(stage, ("_puzzleGroup", Piece<CanvasGroup>(stage, "Puzzle")), ("_dog", Piece<CanvasGroup>(stage, "DogGroup")), ("_collar", Piece<Image>(stage, "Collar")),
                ("_boneDependencies", new[] { new DorvaFen.mg_dogassembling.Scripts.BoneDependency { PuzzlePiece = bone, Bone = Piece<Image>(stage, "Skeleton"), Zone = zone } }),
                ("_leftButton", Piece<Button>(stage, "Left")), ("_rightButton", right = Piece<Button>(stage, "Right")), ("_main", main), ("_startAnim", "start"));
        });
        for (int i = 0; i < 6 && bone.GetPuzzlePieceInfo.CurrentAngle != 0; i++)
        {
            Click(right);   // every piece turns 60 degrees
            Wait(0.6f);
        }
        LazyDrop(bone, zone);
        AssertWon(name);
        NoErrors();
    }

    // ---- row 143: Final battle units ----
    [Fact]
    public void Row143_FinalBattle_swordsman_placed_in_reach_of_the_enemy_defeats_it()
    {
        const string name = "mg_finalbattle";
        DorvaFen.mg_finalbattle.Scripts.MgFinalBattleSwordsman swordsman = null;
        DorvaFen.mg_finalbattle.Scripts.MgFinalBattleBaseZone sea = null;
        PlayMg(name, s =>
        {
            var stage = One<DorvaFen.mg_finalbattle.Scripts.MgFinalBattleStage>(name);
            sea = With(Piece<DorvaFen.mg_finalbattle.Scripts.MgFinalBattleBaseZone>(stage, "Sea"), ("BaseZoneInfo", new DorvaFen.mg_finalbattle.Scripts.BaseZoneInfo()));
            sea.transform.position = new Vector3(2, 0);
            var enemy = Piece<DorvaFen.mg_finalbattle.Scripts.MgFinalBattleEnemyUnit>(stage, "Enemy", typeof(BoxCollider2D), typeof(Rigidbody2D));
            enemy.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            enemy.transform.position = new Vector3(3, 0);
            With(enemy, ("EnemyUnitInfo", new DorvaFen.mg_finalbattle.Scripts.EnemyUnitInfo { StartHealthPoints = 5 }), ("_deathIcon", Piece<Image>(stage, "Death")), ("_health", Piece<TMPro.TextMeshProUGUI>(stage, "Health")));
            swordsman = Piece<DorvaFen.mg_finalbattle.Scripts.MgFinalBattleSwordsman>(stage, "Swordsman");
            var range = Scenes.Obj("Zone", swordsman.transform, false);   // the swordsman's reach, shown while it is over a zone
            range.AddComponent<Image>();
            var reach = range.AddComponent<CircleCollider2D>();
            reach.isTrigger = true;
            reach.radius = 1;
            With(swordsman, ("PlayerUnitInfo", new DorvaFen.mg_finalbattle.Scripts.PlayerUnitInfo { AttackValue = 5 }), ("_zoneNormal", range.GetComponent<Image>()), ("_zoneRed", Piece<Image>(swordsman, "Red")),
                ("_zoneCollider", reach), ("_pointerEnterHandler", Piece<PointerEnterHandler>(swordsman, "Enter")), ("_image", Piece<Image>(swordsman, "Image")));
            With(stage, ("_playerUnits", new DorvaFen.mg_finalbattle.Scripts.MgFinalBattlePlayerUnit[] { swordsman }), ("_enemyUnits", new[] { enemy }), ("_allZones", new[] { sea }),
                ("_shipZones", new DorvaFen.mg_finalbattle.Scripts.MgFinalBattleBaseZone[0]), ("_gameGroup", Piece<CanvasGroup>(stage, "Game")), ("_rules", Piece<CanvasGroup>(stage, "Rules")),
                ("_showRules", Piece<Button>(stage, "ShowRules")), ("_hideRules", Piece<Button>(stage, "HideRules")));
        });
        Click(swordsman);
        PointAt(sea.transform.position);
        DropOn(sea, 3);
        AssertWon(name);
        NoErrors();
    }

    // ---- row 135: Card fight ----
    [Fact]
    public void Row135_CardFight_higher_card_played_on_a_zone_scores_the_winning_point()
    {
        const string name = "mg_cardfight";
        DorvaFen.mg_cardfight.Scripts.MgCardFightPlayerHand hand = null;
        DorvaFen.mg_cardfight.Scripts.MgCardFightBaseZone zone = null;
        DorvaFen.mg_cardfight.Scripts.CardSettings Card(int value, DorvaFen.mg_cardfight.Scripts.CardType type = default) => new() { Value = value, SpriteIndex = value, CardType = type };
        var saved = new DorvaFen.mg_cardfight.Scripts.MgCardFightStage.State { IsCardDistributed = true, DeckCardSettings = new() { Card(7), Card(8) },   // a game already dealt
            PlayerHandCardSettings = new() { Card(14) }, EnemyHandCardSettings = new() { Card(10, DorvaFen.mg_cardfight.Scripts.CardType.Enemy) },
            BaseZoneInfos = new() { new() { BaseValue = 6, PlayedCardSettings = new() } } };
        PlayMg(name, s =>
        {
            var stage = One<DorvaFen.mg_cardfight.Scripts.MgCardFightStage>(name);
            var table = Ui(stage, "Table");
            var prefab = Piece<DorvaFen.mg_cardfight.Scripts.MgCardFightCard>(Scenes.Obj("Prefabs", table, false).transform, "Card");
            With(prefab, ("CardSettings", new DorvaFen.mg_cardfight.Scripts.CardSettings()), ("_image", Piece<Image>(prefab, "Image")), ("_pointerEnterHandler", Piece<PointerEnterHandler>(prefab, "Enter")),
                ("_rectTransform", prefab.transform), ("_focusObject", Scenes.Obj("Focus", prefab.transform, false)));
            zone = Piece<DorvaFen.mg_cardfight.Scripts.MgCardFightBaseZone>(table, "Zone");
            With(zone, ("_playerBase", Piece<Transform>(zone, "PlayerBase")), ("_enemyBase", Piece<Transform>(zone, "EnemyBase")), ("_playerPointText", Piece<TMPro.TextMeshProUGUI>(zone, "PlayerPoint")),
                ("_enemyPointText", Piece<TMPro.TextMeshProUGUI>(zone, "EnemyPoint")), ("_tempParent", table));
            hand = Piece<DorvaFen.mg_cardfight.Scripts.MgCardFightPlayerHand>(table, "PlayerHand");
            var battle = With(Piece<DorvaFen.mg_cardfight.Scripts.MgCardFightBattleManager>(stage, "Battle"), ("_cardPrefab", prefab), ("_cards", new List<Sprite>(new Sprite[36])),
                ("_playerHand", hand), ("_enemyHand", Piece<DorvaFen.mg_cardfight.Scripts.MgCardFightEnemyHand>(table, "EnemyHand")), ("_baseZones", new List<DorvaFen.mg_cardfight.Scripts.MgCardFightBaseZone> { zone }),
                ("_deck", Piece<PointerEventsHandler>(table, "Deck", typeof(PointerEnterHandler))), ("_deckAdd", Piece<Image>(table, "DeckAdd")), ("_deckSpawn", Piece<Transform>(table, "DeckSpawn")),
                ("_playerScoreText", Piece<TMPro.TextMeshProUGUI>(table, "PlayerScore")), ("_enemyScoreText", Piece<TMPro.TextMeshProUGUI>(table, "EnemyScore")));
            With(stage, ("_maxScore", 1), ("_battleManager", battle), ("_gameGroup", Piece<CanvasGroup>(stage, "Game")), ("_scoreTable", Piece<CanvasGroup>(stage, "Score")),
                ("_main", Piece<Spine.Unity.SkeletonAnimation>(stage, "Dealer")));
        }, saved);
        AchievementSlot();   // a quick win earns this game's one-minute achievement
        UnityEngine.EventSystems.ExecuteEvents.Execute(zone.gameObject, Pointer(zone.gameObject), UnityEngine.EventSystems.ExecuteEvents.pointerEnterHandler);
        Drag(hand._cards[0].gameObject, Vector2.zero, new Vector2(100, 100));
        Wait(3f);
        AssertWon(name);
        NoErrors();
    }

    // ---- row 141: Fight with ghosts (chain shooter) ----
    [Fact]
    public void Row141_FightWithGhosts_shot_into_a_same_coloured_pair_of_the_chain_defeats_the_ghost()
    {
        const string name = "mg_fightwithghosts";
        DorvaFen.mg_fightwithghosts.Scripts.MgFightWithGhostsGameController game = null;
        Transform gun = null;
        PointerEventsHandler input = null;
        PlayMg(name, s =>
        {
            var stage = One<DorvaFen.mg_fightwithghosts.Scripts.MgFightWithGhostsStage>(name);
            var ball = Piece<DorvaFen.mg_fightwithghosts.Scripts.MgFightWithGhostsBall>(Scenes.Obj("Prefabs", stage.transform, false).transform, "Ball", typeof(CircleCollider2D), typeof(Rigidbody2D));
            ball.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            ball.BallSize = 1;
            With(ball, ("_circleCollider", ball.GetComponent<CircleCollider2D>()), ("_ball", Piece<Image>(ball, "Image")));
            var spawn = With(Piece<DorvaFen.mg_fightwithghosts.Scripts.MgFightWithGhostsSpawnController>(stage, "Spawn"), ("_ball", ball));
            var points = new[] { -7f, -2f, 2f, 7f }.Select((x, i) => { var p = Piece<Transform>(stage, "Point" + i); p.position = new Vector3(x, 2); return p; }).ToList();
            var path = With(Piece<DorvaFen.mg_fightwithghosts.Scripts.PathController>(stage, "Path"), ("_pathContainers", new List<DorvaFen.mg_fightwithghosts.Scripts.PathContainer> {
                With(new DorvaFen.mg_fightwithghosts.Scripts.PathContainer(), ("_controlPoints", points)) }));
            gun = Piece<Transform>(stage, "Gun");
            gun.position = new Vector3(0, -3);
            var shooting = With(Piece<DorvaFen.mg_fightwithghosts.Scripts.MgFightWithGhostsBallShootingController>(stage, "Shooting"), ("_distanceToTravel", 150), ("_spawnController", spawn),
                ("_gundEndTransform", gun), ("_inputArea", input = Piece<PointerEventsHandler>(stage, "Input")), ("_light", Piece<Image>(stage, "Light").gameObject),
                ("_arrow", Piece<Image>(stage, "Arrow").gameObject), ("_arrowLight", Piece<Image>(stage, "ArrowLight")));
            game = With(Piece<DorvaFen.mg_fightwithghosts.Scripts.MgFightWithGhostsGameController>(stage, "Game"), ("_timeMoveToIndexPath", 2f), ("_gapBetweenBallsSize", 0.05f),
                ("_pathController", path), ("_spawnController", spawn), ("_shootingController", shooting));
            var ghost = Piece<Spine.Unity.SkeletonAnimation>(stage, "Ghost");
            With(stage, ("_turns", new List<DorvaFen.mg_fightwithghosts.Scripts.Turn> { new() { CanvasGroup = Piece<CanvasGroup>(stage, "Turn"), HealthPoints = 1,
                    SkeletonAnimations = new() { new() { Skeleton = ghost } } } }), ("_maxPlayerShotCount", 20), ("_gameController", game), ("_shootingController", shooting),
                ("_balls", Piece<CanvasGroup>(stage, "Balls")), ("_progressBarHpFills", new[] { Scenes.Obj("Hp", stage.transform) }), ("_progressBarTotalHps", new[] { Piece<Image>(stage, "Total") }),
                ("_dangerScreen", Scenes.Obj("Danger", stage.transform, false)), ("_attackSounds", new List<AudioClip> { null }),
                ("_animations", new List<DorvaFen.mg_fightwithghosts.Scripts.Animations> { new() { Skeleton = ghost, Static = "static", Attack = "attack", EndAnimation = "end" } }));
        });
        var chainField = typeof(DorvaFen.mg_fightwithghosts.Scripts.MgFightWithGhostsGameController).GetField("_balls", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        Wait(4f);   // the chain rolls in (it reaches the path's end after 28 s)
        for (int shot = 0; shot < 12 && !PlayerInfo.Instance.IsEventDone(name, "win_" + name); shot++)
        {
            // The player sees the ball in the gun and the chain's colours: aim at a ball of that colour, best one with a same-coloured neighbour
            // (a hit), else one alone (the shot joins it, making a pair); with none, shoot away to get the next colour.
            var colour = gun.GetComponentInChildren<DorvaFen.mg_fightwithghosts.Scripts.MgFightWithGhostsBall>().GetColor;
            var chain = (List<DorvaFen.mg_fightwithghosts.Scripts.MgFightWithGhostsBall>)chainField.GetValue(game);
            bool Same(int i) => i >= 0 && i < chain.Count && chain[i].GetColor == colour;
            var target = Enumerable.Range(0, chain.Count).Where(Same).OrderByDescending(i => Same(i - 1) || Same(i + 1)).Cast<int?>().FirstOrDefault();
            PointAt(target == null ? new Vector3(0, -10) : chain[target.Value].transform.position + new Vector3(0.25f, 0));
            Frames(2);
            Click(input);
            Frames(10);
            Until(() => PlayerInfo.Instance.IsEventDone(name, "win_" + name) || gun.GetComponentInChildren<DorvaFen.mg_fightwithghosts.Scripts.MgFightWithGhostsBall>(), "the next ball");
        }
        AssertWon(name);
        NoErrors();
    }
}
