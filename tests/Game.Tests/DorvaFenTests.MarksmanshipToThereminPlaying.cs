/*
 * Plays each DorvaFen mini-game from Marksmanship to Theremin playing from start to finish. A
 * builder lambda passed to PlayMg assembles the game's manager, stages and pieces under the UI. It
 * fills their serialized fields by name through With and places them with At. The pieces are
 * created inside that lambda, so they reach the test body through captured locals, out parameters
 * or returned tuples. The test then drives pointer input with Click, PickDrop, Drag or DragTo,
 * waits out animations with Wait and checks the result. Every test ends with NoErrors, and the
 * failure tests check that the win event stays unset and the board is reset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MG.Base;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>DorvaFen mini-games, Marksmanship .. Theremin playing.</summary>
public partial class DorvaFenTests : MgTest
{
    // ---- Marksmanship (cracks stage, then branching targets) ----
    static MgMarksmenshipTarget Target(Component parent, string name, bool correct, float x, float y, params MgMarksmenshipTarget[] children) =>
        With(At(Piece<MgMarksmenshipTarget>(parent, name, typeof(Image)), x, y), ("_isCorrect", correct), ("_childTargets", children), ("_image", null));

    /// <summary>
    /// Builds a two-stage game and returns its targets in the order crack target, fork, good
    /// branch, bad branch, so index 0 belongs to the first stage and indices 1 to 3 to the second.
    /// Clicking indices 0, 1 and 2 in turn is the winning path, while index 3 is the wrong branch.
    /// </summary>
    static MgMarksmenshipTarget[] Marksmanship(string name)
    {
        // Each target at its own place: the first stage's left, the fork above right, its branches below it.
        var mg = UiMg<MgStagedManager>(name);
        // The first stage has one bomb, one crack and one target, and _crackCount of 1 matches
        // that single crack.
        var first = Stage<MgMarksmanshipFirstStage>(mg, "Stage1");
        // The full bomb look starts visible and the empty one is created with false, so only the
        // full bomb shows at the start.
        var bomb = With(Piece<MgMarksmenshipBomb>(first, "Bomb"), ("_fullBomb", Scenes.Obj("Full", first.transform)), ("_emptyBomb", Scenes.Obj("Empty", first.transform, false)));
        // The crack's target sits at (-250, 0), left of everything in the second stage, so
        // clicking it can never hit a second-stage target.
        var target = Target(first, "Target", true, -250, 0);
        var crack = With(Piece<MgMarksmenshipCrack>(first, "Crack"), ("_crackTarget", target));
        // The crack object starts inactive, while its _crackTarget points at the target that the
        // first click hits.
        crack.gameObject.SetActive(false);
        // The step lists and the bomb steps container are empty, so the stage has no correct,
        // wrong or bomb action steps to play between clicks.
        With(first, ("_crackCount", 1), ("_setBombs", new List<MgMarksmenshipBomb> { bomb }), ("_setCracks", new List<MgMarksmenshipCrack> { crack }),
            ("_setTargets", new List<MgMarksmenshipTarget> { target }), ("_bombStepsContainers", new[] { new BombsStepsContainer { Steps = new() } }),
            ("_correctActionSteps", new List<ActionStep>()), ("_wrongActionSteps", new List<ActionStep>()));
        var second = Stage<DorvaFen.mg_marksmanship.Scripts.MgMarksmanshipMultipleWaysStage>(mg, "Stage2");
        // The branches lie below the fork, at x 150 and 350, on either side of the fork's x of
        // 250, so every click lands on a single target.
        var good = Target(second, "Good", true, 150, -100);
        var bad = Target(second, "Bad", false, 350, -100);
        // The fork is not a correct target itself, and its child list of good then bad is what
        // opens the two branches when it is clicked.
        var fork = Target(second, "Fork", false, 250, 100, good, bad);
        With(second, ("_targets", new[] { fork, good, bad }), ("_onClickSteps", new List<ActionStep>()), ("_wrongClickSteps", new List<ActionStep>()));
        // Target leaves _image null, and this loop points each target's _image at the Image
        // component that Piece added to it.
        foreach (var t in new[] { target, fork, good, bad }) With(t, ("_image", t.GetComponent<Image>()));
        return new[] { target, fork, good, bad };
    }

    /// <summary>
    /// Clicks the crack target, the fork and the good branch, waiting 0.5 s after each so the stage
    /// change and branch opening can finish before the next click.
    /// </summary>
    [Fact]
    public void Marksmanship_crack_shot_then_the_right_branch()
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

    /// <summary>
    /// Goes down the bad branch, then checks that the second stage reset itself instead of ending
    /// the game.
    /// </summary>
    [Fact]
    public void Marksmanship_a_wrong_branch_fails_and_closes_the_branches()
    {
        const string name = "mg_marksmanship";
        MgMarksmenshipTarget[] targets = null;
        PlayMg(name, s => targets = Marksmanship(name));
        Click(targets[0]);
        Wait(0.5f);
        Click(targets[1]);
        // Clicking the fork made its branches active, so the bad branch can be clicked.
        Assert.True(targets[3].gameObject.activeSelf);
        Click(targets[3]);
        Wait(0.5f);
        Assert.False(targets[3].gameObject.activeSelf);   // reset: the branches are closed, the fork open again
        // The fork takes clicks again after the reset, because its Image is a raycast target once
        // more.
        Assert.True(targets[1].GetComponent<Image>().raycastTarget);
        // Stage indices start at zero, so index 1 means the game is still on the branching stage
        // after the failure.
        Assert.Equal(1, SavedState(name).CurrentStageIndex);
        Assert.False(PlayerInfo.Instance.IsEventDone(name, "win_" + name));
        NoErrors();
    }

    // ---- Road from branches ----
    /// <summary>count pairs of loose piece (below left) and gap (below right), pair i in column i.</summary>
    static (DorvaFen.mg_roadfrombranches.Scripts.MgRoadFromBranchesStage stage, DorvaFen.mg_roadfrombranches.Scripts.MgRoadFromBranchesItem[] picks,
        DorvaFen.mg_roadfrombranches.Scripts.MgRoadFromBranchesItem[] patches) RoadFromBranches(string name, int count)
    {
        // Builds a single stage with count pick and patch pairs, where the pick of pair i belongs
        // in the patch of pair i through _itemsInfo.
        var stage = UiStaged<DorvaFen.mg_roadfrombranches.Scripts.MgRoadFromBranchesStage>(name);
        // Each item gets its own pointer-enter handler, fade, outline and pick image objects, and
        // the outline is created with false so it starts hidden.
        DorvaFen.mg_roadfrombranches.Scripts.MgRoadFromBranchesItem Item(string n, DorvaFen.mg_roadfrombranches.Scripts.ItemType type, float x, float y) =>
            With(At(Piece<DorvaFen.mg_roadfrombranches.Scripts.MgRoadFromBranchesItem>(stage, n, typeof(Image)), x, y), ("_pointerEnterHandler", Piece<PointerEnterHandler>(stage, n + "Enter")),
                ("_itemInfo", new DorvaFen.mg_roadfrombranches.Scripts.MgRoadFromBranchesItemInfo()), ("_fade", Scenes.Obj(n + "Fade", stage.transform)),
                ("_outline", Scenes.Obj(n + "Outline", stage.transform, false)), ("_pickImage", Scenes.Obj(n + "Image", stage.transform)), ("_itemType", type));
        // Picks stand at x -200 and patches at x 200, while pair i sits at height -100 + 150 * i.
        // With count 2, the first pair is at y -100 and the second at y 50.
        var picks = Enumerable.Range(0, count).Select(i => Item("Pick" + i, DorvaFen.mg_roadfrombranches.Scripts.ItemType.Pick, -200, -100 + 150 * i)).ToArray();
        var patches = Enumerable.Range(0, count).Select(i => Item("Patch" + i, DorvaFen.mg_roadfrombranches.Scripts.ItemType.Patch, 200, -100 + 150 * i)).ToArray();
        // ItemsInfo i joins picks[i] with patches[i], and that pairing is what a click on the
        // patch is checked against.
        With(stage, ("_canvasGroup", Piece<CanvasGroup>(stage, "Group")), ("_pickController", Piece<DorvaFen.mg_roadfrombranches.Scripts.MgRoadFromBranchesPickController>(stage, "Picker")),
            ("_itemsInfo", Enumerable.Range(0, count).Select(i => new DorvaFen.mg_roadfrombranches.Scripts.ItemsInfo { PickItem = picks[i], PatchItem = patches[i] }).ToList()));
        return (stage, picks, patches);
    }

    /// <summary>
    /// Clicks the single pick and then its patch, and 0.5 s later the game is won.
    /// </summary>
    [Fact]
    public void RoadFromBranches_piece_put_into_its_gap()
    {
        const string name = "mg_roadfrombranches";
        DorvaFen.mg_roadfrombranches.Scripts.MgRoadFromBranchesItem[] picks = null, patches = null;
        PlayMg(name, s => (_, picks, patches) = RoadFromBranches(name, 1));
        Click(picks[0]);
        Click(patches[0]);
        Wait(0.5f);
        AssertWon(name);
        NoErrors();
    }

    /// <summary>
    /// Fills both pairs and counts the stage's OnStageCompleted events to show that the stage
    /// completes once, after the second pair, not once per pair.
    /// </summary>
    [Fact]
    public void RoadFromBranches_two_pieces_put_into_their_gaps_complete_the_stage_once()
    {
        const string name = "mg_roadfrombranches";
        DorvaFen.mg_roadfrombranches.Scripts.MgRoadFromBranchesStage stage = null;
        DorvaFen.mg_roadfrombranches.Scripts.MgRoadFromBranchesItem[] picks = null, patches = null;
        PlayMg(name, _ => (stage, picks, patches) = RoadFromBranches(name, 2));
        var completions = 0;
        // The handler is added after PlayMg has built the stage, so it counts only completions
        // caused by the clicks below.
        stage.OnStageCompleted += () => completions++;
        for (int i = 0; i < 2; i++)
        {
            Click(picks[i]);
            Click(patches[i]);
        }
        // The wait comes only after both pairs are placed, so the count of 1 also covers any
        // completion that arrives late.
        Wait(0.5f);
        AssertWon(name);
        Assert.Equal(1, completions);
        NoErrors();
    }

    // ---- Sorcerer's interference ----
    [Fact]
    public void SorcerersInterference_hands_sequence_repeated()
    {
        const string name = "mg_sorcerersinterference";
        PointerEventsHandler left = null;
        PlayMg(name, s =>
        {
            // Builds one turn whose sequence is a single Left arrow, so one click on the left
            // arrow repeats the whole sequence.
            var stage = UiStaged<DorvaFen.mg_sorcerersinterference.Scripts.SorcerersInterferenceStage>(name);
            // The left arrow handler also carries the game's Arrow component and an Image, so
            // clicks can hit it at (-200, -150).
            left = At(Piece<PointerEventsHandler>(stage, "Left", typeof(DorvaFen.mg_sorcerersinterference.Scripts.Arrow), typeof(Image)), -200, -150);
            var input = With(new DorvaFen.mg_sorcerersinterference.Scripts.InputController(), ("_arrows", new List<PointerEventsHandler> { left }));
            // The cell template lives under an inactive Prefabs object and reaches the
            // AnswerCellChanger through its _cell field.
            var prefabs = Scenes.Obj("Prefabs", stage.transform, false);
            var cell = Piece<DorvaFen.mg_sorcerersinterference.Scripts.Cell>(prefabs.transform, "Cell");
            With(cell, ("_answerArrow", Scenes.Obj("Answer", cell.transform)));
            var cells = With(Piece<DorvaFen.mg_sorcerersinterference.Scripts.AnswerCellChanger>(stage, "Cells"), ("_cell", cell));
            // The answer controller reads input from the InputController above and has one
            // ClickArrow of plain image and highlight for the arrow it lights.
            var answers = With(new DorvaFen.mg_sorcerersinterference.Scripts.AnswerSelectionController(), ("_input", input), ("_answerCellChanger", cells),
                ("_turns", new List<DorvaFen.mg_sorcerersinterference.Scripts.Turn> { With(new DorvaFen.mg_sorcerersinterference.Scripts.Turn(),
                    ("_turnSequence", new List<DorvaFen.mg_sorcerersinterference.Scripts.ArrowType> { DorvaFen.mg_sorcerersinterference.Scripts.ArrowType.Left })) }),
                ("_arrows", new List<DorvaFen.mg_sorcerersinterference.Scripts.ClickArrow> { new() { Arrow = Piece<Image>(stage, "LeftImage"), ArrowHighlight = Piece<Image>(stage, "LeftLit") } }));
            // The instance is held as object so that each SetValue below writes into the same
            // instance later given to the stage, which also holds if AnimationNames is a struct.
            object names = new DorvaFen.mg_sorcerersinterference.Scripts.AnimationNames();
            // Every public field is set to its own name, so the stage plays animations named the
            // same as the fields.
            foreach (var f in names.GetType().GetFields()) f.SetValue(names, f.Name);
            With(stage, ("_canvasGroup", Piece<CanvasGroup>(stage, "Group")), ("_progressBar", Piece<Slider>(stage, "Progress")), ("_answerSelection", answers),
                ("animationNames", names), ("_finalActionSteps", new List<ActionStep>()));
            // Each of the five SkeletonAnimation fields gets a piece named after the field.
            foreach (var f in new[] { "_main", "_handLeft", "_handRight", "_handLeftDown", "_handRightDown" })
                With(stage, (f, Piece<Spine.Unity.SkeletonAnimation>(stage, f)));
        });
        // The 0.5 s wait lets the stage finish starting before the answer click.
        Wait(0.5f);
        Click(left);
        AssertWon(name);
        NoErrors();
    }

    // ---- Story of sorrow ----
    static DorvaFen.mg_storyofsorrow.Scripts.MgStoryOfSorrowSlot[] StoryOfSorrow(string name, out DorvaFen.mg_storyofsorrow.Scripts.MgStoryOfSorrowItem item)
    {
        // Builds one stage with a single item on a holder and two slots, and returns the slots
        // while handing out the item.
        var stage = UiStaged<DorvaFen.mg_storyofsorrow.Scripts.MgStoryOfSorrowStage>(name);
        // The item on its holder left, the slots right.
        item = Piece<DorvaFen.mg_storyofsorrow.Scripts.MgStoryOfSorrowItem>(At(Piece<RectTransform>(stage, "Holder"), -250, 0), "Item");
        With(item, ("_emptyGraphic", Piece<EmptyGraphic>(item, "Graphic")));
        // Slots stand at x 100 + 150 * i, which gives 100 for slot 0 and 250 for slot 1, both
        // right of the holder at -250.
        var slots = Many<DorvaFen.mg_storyofsorrow.Scripts.MgStoryOfSorrowSlot>(stage, "Slot", 2).Select((slot, i) => At(slot, 100 + 150 * i, 0)).ToArray();
        // Each slot gets an Image for itself and a child Image named Wrong as its wrong light,
        // which the failure test looks up by that name.
        foreach (var slot in slots) With(slot, ("_slot", Piece<Image>(slot, "Image")), ("_wrongLight", Piece<Image>(slot, "Wrong")));
        // There is one group, and it holds the item. _baseZone is a separate slot object that is
        // not in _slots.
        With(stage, ("_groups", new[] { With(new DorvaFen.mg_storyofsorrow.Scripts.Group(), ("_item", item)) }), ("_slots", slots),
            ("_items", Piece<CanvasGroup>(stage, "Items")), ("_wrongPlacement", new List<ActionStep>()), ("_baseZone", Piece<DorvaFen.mg_storyofsorrow.Scripts.MgStoryOfSorrowSlot>(stage, "Base")));
        return slots;
    }

    /// <summary>
    /// Dropping the item on slot 0 wins the game.
    /// </summary>
    [Fact]
    public void StoryOfSorrow_item_dropped_in_its_slot()
    {
        const string name = "mg_storyofsorrow";
        DorvaFen.mg_storyofsorrow.Scripts.MgStoryOfSorrowSlot[] slots = null;
        DorvaFen.mg_storyofsorrow.Scripts.MgStoryOfSorrowItem item = null;
        PlayMg(name, s => slots = StoryOfSorrow(name, out item));
        PickDrop(item, slots[0]);
        AssertWon(name);
        NoErrors();
    }

    /// <summary>
    /// Drops the item on slot 1, which lights that slot's wrong light, and after 1.5 s the item and
    /// the light are back as they were, with no win.
    /// </summary>
    [Fact]
    public void StoryOfSorrow_wrong_final_layout_fails_and_returns_the_items()
    {
        const string name = "mg_storyofsorrow";
        DorvaFen.mg_storyofsorrow.Scripts.MgStoryOfSorrowSlot[] slots = null;
        DorvaFen.mg_storyofsorrow.Scripts.MgStoryOfSorrowItem item = null;
        PlayMg(name, s => slots = StoryOfSorrow(name, out item));
        PickDrop(item, slots[1]);
        Assert.True(slots[1].transform.Find("Wrong").gameObject.activeSelf);
        Wait(1.5f);
        // A CurrentSlotId of -1 means the item is in none of the slots.
        Assert.Equal(-1, item.ItemInfo.CurrentSlotId);   // reset: back out of the slots
        Assert.False(slots[1].transform.Find("Wrong").gameObject.activeSelf);
        Assert.False(PlayerInfo.Instance.IsEventDone(name, "win_" + name));
        NoErrors();
    }

    // ---- To koalas maze (two stages) ----
    static (DorvaFen.mg_tokoalas.Scripts.MgToKoalasMovingCharacter, Transform, DorvaFen.mg_tokoalas.Scripts.MgToKoalasCross) Maze<S>(MgManager mg, string stageName, float y, bool withCross)
        where S : AMgStageControllerBase
    {
        // The maze's row at height y: the start left, a crossing in the middle, the end right.
        var stage = Stage<S>(mg, stageName);
        // Start and end share the height y and lie 300 apart, so a straight drag from the start
        // passes through x 0, where the crossing sits.
        var start = At(Piece<RectTransform>(stage, "Start"), -150, y);
        // The end is a 50 x 50 trigger, so the character's collider meets it without being pushed
        // back.
        var end = At(Piece<BoxCollider2D>(stage, "End", typeof(DorvaFen.mg_tokoalas.Scripts.MgToKoalasMazeEnd)), 150, y);
        end.isTrigger = true;
        end.size = Vector2.one * 50;
        // The character is a kinematic body with a circle collider of radius 10, so the game can
        // move it without physics forces, and its trigger contacts with the end and the crossing
        // still register.
        var body = Piece<Rigidbody2D>(stage, "Character", typeof(CircleCollider2D));
        body.bodyType = RigidbodyType2D.Kinematic;
        body.GetComponent<CircleCollider2D>().radius = 10;
        // The character component is added to the body's own object, and its 40 x 40 image is
        // centred on it.
        var character = With(body.gameObject.AddComponent<DorvaFen.mg_tokoalas.Scripts.MgToKoalasMovingCharacter>(), ("_rigidbody", body), ("_image", At(Piece<Image>(body, "Image"), 0, 0, 40, 40)));
        var crosses = new List<DorvaFen.mg_tokoalas.Scripts.MgToKoalasCross>();
        if (withCross)
        {
            // The crossing is a 40 x 40 trigger in the middle of the row, with a fresh CrossAngle.
            var box = At(Piece<BoxCollider2D>(stage, "Cross"), 0, y);
            box.isTrigger = true;
            box.size = Vector2.one * 40;
            crosses.Add(With(box.gameObject.AddComponent<DorvaFen.mg_tokoalas.Scripts.MgToKoalasCross>(), ("_crossAngle", new DorvaFen.mg_tokoalas.Scripts.CrossAngle()), ("_collider", box)));
        }
        With(stage, ("_character", character), ("_crossesGroup", Piece<CanvasGroup>(stage, "Crosses")), ("_mazeStart", start), ("_mazeEnd", end.transform), ("_crosses", crosses));
        // Only a first stage is given a _maze group.
        if (stage is DorvaFen.mg_tokoalas.Scripts.MgToKoalasFirstStage) With(stage, ("_maze", Piece<CanvasGroup>(stage, "Maze")));
        // When withCross is false the list is empty and FirstOrDefault gives null, so the second
        // stage's tuple has no crossing.
        return (character, end.transform, crosses.FirstOrDefault());
    }

    /// <summary>Presses on the character, moves the pointer to the world point, holds it there a second and releases.</summary>
    static void DragTo(Component character, Vector3 world)
    {
        // The press lands on the character itself, and the one-second hold lets it follow the
        // pointer to the end before release.
        Down(character);
        PointAt(world);
        Wait(1f);
        Up();
    }

    /// <summary>
    /// The first maze is at y 100 and goes through a crossing, and the second is at y -100 without
    /// one. Both are led straight from start to end.
    /// </summary>
    [Fact]
    public void ToKoalas_character_led_through_a_crossing_to_the_end_twice()
    {
        const string name = "mg_tokoalas";
        (DorvaFen.mg_tokoalas.Scripts.MgToKoalasMovingCharacter character, Transform end, DorvaFen.mg_tokoalas.Scripts.MgToKoalasCross cross) first = default, second = default;
        PlayMg(name, s =>
        {
            var mg = UiMg<MgStagedManager>(name);
            first = Maze<DorvaFen.mg_tokoalas.Scripts.MgToKoalasFirstStage>(mg, "Stage1", 100, true);
            // Both stages sit under one manager, so the game is won only once the second maze is
            // finished.
            second = Maze<DorvaFen.mg_tokoalas.Scripts.MgToKoalasSecondStage>(mg, "Stage2", -100, false);
        });
        DragTo(first.character, first.end.position);
        Assert.Equal(90, first.cross.GetCrossAngle.CurrentAngle);   // the crossing turned as the character went through
        // The one-second wait lets the game move on to the second stage before the next drag.
        Wait(1f);
        DragTo(second.character, second.end.position);
        AssertWon(name);
        NoErrors();
    }

    // ---- Unknown villain rings ----
    [Fact]
    public void UnknownVillain_dialogue_then_ring_clicked()
    {
        // One turn with one ring in its sequence, one dialogue line and _correctAnswersCount of 1,
        // so a single click on the ring ends the game.
        const string name = "mg_unknownvillain";
        DorvaFen.mg_unknownvillain.Scripts.MgUnknownVillainContainer ring = null;
        PlayMg(name, s =>
        {
            var mg = UiMg<MgStagedManager>(name);
            var stage = Stage<DorvaFen.mg_unknownvillain.Scripts.MgUnknownVillainStage>(mg);
            ring = With(At(Piece<DorvaFen.mg_unknownvillain.Scripts.MgUnknownVillainContainer>(stage, "Ring", typeof(Image)), 200, 0), ("_correctLight", Scenes.Obj("Correct", stage.transform, false)),
                ("_wrongLight", Scenes.Obj("Wrong", stage.transform, false)), ("_innerCircle", Scenes.Obj("Inner", stage.transform)), ("_outerCircle", Scenes.Obj("Outer", stage.transform)),
                ("_pointerEnterHandler", Piece<PointerEnterHandler>(stage, "Enter")));
            // AudioClip.Create makes a 100-sample mono clip at 1000 Hz, which lasts 0.1 s, so the
            // voice line is over quickly.
            var line = With(new DorvaFen.mg_unknownvillain.Scripts.CharacterLine(), ("_lineVoice", AudioClip.Create("line", 100, 1, 1000, false)), ("_lineBbT", "line"));
            var dialogue = With(new DorvaFen.mg_unknownvillain.Scripts.DialogueSequence(), ("_charactersLines", new List<DorvaFen.mg_unknownvillain.Scripts.CharacterLine> { line }));
            var turn = With(new DorvaFen.mg_unknownvillain.Scripts.Turn(), ("_turnSequence", new List<DorvaFen.mg_unknownvillain.Scripts.MgUnknownVillainContainer> { ring }),
                ("_dialogueSequences", new List<DorvaFen.mg_unknownvillain.Scripts.DialogueSequence> { dialogue }), ("_containersPack", Piece<CanvasGroup>(stage, "Pack")), ("_correctAnswersCount", 1));
            // The stage is given the manager it belongs to through _manager.
            With(stage, ("_selectionController", new DorvaFen.mg_unknownvillain.Scripts.MgUnknownVillainSelectionController()), ("_turns", new List<DorvaFen.mg_unknownvillain.Scripts.Turn> { turn }),
                ("_screens", Piece<CanvasGroup>(stage, "Screens")), ("_manager", mg));
        });
        // The 0.5 s wait gives the dialogue time before the ring is clicked.
        Wait(0.5f);
        Click(ring);
        AssertWon(name);
        NoErrors();
    }

    /// <summary>
    /// The first turn needs two correct rings but gets only one. The skip button then ends that
    /// turn, and the second turn is played normally.
    /// </summary>
    [Fact]
    public void UnknownVillain_ring_clicked_turn_skipped_then_next_turn_played()
    {
        const string name = "mg_unknownvillain";
        DorvaFen.mg_unknownvillain.Scripts.MgUnknownVillainContainer[] rings = null;
        PlayMg(name, s =>
        {
            var mg = UiMg<MgStagedManager>(name);
            var stage = Stage<DorvaFen.mg_unknownvillain.Scripts.MgUnknownVillainStage>(mg);
            // Rings stand at x 200 * i - 200, which gives -200, 0 and 200.
            rings = Enumerable.Range(0, 3).Select(i => With(At(Piece<DorvaFen.mg_unknownvillain.Scripts.MgUnknownVillainContainer>(stage, "Ring" + i, typeof(Image)), 200 * i - 200, 0),
                ("_correctLight", Scenes.Obj("Correct" + i, stage.transform, false)), ("_wrongLight", Scenes.Obj("Wrong" + i, stage.transform, false)),
                ("_innerCircle", Scenes.Obj("Inner" + i, stage.transform)), ("_outerCircle", Scenes.Obj("Outer" + i, stage.transform)),
                ("_pointerEnterHandler", Piece<PointerEnterHandler>(stage, "Enter" + i)))).ToArray();
            var line = With(new DorvaFen.mg_unknownvillain.Scripts.CharacterLine(), ("_lineVoice", AudioClip.Create("line", 100, 1, 1000, false)), ("_lineBbT", "line"));
            var dialogue = With(new DorvaFen.mg_unknownvillain.Scripts.DialogueSequence(), ("_charactersLines", new List<DorvaFen.mg_unknownvillain.Scripts.CharacterLine> { line }));
            // Each turn gets its own pack, named after its answer count, so the two turns get the
            // packs Pack2 and Pack1.
            DorvaFen.mg_unknownvillain.Scripts.Turn Turn(int count, params DorvaFen.mg_unknownvillain.Scripts.MgUnknownVillainContainer[] sequence) => With(new DorvaFen.mg_unknownvillain.Scripts.Turn(),
                ("_turnSequence", sequence.ToList()), ("_dialogueSequences", new List<DorvaFen.mg_unknownvillain.Scripts.DialogueSequence> { dialogue }),
                ("_containersPack", Piece<CanvasGroup>(stage, "Pack" + count)), ("_correctAnswersCount", count));
            // Turn one asks for rings 0 and 1, and turn two asks for ring 2 alone.
            With(stage, ("_selectionController", new DorvaFen.mg_unknownvillain.Scripts.MgUnknownVillainSelectionController()),
                ("_turns", new List<DorvaFen.mg_unknownvillain.Scripts.Turn> { Turn(2, rings[0], rings[1]), Turn(1, rings[2]) }), ("_screens", Piece<CanvasGroup>(stage, "Screens")), ("_manager", mg));
        });
        Wait(0.5f);
        Click(rings[0]);
        // The skip can be pressed only once its charge has loaded, so the test waits for that with
        // a limit of 20000.
        Until(SkipHintTimerManager.IsSkipLoaded, "the skip charge", 20000);
        Click(MgSkip);
        // The 1.5 s wait lets the skipped turn close and the second turn open before ring 2 is
        // clicked.
        Wait(1.5f);
        Click(rings[2]);
        AssertWon(name);
        NoErrors();
    }

    // ---- Breaking lock 2 ----
    [Fact]
    public void BreakingLock2_hairpin_back_at_rest_after_a_reset_then_turned_to_the_cell_angle()
    {
        // The hairpin is turned to a wrong angle and dropped, the board is reset, and then it is
        // turned to the cell's correct angle.
        const string name = "mg_breakinglock2";
        PointerEventsHandler hairpin = null;
        // The player comes back to the lock, its cell's angle 60 degrees.
        PlayMg(name, s =>
        {
            // The saved State passed below gives one cell, with an empty list of x positions and a
            // correct angle of 60, so the game starts as a return visit.
            var stage = UiStaged<DorvaFen.mmg_breakinglock2.Scripts.MmgBreakingLock2Stage>(name);
            // The hairpin is a pointer handler with an Image at (-200, -100), and the stage knows
            // it as _hairClip.
            hairpin = At(Piece<PointerEventsHandler>(stage, "Hairpin", typeof(Image)), -200, -100);
            With(stage, ("_hairClip", hairpin), ("_cells", new[] { Piece<Transform>(stage, "Cell") }), ("_brooch", Piece<Transform>(stage, "Brooch")), ("_boltez", Piece<Transform>(stage, "Boltez")),
                ("_well", Piece<Transform>(stage, "Well")), ("_hairClipGroup", Piece<CanvasGroup>(stage, "HairGroup")), ("_arrows", Piece<CanvasGroup>(stage, "Arrows")),
                ("_cellsGroup", Piece<CanvasGroup>(stage, "Cells")), ("_cellsMoving", new AudioClip[1]));
        }, new DorvaFen.mmg_breakinglock2.Scripts.MmgBreakingLock2Stage.State { CellsXPositions = new() { new() }, CorrectAngles = new() { 60 } });
        // The hairpin follows the pointer's direction, seen from it, until a press drops it.
        void TurnTo(float degrees) => PointAt(hairpin.transform.position + Quaternion.Euler(0, 0, degrees) * Vector3.right * 200);
        // Clicking the hairpin picks it up, so it begins following the pointer.
        Click(hairpin);
        TurnTo(30);
        // The 2 s wait lets the hairpin turn all the way to 30 before the press.
        Wait(2f);
        Press();
        // Euler angles come back as floats, so they are rounded before they are compared.
        Assert.Equal(30, Mathf.RoundToInt(hairpin.transform.eulerAngles.z));
        // The reset must put the hairpin back at 0 even though it had been dropped at 30.
        Click(MgReset);
        Unlocked();
        Assert.Equal(0, Mathf.RoundToInt(hairpin.transform.eulerAngles.z));   // back at rest

        Click(hairpin);
        TurnTo(60);
        // The 6 s wait covers the turn to 60 and what the game does with the cell before the win.
        Wait(6f);
        AssertWon(name);
        NoErrors();
    }

    // ---- Bypass trap ----
    static DorvaFen.mmg_bypasstrap.Scripts.MmgBypassTrapItem[] BypassTrap(string name)
    {
        // Builds two holes at x -150 and 150 and returns them. Only hole 1 is correct.
        var stage = UiStaged<DorvaFen.mmg_bypasstrap.Scripts.MmgBypassTrapStage>(name);
        var holes = Many<DorvaFen.mmg_bypasstrap.Scripts.MmgBypassTrapItem>(stage, "Hole", 2).Select((hole, i) => At(hole, 300 * i - 150, 0)).ToArray();
        for (int i = 0; i < 2; i++)
        {
            // A hole takes clicks through its empty graphic only; its spike and open look are pictures.
            var (spike, active) = (Piece<Image>(holes[i], "Spike"), Piece<Image>(holes[i], "Active"));
            spike.raycastTarget = active.raycastTarget = false;
            // Each hole has its spike, its open look, a Top transform for the spike's raised
            // position and an empty graphic that takes the clicks.
            With(holes[i], ("_isCorrect", i == 1), ("_spike", spike), ("_holeActive", active),
                ("_spikeTopPosition", Piece<Transform>(holes[i], "Top")), ("_emptyGraphic", Piece<EmptyGraphic>(holes[i], "Graphic")));
        }
        // The stage has both holes as click items, plus a danger screen and a back image.
        With(stage, ("_clickItems", holes), ("_dangerScreen", Piece<Image>(stage, "Danger")), ("_back", Piece<Image>(stage, "Back")));
        return holes;
    }

    /// <summary>
    /// Clicking the correct hole wins at once.
    /// </summary>
    [Fact]
    public void BypassTrap_safe_hole_clicked()
    {
        const string name = "mg_bypasstrap";
        DorvaFen.mmg_bypasstrap.Scripts.MmgBypassTrapItem[] holes = null;
        PlayMg(name, _ => holes = BypassTrap(name));
        Click(holes[1]);
        AssertWon(name);
        NoErrors();
    }

    /// <summary>
    /// Clicks the wrong hole and checks that the spikes come out, the holes reopen by 2.8 s, no win
    /// is recorded and input is unlocked, and then that the correct hole still wins.
    /// </summary>
    [Fact]
    public void BypassTrap_wrong_hole_fires_spikes_and_resets()
    {
        const string name = "mg_bypasstrap";
        DorvaFen.mmg_bypasstrap.Scripts.MmgBypassTrapItem[] holes = null;
        PlayMg(name, _ => holes = BypassTrap(name));
        Click(holes[0]);
        Wait(0.3f);
        // The wrong click closes the other hole too, since hole 1's open look is hidden.
        Assert.False(holes[1].transform.Find("Active").gameObject.activeSelf);   // the spikes are out
        Wait(2.5f);
        Assert.True(holes[1].transform.Find("Active").gameObject.activeSelf);    // reset: holes open again
        Assert.False(PlayerInfo.Instance.IsEventDone(name, "win_" + name));
        // The lock is released after the reset, so the next click is taken.
        Assert.False(LockController.Instance.IsLocked);
        Click(holes[1]);
        AssertWon(name);
        NoErrors();
    }

    // ---- Curiosities swap ----
    [Fact]
    public void Curiosities_pieces_swapped_into_their_places()
    {
        // Each slot starts holding the other slot's piece, so one swap between the two slots puts
        // both pieces in place.
        const string name = "mg_curiosities";
        DorvaFen.mmg_curiosities.Scripts.Slot[] slots = null;
        PlayMg(name, _ =>
        {
            var stage = UiStaged<DorvaFen.mmg_curiosities.Scripts.MmgCuriositiesStage>(name);
            var pieces = Many<DorvaFen.mmg_curiosities.Scripts.Piece>(stage, "Piece", 2);
            // Slots stand at x 300 * i - 150, which gives -150 and 150. Only the slots carry an
            // Image, so the clicks go to them.
            slots = Many<DorvaFen.mmg_curiosities.Scripts.Slot>(stage, "Slot", 2, typeof(Image)).Select((slot, i) => At(slot, 300 * i - 150, 0)).ToArray();
            for (int i = 0; i < 2; i++)
            {
                With(pieces[i], ("_xIndex", i));
                // Slot i holds piece 1 - i from the start and wants piece i, so slot 0 starts with
                // piece 1.
                With(slots[i], ("_xIndex", i), ("_heldPiece", pieces[1 - i]), ("_initialPiece", pieces[1 - i]), ("_correctPiece", pieces[i]));
            }
            // Both layers point at the stage, so moving pieces stay under it.
            With(stage, ("_setSlots", slots.ToList()), ("_setPieces", pieces.ToList()), ("_setPieceManager", With(Piece<DorvaFen.mmg_curiosities.Scripts.PieceManager>(stage, "Manager"),
                ("_frontLayer", stage.transform), ("_pieceLayer", stage.transform))));
        });
        // Clicking slot 0 and then slot 1 swaps their pieces, and the 1.2 s wait covers the swap
        // animation.
        Click(slots[0]);
        Click(slots[1]);
        Wait(1.2f);
        AssertWon(name);
        NoErrors();
    }

    // ---- Improve altar ----
    [Fact]
    public void ImproveAltar_figure_slid_to_its_corner()
    {
        // There are two corners, with the blue figure starting on corner 0 and belonging on corner
        // 1, and each corner can send a figure only to the other.
        const string name = "mg_improvealtar";
        DorvaFen.mmg_improvealtar.Scripts.Figure figure = null;
        PlayMg(name, s =>
        {
            var stage = UiStaged<DorvaFen.mmg_improvealtar.Scripts.MmgImproveAltarStageController>(name);
            // Corners stand at x -100 and 100, and the figure is placed on corner 0 at -100.
            var corners = Many<DorvaFen.mmg_improvealtar.Scripts.Corner>(stage, "Corner", 2).Select((corner, i) => At(corner, 200 * i - 100, 0)).ToArray();
            var blue = DorvaFen.mmg_improvealtar.Scripts.FigureType.Blue;
            var none = DorvaFen.mmg_improvealtar.Scripts.FigureType.None;
            // Corner 0 starts blue and should end with no figure, while corner 1 starts empty and
            // should end blue.
            With(corners[0], ("_cornerInfo", new DorvaFen.mmg_improvealtar.Scripts.CornerInfo { StartFigureType = blue, CorrectFigureType = none }), ("_endCorners", new List<DorvaFen.mmg_improvealtar.Scripts.Corner> { corners[1] }));
            With(corners[1], ("_cornerInfo", new DorvaFen.mmg_improvealtar.Scripts.CornerInfo { StartFigureType = none, CorrectFigureType = blue }), ("_endCorners", new List<DorvaFen.mmg_improvealtar.Scripts.Corner> { corners[0] }));
            figure = With(At(Piece<DorvaFen.mmg_improvealtar.Scripts.Figure>(stage, "Figure", typeof(Image)), -100, 0), ("_particle", Piece<ParticleSystem>(stage, "Particle")), ("_outline", Scenes.Obj("Outline", stage.transform, false)), ("_figureType", blue));
            // The controller holds both corners, the single figure and a _speed of 1.
            With(stage, ("_figures", With(Piece<DorvaFen.mmg_improvealtar.Scripts.FiguresController>(stage, "Figures"), ("_corners", corners.ToList()),
                ("_figures", new List<DorvaFen.mmg_improvealtar.Scripts.Figure> { figure }), ("_speed", 1f))), ("_crystal", Piece<CanvasGroup>(stage, "Crystal")));
        });
        // Drags the figure 100 screen points to the right, towards corner 1, and the one-second
        // wait covers its slide before the win check.
        Drag(figure, ScreenPoint(figure) + new Vector2(100, 0));
        Wait(1f);
        AssertWon(name);
        NoErrors();
    }

    // ---- Portal setup lenses ----
    [Fact]
    public void PortalSetup_lens_turned_to_pass_the_light()
    {
        // With _rotationAngle and _correctAngle both 90, the test expects a single click on the
        // lens to reach the correct angle.
        const string name = "mg_portalsetup";
        DorvaFen.mmg_portalsetup.Scripts.MmgPortalSetupLens lens = null;
        PlayMg(name, _ =>
        {
            var stage = UiStaged<DorvaFen.mmg_portalsetup.Scripts.MmgPortalSetupStage>(name);
            // The lens has no ray groups, so turning it shows no rays.
            lens = With(At(Piece<DorvaFen.mmg_portalsetup.Scripts.MmgPortalSetupLens>(stage, "Lens", typeof(Image)), -200, 0), ("_rotationPoint", Piece<Transform>(stage, "Point")),
                ("_rayGroups", new DorvaFen.mmg_portalsetup.Scripts.RayGroup[0]));
            With(stage, ("_rotationAngle", 90), ("_lensSequence", new[] { With(new DorvaFen.mmg_portalsetup.Scripts.LensGroup(), ("_lens", lens), ("_correctAngle", 90)) }));
        });
        Click(lens);
        AssertWon(name);
        NoErrors();
    }

    // ---- Proof (phone pages) ----
    [Fact]
    public void Proof_page_turned_and_clues_dropped_into_slots()
    {
        // Two groups, each with a phone page button, a clue and the clue's slot. Page 1 is opened,
        // and then both clues are dropped, last group first.
        const string name = "mg_proof";
        DorvaFen.mmg_proof.Scripts.PuzzleGroup[] groups = null;
        PlayMg(name, s =>
        {
            var stage = UiStaged<DorvaFen.mmg_proof.Scripts.MmgProofStage>(name);
            // A row a group: the phone's page button left, the clue, its slot right.
            groups = Enumerable.Range(0, 2).Select(i =>
            {
                // Group i's row is at height 100 - 200 * i, which gives 100 and -100, with the
                // button at x -350, the clue at -150 and the slot at 200.
                var button = At(Piece<DorvaFen.mmg_proof.Scripts.MmgProofPhoneButton>(stage, "Button" + i, typeof(Image)), -350, 100 - 200 * i);
                var piece = At(Piece<DorvaFen.mmg_proof.Scripts.MmgProofPiece>(stage, "Piece" + i), -150, 100 - 200 * i);
                var slot = At(Piece<DorvaFen.mmg_proof.Scripts.MmgProofSlot>(stage, "Slot" + i, typeof(Image)), 200, 100 - 200 * i);
                // Each group has an Add image on its button, an image on its clue, an Item image
                // on its slot and its own page.
                return With(new DorvaFen.mmg_proof.Scripts.PuzzleGroup(), ("_button", With(button, ("_add", Piece<Image>(button, "Add")))),
                    ("_piece", With(piece, ("_image", Piece<Image>(piece, "Image")))), ("_slot", With(slot, ("_item", Piece<Image>(slot, "Item")))), ("_page", Piece<CanvasGroup>(stage, "Page" + i)));
            }).ToArray();
            With(stage, ("_puzzleGroups", groups), ("_phone", Piece<CanvasGroup>(stage, "Phone")));
        });
        // Clicking group 1's button shows page 1, and the one-second wait lets the page open
        // before the check.
        Click(groups[1].GetButton);
        Wait(1f);
        Assert.True(groups[1].GetPage.gameObject.activeSelf);
        // Reverse drops group 1's clue before group 0's, so the groups need not be filled in
        // order.
        foreach (var g in groups.Reverse()) PickDrop(g.GetPiece, g.GetSlot);
        AssertWon(name);
        NoErrors();
    }

    // ---- Restore paintings ----
    [Fact]
    public void RestorePaintings_fragment_dropped_on_an_occupied_frame_swaps()
    {
        const string name = "mg_restorepaintings";
        DorvaFen.mmg_restorepaintings.Scripts.SwapContainer[] frames = null;
        PlayMg(name, s =>
        {
            // Builds two frames, each holding a fragment that belongs to the other frame, so one
            // exchange puts both fragments right.
            var stage = UiStaged<DorvaFen.mmg_restorepaintings.Scripts.MmgRestorePaintingsStage>(name);
            // Two frames side by side: the painting, over it the base its fragment lies on.
            DorvaFen.mmg_restorepaintings.Scripts.MmgRestorePaintingsContainer Frame(int i)
            {
                // Frames stand at x -150 and 150, and each has a painting image and a base its
                // fragment lies on.
                var frame = At(Piece<DorvaFen.mmg_restorepaintings.Scripts.MmgRestorePaintingsContainer>(stage, "Frame" + i), 300 * i - 150, 0);
                return With(frame, ("_painting", Piece<Image>(frame, "Painting")), ("_swapItemBase", Piece<Transform>(frame, "Base")));
            }
            DorvaFen.mmg_restorepaintings.Scripts.MmgRestorePaintingSwapItem Fragment(int i)
            {
                // Fragments are 60 x 60 at the stage centre.
                var fragment = At(Piece<DorvaFen.mmg_restorepaintings.Scripts.MmgRestorePaintingSwapItem>(stage, "Fragment" + i), 0, 0, 60, 60);
                return With(fragment, ("_image", Piece<Image>(fragment, "Image")));
            }
            // CorrectIndex is 1 - i, so fragment 0 belongs in frame 1 and fragment 1 in frame 0.
            frames = Enumerable.Range(0, 2).Select(i => new DorvaFen.mmg_restorepaintings.Scripts.SwapContainer { CorrectIndex = 1 - i, SwapItem = Fragment(i), Container = Frame(i) }).ToArray();
            With(stage, ("_swapContainers", frames), ("_tempParent", stage.transform), ("_paintings", Piece<CanvasGroup>(stage, "Paintings")));
        });
        PickDrop(frames[0].SwapItem, frames[1].Container);   // the fragment there is picked up in exchange
        // Clicking frame 0 puts the fragment carried from frame 1 into frame 0, and both frames
        // are then right.
        ClickAt(frames[0].Container.transform.position);
        AssertWon(name);
        NoErrors();
    }

    // ---- Suitcase lock swap ----
    [Fact]
    public void SuitcaseLock_items_swapped_into_place()
    {
        // Two items, each starting in the container where the other item belongs, are swapped by
        // clicking one and then the other.
        const string name = "mg_suitcaselock";
        DorvaFen.mmg_suitcaselock.Scripts.MmgSuitcaseLockSwapItem[] items = null;
        PlayMg(name, _ =>
        {
            var stage = UiStaged<DorvaFen.mmg_suitcaselock.Scripts.MmgSuitcaseLockStage>(name);
            // Containers stand at x -150 and 150, and each item is a child of its container.
            var containers = Enumerable.Range(0, 2).Select(i => At(Piece<RectTransform>(stage, "Container" + i), 300 * i - 150, 0).gameObject).ToArray();
            items = containers.Select(c => Piece<DorvaFen.mmg_suitcaselock.Scripts.MmgSuitcaseLockSwapItem>(c.transform, "Item")).Select(item => With(item,
                ("_image", Piece<Image>(item, "Image")), ("_info", new DorvaFen.mmg_suitcaselock.Scripts.SwapItemInfo()),
                ("_correctLight", Scenes.Obj("Correct", item.transform, false)), ("_highLight", Scenes.Obj("High", item.transform, false)))).ToArray();
            // Container i has CorrectIndex 1 - i and starts holding items[i], so each item is in
            // the wrong place until the swap.
            With(stage, ("_swapItemsGroup", Piece<CanvasGroup>(stage, "Group")), ("_swapItemContainers", Enumerable.Range(0, 2).Select(i =>
                new DorvaFen.mmg_suitcaselock.Scripts.SwapItemContainer { Container = containers[i], CorrectIndex = 1 - i }).Select((c, i) => With(c, ("_swapItem", items[i]))).ToArray()));
        });
        Click(items[0]);
        Click(items[1]);
        // The one-second wait covers the swap before the win check.
        Wait(1f);
        AssertWon(name);
        NoErrors();
    }

    // ---- Sun rays lenses ----
    /// <summary>One lens at (-200, 0) whose turn to 90 lights the flower; its rotations and their rays, under the stage, come from rays (none if null).</summary>
    DorvaFen.mmg_sunrays.Scripts.MmgSunraysLens PlaySunrays(Func<Transform, List<DorvaFen.mmg_sunrays.Scripts.LensRotation>> rays = null)
    {
        // The single turn sequence wants the lens at 90 and links the flower's dim and lit groups.
        // The lens conditions list is empty.
        DorvaFen.mmg_sunrays.Scripts.MmgSunraysLens lens = null;
        PlayMg("mg_sunrays", _ =>
        {
            var stage = UiStaged<DorvaFen.mmg_sunrays.Scripts.MmgSunraysStage>("mg_sunrays");
            // When rays is null, the lens gets an empty rotation list.
            lens = With(At(Piece<DorvaFen.mmg_sunrays.Scripts.MmgSunraysLens>(stage, "Lens", typeof(Image)), -200, 0), ("_rotationPoint", Piece<Transform>(stage, "Point")),
                ("_lensInfo", new DorvaFen.mmg_sunrays.Scripts.MmgSunraysLensInfo()), ("_lensRotations", rays?.Invoke(stage.transform) ?? new List<DorvaFen.mmg_sunrays.Scripts.LensRotation>()));
            var rotation = With(Piece<DorvaFen.mmg_sunrays.Scripts.MmgSunraysLensRotationController>(stage, "Rotation"),
                ("_lensConditions", new List<DorvaFen.mmg_sunrays.Scripts.LensCondition>()), ("_turnSequences", new List<DorvaFen.mmg_sunrays.Scripts.TurnSequence> {
                    new() { Lens = lens, CorrectAngles = new() { 90 }, FlowerDim = Piece<CanvasGroup>(stage, "Dim"), FlowerLit = Piece<CanvasGroup>(stage, "Lit") } }));
            With(stage, ("_rotationController", rotation), ("_lenses", new List<DorvaFen.mmg_sunrays.Scripts.MmgSunraysLens> { lens }));
        });
        return lens;
    }

    /// <summary>
    /// A lens without rays still wins once a click turns it to 90.
    /// </summary>
    [Fact]
    public void Sunrays_lens_turned_to_light_the_flower()
    {
        const string name = "mg_sunrays";
        var lens = PlaySunrays();
        Click(lens);
        Wait(1f);
        AssertWon(name);
        NoErrors();
    }

    /// <summary>
    /// Gives the lens a visible ray at 0 and a hidden ray at 90, and checks that turning the lens
    /// to 90 shows the 90 ray.
    /// </summary>
    [Fact]
    public void Sunrays_lens_with_a_ray_for_each_angle_turned_to_light_the_flower()
    {
        const string name = "mg_sunrays";
        GameObject ray90 = null;
        // The builder saves the 90 ray in ray90 while it creates it, so the test can check that
        // ray after the click.
        var lens = PlaySunrays(t => { ray90 = Scenes.Obj("Ray90", t, false); return new() { new() { Angle = 0, _reflectedRay = Scenes.Obj("Ray0", t) }, new() { Angle = 90, _reflectedRay = ray90 } }; });
        Click(lens);
        Wait(1f);
        Assert.True(ray90.activeSelf);
        AssertWon(name);
        NoErrors();
    }

    // ---- Theremin playing ----
    [Fact]
    public void Theremin_arrow_sequence_repeated()
    {
        // There are two arrows, and arrow i gets ArrowType i. The sequence is Right then Left, so
        // clicking arrows[1] and then arrows[0] matches it only if type 1 is Right and type 0 is
        // Left.
        const string name = "mg_thereminplaying";
        DorvaFen.mmg_thereminplaying.Scripts.MmgThereminPlayingArrow[] arrows = null;
        PlayMg(name, _ =>
        {
            var stage = UiStaged<DorvaFen.mmg_thereminplaying.Scripts.MmgThereminPlayingStage>(name);
            // Arrows stand at (-150, -150) and (150, -150), and each has a hidden wrong light of
            // its own.
            arrows = Many<DorvaFen.mmg_thereminplaying.Scripts.MmgThereminPlayingArrow>(stage, "Arrow", 2, typeof(Image)).Select((arrow, i) => At(arrow, 300 * i - 150, -150)).ToArray();
            for (int i = 0; i < 2; i++) With(arrows[i], ("_arrowType", (DorvaFen.mmg_thereminplaying.Scripts.ArrowType)i), ("_wrongArrow", Scenes.Obj("Wrong" + i, stage.transform, false)));
            // The two Shown objects start hidden, and the final melody is a 0.1 s clip of 100
            // samples at 1000 Hz.
            With(stage, ("_clickArrows", arrows.ToList()), ("_arrows", new List<GameObject> { Scenes.Obj("Shown0", stage.transform, false), Scenes.Obj("Shown1", stage.transform, false) }),
                ("_arrowSequence", new List<DorvaFen.mmg_thereminplaying.Scripts.ArrowType> { DorvaFen.mmg_thereminplaying.Scripts.ArrowType.Right, DorvaFen.mmg_thereminplaying.Scripts.ArrowType.Left }),
                ("_clickArrowsGroup", Piece<CanvasGroup>(stage, "Group")), ("_finalMelody", AudioClip.Create("melody", 100, 1, 1000, false)));
        });
        Click(arrows[1]);
        // The 0.5 s wait between clicks lets the first arrow's answer be handled before the second
        // arrow is clicked.
        Wait(0.5f);
        Click(arrows[0]);
        AssertWon(name);
        NoErrors();
    }
}
