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
        const string name = "mmg_bypasstrap";
        DorvaFen.mmg_bypasstrap.Scripts.MmgBypassTrapItem[] holes = null;
        PlayMg(name, _ => holes = BypassTrap(name));
        Click(holes[1]);
        AssertWon(name);
        NoErrors();
    }

    [Fact]
    public void Row157_BypassTrap_wrong_hole_fires_spikes_and_resets()
    {
        const string name = "mmg_bypasstrap";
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
        const string name = "mmg_suitcaselock";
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
        const string name = "mmg_curiosities";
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
}
