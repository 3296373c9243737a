/*
 * Plays each interactive puzzle family through to its win inside a booted location. Play builds
 * the location, the win action and the puzzle under the UI canvas, optionally seeds a saved state,
 * and then enables the puzzle. Each test clicks the puzzle's parts, and Won waits for the win
 * event and returns the JSON state saved under the puzzle's name. Small builders make the pieces
 * that each family's private fields expect, and those fields are set by name through Scenes.Set.
 * The shared _win object is rebuilt by every Play call, so Won is only meaningful after a Play in
 * the same test.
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

/// <summary>Interactives: each family enabled in a location, played to its win action. The dummy and the click, code, swap and connector families here.</summary>
public partial class InteractivesTests : GameTest
{
    /// <summary>
    /// The win object's name and its SAVEACTION string are the same value, so Won can look the
    /// event up by this name under the first scene level.
    /// </summary>
    const string WinName = "win_interactive";
    /// <summary>
    /// Set inside Play's boot callback before wire runs, so a wire lambda can already attach steps
    /// that target it, as the Sequence test does.
    /// </summary>
    GameObject _win;

    /// <summary>
    /// Boots into rm_office built as a location whose LocationController lists the win action (an inactive
    /// OnEnableEvent with a SAVEACTION step) in _areaEvents and the interactive in _areaInteractives; wire builds the
    /// interactive's parts under it. The interactive lies in the location's canvas (its units are the world's pixels, the
    /// origin at the screen's centre), so its UI pieces take the pointer. Once the location is loaded the interactive is
    /// enabled (unless the game enables it itself), as a zone opening does, and registers as the active interactive.
    /// <paramref name="saved"/> is a state saved earlier under the interactive's name.
    /// </summary>
    T Play<T>(Action<T, Transform> wire, string saved = null, bool enable = true) where T : MonoBehaviour
    {
        // Captured from the boot callback so that the rest of Play and the caller get the
        // component.
        T it = null;
        Boot(scene =>
        {
            var location = Scenes.Add<LocationController>("Location");
            // Kept inactive so that the win counts only once the puzzle switches it on.
            _win = Scenes.Obj(WinName, null, false);
            _win.AddComponent<OnEnableEvent>().ActionSteps = Steps(new ActionStep { Steptype = STEPTYPE.SAVEACTION, String1 = WinName });
            var none = new List<GameObject>();
            // The location's other lists share one empty list, which leaves the interactive and
            // the win event as its only content.
            foreach (var list in new[] { "_areaMmgs", "_areaMhos", "_locationCollectibles" }) Scenes.Set(location, list, none);
            Scenes.Set(location, "_areaEvents", new List<GameObject> { _win });
            // The object is named after the type, and that name is the key the state is saved and
            // read under (see the seed below and State).
            var go = new GameObject(typeof(T).Name, typeof(RectTransform));
            // Deactivated before AddComponent, so T's OnEnable does not run until the wiring and
            // any saved state are in place.
            go.SetActive(false);
            // Passing false keeps the local layout, so the anchoredPosition values given by the
            // builders act as canvas pixels in the parent.
            go.transform.SetParent(UiCanvas(null), false);
            Scenes.Set(location, "_areaInteractives", new List<GameObject> { go });
            it = go.AddComponent<T>();
            // Only InteractiveManager types get the win action injected; other types must reach
            // _win through their own steps.
            if (it is InteractiveManager) Scenes.Set(it, "_winAction", _win);
            wire(it, go.transform);
            // Seeded before the first enable so the interactive can restore it as it starts; the
            // Butterflies and Breacking tests rely on this.
            if (saved != null) SaverAdapter.SetString(go.name, saved);
        });
        NoErrors();
        // With enable set to false, the still-inactive interactive is returned for callers that
        // let the game switch it on.
        if (!enable) return it;
        it.gameObject.SetActive(true);
        Frames();
        // Registration as the active interactive is asserted only for InteractiveManager types.
        if (it is InteractiveManager) Assert.Same(it, PlayerInfo.Instance.ActiveInteractive);
        return it;
    }

    /// <summary>Runs frames until the win action's event is done; no errors; the state saved under the object's name.</summary>
    JObject Won(Component it, bool hasState = true)
    {
        // Waits on the win object's own event, then cross-checks the record keyed by the first
        // level and WinName, so a win saved under another level would fail the next assert.
        Until(() => PlayerInfo.Instance.IsEventDone(_win), "the win event");
        Assert.True(PlayerInfo.Instance.IsEventDone(BootScene.FirstSceneStandartLevel, WinName));
        NoErrors();
        // Families that save nothing pass hasState false, because State would otherwise parse a
        // string that was never saved.
        return hasState ? State(it) : null;
    }

    /// <summary>
    /// Reads the state under the object's name, which Play set to the interactive's type name.
    /// </summary>
    static JObject State(Component it) => JObject.Parse(SaverAdapter.GetString(it.name));

    /// <summary>
    /// Returns a mutable list, so a test can add steps after building it, as the Sequence test does
    /// for its last number.
    /// </summary>
    static List<ActionStep> Steps(params ActionStep[] steps) => steps.ToList();

    /// <summary>A UNITYEVENT step calling a.</summary>
    static ActionStep Ev(Action a)
    {
        var e = new UnityEvent();
        // The lambda runs the captured action each time the event is invoked, so counters such as
        // wrong++ count every wrong click.
        e.AddListener(() => a());
        return new ActionStep { Steptype = STEPTYPE.UNITYEVENT, Event = e };
    }

    /// <summary>A UI object with an Image (100 x 100) at (x, y) in its parent, carrying T.</summary>
    static T Ui<T>(string name, Transform parent, float x = 0, float y = 0) where T : Component
    {
        var go = Scenes.Obj(name, parent);
        // The Image is what gives the object a raycast target for pointer clicks in the canvas.
        go.AddComponent<Image>();
        ((RectTransform)go.transform).anchoredPosition = new Vector2(x, y);
        // Reuses T when it is already present (for example T = Image, which was just added) rather
        // than adding a second one.
        var c = go.GetComponent<T>();
        return c ? c : go.AddComponent<T>();
    }

    /// <summary>A UI object with an Image and a Button whose click calls onClick (as the scene wires it), at (x, y) in its parent.</summary>
    static GameObject Btn(string name, Transform parent, Action onClick, float x = 0, float y = 0)
    {
        var go = Ui<Button>(name, parent, x, y).gameObject;
        // The handler runs at click time, so it can refer to objects that are filled in after this
        // call, such as tiles[k] in OrderTiles.
        go.GetComponent<Button>().onClick.AddListener(() => onClick());
        return go;
    }

    /// <summary>A PointerEnterHandler on go with a focus child (an inactive Image), as the scene's prefabs carry.</summary>
    static PointerEnterHandler Focus(GameObject go)
    {
        var peh = go.AddComponent<PointerEnterHandler>();
        // Given an empty particle list so the handler has a list to work with when focus changes.
        Scenes.Set(peh, "_focusParticles", new List<ParticleSystem>());
        peh.FocusObject = Ui<Image>("focus", go.transform).gameObject;
        peh.FocusObject.SetActive(false);
        return peh;
    }

    /// <summary>T on a new object under parent at the world point (x, y).</summary>
    static T At<T>(string name, Transform parent, float x, float y = 0) where T : Component
    {
        var c = Scenes.Add<T>(name, parent);
        // Sets a world position, unlike Ui's anchoredPosition, so x and y are in world units.
        c.transform.position = new Vector3(x, y);
        return c;
    }

    /// <summary>A square 2D collider (a sprite's area) on c's object.</summary>
    static BoxCollider2D Box(Component c, float size = 100, bool trigger = false)
    {
        // Reuses a collider that is already on the object, so a repeated call only resizes it.
        var box = c.GetComponent<BoxCollider2D>();
        if (!box) box = c.gameObject.AddComponent<BoxCollider2D>();
        (box.size, box.isTrigger) = (new Vector2(size, size), trigger);
        return box;
    }

    /// <summary>Inactive OnEnableEvents with no steps, one per area, run as an area is hit.</summary>
    static OnEnableEvent[] AreaEvents(Transform t, int n) => Enumerable.Range(0, n).Select(i =>
    {
        // Each event object is created inactive under t and named by its index; switching one on
        // runs its empty step list.
        var e = Scenes.Add<OnEnableEvent>("areaEvent" + i, t, false);
        e.ActionSteps = Steps();
        return e;
    }).ToArray();

    /// <summary>Tiles of an _order swapper (object i at the slot _order lists it in, slots 150 apart in a row), each a Button calling click, with children.</summary>
    static GameObject[] OrderTiles(Component swapper, Transform t, int[] order, int children, Action<GameObject> click)
    {
        var tiles = new GameObject[order.Length];
        for (int i = 0; i < order.Length; i++)
        {
            // Copies i so each button reads its own tile; tiles[k] is read when the click happens,
            // after the whole array has been filled.
            int k = i;
            tiles[i] = Btn("tile" + i, t, () => click(tiles[k]));
            // Object i sits at the slot where order lists it. For order {1,0,2}: tile0 goes to
            // slot 1 (x 0), tile1 to slot 0 (x -150), tile2 to slot 2 (x 150).
            tiles[i].transform.position = new Vector3(SlotX(Array.IndexOf(order, i), order.Length), 0);
            // Only the first child starts active; the Basic swapper test checks that the second
            // child turns on when its tile is selected.
            for (int c = 0; c < children; c++) Ui<Image>("child" + c, tiles[i].transform).gameObject.SetActive(c == 0);
        }
        // The swapper's _activeObjects is the tile list in object order, and _order holds the
        // starting slots.
        Scenes.Set(swapper, "_activeObjects", tiles.ToList());
        Scenes.Set(swapper, "_order", order.ToList());
        return tiles;
    }

    /// <summary>
    /// Centres count slots 150 apart around x 0. With 3 slots, slots 0, 1 and 2 are at -150, 0 and
    /// 150; with 4 slots they run from -225 to 225.
    /// </summary>
    static float SlotX(int slot, int count) => 150 * slot - 75 * (count - 1);

    /// <summary>Clicks a, then b, and waits for the swap (which locks input) to end.</summary>
    static void Swap(GameObject a, GameObject b)
    {
        Click(a);
        Click(b);
        // Waiting for the unlock keeps the next Swap's clicks from landing while input is still
        // locked.
        Unlocked();
    }

    [Fact]
    public void Dummy_wins_when_enabled()
    {
        // The dummy has no parts, so the wire does nothing and enabling it alone must reach the
        // win.
        var it = Play<InteractiveDummy>((_, _) => { });
        // Passes false because the dummy saves no state to parse.
        Won(it, false);
    }

    [Fact]
    public void Butterflies_clicked_in_order_win_after_a_wrong_click_and_a_restored_state()
    {
        var objs = new GameObject[3];
        int wrong = 0;
        // Seeded with NextObjectIndexToClick set to 1, so b0 counts as already clicked and b1 is
        // expected next.
        var it = Play<InteractiveButterflies>((b, t) =>
        {
            // Three buttons at x -150, 0 and 150, each passing its own object to OnObjectClick.
            for (int i = 0; i < 3; i++) { int k = i; objs[i] = Btn("b" + i, t, () => b.OnObjectClick(objs[k]), 150 * i - 150); }
            Scenes.Set(b, "_objectsToClick", objs.Select(o => new ObjectToClick { GameObject = o, OnCorrectOrderClickSteps = Steps() }).ToArray());
            Scenes.Set(b, "_wrongClickSteps", Steps(Ev(() => wrong++)));
        }, "{\"NextObjectIndexToClick\":1}");
        // After the restore, the already-clicked first butterfly no longer takes the pointer.
        Assert.False(objs[0].GetComponent<Image>().raycastTarget);
        // Clicking b2 before b1 is out of order, so the wrong steps run once and the saved index
        // stays at 1.
        Click(objs[2]);
        Frames(2);
        Assert.Equal(1, wrong);
        Assert.Equal(1, (int)State(it)["NextObjectIndexToClick"]);
        // b1 then b2 finish the order, which leaves the saved index at 3, one past the last
        // object.
        Click(objs[1]); Frames(2); Click(objs[2]);
        Assert.Equal(3, (int)Won(it)["NextObjectIndexToClick"]);
    }

    [Fact]
    public void Phone_keys_tapped_in_order_win_and_a_key_out_of_order_resets()
    {
        var keys = new InteractivePhoneClickObj[3];
        int wrong = 0;
        // The win sequence is key2 then key0; key1 is among all the keys but is never part of the
        // win.
        var it = Play<InteractivePhone>((p, t) =>
        {
            for (int i = 0; i < 3; i++)
            {
                int k = i;
                keys[i] = Btn("key" + i, t, () => p.OnObjectClick(keys[k]), 150 * i - 150).AddComponent<InteractivePhoneClickObj>();
                foreach (var f in new[] { "_onClickSteps", "_resetSteps" }) Scenes.Set(keys[i], f, Steps());
                Scenes.Set(keys[i], "_onWrongOrderClickSteps", Steps(Ev(() => wrong++)));
            }
            Scenes.Set(p, "_allObjectsToClick", keys);
            // The order in this array is the order the keys must be tapped.
            Scenes.Set(p, "_winObjectsToClick", new[] { keys[2], keys[0] });
        });
        // The second tap on key2 is out of order because key0 was expected, so the wrong steps run
        // once and the saved index returns to 0.
        Click(keys[2]); Frames(2); Click(keys[2]); Frames(2);
        Assert.Equal(1, wrong);
        Assert.Equal(0, (int)State(it)["NextObjectIndexToClick"]);
        // A fresh key2, key0 run wins, and the saved index ends at 2, the length of the win list.
        Click(keys[2]); Frames(2); Click(keys[0]);
        Assert.Equal(2, (int)Won(it)["NextObjectIndexToClick"]);
        // After the win, a key outside the win list no longer takes the pointer.
        Assert.False(keys[1].GetComponent<Image>().raycastTarget);
    }

    [Fact]
    public void Sequence_clicked_in_order_runs_the_last_number_steps_that_put_the_win_action_on()
    {
        var numbers = new GameObject[3];
        int wrong = 0;
        var it = Play<InteractiveSequence>((q, t) =>
        {
            for (int i = 0; i < 3; i++)
            {
                int k = i;
                numbers[i] = Btn("number" + i, t, () => q.ClickNumber(numbers[k]), 150 * i - 150);
                numbers[i].AddComponent<ActionList>().ActionSteps = Steps();
            }
            // Only the last number carries the step that puts the win action on, so the win
            // depends on that number's ActionList running.
            numbers[2].GetComponent<ActionList>().ActionSteps.Add(new ActionStep { Steptype = STEPTYPE.PUTONLOCATION, Obj = _win });
            Scenes.Set(q, "_objectsToClick", numbers.ToList());
            Scenes.Set(q, "_wrongClickSteps", Steps(Ev(() => wrong++)));
        });
        Click(numbers[0]);
        // A correct click hides the clicked number.
        Assert.False(numbers[0].activeSelf);
        // Skipping number1 is wrong, so the wrong steps run and the hidden number0 is shown again,
        // which restarts the order.
        Click(numbers[2]);
        Assert.Equal(1, wrong);
        Assert.True(numbers[0].activeSelf);
        // The full run 0, 1, 2 after the restart reaches number2's PUTONLOCATION step.
        foreach (var n in numbers) Click(n);
        Won(it, false);
    }

    [Fact]
    public void Check_pulse_points_clicked_in_order_win_and_a_wrong_one_restarts()
    {
        var points = new ActionList[2];
        int wrong = 0;
        var it = Play<InteractiveCheckPulse>((c, t) =>
        {
            var cursor = Scenes.Add<InteractiveCursorController>("cursor", t);
            Scenes.Set(cursor, "_cursoreOrder", new List<Sprite>());
            var image = Ui<Image>("image", cursor.transform);
            image.raycastTarget = false; // the cursor follows the pointer and takes no clicks
            Scenes.Set(cursor, "_image", image);
            for (int i = 0; i < 2; i++)
            {
                int k = i;
                // The points sit at x -100 and 100; the click order lists point0 first and then
                // point1.
                points[i] = Btn("point" + i, t, () => c.ClickNumber(points[k]), 200 * i - 100).AddComponent<ActionList>();
                points[i].ActionSteps = Steps();
            }
            // With _resetOnWrongClick set, a wrong click runs the empty reset steps as well as the
            // wrong steps and restarts the order.
            foreach (var (n, v) in new (string, object)[] { ("_cursor", cursor), ("_clickOrder", points.ToList()), ("_wrongClickSteps", Steps(Ev(() => wrong++))),
                ("_resetClickSteps", Steps()), ("_resetOnWrongClick", true) }) Scenes.Set(c, n, v);
        });
        Frames(4);
        // Moves the pointer over the puzzle so the puzzle's own cursor replaces the system one.
        Hover(points[1].transform.position); // over the puzzle: its cursor replaces the system one
        Assert.False(Cursor.visible);
        // Clicking point1 first is out of order, so it is counted once as wrong.
        Click(points[1]);
        Assert.Equal(1, wrong);
        Click(points[0]);
        // The correct first point hides once it is clicked.
        Assert.False(points[0].gameObject.activeSelf);
        Click(points[1]);
        Won(it, false);
        // Once the puzzle is won, the system cursor is shown again.
        Assert.True(Cursor.visible);
    }

    [Fact]
    public void Clicks_in_order_win_and_a_click_out_of_order_resets()
    {
        var h = new PointerEventsHandler[2];
        int wrong = 0;
        var it = Play<InteractiveClicks>((c, t) =>
        {
            // The clues are PointerEventsHandler objects at x -100 and 100; they are clicked
            // through the handler rather than through a Button.
            for (int i = 0; i < 2; i++) h[i] = Ui<PointerEventsHandler>("clue" + i, t, 200 * i - 100);
            Scenes.Set(c, "_objectsToClick", h.Select(x => new InteractiveClicks.TrueClickObject { Handler = x, StepsOnRightClick = Steps() }).ToArray());
            // With in-order clicks and resets on, clicking clue0 twice is out of order and puts
            // CurrentId back to 0.
            Scenes.Set(c, "_isClicksInOrder", true);
            Scenes.Set(c, "_isResettable", true);
            Scenes.Set(c, "_stepsOnWrongClick", Steps(Ev(() => wrong++)));
        });
        Click(h[0]); Frames(2);
        Click(h[0]); Frames(2);
        Assert.Equal(1, wrong);
        Assert.Equal(0, (int)State(it)["CurrentId"]);
        Click(h[0]); Frames(2); Click(h[1]);
        // IsClicked holds one flag per true object, and both are set once the puzzle is won.
        Assert.Equal(new[] { true, true }, Won(it)["IsClicked"].ToObject<bool[]>());
    }

    [Fact]
    public void Clicks_on_a_fake_object_without_wrong_steps_leave_the_puzzle_playable_to_the_win()
    {
        var h = new PointerEventsHandler[2];
        PointerEventsHandler fake = null;
        var it = Play<InteractiveClicks>((c, t) =>
        {
            for (int i = 0; i < 2; i++) h[i] = Ui<PointerEventsHandler>("clue" + i, t, 200 * i - 100);
            // The fake sits above the clues at y 200, so a click on it cannot land on a clue.
            fake = Ui<PointerEventsHandler>("fake", t, 0, 200);
            Scenes.Set(c, "_objectsToClick", h.Select(x => new InteractiveClicks.TrueClickObject { Handler = x, StepsOnRightClick = Steps() }).ToArray());
            // No _stepsOnWrongClick is set, so the fake click must be handled with no wrong steps
            // configured.
            Scenes.Set(c, "_fakeObjects", new[] { new InteractiveClicks.ClickObject { Handler = fake } });
        });
        Click(fake); Frames(2);
        Click(h[0]); Frames(2); Click(h[1]);
        Assert.Equal(new[] { true, true }, Won(it)["IsClicked"].ToObject<bool[]>());
    }

    [Fact]
    public void Gaze_turns_win_when_the_looked_at_object_is_clicked_and_a_wrong_one_turns_red()
    {
        var objs = new InteractiveGazeClickObject[4];
        var it = Play<InteractiveGaze>((g, t) =>
        {
            for (int i = 0; i < 4; i++)
            {
                // Created inactive; the gaze shows the current turn's objects itself, as the first
                // assert checks.
                objs[i] = Scenes.Add<InteractiveGazeClickObject>("look" + i, t, false);
                ((RectTransform)objs[i].transform).anchoredPosition = new Vector2(200 * i - 300, 0);
                Scenes.Set(objs[i], "_canvasGroup", objs[i].gameObject.AddComponent<CanvasGroup>());
                Scenes.Set(objs[i], "_actionList", objs[i].gameObject.AddComponent<ActionList>());
                objs[i].GetComponent<ActionList>().ActionSteps = Steps();
                // The normal and wrong colour images are children named n and w, which are looked
                // up by name later.
                Scenes.Set(objs[i], "_variant", new InteractiveGazeClickObjectVariant { NormalColor = Ui<Image>("n", objs[i].transform), WrongColor = Ui<Image>("w", objs[i].transform) });
            }
            // There are two turns: objects 0 and 1 with object 0 correct, then objects 2 and 3
            // with object 3 correct.
            Scenes.Set(g, "_turns", new List<InteractiveGazeTurn> {
                new InteractiveGazeTurn { ClickObjects = objs.Take(2).ToList(), CorrectObject = objs[0] },
                new InteractiveGazeTurn { ClickObjects = objs.Skip(2).ToList(), CorrectObject = objs[3] } });
            Scenes.Set(g, "_wrongClickSteps", Steps());
        });
        Assert.True(objs[0].gameObject.activeSelf && !objs[2].gameObject.activeSelf);
        Click(objs[1]);
        // A wrong pick hides its normal image without advancing the turn.
        Assert.False(objs[1].transform.Find("n").gameObject.activeSelf);
        Assert.Equal(0, (int)State(it)["CurrentTurn"]);
        // The 40 frames cover the change to the second turn, which hides the first turn's objects
        // and shows the next pair.
        Click(objs[0]); Frames(40);
        Assert.True(objs[2].gameObject.activeSelf && !objs[0].gameObject.activeSelf);
        Click(objs[3]);
        // CurrentTurn ends at 2, the number of turns, after the last correct pick.
        Assert.Equal(2, (int)Won(it)["CurrentTurn"]);
    }

    [Fact]
    public void Code_wheels_turned_to_the_code_win()
    {
        var wheels = new Transform[2];
        var it = Play<InteractiveCode>((c, t) =>
        {
            for (int i = 0; i < 2; i++)
            {
                wheels[i] = Ui<PointerEventsHandler>("wheel" + i, t, 200 * i - 100).transform;
                // Each wheel has three symbol children, one for each position.
                for (int j = 0; j < 3; j++) Scenes.Obj("symbol" + j, wheels[i]);
            }
            Scenes.Set(c, "_objectsToClick", wheels);
            // The targets are position 1 for wheel0 and position 2 for wheel1, and both wheels
            // start at 0.
            Scenes.Set(c, "_rightOrder", new[] { 1, 2 });
            Scenes.Set(c, "_defaultOrder", new[] { 0, 0 });
        });
        // One click turns wheel0 from 0 to 1 and two clicks turn wheel1 from 0 to 2; the 30 frames
        // after each click let the turn finish.
        foreach (var w in new[] { 0, 1, 1 }) { Click(wheels[w]); Frames(30); }
        // Only the symbol for the wheel's current position stays active.
        Assert.True(wheels[1].GetChild(2).gameObject.activeSelf && !wheels[1].GetChild(0).gameObject.activeSelf);
        Assert.Equal(new[] { 1, 2 }, Won(it)["Positions"].ToObject<int[]>());
    }

    [Fact]
    public void Code_lock_dials_turned_to_their_values_win()
    {
        var zones = new GameObject[2];
        var it = Play<InteractiveCodeLock>((c, t) =>
        {
            // Each dial is a click zone with three state images, and dial i wins at value i + 1.
            Scenes.Set(c, "_buttonsOfLock", Enumerable.Range(0, 2).Select(i => new InteractiveCodeLock.ButtonOfLock { ClickZone = zones[i] = Ui<Image>("dial" + i, t, 200 * i - 100).gameObject,
                StatesGameObject = Enumerable.Range(0, 3).Select(j => Ui<Image>("state" + j, zones[i].transform).gameObject).ToArray(), WinValue = i + 1 }).ToList());
        });
        // A state image that is not current starts fully transparent.
        Assert.Equal(0f, zones[1].transform.GetChild(1).GetComponent<Image>().color.a);
        // The clicks move dial0 to value 1 and dial1 to value 2, matching each dial's WinValue.
        foreach (var z in new[] { 0, 1, 1 }) { Click(zones[z]); Frames(20); }
        Assert.Equal(1f, zones[1].transform.GetChild(2).GetComponent<Image>().color.a);
        Won(it, false);
    }

    [Fact]
    public void Correct_code_tiles_turned_to_their_angles_win_and_a_correct_tile_is_locked()
    {
        var tiles = new Button[2];
        var it = Play<InteractiveCorrectCode>((c, t) =>
        {
            Scenes.Set(c, "_clickObjects", Enumerable.Range(0, 2).Select(i =>
            {
                tiles[i] = Ui<Button>("tile" + i, t, 200 * i - 100);
                tiles[i].image = tiles[i].GetComponent<Image>();
                var o = new InteractiveCorrectCode.ClickObject();
                Scenes.Set(o, "_clickObject", tiles[i]);
                // Tile i must reach 90 * (i + 1) degrees, which gives 90 and 180.
                return Scenes.Set(o, "_correctAngle", 90 * (i + 1));
            }).ToArray());
            Scenes.Set(c, "_rotationSteps", Steps());
            Scenes.Set(c, "_rotationAngle", 90);
            // A tile that reaches its correct angle is locked against further turns.
            Scenes.Set(c, "_isCorrectAngleBlocked", true);
        });
        // tile0's second click comes after it has reached 90, so the lock keeps it at 90; tile1
        // turns to 90 and then to 180.
        foreach (var i in new[] { 0, 0, 1, 1 }) { Click(tiles[i]); Frames(30); }
        Assert.Equal(90, Mathf.RoundToInt(tiles[0].transform.eulerAngles.z));
        Assert.Equal(new[] { 90, 180 }, Won(it)["CurrentAngles"].ToObject<int[]>());
    }

    [Fact]
    public void Breacking_elements_turned_right_from_the_first_lock_in_a_run_and_win()
    {
        var elements = new ElementController[2];
        Transform stick = null;
        var it = Play<InteractiveBreacking>((b, t) => stick = BreackingParts(b, t, elements));
        // Two clicks bring element1 to 180; element0 is not yet right, so the stick stays at 0 and
        // element1 still takes clicks.
        foreach (var e in new[] { 1, 1 }) { Click(elements[e]); Frames(40); }
        Assert.True(elements[1].IsInRightPosition && elements[1].GetComponent<Image>().raycastTarget);
        Assert.Equal(0, Mathf.RoundToInt(stick.localEulerAngles.z));
        // One click brings element0 to 90, so both elements are right in a run, the stick reaches
        // 60 and element1 stops taking the pointer.
        Click(elements[0]);
        Assert.Equal(new[] { 90, 180 }, Won(it)["ElementStates"].ToObject<int[]>());
        Assert.Equal(60, Mathf.RoundToInt(stick.localEulerAngles.z));
        Assert.False(elements[1].GetComponent<Image>().raycastTarget);
    }

    [Fact]
    public void Breacking_left_with_every_element_right_before_the_stick_turned_wins_on_reopening()
    {
        var elements = new ElementController[2];
        Transform stick = null;
        // Seeded with both elements already right but the stick at index 1, so enabling alone
        // carries the stick to index 2 (60 degrees) and wins.
        var it = Play<InteractiveBreacking>((b, t) => stick = BreackingParts(b, t, elements), "{\"ElementStates\":[90,180],\"CurrentStickIndex\":1}");
        Assert.Equal(2, (int)Won(it)["CurrentStickIndex"]);
        Assert.Equal(60, Mathf.RoundToInt(stick.localEulerAngles.z));
    }

    /// <summary>Two elements turning by 90, right at 90 and 180, and a stick turning 0, 30, 60; returns the stick.</summary>
    static Transform BreackingParts(InteractiveBreacking b, Transform t, ElementController[] elements)
    {
        for (int i = 0; i < 2; i++)
        {
            elements[i] = Ui<ElementController>("element" + i, t, 200 * i - 100);
            // Each element has a root child, turns by 90 per click and is right at 90 * (i + 1),
            // which gives 90 and 180.
            foreach (var (n, v) in new (string, object)[] { ("_root", Scenes.Obj("root", elements[i].transform).transform), ("_rotateStep", 90), ("_rightAngle", 90 * (i + 1)) })
                Scenes.Set(elements[i], n, v);
        }
        Scenes.Set(b, "_elements", elements.ToList());
        // These are the stick angles by index; index 2 (60 degrees) is the last one.
        Scenes.Set(b, "_stickAngles", new List<float> { 0, 30, 60 });
        var stick = Scenes.Obj("stick", t).transform;
        Scenes.Set(b, "_stickRoot", stick);
        return stick;
    }

    [Fact]
    public void Swapper_pairs_swapped_into_place_win()
    {
        var tiles = new InteractiveSwapperObject[3];
        var it = Play<InteractiveSwapper>((s, t) =>
        {
            for (int i = 0; i < 3; i++)
            {
                tiles[i] = Ui<InteractiveSwapperObject>("tile" + i, t, 150 * i - 150);
                Focus(tiles[i].gameObject);
            }
            // Public fields are set directly: the win order is tiles 0, 1, 2 and the starting
            // order is 1, 2, 0.
            s._winOrder = tiles;
            s._defaultOrder = new[] { tiles[1], tiles[2], tiles[0] };
        });
        // The starting order puts tile0 in the third slot, at x 150.
        Assert.Equal(150, tiles[0].transform.localPosition.x, 3);
        // Two clicks on the same tile select it and then drop it, so ObjectsState (each tile's
        // slot) still reads the starting [2, 0, 1].
        Click(tiles[0]); Click(tiles[0]); Frames(40);
        Assert.Equal(new[] { 2, 0, 1 }, State(it)["ObjectsState"].ToObject<int[]>());
        // Swapping 0 with 1 gives slots [0, 2, 1], and then swapping 1 with 2 gives [0, 1, 2], the
        // win order.
        foreach (var (a, b) in new[] { (0, 1), (1, 2) }) { Click(tiles[a]); Click(tiles[b]); Frames(40); }
        // tile1 now sits in the middle slot, at x 0.
        Assert.Equal(0, tiles[1].transform.localPosition.x, 3);
        Assert.Equal(new[] { 0, 1, 2 }, Won(it)["ObjectsState"].ToObject<int[]>());
    }

    [Fact]
    public void Swap_items_swapped_into_their_positions_win()
    {
        var items = new InteractiveSwapItem[2];
        var it = Play<InteractiveSwap>((w, t) =>
        {
            for (int i = 0; i < 2; i++)
            {
                int k = i;
                items[i] = Btn("item" + i, t, () => w.OnClickObject(items[k]), 200 * i - 100).AddComponent<InteractiveSwapItem>();
                items[i].gameObject.AddComponent<CanvasGroup>();
                // item0 belongs at position 1 and item1 at position 0, and each starts at its own
                // index, so one swap solves the puzzle.
                Scenes.Set(items[i], "_rightPosition", 1 - i);
                items[i].CurrentPosition = i;
            }
            Scenes.Set(w, "_activeObjects", items.ToList());
        });
        // Clicking the same item twice swaps nothing, so the win object stays off.
        Click(items[0]); Click(items[0]); Frames(10);
        Assert.False(_win.activeSelf);
        Click(items[0]); Click(items[1]); Frames(30);
        // item0 has moved to item1's former world x, which is 100.
        Assert.Equal(100f, items[0].transform.position.x);
        Won(it, false);
    }

    [Fact]
    public void Basic_swapper_tiles_swapped_into_order_win()
    {
        GameObject[] tiles = null;
        // With order {1,0,2}, tile0 starts at slot 1, tile1 at slot 0 and tile2 already in place,
        // so one swap solves it.
        var it = Play<InteractiveBasicSwapper>((b, t) => tiles = OrderTiles(b, t, new[] { 1, 0, 2 }, 2, b.OnClickObject));
        Click(tiles[0]);
        // Selecting a tile shows its second child.
        Assert.True(tiles[0].transform.GetChild(1).gameObject.activeSelf);
        Click(tiles[1]);
        Unlocked();
        // After the swap, tile0 sits at slot 0, at x -150.
        Assert.Equal(SlotX(0, 3), tiles[0].transform.position.x);
        Won(it, false);
    }

    [Fact]
    public void Basic_swapper_with_wrong_steps_runs_them_on_a_swap_that_places_nothing_and_wins_in_order()
    {
        GameObject[] tiles = null;
        int wrong = 0;
        var it = Play<InteractiveBasicSwapperWithWrongSteps>((b, t) =>
        {
            // With order {1,0,3,2}, the tiles start at slots 1, 0, 3 and 2, so each tile is one
            // swap away from its own index.
            tiles = OrderTiles(b, t, new[] { 1, 0, 3, 2 }, 2, b.OnClickObject);
            Scenes.Set(b, "_wrongOrderSteps", Steps(Ev(() => wrong++)));
        });
        // Swapping tile0 (slot 1) with tile2 (slot 3) puts tile0 at 3 and tile2 at 1, so neither
        // is placed and the wrong steps run once.
        Swap(tiles[0], tiles[2]);
        Assert.Equal(1, wrong);
        // Each of these swaps places at least one tile (tile0, then tile1, then tiles 2 and 3), so
        // the wrong count stays at 1.
        foreach (var (a, b) in new[] { (1, 0), (2, 1), (3, 2) }) Swap(tiles[a], tiles[b]);
        Assert.Equal(1, wrong);
        Won(it, false);
    }

    [Fact]
    public void Creatures_swapped_into_order_show_their_correct_pictures_and_win()
    {
        GameObject[] tiles = null;
        // The two textures are told apart only by object identity.
        Texture2D right = new Texture2D(1, 1) { name = "right" }, wrongTexture = new Texture2D(1, 1) { name = "wrong" };
        var it = Play<InteractiveCreatures>((c, t) =>
        {
            // Each tile has three children, and order {1,0} means one swap solves the puzzle.
            tiles = OrderTiles(c, t, new[] { 1, 0 }, 3, c.OnClickObject);
            Scenes.Set(c, "_correctSprite", new List<Texture2D> { right, right });
            Scenes.Set(c, "_incorrectSprite", new List<Texture2D> { wrongTexture, wrongTexture });
        });
        Swap(tiles[0], tiles[1]);
        // After the swap, tile0's second child shows a sprite built from the right texture.
        Assert.Same(right, tiles[0].transform.GetChild(1).GetComponent<Image>().sprite.texture);
        Won(it, false);
    }

    [Fact]
    public void Basic_swapper_through_alpha_positions_swapped_win()
    {
        var buttons = new Button[2];
        InteractiveBasicSwapperThroughAlpha.Item[] items = null;
        var it = Play<InteractiveBasicSwapperThroughAlpha>((a, t) =>
        {
            var positions = Enumerable.Range(0, 2).Select(i =>
            {
                var p = new InteractiveBasicSwapperThroughAlpha.PositionButton();
                Scenes.Set(p, "_button", buttons[i] = Ui<Button>("position" + i, t, 200 * i - 100));
                // Each position button has a correct-lights CanvasGroup as its child.
                return Scenes.Set(p, "_correctLights", Scenes.Add<CanvasGroup>("correct", buttons[i].transform));
            }).ToArray();
            // Item i has one CanvasGroup per state, and the group for its current state is the
            // visible one.
            items = Enumerable.Range(0, 2).Select(i => Scenes.Set(new InteractiveBasicSwapperThroughAlpha.Item(), "_visibleByState",
                new[] { Scenes.Add<CanvasGroup>("item" + i + "at0", t), Scenes.Add<CanvasGroup>("item" + i + "at1", t) })).ToArray();
            // At the start item0 is at state 1 and item1 at state 0; the win needs states 0 and 1.
            foreach (var (n, v) in new (string, object)[] { ("_items", items), ("_positionButtons", positions), ("_defaultState", new[] { 1, 0 }), ("_winState", new[] { 0, 1 }) })
                Scenes.Set(a, n, v);
        });
        // item0 starts visible through its state-1 group.
        Assert.Equal(1f, items[0].VisibleByState[1].alpha);
        // Clicking position1 and then position0 swaps the items between the two positions.
        Click(buttons[1]); Click(buttons[0]);
        Assert.Equal(new[] { 0, 1 }, Won(it)["StatePositions"].ToObject<int[]>());
        // After the win, item0 is visible through its state-0 group.
        Assert.Equal(1f, items[0].VisibleByState[0].alpha);
    }

    [Fact]
    public void Connector_pairs_linked_win_and_a_wrong_partner_only_moves_the_selection()
    {
        var pairs = new Pair[2];
        var it = Play<InteractiveConnector>((c, t) =>
        {
            // A local function so each sign's click passes its own Image; img is declared first so
            // the lambda captures the variable assigned on the next line.
            Image Sign(string name, float x, float y)
            {
                Image img = null;
                img = Btn(name, t, () => c.OnSignClick(img), x, y).GetComponent<Image>();
                Focus(img.gameObject);
                return img;
            }
            // Each pair's line runs between its two signs, one row per pair.
            for (int i = 0; i < 2; i++)
            {
                // The a signs are on the left at x -300 and the b signs on the right at 300; pair
                // 0 is on row y 100 and pair 1 on row y -100, with a 400-wide line between each
                // pair.
                pairs[i] = new Pair { Part_1 = Sign("a" + i, -300, 100 - 200 * i), Part_2 = Sign("b" + i, 300, 100 - 200 * i), Line = Ui<Image>("line" + i, t, 0, 100 - 200 * i) };
                pairs[i].Line.rectTransform.sizeDelta = new Vector2(400, 10);
            }
            Scenes.Set(c, "_pairs", pairs);
            Scenes.Set(c, "_intersectionDot", Scenes.Add<CanvasGroup>("dot", t));
            // Both pairs must be linked for the win.
            Scenes.Set(c, "_winPairsIndexes", new[] { 0, 1 });
        });
        // a0 followed by b1 is a wrong partner, so nothing links and PairsState stays [0, 0].
        Click(pairs[0].Part_1); Click(pairs[1].Part_2); Frames(40);
        Assert.Equal(new[] { 0, 0 }, State(it)["PairsState"].ToObject<int[]>());
        // With b1 now selected, clicking a1 completes pair 1.
        Click(pairs[1].Part_1); Frames(40);
        // b0 followed by a0 links pair 0 starting from its right side.
        Click(pairs[0].Part_2); Click(pairs[0].Part_1); Frames(40);
        // A linked pair's line is fully filled.
        Assert.Equal(1f, pairs[0].Line.fillAmount);
        Assert.Equal(new[] { 1, 1 }, Won(it)["PairsState"].ToObject<int[]>());
    }
}
