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

    static void Dump() => System.IO.File.WriteAllLines("/tmp/mg7/log.txt", StandIn.Engine.Logs.Select(l => l.ToString() + " " + l.Exception));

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
        Frames(2);
        UnityEngine.EventSystems.ExecuteEvents.Execute(target.gameObject, Pointer(target.gameObject), UnityEngine.EventSystems.ExecuteEvents.pointerEnterHandler);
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

    static string Helpers2() => Utilities.Helpers.GetMouseWorldPosition2D().ToString();
    static void PointAt(Vector3 world) => StandIn.Engine.PointerPosition = CameraController.Instance.Camera.WorldToScreenPoint(world);

    // ---- row 156: Breaking lock 2 ----
    [Fact]
    public void Row156_BreakingLock2_hairpin_turned_to_the_cell_angle()
    {
        const string name = "mg_breakinglock2";
        PointerEventsHandler hairpin = null;
        var saved = new DorvaFen.mmg_breakinglock2.Scripts.MmgBreakingLock2Stage.State { CorrectAngles = new() { 45 },
            CellsXPositions = new() { new DorvaFen.mmg_breakinglock2.Scripts.CellPosition() } };
        PlayMg(name, s =>
        {
            var stage = One<DorvaFen.mmg_breakinglock2.Scripts.MmgBreakingLock2Stage>(name);
            hairpin = Piece<PointerEventsHandler>(stage, "Hairpin");
            With(stage, ("_hairClip", hairpin), ("_cells", new[] { Piece<Transform>(stage, "Cell") }), ("_brooch", Piece<Transform>(stage, "Brooch")), ("_boltez", Piece<Transform>(stage, "Boltez")),
                ("_well", Piece<Transform>(stage, "Well")), ("_hairClipGroup", Piece<CanvasGroup>(stage, "HairGroup")), ("_arrows", Piece<CanvasGroup>(stage, "Arrows")),
                ("_cellsGroup", Piece<CanvasGroup>(stage, "Cells")), ("_cellsMoving", new AudioClip[1]));
        }, saved);
        PointAt(new Vector3(3, 3));   // 45 degrees from the hairpin
        Click(hairpin);
        var st0 = hairpin.transform.parent.GetComponent<DorvaFen.mmg_breakinglock2.Scripts.MmgBreakingLock2Stage>();
        st0.GetType().GetMethod("RotateHairClip", System.Reflection.BindingFlags.NonPublic|System.Reflection.BindingFlags.Instance).Invoke(st0, new object[] { new Vector2(3, 3) });
        var before = hairpin.transform.eulerAngles.z;
        hairpin.transform.Rotate(Vector3.forward, 4.5f);
        System.IO.File.WriteAllText("/tmp/mg7/y.txt", before + " " + hairpin.transform.eulerAngles.z + " " + Mathf.Atan2(3, 3) + " " + string.Join(",", ((System.Collections.IEnumerable)typeof(LockController).GetField("_lockerObjects", System.Reflection.BindingFlags.NonPublic|System.Reflection.BindingFlags.Instance).GetValue(LockController.Instance)).Cast<object>()));
        Wait(1f);
        var st = hairpin.transform.parent.GetComponent<DorvaFen.mmg_breakinglock2.Scripts.MmgBreakingLock2Stage>();
        System.IO.File.WriteAllText("/tmp/mg7/x.txt", hairpin.transform.eulerAngles.z + " " + Time.fixedDeltaTime + " " + Helpers2() + " " + st.GetType().GetField("_dragCoroutine", System.Reflection.BindingFlags.NonPublic|System.Reflection.BindingFlags.Instance).GetValue(st) + " " + hairpin.transform.position + " " + Mathf.DeltaAngle(0, 45) + " " + Quaternion.AngleAxis(4.5f, Vector3.forward).eulerAngles + " " + st.GetType().GetField("_rotationSpeed", System.Reflection.BindingFlags.NonPublic|System.Reflection.BindingFlags.Instance).GetValue(st));
        Wait(5f);
        Dump();
        AssertWon(name);
        NoErrors();
    }
}
