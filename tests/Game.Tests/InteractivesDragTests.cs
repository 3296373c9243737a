/*
 * Drives the drag, hold, slider, lens, camera and dialogue puzzle components end to end through
 * scripted pointer input and asserts on what they show and save. Each test calls Play with a setup
 * callback that builds the component's scene objects under a parent transform and assigns its
 * members by name through Scenes.Set. It keeps the objects it needs in locals captured by that
 * callback, then clicks, hovers, drags and steps frames. Saved progress is read back through Won
 * or State as JSON, or through SaverAdapter keys named after the component's object. The tests
 * share the class's `_win` object and other helpers from the other half of this partial class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Interactive.Butterflies;
using Interactives;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using InteractivesLibrary.InteractiveClicks;
using InteractivesLibrary.InteractiveGaze.Scripts;
using InteractivesLibrary.InteractiveCode;
using InteractivesLibrary.InteractiveCorrectCode.Scripts;
using Interactive.Swapper;
using Interactive.Connector;
using Interactive.DragAndClick;
using Interactive.DragAndHold;
using Interactive.Scales;
using Interactive.Shooting;
using StandIn;
using TMPro;
using Interactive.TextVariants;
using Interactives.DragDropToSlot;
using InteractivesLibrary.InteractiveDialogueDragDrop.Scripts;
using InteractivesLibrary.InteractiveDragWithWires;
using InteractivesLibrary.InteractiveSkullsOnSuitcase.Scripts;
using InteractivesLibrary.InteractiveThinkingOver.Scripts;
using Interacitve.MoveSliders;
using DialogueSystem.Data.Nodes.Answers;
using Interactive.Phone;
using Interacitve;
using Interacitve.BasicSwapperThroughAlpha;
using Interacitve.Breackingng;
using Xunit;

/// <summary>Interactives (drag, hold, slider, lens and camera families); helpers in InteractivesTests.cs.</summary>
public partial class InteractivesTests
{
    /// <summary>
    /// Two areas at x = 200 and x = -200 and a 20-unit tool: a miss saves nothing, and one click on
    /// each area wins with both entries of AreasState set to 1.
    /// </summary>
    [Fact]
    public void Drag_and_click_tool_pressed_over_every_area_wins()
    {
        // Declared outside the setup callback so the callback can fill it and the test body can
        // click the areas' positions once Play returns.
        BoxCollider2D[] areas = null;
        var it = Play<InteractiveDragAndClick>((d, t) =>
        {
            Scenes.Set(d, "_dragObject", Box(Scenes.Add<BoxCollider2D>("tool", t, false), 20).transform);
            Scenes.Set(d, "_areasToClick", areas = new[] { Box(At<BoxCollider2D>("area0", t, 200)), Box(At<BoxCollider2D>("area1", t, -200)) });
            // AreaEvents is called with 2, the same count as the areas above.
            Scenes.Set(d, "onEnableWithWinSteps", AreaEvents(t, 2));
        });
        ClickAt(new Vector3(0, 150));
        // (0, 150) lies over neither area, so no save key exists yet under the component's name.
        Assert.False(SaverAdapter.HasKey(it.name));
        ClickAt(areas[0].transform.position);
        // A hit area has its collider turned off; the win is asserted only after the second area
        // is hit as well.
        Assert.False(areas[0].enabled);
        ClickAt(areas[1].transform.position);
        Assert.Equal(new[] { 1, 1 }, Won(it)["AreasState"].ToObject<int[]>());
    }

    /// <summary>
    /// The lens has to stay over an area long enough: the counter text counts held areas out of the
    /// total, and both areas held wins.
    /// </summary>
    [Fact]
    public void Drag_and_hold_lens_held_over_every_area_wins()
    {
        InteractiveDragAndHoldArea[] areas = null;
        TextMeshProUGUI counter = null;
        var it = Play<InteractiveDragAndHold>((d, t) =>
        {
            var mask = Ui<Image>("mask", t);
            Scenes.Set(d, "_mask", mask);
            var lens = Scenes.Add<CircleCollider2D>("lens", mask.transform, false);
            lens.radius = 20;
            // A kinematic Rigidbody2D on the lens gives Unity's 2D physics a body, so its contacts
            // with the areas' colliders are reported without gravity moving it.
            lens.gameObject.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            Scenes.Set(d, "_dragObject", lens.transform);
            Scenes.Set(d, "_shadowObject", Scenes.Obj("shadow", mask.transform).transform);
            Scenes.Set(d, "_counterText", counter = Scenes.Add<TextMeshProUGUI>("counter", t));
            Scenes.Set(d, "_areasToHold", areas = new[] { 200f, -200f }.Select(x =>
            {
                var a = At<InteractiveDragAndHoldArea>("area" + x, t, x);
                Box(a, 100, true);
                Ui<Image>("reveal", a.transform);
                return a;
            }).ToArray());
            Scenes.Set(d, "_onEnableEvents", AreaEvents(t, 2));
            // The green indicators are given empty arrays rather than left unset.
            Scenes.Set(d, "_greenIndicators", new GameObject[0]);
            Scenes.Set(d, "_distanceFromAreasForGreenIndicators", new float[0]);
            // The time the lens must stay over an area; the hover lengths below are measured
            // against it.
            Scenes.Set(d, "_waitOverZoneTime", 0.5f);
        });
        // 10 frames over the area at x = 200 followed by 40 frames over empty space at the centre
        // leave the counter at "0/2", so a short visit does not count.
        Hover(new Vector3(200, 0), 10); Hover(Vector3.zero, 40);
        Assert.Equal("0/2", counter.text);
        // A stay of 45 frames over the same area is long enough, and the counter goes to "1/2".
        Hover(new Vector3(200, 0), 45);
        Assert.Equal("1/2", counter.text);
        Hover(new Vector3(-200, 0), 45);
        Assert.Equal("2/2", counter.text);
        Assert.Equal(new[] { 1, 1 }, Won(it)["AreasState"].ToObject<int[]>());
    }

    /// <summary>
    /// The left pan starts at weight 0 and the right at 4; the only weight has value 4. Dropped
    /// beside the pans it goes back to its home parent; dropped on the left pan it evens the two at
    /// 4 each and the puzzle wins.
    /// </summary>
    [Fact]
    public void Scales_balanced_by_a_weight_dragged_onto_a_pan_win()
    {
        Transform weight = null, home = null;
        var it = Play<InteractiveScales>((s, t) =>
        {
            // Builds one pan with its starting weight and a drop collider placed at x.
            Scale Pan(string name, float x, float initial) => new Scale { InitialWeight = initial, DropCollider = Box(At<BoxCollider2D>(name, t, x)) };
            Scenes.Set(s, "_crossBar", Scenes.Obj("crossBar", t).transform);
            Scenes.Set(s, "_leftScale", Pan("left", -200, 0));
            // The right pan holds 4 from the start, so the scales begin unbalanced.
            Scenes.Set(s, "_rightScale", Pan("right", 200, 4));
            home = Scenes.Obj("home", t).transform;
            weight = Ui<BoxCollider2D>("weight", home).transform;
            Focus(weight.gameObject);
            // The Button's click routes a press on the weight into the component's OnWeightClick
            // with this weight.
            weight.gameObject.AddComponent<Button>().onClick.AddListener(() => s.OnWeightClick(weight));
            Scenes.Set(s, "_weights", new[] { new Weight { Collider = weight.GetComponent<Collider2D>(), Value = 4, Shadow = Scenes.Obj("shadow", t),
                InitialParent = home, LeftScaleParent = Scenes.Obj("leftSlot", t).transform, RightScaleParent = Scenes.Obj("rightSlot", t).transform } });
            Scenes.Set(s, "_dragLayer", Scenes.Obj("dragLayer", t).transform);
            Scenes.Set(s, "_stepsDuringScalesMovement", Steps());
        });
        Unlocked(); // the scales settle first
        // (0, 150) is over neither pan, so the weight is reparented back to `home`.
        PickDrop(weight, new Vector3(0, 150));
        Assert.Same(home, weight.parent);
        Unlocked();
        // (-200, 0) is the left pan's position; after the drop the weight hangs under the left
        // slot object.
        PickDrop(weight, new Vector3(-200, 0));
        Assert.Equal("leftSlot", weight.parent.name);
        // WeightsState holds one entry per weight; 1 is the value recorded after this weight lands
        // on the left pan.
        Assert.Equal(new[] { 1 }, Won(it)["WeightsState"].ToObject<int[]>());
    }

    /// <summary>
    /// Targets at x = 200 and x = -200 on an 800x400 back screen: each hit is recorded in
    /// AreasState, and the second one wins and hides the back screen.
    /// </summary>
    [Fact]
    public void Shooting_sight_fired_at_every_area_wins()
    {
        BoxCollider2D[] areas = null;
        PointerEventsHandler backscreen = null;
        var it = Play<InteractiveShooting>((s, t) =>
        {
            // The range: a back screen with the sight and the targets on it, so the pointer stays over it while aiming.
            backscreen = Ui<PointerEventsHandler>("backscreen", t);
            ((RectTransform)backscreen.transform).sizeDelta = new Vector2(800, 400);
            // Pointer enter and exit on the back screen are forwarded to the component, which is
            // told when the pointer is over the range.
            backscreen.OnMouseEnter += _ => s.OnEnterOnBackscreen();
            backscreen.OnMouseExit += _ => s.OnExitFromBackscreen();
            Scenes.Set(s, "_dragBackscreen", backscreen.gameObject);
            Scenes.Set(s, "_dragObject", Box(Scenes.Add<BoxCollider2D>("sight", backscreen.transform, false), 20).transform);
            // The crossbow is a Rigidbody2D on the puzzle's own transform, apart from the sight,
            // which sits under the back screen.
            Scenes.Set(s, "_bottomDragObject", Scenes.Add<Rigidbody2D>("crossbow", t));
            Scenes.Set(s, "_areasToClick", areas = new[] { Box(At<BoxCollider2D>("target0", backscreen.transform, 200)), Box(At<BoxCollider2D>("target1", backscreen.transform, -200)) });
            Scenes.Set(s, "onEnableWithWinSteps", AreaEvents(t, 2));
        });
        // A shot at (0, 150) hits neither target.
        ClickAt(new Vector3(0, 150));
        ClickAt(areas[0].transform.position);
        // After one hit the state is read with State, not Won: the first target is set, the second
        // is still 0, and the puzzle has not won.
        Assert.Equal(new[] { 1, 0 }, State(it)["AreasState"].ToObject<int[]>());
        ClickAt(areas[1].transform.position);
        Assert.Equal(new[] { 1, 1 }, Won(it)["AreasState"].ToObject<int[]>());
        // Winning deactivates the back screen object.
        Assert.False(backscreen.gameObject.activeSelf);
    }

    /// <summary>
    /// One blurred field with WinIndex 1 and two variant buttons: picking "word0" runs the
    /// wrong-answer steps once, and picking "word1" fills the field and wins.
    /// </summary>
    [Fact]
    public void Text_variants_right_word_picked_for_every_field_wins_and_a_wrong_word_runs_wrong_steps()
    {
        GameObject blur = null;
        var variants = new GameObject[2];
        int wrong = 0;
        var it = Play<InteractiveTextVariants>((v, t) =>
        {
            // A press on the blur opens the variants for field 0; the button sits at (0, 100).
            blur = Btn("blur", t, () => v.OnBlurredTextClick(0), 0, 100);
            Focus(blur);
            var parent = Scenes.Obj("variants", t).transform;
            ((RectTransform)parent).anchoredPosition = new Vector2(0, -100);
            for (int i = 0; i < 2; i++)
            {
                // A copy of the loop index for each lambda: a `for` variable is one variable
                // shared by all iterations, so capturing `i` would make every button report 2.
                int k = i;
                // Variant buttons sit at x = -100 and x = 100 under a parent moved to y = -100.
                variants[i] = Btn("variant" + i, parent, () => v.OnVariantClick(k), 200 * i - 100);
                Scenes.Add<TextMeshProUGUI>("text", variants[i].transform).text = "word" + i;
            }
            var field = Scenes.Add<TextMeshProUGUI>("field", t);
            ((RectTransform)field.transform).anchoredPosition = new Vector2(-250, 100);
            Scenes.Set(v, "_interactiveFields", new[] { new InteractiveTextVariant { BlurImage = blur.GetComponent<Image>(),
                TextField = field, VariantsParent = parent, WinIndex = 1 } });
            Scenes.Set(v, "_wrongAnswerSteps", Steps(Ev(() => wrong++)));
        });
        // One frame before the first click.
        Frames();
        // Index 0 first, then index 1. Each try reopens the blur, waits 30 frames for the
        // variants, picks, then waits 40 frames before the next step.
        foreach (var i in new[] { 0, 1 }) { Click(blur); Frames(30); Click(variants[i]); Frames(40); }
        // Only variant 0 is wrong, so the counter ends at exactly 1.
        Assert.Equal(1, wrong);
        Assert.Equal("word1", it.transform.Find("field").GetComponent<TextMeshProUGUI>().text);
        Assert.Equal(new[] { 1 }, Won(it)["Variants"].ToObject<int[]>());
    }

    /// <summary>
    /// Two items start at (-150, -75) and (-150, 75), and their slots at (150, -75) and (150, 75).
    /// A drop between them returns the item to its start x, and both items on their own slots win.
    /// </summary>
    [Fact]
    public void Drag_drop_items_dropped_on_their_slots_win_and_a_drop_beside_returns_home()
    {
        var items = new InteractiveDragDropItem[2];
        var it = Play<InteractiveDragDrop>((d, t) =>
        {
            // The component is given a CanvasGroup on its own object.
            Scenes.Set(d, "_canvasGroup", d.gameObject.AddComponent<CanvasGroup>());
            var slots = new InteractiveDragDrop.DropSlot[2];
            for (int i = 0; i < 2; i++)
            {
                // For i = 0 and 1 the y offset 150 * i - 75 gives -75 and 75, used both for the
                // slot and for its item.
                var slot = Ui<Image>("slot" + i, t, 150, 150 * i - 75).rectTransform;
                items[i] = Ui<InteractiveDragDropItem>("item" + i, t, -150, 150 * i - 75);
                var rect = (RectTransform)items[i].transform;
                Scenes.Set(items[i], "_itemRect", rect);
                Scenes.Set(items[i], "_targetRect", slot);
                Scenes.Set(items[i], "_highlightFx", Ui<Image>("fx", rect));
                slots[i] = new InteractiveDragDrop.DropSlot { Slot = slot, Item = items[i] };
            }
            Scenes.Set(d, "_items", items);
            Scenes.Set(d, "_slots", slots);
        });
        // The puzzle takes the press on an item and the next press drops it.
        void DragTo(int i, Vector3 to) { PickDrop(items[i], to); Frames(30); }
        // (0, -150) is over no slot, so item 0 goes back to x = -150, checked to 3 decimal places.
        DragTo(0, new Vector3(0, -150));
        Assert.Equal(-150, items[0].transform.position.x, 3);
        // (150, -75) is slot 0, the slot paired with item 0 in `slots`.
        DragTo(0, new Vector3(150, -75));
        DragTo(1, new Vector3(150, 75));
        Assert.True(items[1].IsCorrect);
        Won(it, false);
    }

    /// <summary>
    /// Each piece is accepted only by the slot whose `_objectToWaitingFor` is that piece. Piece 0
    /// dropped on slot 1 returns to its start coordinates; on its own slot it is turned off, and
    /// with piece 1 placed too the puzzle wins.
    /// </summary>
    [Fact]
    public void Puzzle_pieces_dropped_on_their_own_slots_win_and_a_wrong_slot_sends_a_piece_back()
    {
        var pieces = new DragObjectPuzzle[2];
        var it = Play<InteractivePuzzle>((p, t) =>
        {
            var slots = new DropZonePuzzle[2];
            for (int i = 0; i < 2; i++)
            {
                pieces[i] = Ui<DragObjectPuzzle>("piece" + i, t);
                pieces[i].gameObject.AddComponent<BoxCollider2D>();
                pieces[i].gameObject.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
                // The start coordinates match the row of the piece's own slot, with x = -150.
                Scenes.Set(pieces[i], "_startCoordinates", new Vector3(-150, 150 * i - 75));
                slots[i] = At<DropZonePuzzle>("slot" + i, t, 150, 150 * i - 75);
                Box(slots[i], 100, true);
                slots[i].ActionSteps = Steps();
                Scenes.Set(slots[i], "_objectToWaitingFor", pieces[i]);
                Scenes.Set(slots[i], "_puzzleController", p);
            }
            Scenes.Set(p, "_puzzlePices", pieces.ToList());
            Scenes.Set(p, "_puzzleSlots", slots.ToList());
        });
        void DragTo(int i, float y) { PickDrop(pieces[i], new Vector3(150, y)); Frames(); }
        // y = 75 is slot 1, which waits for piece 1, so piece 0 is sent back to (-150, -75).
        DragTo(0, 75);
        Assert.Equal(new Vector3(-150, -75), pieces[0].transform.localPosition);
        // y = -75 is slot 0; the accepted piece has its component disabled.
        DragTo(0, -75);
        Assert.False(pieces[0].enabled);
        DragTo(1, 75);
        Won(it, false);
    }

    /// <summary>
    /// Two stages, each with one piece and one slot at x = 150. A drop beside the slot runs the
    /// wrong-drag steps and returns the piece, and finishing stage 1 hides it and shows stage 2.
    /// Finishing both wins with StagesState all true.
    /// </summary>
    [Fact]
    public void Sequential_drag_and_drop_stages_completed_in_turn_win_and_a_wrong_drop_runs_wrong_steps()
    {
        var pieces = new DragObjectSequentialPuzzle[2];
        var stages = new SequentialDragAndDropStage[2];
        int wrong = 0;
        var it = Play<InteractiveSequentialDragAndDrop>((q, t) =>
        {
            for (int i = 0; i < 2; i++)
            {
                stages[i] = Scenes.Add<SequentialDragAndDropStage>("stage" + i, t, false);
                pieces[i] = Ui<DragObjectSequentialPuzzle>("piece", stages[i].transform);
                pieces[i].gameObject.AddComponent<BoxCollider2D>();
                pieces[i].gameObject.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
                Focus(pieces[i].gameObject);
                // Pieces are local to their stage, so each starts at x = -150 inside its own
                // stage.
                Scenes.Set(pieces[i], "_startCoordinates", new Vector3(-150, 0));
                Scenes.Set(pieces[i], "_stageParent", stages[i]);
                var slot = At<DropZoneSequentialPuzzle>("slot", stages[i].transform, 150);
                Box(slot, 100, true);
                slot.ActionSteps = Steps();
                Scenes.Set(slot, "_objectToWaitingFor", pieces[i]);
                Scenes.Set(slot, "_stageOfDropZone", stages[i]);
                // Stage numbers start at 1, for i = 0 and 1 giving 1 and 2.
                Scenes.Set(stages[i], "_stageNumber", i + 1);
                Scenes.Set(stages[i], "_puzzlePiece", pieces[i]);
                Scenes.Set(stages[i], "_puzzleSlot", slot);
            }
            Scenes.Set(q, "_interactiveStages", stages.ToList());
            Scenes.Set(q, "_wrongDragSteps", Steps(Ev(() => wrong++)));
        });
        void DragTo(int i, float x) { PickDrop(pieces[i], new Vector3(x, 0)); Frames(); }
        // x = 0 is away from the slot at 150, so the wrong counter goes to 1 and the piece goes
        // back to local x = -150.
        DragTo(0, 0);
        Assert.Equal(1, wrong);
        Assert.Equal(-150, pieces[0].transform.localPosition.x, 3);
        DragTo(0, 150);
        // After the first stage is done the saved CurrentStage is 1 and only the second stage
        // object is active.
        Assert.Equal(1, (int)State(it)["CurrentStage"]);
        Assert.True(stages[1].gameObject.activeSelf && !stages[0].gameObject.activeSelf);
        DragTo(1, 150);
        Assert.Equal(new[] { true, true }, Won(it)["StagesState"].ToObject<bool[]>());
    }

    /// <summary>
    /// Two turns with one card each, played in order: the second turn's group is hidden at the
    /// start, and after both cards CurrentTurn equals the number of turns, 2.
    /// </summary>
    [Fact]
    public void Dialogue_drag_drop_turns_filled_in_turn_win()
    {
        var turns = new Turn[2];
        var it = Play<InteractiveDialogueDragDrop>((d, t) => DialogueTurns(d, t, turns));
        // The second turn's group starts inactive and only opens once the first turn is done.
        Assert.False(turns[1].ItemsGroup.gameObject.activeSelf);
        foreach (var turn in turns) DragCard(turn.Items[0]);
        Assert.True(turns[1].Items[0].ItemInfo.IsCorrect);
        // CurrentTurn is read from the won state and equals the turn count.
        Assert.Equal(2, (int)Won(it)["CurrentTurn"]);
    }

    /// <summary>
    /// Same two turns, but the puzzle is closed and reopened after the first one; the saved
    /// progress makes the second card the one to play, and it wins.
    /// </summary>
    [Fact]
    public void Dialogue_drag_drop_left_after_a_turn_and_reopened_plays_the_next_turn_to_the_win()
    {
        var turns = new Turn[2];
        var it = Play<InteractiveDialogueDragDrop>((d, t) => DialogueTurns(d, t, turns));
        DragCard(turns[0].Items[0]);
        // Waits for input to be unlocked after the first turn before the object is toggled.
        Unlocked();
        // Turning the object off and on runs the component's disable and enable handling, as when
        // the player leaves and comes back.
        it.gameObject.SetActive(false);
        it.gameObject.SetActive(true);
        Frames(30);
        DragCard(turns[1].Items[0]);
        // CurrentTurn reaches 2 with only the second card dragged after reopening, so the first
        // turn was kept.
        Assert.Equal(2, (int)Won(it)["CurrentTurn"]);
    }

    /// <summary>Fills turns with one dialogue card each, in its own group, and wires them into the puzzle.</summary>
    static void DialogueTurns(InteractiveDialogueDragDrop d, Transform t, Turn[] turns)
    {
        // One turn per array entry, each named "turn" plus its index.
        for (int i = 0; i < turns.Length; i++)
        {
            var item = DialogueLine(t, "turn" + i, out var group);
            // The turn's only slot is the card's TargetRect, the same rect DragCard aims the drop
            // at, and the turn has no character lines.
            turns[i] = new Turn { Items = new[] { item }, Slots = new[] { new DropSlot { Slot = item.TargetRect, Item = item } }, ItemsGroup = group, CharacterLines = new List<CharacterLine>() };
        }
        Scenes.Set(d, "_turns", turns);
        Scenes.Set(d, "_wrongDragSteps", Steps());
    }

    /// <summary>A turn's group with one dialogue card at (-150, 0) and its slot at (150, 0).</summary>
    static InteractiveDialogueDragDropItem DialogueLine(Transform t, string name, out CanvasGroup group)
    {
        // The CanvasGroup object serves as the turn's group and as the parent of both the slot and
        // the card.
        group = Scenes.Add<CanvasGroup>(name, t);
        var slot = Ui<Image>("slot", group.transform, 150).rectTransform;
        var item = Ui<InteractiveDialogueDragDropItem>("line", group.transform, -150);
        var rect = (RectTransform)item.transform;
        // The card's recorded start and current x are -150, the x the card is created at.
        item.ItemInfo = new ItemInfo { StartPosition = new ItemPosition { XPos = -150 }, CurrentPosition = new ItemPosition { XPos = -150 } };
        foreach (var (f, v) in new (string, object)[] { ("_incorrectLight", Ui<Image>("wrong", rect)), ("_highLight", Ui<Image>("light", rect)),
            ("_itemRect", rect), ("_targetRect", slot), ("_pointerEnter", Focus(item.gameObject)) }) Scenes.Set(item, f, v);
        return item;
    }

    /// <summary>Presses on the card, which the puzzle then moves with the pointer, and presses again over its slot.</summary>
    static void DragCard(InteractiveDialogueDragDropItem card) { PickDrop(card, card.TargetRect.position); Frames(30); }

    /// <summary>
    /// A single TurnWithSteps whose action steps count their runs: dragging its card runs them
    /// once, and the puzzle wins with CurrentTurn 1.
    /// </summary>
    [Fact]
    public void Dialogue_drag_drop_with_steps_runs_the_turn_steps_then_wins()
    {
        int steps = 0;
        InteractiveDialogueDragDropItem item = null;
        var it = Play<InteractiveDialogueDragDropWithSteps>((d, t) =>
        {
            item = DialogueLine(t, "turn", out var group);
            var turn = new TurnWithSteps();
            foreach (var (f, v) in new (string, object)[] { ("_items", new[] { item }), ("_slots", new[] { new DropSlot { Slot = item.TargetRect, Item = item } }),
                ("_itemsGroup", group), ("_actionSteps", Steps(Ev(() => steps++))) }) Scenes.Set(turn, f, v);
            Scenes.Set(d, "_turns", new[] { turn });
            Scenes.Set(d, "_wrongDragSteps", Steps());
        });
        DragCard(item);
        // The turn's action steps ran exactly once for the one card.
        Assert.Equal(1, steps);
        Assert.Equal(1, (int)Won(it)["CurrentTurn"]);
    }

    /// <summary>
    /// Four zones, with the two dots starting on zones 0 and 1 and winning on zones 2 and 3. Each
    /// dot may drop on any zone within 30 units; a drop far from every zone returns the dot to
    /// where it was.
    /// </summary>
    [Fact]
    public void Drag_wires_dots_dropped_on_their_zones_win_and_a_drop_off_zone_returns_the_dot()
    {
        var dots = new InteractiveDragWithWiresDot[2];
        Transform[] zones = null;
        var it = Play<InteractiveDragWithWires>((w, t) =>
        {
            // The four zone positions in order: index 0 (-150, 75), 1 (-150, -75), 2 (150, 75), 3
            // (150, -75). The Positions array asserted at the end holds indices into this list.
            zones = new[] { (-150, 75), (-150, -75), (150, 75), (150, -75) }.Select((p, i) => { var z = Scenes.Obj("zone" + i, t).transform; z.localPosition = new Vector3(p.Item1, p.Item2); return z; }).ToArray();
            for (int i = 0; i < 2; i++)
            {
                dots[i] = Ui<InteractiveDragWithWiresDot>("dot" + i, t);
                Scenes.Set(dots[i], "_shadow", Scenes.Obj("shadow", dots[i].transform));
                Scenes.Set(dots[i], "_lines", new InteractiveDragWithWiresLine[0]);
            }
            // Corner objects at (-300, 300) and (300, -300), assigned below as the top-left and
            // bottom-right corners.
            var corner = new[] { -300, 300 }.Select(c => { var x = Scenes.Obj("corner" + c, t).transform; x.localPosition = new Vector3(c, -c); return x; }).ToArray();
            // Both dots get the full list of zones as drop targets; the default state is zones 0
            // and 1, and the win state is zones 2 and 3.
            foreach (var (f, v) in new (string, object)[] { ("_distanceToDrop", 30), ("_dots", dots), ("_allDropZones", zones), ("_lines", new InteractiveDragWithWiresLine[0]),
                ("_dropZonesForEveryDot", Enumerable.Range(0, 2).Select(_ => new InteractiveDragWithWires.DropZones { DropZonesT = zones.ToList() }).ToArray()),
                ("_dotWinObjects", new[] { Scenes.Obj("win0", t, false), Scenes.Obj("win1", t, false) }), ("_defaultState", zones.Take(2).ToArray()),
                ("_winState", zones.Skip(2).ToArray()), ("_topLeftCorner", corner[0]), ("_bottomRightCorner", corner[1]) }) Scenes.Set(w, f, v);
        });
        // A press picks the dot up, it follows the pointer, the next press on it drops it.
        void Move(int dot, Vector3 to) { Click(dots[dot]); Hover(to, 2); Click(dots[dot]); Frames(60); }
        // (0, 200) is more than 30 units from every zone, so dot 0 ends back on zone 0; x and y
        // are compared as a Vector2.
        Move(0, new Vector3(0, 200));
        Assert.Equal((Vector2)zones[0].position, (Vector2)dots[0].transform.position);
        // Dot 0 on zone 2, its win zone, activates its win object "win0".
        Move(0, zones[2].position);
        Assert.True(it.transform.Find("win0").gameObject.activeSelf);
        Move(1, zones[3].position);
        // The saved positions are zone indices: dot 0 on 2 and dot 1 on 3.
        Assert.Equal(new[] { 2, 3 }, Won(it)["Positions"].ToObject<int[]>());
    }

    /// <summary>
    /// Three pieces at x = -150, 0 and 150 over four skulls. One click on the middle piece turns it
    /// 180 degrees, and the puzzle then wins.
    /// </summary>
    [Fact]
    public void Skulls_on_suitcase_piece_turned_so_neighbours_match_wins()
    {
        var pieces = new InteractiveSkullsOnSuitcasePiece[3];
        var it = Play<InteractiveSkullsOnSuitcase>((k, t) =>
        {
            // Correct skull ids per piece: piece 0 wants 0 and 2, piece 1 none, piece 2 wants 1
            // and 3.
            var ids = new[] { new[] { 0, 2 }, new int[0], new[] { 1, 3 } };
            Scenes.Set(k, "_pieceGroups", Enumerable.Range(0, 3).Select(i =>
            {
                pieces[i] = Ui<InteractiveSkullsOnSuitcasePiece>("piece" + i, t, 150 * i - 150);
                Scenes.Set(pieces[i], "_transforms", new[] { Scenes.Obj("left", pieces[i].transform).transform, Scenes.Obj("right", pieces[i].transform).transform });
                var g = new PieceGroup();
                Scenes.Set(g, "_piece", pieces[i]);
                return Scenes.Set(g, "_pieceInfo", new PieceInfo { CorrectItemIds = ids[i] });
            }).ToArray());
            Scenes.Set(k, "_items", Enumerable.Range(0, 4).Select(i => Scenes.Obj("skull" + i, t)).ToArray());
        });
        // 50 frames give the turn time to finish before the angle is read.
        Click(pieces[1]); Frames(50);
        Assert.Equal(180, Mathf.RoundToInt(pieces[1].transform.eulerAngles.z));
        var infos = Won(it)["PieceInfos"];
        // After the win, piece 0's current left and right ids are 0 and 2, equal to its
        // CorrectItemIds.
        Assert.Equal(new[] { 0, 2 }, new[] { (int)infos[0]["CurrentLeftItemId"], (int)infos[0]["CurrentRightItemId"] });
    }

    /// <summary>
    /// First a click turn places two items into slots, then a swap turn with two swap items in the
    /// reverse of their correct order. One swap puts them right and wins.
    /// </summary>
    [Fact]
    public void Thinking_over_items_placed_then_swapped_into_order_win()
    {
        var clicks = new InteractiveThinkingOverClickItem[2];
        var swaps = new InteractiveThinkingOverSwapItem[2];
        var it = Play<InteractiveThinkingOver>((o, t) =>
        {
            var clickTurn = Scenes.Add<CanvasGroup>("clickTurn", t, false);
            var swapTurn = Scenes.Add<CanvasGroup>("swapTurn", t, false);
            Scenes.Set(o, "_clickSwapDependencies", Enumerable.Range(0, 2).Select(i =>
            {
                clicks[i] = Ui<InteractiveThinkingOverClickItem>("click" + i, clickTurn.transform, 300 * i - 150, 100);
                Scenes.Set(clicks[i], "_image", clicks[i].GetComponent<Image>());
                var slot = Ui<Image>("slot" + i, clickTurn.transform, 300 * i - 150, -100);
                // The slots and the swap items' backs are sized 1x1.
                slot.rectTransform.sizeDelta = new Vector2(1, 1);
                swaps[i] = Scenes.Add<InteractiveThinkingOverSwapItem>("swap" + i, swapTurn.transform);
                ((RectTransform)swaps[i].transform).anchoredPosition = new Vector2(200 * i - 100, 0);
                var back = Ui<Image>("back", swaps[i].transform).rectTransform;
                back.sizeDelta = new Vector2(1, 1);
                foreach (var (f, v) in new (string, object)[] { ("_emptyGraphic", swaps[i].gameObject.AddComponent<EmptyGraphic>()), ("_text", Scenes.Add<TextMeshProUGUI>("text", swaps[i].transform, false)),
                    ("_itemOnBack", back), ("_item", Scenes.Obj("item", swaps[i].transform).transform), ("_itemEndPosition", Scenes.Obj("end", swaps[i].transform).transform),
                    ("_textBack", Ui<Image>("textBack", swaps[i].transform)) }) Scenes.Set(swaps[i], f, v);
                var click = new ClickDependency();
                Scenes.Set(click, "_clickItem", clicks[i]);
                Scenes.Set(click, "_slot", slot);
                var swap = new SwapDependency();
                Scenes.Set(swap, "_swapItem", swaps[i]);
                // Correct indices are 1 - i, so swap 0 belongs at index 1 and swap 1 at index 0;
                // both start in the wrong place.
                Scenes.Set(swap, "_correctIndex", 1 - i);
                var dep = new ClickSwapDependency();
                Scenes.Set(dep, "_clickDependency", click);
                return Scenes.Set(dep, "_swapDependency", swap);
            }).ToArray());
            Scenes.Set(o, "_clickTurn", clickTurn);
            Scenes.Set(o, "_swapTurn", swapTurn);
            Scenes.Set(o, "_swapTurnStartSteps", Steps());
        });
        // Clicking both click items finishes the click turn, and the saved CurrentTurn becomes 1.
        Click(clicks[0]); Click(clicks[1]);
        Assert.Equal(1, (int)State(it)["CurrentTurn"]);
        // 200 frames let the change from the click turn to the swap turn finish before the swap
        // items are checked.
        Frames(200);
        Assert.True(swaps[0].gameObject.activeInHierarchy);
        // Clicking the two swap items in turn swaps them, and 130 frames let the move finish.
        Click(swaps[0]); Click(swaps[1]); Frames(130);
        // Swap 0 started at x = -100 and ends at x = 100, the place of index 1, its correct index.
        Assert.Equal(100f, swaps[0].transform.position.x, 3);
        Assert.Equal(new[] { 0, 1 }, Won(it)["PlacedClickItemIndexes"].ToObject<int[]>());
    }

    /// <summary>
    /// Two 400-wide sliders with win values 0.5 and 0.8. A release close to a win value snaps the
    /// slider onto it and stops it taking input; a release farther away keeps the released value.
    /// </summary>
    [Fact]
    public void Move_sliders_released_near_their_values_snap_and_win()
    {
        var sliders = new InteractiveMoveSlidersSlider[2];
        Transform dial = null;
        var it = Play<InteractiveMoveSliders>((m, t) =>
        {
            for (int i = 0; i < 2; i++)
            {
                // 400 wide, one above the other; the Slider the component requires comes first on it.
                sliders[i] = Ui<InteractiveMoveSlidersSlider>("slider" + i, t, 0, 60 - 120 * i);
                ((RectTransform)sliders[i].transform).sizeDelta = new Vector2(400, 40);
                Scenes.Set(sliders[i], "_slider", sliders[i].GetComponent<Slider>());
                Scenes.Set(sliders[i], "_sliderCanvasGroup", sliders[i].gameObject.AddComponent<CanvasGroup>());
                // Win values 0.5 for slider 0 and 0.8 for slider 1.
                Scenes.Set(sliders[i], "_winValue", 0.5f + 0.3f * i);
            }
            var item = new InteractiveMoveSliders.MovableItems();
            // The dial is the one movable item, driven by slider 0.
            Scenes.Set(item, "_dependsOnSlider", sliders[0]);
            Scenes.Set(item, "_itemTransform", dial = Scenes.Obj("dial", t).transform);
            Scenes.Set(m, "_sliders", sliders);
            Scenes.Set(m, "_movableItems", new[] { item });
        });
        void Slide(int i, float value) => Drag(sliders[i], SliderPoint(sliders[i].Slider, value));
        // 0.47 is 0.03 from 0.5; the value snaps to 0.5, the dial reads 0 degrees, and the
        // slider's CanvasGroup stops blocking raycasts.
        Slide(0, 0.47f);
        Assert.Equal(0.5f, sliders[0].Slider.value);
        Assert.Equal(0, Mathf.RoundToInt(dial.eulerAngles.z));
        Assert.False(sliders[0].SliderCanvasGroup.blocksRaycasts);
        // 0.6 is 0.2 from 0.8 and stays 0.6 in the saved values, compared to 3 decimal places.
        Slide(1, 0.6f);
        Assert.Equal(0.6f, State(it)["Values"][1].ToObject<float>(), 3);
        // 0.82 is 0.02 from 0.8, so slider 1 snaps and both sliders sit on their win values.
        Slide(1, 0.82f);
        Assert.Equal(new[] { 0.5f, 0.8f }, Won(it)["Values"].ToObject<float[]>());
    }

    /// <summary>
    /// Three flasks and three positions. A correct placement survives a trip to another location. A
    /// filled position refuses the next flask, a wrong empty position runs the wrong-click steps
    /// and keeps the flask picked, and the remaining correct placements win.
    /// </summary>
    [Fact]
    public void Required_flask_items_put_on_their_positions_win_after_a_trip_away_and_a_wrong_position()
    {
        var items = new Button[3];
        var positions = new Button[3];
        // Flask i's correct position: flask 0 goes to 2, flask 1 to 0 and flask 2 to 1.
        var correct = new[] { 2, 0, 1 };
        int wrong = 0;
        Play<InteractiveRequiredFlask>((f, t) =>
        {
            Scenes.Set(f, "_clickGroups", Enumerable.Range(0, 3).Select(i =>
            {
                items[i] = Ui<Button>("flask" + i, t, 150 * i - 150, 100);
                positions[i] = Ui<Button>("position" + i, t, 150 * i - 150, -100);
                positions[i].image = positions[i].GetComponent<Image>();
                var g = new ClickGroup();
                foreach (var (n, v) in new (string, object)[] { ("_item", items[i]), ("_itemFocus", Scenes.Obj("focus", items[i].transform, false)),
                    ("_correctPositionIndex", correct[i]), ("_correctClickSteps", Steps()) }) Scenes.Set(g, n, v);
                return g;
            }).ToArray());
            Scenes.Set(f, "_positions", positions);
            Scenes.Set(f, "_wrongClickSteps", Steps(Ev(() => wrong++)));
        });
        // Flask 0 onto position 2, its correct place.
        Click(items[0]); Click(positions[2]);
        // Leaves for "rm_hall" and comes back to the first standard level, so the puzzle has to
        // restore its progress.
        GoTo("rm_hall");
        GoTo(BootScene.FirstSceneStandartLevel);
        // The puzzle is looked up again after the round trip, with inactive objects included,
        // instead of using a reference from before it.
        var it = UnityEngine.Object.FindObjectOfType<InteractiveRequiredFlask>(true);
        it.gameObject.SetActive(true); Frames();
        // The flask placed before the trip is inactive again, restored from the saved progress.
        Assert.False(items[0].gameObject.activeSelf);
        // The filled position refuses the next flask (it stays picked); an empty one takes it, here as a wrong choice.
        Click(items[1]); Click(positions[2]);
        Assert.Equal(0, wrong);
        Assert.True(items[1].transform.Find("focus").gameObject.activeSelf);
        // Position 1 is empty but belongs to flask 2, so this counts as one wrong click.
        Click(positions[1]);
        Assert.Equal(1, wrong);
        // Picking flask 1 again shows its focus object once more.
        Click(items[1]);
        Assert.True(items[1].transform.Find("focus").gameObject.activeSelf);
        // Flask 1 onto position 0 and flask 2 onto position 1, both correct, complete all three.
        Click(positions[0]); Click(items[2]); Click(positions[1]);
        Assert.Equal(new[] { 0, 1, 2 }, Won(it)["SetGroupsIndices"].ToObject<int[]>());
    }

    /// <summary>
    /// The lens is opened through its icon after an activator arms it. Two targets must be clicked
    /// in the order of `_rightTasks`: target 1, then target 0. The saved count goes 1 then 2, and a
    /// click out of order saves nothing.
    /// </summary>
    [Fact]
    public void Lens_opened_from_its_icon_wins_when_targets_are_clicked_in_task_order()
    {
        InteractiveLensButton[] buttons = null;
        LensController lens = null;
        GameObject activator = null;
        var it = Play<InteractiveLens>((l, t) =>
        {
            l.gameObject.AddComponent<CanvasGroup>();
            buttons = Enumerable.Range(0, 2).Select(i =>
            {
                var b = Ui<InteractiveLensButton>("target" + i, t, 200 * i - 100);
                Scenes.Set(b, "_rightAdd", Ui<Image>("right", b.transform));
                return Scenes.Set(b, "_wrongAdd", Ui<Image>("wrong", b.transform));
            }).ToArray();
            Scenes.Set(l, "_allTasks", buttons.ToList());
            // Enumerable.Reverse yields a reversed copy, so `_rightTasks` is target 1 then target
            // 0 while `buttons` keeps its order.
            Scenes.Set(l, "_rightTasks", buttons.Reverse().Select(b => new InteractiveLensStruct { Button = b }).ToList());
            // The lens icon in the bottom left of its own canvas, its locker (the bbt of a press before the lens is armed) beside it.
            lens = Ui<LensController>("Lens", UiCanvas(null), -300, -150);
            lens.gameObject.AddComponent<CanvasGroup>();
            Focus(lens.gameObject);
            var cursor = Scenes.Add<CanvasGroup>("cursor", lens.transform);
            foreach (var (n, v) in new (string, object)[] { ("_locker", Ui<PointerEventsHandler>("locker", lens.transform, 150)), ("_masks", new List<MaskClickHandler>()),
                ("_icon", lens.GetComponent<Image>()), ("_lens", Ui<Image>("glass", lens.transform)), ("_task", Ui<Image>("task", lens.transform)),
                ("_lensRoot", Scenes.Obj("lensRoot", lens.transform).transform), ("_panelRoot", Scenes.Obj("panel", lens.transform).transform),
                ("_cursorRoot", cursor.transform), ("_iconBack", Scenes.Obj("iconBack", lens.transform).transform), ("_iconRoot", lens.transform) }) Scenes.Set(lens, n, v);
            // The activator is created inactive beside the puzzle and points at it, with the
            // interactive event type.
            activator = Scenes.Obj("LensActivator", t.parent, false);
            Scenes.Set(activator.AddComponent<LensActivator>(), "_type", LensEventType.interactive);
            Scenes.Set(activator.GetComponent<LensActivator>(), "_interactive", l);
        }, enable: false);
        TutorialsOff(); // the lens would show its tutorial first
        // Turning the activator on arms the lens; by the next frame the activator has turned
        // itself off again.
        activator.SetActive(true); // the location's event that arms the lens
        Frames();
        Assert.False(activator.activeSelf);
        Click(lens);
        // Waits until the puzzle object is active and the inventory panel is closed.
        Until(() => it.gameObject.activeSelf && !InterfaceController.Instance.IsPanelActive("inventoryPanel"), "the lens puzzle opening, the inventory put away");
        Assert.Same(it, PlayerInfo.Instance.ActiveInteractive);
        Unlocked();
        // Target 0 is second in the task order, so clicking it first saves no key.
        Click(buttons[0]);
        Assert.False(SaverAdapter.HasKey(it.name));
        Click(buttons[1]);
        // Target 1 is first in the task order, and the saved count becomes 1.
        Assert.Equal(1, SaverAdapter.GetInt(it.name));
        Click(buttons[0]);
        Won(it, false);
        Assert.Equal(2, SaverAdapter.GetInt(it.name));
        Until(() => !it.gameObject.activeSelf, "the lens closing");
        // The lens leaves the static events it joined, as on quitting, so later tests do not reach it.
        UnityEngine.Object.Destroy(lens.gameObject);
        Frames();
    }

    /// <summary>
    /// While a camera interactive runs, the camera follows the pointer's movement: the pointer is moved a step a frame until the
    /// target lies under the screen's centre.
    /// </summary>
    void PanOnto(Component it)
    {
        // The target sits at x = 200, right of centre, so the pointer is moved 10 units to the
        // right each frame until the "focused" object under the puzzle shows.
        Until(() => { Engine.PointerPosition += new Vector2(10, 0); return it.transform.Find("focused").gameObject.activeSelf; }, "the target in focus", 60);
        Frames();
    }

    /// <summary>The target of a camera interactive: a sprite in the location (outside the canvas, which moves with the camera), right of the view's centre.</summary>
    static GameObject CameraTarget()
    {
        var target = Box(At<BoxCollider2D>("target", null, 200)).gameObject;
        // The target starts hidden; the tests below find it active once the camera run has
        // started.
        target.SetActive(false);
        return target;
    }

    /// <summary>
    /// The camera is started from the interface's camera button. A press before the target is in
    /// focus does not win; the pointer is then panned until the target is focused, and the next
    /// press wins.
    /// </summary>
    [Fact]
    public void Camera_panned_onto_the_target_and_clicked_wins()
    {
        GameObject target = null, shot = null;
        var it = Play<CameraInteractive>((c, t) =>
        {
            target = CameraTarget();
            var start = Scenes.Add<OnEnableEvent>("start", t, false);
            start.ActionSteps = Steps(Ev(() => c.StartInteractive()));
            // The view finder, shown once started: a click anywhere takes the shot. Its canvas lies over the interface.
            t.parent.GetComponent<Canvas>().sortingOrder = 120;
            shot = Btn("shot", start.transform, () => c.OnCameraClick());
            ((RectTransform)shot.transform).sizeDelta = new Vector2(1366, 768);
            foreach (var (n, v) in new (string, object)[] { ("_targetObject", target), ("_back", Scenes.Obj("back", t)), ("_focusImage", Scenes.Obj("focus", t)),
                ("_focusImageTriggered", Scenes.Obj("focused", t, false)), ("_startObject", start.gameObject), ("_winSpineAnim", Scenes.Obj("winAnim", t)) }) Scenes.Set(c, n, v);
        });
        Frames();
        // The "camera" child of the InterfaceController instance is clicked.
        Click(InterfaceController.Instance.transform.Find("camera")); // the boot scene's camera button
        Assert.True(target.activeSelf);
        // The target is not yet in focus here, so the press leaves `_win` inactive.
        Press();
        Assert.False(_win.activeSelf);
        PanOnto(it);
        Press();
        Won(it, false);
    }

    /// <summary>
    /// The same flow through a CameraWIManager, which holds the start button and a blocked object.
    /// After the win, a bool is saved under the first standard level's name plus
    /// "_camera_interactive".
    /// </summary>
    [Fact]
    public void Camera_wi_panned_onto_the_target_and_clicked_once_wins()
    {
        GameObject button = null, target = null;
        CameraWICanvas canvas = null;
        var it = Play<CameraWIInteractive>((c, t) =>
        {
            // The manager is added under the setup parent's own parent and moved to the first
            // sibling place.
            var manager = Scenes.Add<CameraWIManager>("CameraWIManager", t.parent);
            manager.transform.SetAsFirstSibling();
            // The manager's button calls OnStartInteractive; it sits at (0, -150).
            button = Btn("cameraButton", manager.transform, () => manager.OnStartInteractive(), 0, -150);
            Scenes.Set(manager, "_cameraButton", button);
            Scenes.Set(manager, "_cameraBlocked", Scenes.Obj("blocked", manager.transform));
            target = CameraTarget();
            var start = Scenes.Add<OnEnableEvent>("start", t, false);
            start.ActionSteps = Steps(Ev(() => c.StartInteractive()));
            // The view finder's click surface, over the whole view once started.
            canvas = Ui<CameraWICanvas>("canvas", start.transform);
            ((RectTransform)canvas.transform).sizeDelta = new Vector2(1366, 768);
            // A `_moveTime` of 0.01 keeps the camera's moves short.
            foreach (var (n, v) in new (string, object)[] { ("_targetObject", target), ("_focusImage", Scenes.Obj("focus", t)), ("_moveTime", 0.01f),
                ("_focusImageTriggered", Scenes.Obj("focused", t, false)), ("_startObject", start.gameObject), ("_winSpineAnim", Scenes.Obj("winAnim", t)), ("_canvas", canvas) })
                Scenes.Set(c, n, v);
        });
        Frames();
        Click(button);
        Assert.True(target.activeSelf);
        Press(); Frames(30);
        Assert.False(_win.activeSelf);
        PanOnto(it);
        Press();
        Won(it, false);
        // The completion flag is stored per level, under the first standard level's name with a
        // "_camera_interactive" suffix.
        Assert.True(SaverAdapter.GetBool(BootScene.FirstSceneStandartLevel + "_camera_interactive"));
    }

    /// <summary>
    /// Four bars start at 1 with a maximum of 3. A dialogue answer saved for bar key suffix 3 is
    /// read by UpdateState into the saved state, and FinishInteractive then wins without showing
    /// the fail object.
    /// </summary>
    [Fact]
    public void Dialogue_interactive_answers_shift_bars_and_the_finish_enables_the_win_action()
    {
        var it = Play<DialogueInteractive>((d, t) =>
        {
            d.gameObject.AddComponent<CanvasGroup>();
            Scenes.Set(d, "_dialogName", "dlg_talk");
            // Four starting values, one per bar.
            Scenes.Set(d, "_defaultState", new List<int> { 1, 1, 1, 1 });
            Scenes.Set(d, "_scales", Enumerable.Range(0, 4).Select(i => Scenes.Set(Scenes.Add<DialogueInteractiveScale>("bar" + i, t), "_images",
                Enumerable.Range(0, 3).Select(j => Ui<Image>("cell" + j, t)).ToList())).ToList());
            Scenes.Set(d, "_winActionOnEnable", _win);
            Scenes.Set(d, "_failActionOnEnable", Scenes.Obj("fail", t, false));
            Scenes.Set(d, "_maxValue", 3);
        });
        Frames();
        // The dialogue's answer and its end call these (the bars take no pointer input).
        new AnswerPlayerPrefs { SaveKey = "dlg_talk_interactive_3", Value = 5 }.FinishAnswer();
        it.UpdateState();
        // The third entry changes to 3, equal to `_maxValue`, though the answer's value is 5; the
        // other three stay at 1.
        Assert.Equal("{\"State\":[1,1,3,1]}", SaverAdapter.GetString("dlg_talk_interactive"));
        it.FinishInteractive();
        // The fail object under the puzzle stays inactive after FinishInteractive.
        Assert.False(it.transform.Find("fail").gameObject.activeSelf);
        Won(it, false);
    }
}
