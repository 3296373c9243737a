/*
 * Plays the loose mini-games end to end, one xUnit fact each. Every test builds its game's object
 * tree inside the builder lambda passed to PlayMg and keeps the pieces it will press in captured
 * locals. It then drives the pointer with Click, Drag, PickDrop or Down, Hover and Up, waits with
 * Frames, Wait and Until, and ends with AssertWon and NoErrors. The captured locals stay null
 * until PlayMg has run the builder, so every step after PlayMg relies on that order. Body gives
 * pieces a square 2D box, DragFrom walks a pressed pointer between two points, and Match3Move
 * reads a match-3 board to choose a swap. Dodging stones and light power each have a shared setup
 * method that two tests play.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MG.Base;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Mini-games of the loose Mg*/Mmg* files, each played to its win in its own scene; Memories spiral .. Terrible toys hearts in MgLooseTests.MemoriesSpiralToTerribleToys.cs.</summary>
public partial class MgLooseTests : MgTest
{
    // ---- shared builders ----
    /// <summary>Presses the pointer at world point from, moves it to world point to in five steps (a frame each) and releases it there.</summary>
    static void DragFrom(Vector3 from, Vector3 to)
    {
        // The pointer is placed on from before the press flag is set, so the press begins at from
        // and not wherever the pointer last was.
        Hover(from);
        StandIn.Engine.PointerPressed = true;
        // One frame passes with the button down and the pointer still at from, before any
        // movement.
        Frames();
        // step / 5f runs 0.2, 0.4, 0.6, 0.8, 1.0, so the start point is not hovered twice and the
        // last hover is exactly on to; from (0, 0) to (100, 0) hovers at x 20, 40, 60, 80 and 100.
        for (int step = 1; step <= 5; step++)
        {
            Hover(Vector3.Lerp(from, to, step / 5f));
        }
        // The release happens at to, the last hovered point.
        Up();
    }

    // ---- Accident picture ----
    [Fact]
    public void AccidentPicture_questions_answered_then_piece_dragged_into_its_slot()
    {
        const string name = "mg_accidentpicture";
        // truths and piece are filled in by the builder lambda and read only by the steps after
        // PlayMg.
        Button[] truths = null;
        AccidentPicturePiece piece = null;
        PlayMg(name, _ =>
        {
            var mg = BuildMg<MgStagedManager>(name);
            var first = Stage<AccidentPictureFirstStage>(mg, "First");
            // The skeleton is added first so that GetComponent finds it when _setSkeletonAnimation
            // is wired further down.
            first.gameObject.AddComponent<Spine.Unity.SkeletonAnimation>();
            // Two questions on a UI canvas under the first stage; each one is hidden at first and
            // gets a single True button.
            var questions = Many<AccidentPictureQuestion>(UiCanvas(first.transform), "Question", 2);
            truths = questions.Select(q =>
            {
                q.gameObject.SetActive(false);
                var b = Btn(q, "True");
                // The only answer of each question is marked as the truth, and its button is the
                // one returned into truths for the test to press.
                With(Piece<AccidentPictureAnswer>(q, "True"), ("setPictureQuestionManager", first), ("_setButton", b), ("_isTruth", true));
                return b;
            }).ToArray();
            With(first, ("_questions", questions.ToList()), ("_fillImage", Piece<Image>(first, "Fill")), ("_setSkeletonAnimation", first.GetComponent<Spine.Unity.SkeletonAnimation>()));
            var second = Stage<AccidentPictureSecondStage>(mg, "Second");
            // The second stage starts hidden; the test waits for its piece to become active in the
            // hierarchy.
            second.gameObject.SetActive(false);
            // The piece starts at the origin, 300 from the slot, in a box 100 square.
            piece = Body<AccidentPicturePiece>(second, "Piece", Vector3.zero, size: 100);
            var slot = Piece<Transform>(second, "Slot");
            slot.position = new Vector3(300, 0);
            // A drop at (300, 0) lands on the slot itself, 0 away, well inside the 50 given as
            // _distanceToSlot.
            With(piece, ("_setStage", second), ("_setSlot", slot), ("_initialPoint", Piece<Transform>(second, "Start")), ("_distanceToSlot", 50f), ("_minOpenPosition", 10f));
            With(second, ("_setPieces", new List<AccidentPicturePiece> { piece }));
        });
        // Each answer is followed by five frames before the next one is pressed.
        foreach (var t in truths) { Click(t); Frames(5); }
        Until(() => piece.gameObject.activeInHierarchy, "the second stage");
        Unlocked();
        // The slot's world point is turned into a screen point, because Drag is given the piece
        // and a screen position.
        Drag(piece, ScreenPoint(new Vector3(300, 0)));
        AssertWon(name);
        NoErrors();
    }

    /// <summary>An object under parent at world position pos with a 2D box collider (size pixels square; a trigger with a kinematic body if moving).</summary>
    static C Body<C>(Component parent, string name, Vector3 pos, bool moving = false, float size = 1) where C : Component
    {
        // The BoxCollider2D type is passed here and fetched with GetComponent just below, so the
        // piece has to carry one.
        var c = Piece<C>(parent, name, typeof(BoxCollider2D));
        c.transform.position = pos;
        // With the default size of 1 the box is one unit square; pieces that are clicked or
        // dropped on are given 60 to 150.
        c.GetComponent<BoxCollider2D>().size = new Vector2(size, size);
        // A moving piece gets a trigger box and a kinematic Rigidbody2D: Unity reports 2D trigger
        // contacts only when one of the colliders has a Rigidbody2D, and a kinematic body moves
        // with its transform, not under gravity or collisions.
        if (moving)
        {
            c.GetComponent<BoxCollider2D>().isTrigger = true;
            c.gameObject.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
        }
        return c;
    }

    // ---- Dodging stones ----
    /// <summary>Builds and starts the dodging-stones game (the start tap given); returns its shoot button and root.</summary>
    (Button shoot, Transform root) PlayDodgingStones(string name)
    {
        // Both locals are set by the builder and returned after the start tap has been given.
        Button shoot = null;
        Transform root = null;
        PlayMg(name, _ =>
        {
            var mg = BuildMg<MgDodgingStonesManager>(name);
            root = mg.transform;
            var spawner = Piece<StoneSpawner>(mg, "Spawner");
            var aimManager = Piece<AimManager>(mg, "AimManager");
            // The aim is a moving body at the origin, halfway between the two targets at x −5 and
            // 5.
            var aim = Body<AimController>(mg, "Aim", Vector3.zero, true);
            // The shoot button sits 200 below the centre of the UI canvas, away from the origin
            // that is tapped to start.
            shoot = At(Btn(UiCanvas(mg.transform), "Shoot"), 0, -200);
            With(aim, ("_setStoneSpawner", spawner), ("_aimRenderer", aim.gameObject.AddComponent<SpriteRenderer>()), ("_shootButton", shoot));
            var p1 = Piece<Transform>(mg, "P1"); p1.position = new Vector3(-5, 0);
            var p2 = Piece<Transform>(mg, "P2"); p2.position = new Vector3(5, 0);
            With(aimManager, ("_p1", p1), ("_p2", p2), ("_aimTransform", aim.transform), ("_aimController", aim),
                ("_leftTarger", Body<AimTarget>(mg, "Left", p1.position).gameObject), ("_rightTarger", Body<AimTarget>(mg, "Right", p2.position).gameObject));
            // The stone template is kept under its own Prefabs object beside the game rather than
            // among the live pieces.
            var stone = Piece<StoneMovement>(Scenes.Obj("Prefabs", mg.transform, false).transform, "Stone");
            With(spawner, ("_stoneMovement", stone), ("_spawnPoint", Piece<Transform>(mg, "Spawn")), ("_floorPoint", Piece<Transform>(mg, "Floor")),
                ("_stonePoint", Piece<Transform>(mg, "StonePoint")), ("_leftDodgePoint", p1), ("_rightDodgePoint", p2),
                ("_damageImage", Piece<Image>(mg, "Damage")), ("_aimManager", aimManager), ("_mgDodgingStonesManager", mg));
            // The manager is wired last, after the aim, the spawner and the aim manager it refers
            // to have been built.
            With(mg, ("_fillScale", Piece<Image>(mg, "Fill")), ("_dodgeAim", aim.gameObject), ("_aimManager", aimManager), ("_stoneSpawner", spawner), ("_shootButton", shoot));
        });
        // The start tap is held back until the interface queue is empty.
        Until(() => InterfaceController.Instance.GetQueueSize() == 0, "the start caption");
        ClickAt(Vector3.zero);   // the tap that starts the stones
        return (shoot, root);
    }

    [Fact]
    public void DodgingStones_four_stones_shot_while_the_aim_is_on_a_target()
    {
        const string name = "mg_dodgingstones";
        var (shoot, _) = PlayDodgingStones(name);
        // Each wait of 1.6 comes before its shot, so the four shots are spread over at least 4 ×
        // 1.6 = 6.4 of waiting.
        for (int i = 0; i < 4; i++) { Wait(1.6f); Click(shoot); }
        AssertWon(name);
        NoErrors();
    }

    [Fact]
    public void DodgingStones_shot_right_after_a_hit_dodges_nothing()
    {
        var (shoot, root) = PlayDodgingStones("mg_dodgingstones");
        // The test counts the Spawner's children as the stones in flight: 1 while a stone falls, 0
        // once it has hit.
        var stones = root.Find("Spawner");
        for (int i = 0; i < 2; i++)   // the first hit moves the aim over; the second leaves it on its target
        {
            Until(() => stones.childCount == 1, "a stone");
            Until(() => stones.childCount == 0, "its hit");
        }
        Click(shoot);   // within the next stone's spawn delay
        // 1.1 of waiting passes between the shot and reading the fill.
        Wait(1.1f);
        // Fill is the Image named Fill directly under the game root; an amount still at 0 shows
        // that the shot counted for nothing.
        Assert.Equal(0f, root.Find("Fill").GetComponent<Image>().fillAmount);
        NoErrors();
    }

    // ---- Escape trap (knots) ----
    [Fact]
    public void EscapeTrap_knot_moved_knot_permuted_three_knots_unwound()
    {
        const string name = "mg_escapetrap";
        KnotElement element = null;
        KnotPermutation permuted = null;
        KnotMovement[] unwound = null;
        PlayMg(name, _ =>
        {
            var mg = BuildMg<MgEscapeTrapManager>(name);
            // The local Stage gives every escape-trap stage the same three settings, an empty
            // mgInfo, the manager and an empty sprite list, and returns the stage typed as T.
            T Stage<T>(string n) where T : EscapeTrapStage => With(Piece<T>(mg, n), ("mgInfo", ""), ("_escapeTrapManager", mg), ("stageChangeSprites", new List<SpriteRenderer>()));
            var order = Stage<KnotOrderStage>("Order");
            var a = Body<EscapeDropPoint>(order, "PointA", Vector3.zero, size: 80);
            // Point A holds the knot at the start, so it is marked busy; point B at (300, 0) is
            // free and is the knot's correct point.
            a.IsBusy = true;
            var b = Body<EscapeDropPoint>(order, "PointB", new Vector3(300, 0), size: 80);
            // The knot is a moving body on point A with the same 80 square box.
            element = Body<KnotElement>(order, "Knot", Vector3.zero, true, 80);
            element.gameObject.AddComponent<SpriteRenderer>().sortingOrder = 1;   // drawn over the points
            With(element, ("_intialDropPoint", a), ("_setDropPoint", a), ("_correctDropPoint", b), ("_knotOrderStage", order), ("_selectionRing", Scenes.Obj("Ring", element.transform)));
            With(order, ("_knotBackground", Scenes.Obj("Background", order.transform)), ("_knotElements", new List<KnotElement> { element }),
                ("_dropPoints", new List<EscapeDropPoint> { a, b }), ("_setLines", new List<LineRenderer>()));

            var perm = Stage<KnotPermutationStage>("Permutation");
            // Two paths, the second one at (300, 0); each lists only the other as reachable, so
            // the knot on the first path has exactly one move.
            var paths = Many<PossibleKnotPaths>(perm, "Path", 2);
            paths[1].transform.position = new Vector3(300, 0);
            paths[0].PossiblePaths = new List<PossibleKnotPaths> { paths[1] };
            paths[1].PossiblePaths = new List<PossibleKnotPaths> { paths[0] };
            // The knot starts on path 0 with path 1 already selected, the path the single click
            // below sends it to.
            permuted = With(Body<KnotPermutation>(perm, "Knot", Vector3.zero, size: 80), ("_initialPath", paths[0]), ("_currentPathPoint", paths[0]), ("_selectedPath", paths[1]),
                ("permutationStage", perm), ("_highlight", Scenes.Obj("Highlight", perm.transform)));
            With(perm, ("_stageKnots", new List<KnotPermutation> { permuted }), ("_stageSprites", new List<SpriteRenderer>()), ("_stagePaths", paths.ToList()));

            var unwind = Stage<UnwindStage>("Unwind");
            // Rows i = 0, 1, 2 sit at y = 200i − 200, that is −200, 0 and 200.
            unwound = Enumerable.Range(0, 3).Select(i =>
            {
                // a row per knot: its path 600 x 100 from x = -150, the knot at its left, the last segment 300 to the right
                var path = Body<MotionPath>(unwind, "Path" + i, new Vector3(150, 200 * i - 200));
                path.GetComponent<BoxCollider2D>().size = new Vector2(600, 100);
                var segment = Body<PathSegment>(unwind, "Segment" + i, new Vector3(300, 200 * i - 200), size: 60);
                With(segment, ("_segmentSprite", segment.gameObject.AddComponent<SpriteRenderer>()), ("lastPath", true));
                var knot = Body<KnotMovement>(unwind, "Knot" + i, new Vector3(0, 200 * i - 200), size: 60);
                // The inner collider is a separate moving body at the knot's centre, tied back to
                // its knot through _knotMovement.
                var inner = Body<KnotInternalCollider>(knot, "Inner", knot.transform.position, true, 60);
                With(inner, ("_knotMovement", knot));
                var sprite = knot.gameObject.AddComponent<SpriteRenderer>();
                sprite.sortingOrder = 1;   // drawn over its path
                // The knot and its inner part each also get a CircleCollider2D beside the box Body
                // gave them, and substageIndex i ties each knot to its row.
                return With(knot, ("_currentRenderer", sprite), ("_selectionRing", Scenes.Obj("Ring", knot.transform)),
                    ("_knotCollider", knot.gameObject.AddComponent<CircleCollider2D>()), ("_knotInternalCollider", inner.gameObject.AddComponent<CircleCollider2D>()),
                    ("_setMotionPath", path), ("_setSegments", new List<PathSegment> { segment }), ("_unwindStage", unwind), ("substageIndex", i));
            }).ToArray();
            With(unwind, ("_passedKnots", unwound.ToList()));
            // The stages run in list order, knot order, permutation, then unwind, with 0.5 as the
            // wait between them.
            With(mg, ("_mgStages", new List<EscapeTrapStage> { order, perm, unwind }), ("stageChangeWaitTime", 0.5f));
        });
        PickDrop(element, new Vector3(300, 0));   // pick the knot up, carry it to the free point, click to drop it
        // The permutation knot becoming active marks the change of stage.
        Until(() => permuted.gameObject.activeInHierarchy, "the permutation stage");
        Unlocked();
        Click(permuted);          // the knot moves to its free neighbour, its target
        Until(() => unwound[0].gameObject.activeInHierarchy, "the unwind stage");
        Unlocked();
        // Each knot is pressed, carried 300 to the right onto its row's segment and released; knot
        // 0 goes from (0, −200) to (300, −200).
        foreach (var knot in unwound)
        {
            Down(knot);
            Hover(knot.transform.position + new Vector3(300, 0), 90);
            Up();
        }
        AssertWon(name);
        NoErrors();
    }

    [Fact]
    public void EscapeTrap_knot_put_back_on_its_start_is_restored_when_the_game_is_reopened()
    {
        const string name = "mg_escapetrap";
        KnotElement knot = null;
        PlayMg(name, _ =>
        {
            var mg = BuildMg<MgEscapeTrapManager>(name);
            var order = With(Piece<KnotOrderStage>(mg, "Order"), ("mgInfo", ""), ("_escapeTrapManager", mg), ("stageChangeSprites", new List<SpriteRenderer>()));
            var start = Body<EscapeDropPoint>(order, "Start", Vector3.zero, size: 80);   // not one of the stage's drop points
            // It is marked busy because the knot starts on it.
            start.IsBusy = true;
            knot = Body<KnotElement>(order, "Knot", Vector3.zero, true, 80);
            knot.gameObject.AddComponent<SpriteRenderer>().sortingOrder = 1;
            // Start is the knot's first, current and correct point at once, so putting the knot
            // back leaves it in its right place.
            With(knot, ("_intialDropPoint", start), ("_setDropPoint", start), ("_correctDropPoint", start), ("_knotOrderStage", order), ("_selectionRing", Scenes.Obj("Ring", knot.transform)));
            var lines = Many<LineRenderer>(order, "Line", 2);   // crossing at their middles: the order is not right yet
            // For i = 0 the line runs from (−300, 100) to (300, −100) and for i = 1 from (−300,
            // −100) to (300, 100); both pass through (0, 0).
            for (int i = 0; i < 2; i++) lines[i].SetPositions(new[] { new Vector3(-300, 100 - 200 * i), new Vector3(300, -100 + 200 * i) });
            With(order, ("_knotBackground", Scenes.Obj("Background", order.transform)), ("_knotElements", new List<KnotElement> { knot }),
                ("_dropPoints", new List<EscapeDropPoint> { Body<EscapeDropPoint>(order, "Point", new Vector3(300, 0), size: 80) }), ("_setLines", lines.ToList()));
            With(mg, ("_mgStages", new List<EscapeTrapStage> { order }));
        });
        PickDrop(knot, Vector3.zero);   // picked up and put back where it was
        // The test leaves the scene only after −1 appears in the game's saved string.
        Until(() => SaverAdapter.GetString(name).Contains("-1"), "the knot's place saved");
        // The round trip through BootScene.FirstSceneStandartLevel makes the game scene load again
        // before the knot is checked.
        GoTo(BootScene.FirstSceneStandartLevel);
        GoTo(name);
        Frames(5);
        // The knot is expected back at the origin, where its start point is.
        Assert.Equal(Vector3.zero, knot.transform.position);
        NoErrors();
    }

    // ---- New escape trap (points) ----
    [Fact]
    public void NewEscapeTrap_route_through_every_point_after_reaching_the_end_too_early()
    {
        const string name = "mg_newescapetrap";
        EscapeTrapNewPoint[] points = null;
        PlayMg(name, _ =>
        {
            var stage = Stage<NewEscapeTrapStage>(BuildMg<MgStagedManager>(name));
            // Three points; the loop sets them out at x −200, 0 and 200 with 80 square boxes.
            points = Many<EscapeTrapNewPoint>(stage, "Point", 3);
            var cursor = Piece<EscapeTrapNewCursor>(stage, "Cursor");
            // The cursor starts on point 0, the only point that is set at the start.
            With(cursor, ("_initialPoint", points[0]), ("_setPoint", points[0]));
            for (int i = 0; i < 3; i++)
            {
                points[i].gameObject.AddComponent<BoxCollider2D>().size = new Vector2(80, 80);
                points[i].transform.position = new Vector3(200 * i - 200, 0);
                // Point i connects to every later point, 0 to 1 and 2, 1 to 2, 2 to none; only
                // point 2 is the last, and only point 0 starts set with its icon shown.
                With(points[i], ("_isSet", i == 0), ("_isLast", i == 2), ("_setIcon", Scenes.Obj("Icon", points[i].transform, i == 0)), ("_setStage", stage),
                    ("_setCursor", cursor), ("_setConnections", points.Skip(i + 1).ToList()));
            }
            With(stage, ("_setPoints", points.ToList()), ("_setCursor", cursor));
        });
        Click(points[2]);   // the end reached with a point left: the route starts over
        Wait(1.5f);
        // After the start-over, point 2 is no longer set.
        Assert.False(points[2].IsSet);
        // The literal is lastPosition\":0 with a backslashed quote, so it matches the field inside
        // JSON that is stored as a string within the saved text, with 0 as its value.
        Assert.Contains("lastPosition\\\":0", SaverAdapter.GetString(name));
        // The full route follows, 0 to 1 to 2, with 0.6 between the two clicks.
        Click(points[1]);
        Wait(0.6f);
        Click(points[2]);
        AssertWon(name);
        NoErrors();
    }

    // ---- Rock-down fight ----
    [Fact]
    public void Fight_indicator_kept_centred_then_target_hit_as_it_crosses()
    {
        const string name = "mg_rockdownfight";
        FirstStageFightController first = null;
        Button left = null, right = null, hit = null;
        Transform indicator = null, target = null;
        PlayMg(name, _ =>
        {
            var mg = BuildMg<MgStagedManager>(name);
            // The Fighters object is made with a SkeletonAnimation component, which _setAnimation
            // is then given.
            var animation = Piece<FightSkeletalAnimation>(mg, "Fighters", typeof(Spine.Unity.SkeletonAnimation));
            With(animation, ("_setAnimation", animation.GetComponent<Spine.Unity.SkeletonAnimation>()), ("_staticName", "idle"));
            first = Stage<FirstStageFightController>(mg, "First");
            var background = Piece<SpriteRenderer>(first, "Background");
            // 1586 − 2 × 110 = 1366 is the view width this layout assumes.
            background.size = new Vector2(1586, 768);   // 110 wider than the view on each side
            indicator = Piece<Transform>(first, "Indicator");
            var buttons = UiCanvas(first.transform);
            left = At(Btn(buttons, "Left"), -200, -200);
            right = At(Btn(buttons, "Right"), 200, -200);
            With(first, ("_background", background), ("_indicatorHolder", indicator), ("_animation", animation), ("_moveLeft", left), ("_moveRight", right),
                ("_timeFill", Piece<Image>(first, "Time")), ("_hitPoints", new[] { 0.5f }), ("_playerHitSounds", new List<AudioClip> { null }));
            var second = Stage<SecondStageFightController>(mg, "Second");
            // The second stage starts hidden until the first is done.
            second.gameObject.SetActive(false);
            var field = UiCanvas(second.transform);
            // The target starts at (300, 300) on the UI canvas, 300 off centre on each axis.
            var point = At(Piece<Image>(field, "Target"), 300, 300);
            target = point.transform;
            hit = At(Btn(field, "ClickArea"), 0, -100);
            With(second, ("_targetPoint", point), ("_clickArea", hit), ("_animation", animation), ("_playerHitSounds", new List<AudioClip> { null }));
        });
        // stage 1: push the drifting indicator back toward the centre whenever it strays
        for (int i = 0; i < 200 && first.gameObject.activeSelf; i++)
        {
            // Outside ±60 of the centre the button on the far side is pressed, so x = 80 presses
            // left and x = −80 presses right, while inside that band nothing is pressed; the loop
            // runs at most 200 passes of 20 frames and stops once the first stage turns inactive.
            if (Mathf.Abs(indicator.position.x) > 60) Click(indicator.position.x > 0 ? left : right);
            Frames(20);
        }
        Until(() => hit.gameObject.activeInHierarchy, "the second stage");
        Click(hit);         // the target is still far from the centre: a miss
        Frames(2);
        // ?? "" turns a missing stage state into an empty string, so the check passes rather than
        // failing on null when nothing has been stored.
        Assert.DoesNotContain("\"HitCount\":1", SavedState(name).GetSerializedStageState(1) ?? "");
        for (int i = 0; i < 3; i++)
        {
            // Each of the three hits waits until the target is within 80 of the centre on y; y =
            // 50 passes and y = 120 does not.
            Until(() => Mathf.Abs(target.position.y) < 80, "the target at the centre");
            Click(hit);
            // 40 frames follow each click before the wait for the next pass.
            Frames(40);
        }
        AssertWon(name);
        NoErrors();
    }

    // ---- Acquaintance interrogation ----
    [Fact]
    public void Interrogation_every_suspect_questioned_with_truthful_answers()
    {
        const string name = "mg_acquaintanceinterrogation";
        Button[] suspects = null;
        Button[][] answers = null;
        PlayMg(name, _ =>
        {
            var mg = BuildMg<MGAcquaintanceInterrogationManager>(name);
            var ui = UiCanvas(mg.transform);
            var answer = Piece<AnswerManager>(mg, "Answer");
            With(answer, ("_answerGroup", Piece<CanvasGroup>(answer, "Group")), ("_answerText", Piece<TMPro.TextMeshProUGUI>(answer, "Text")));
            // Four suspects, each with its own hidden dialogue made of three hidden windows.
            var infos = Many<SuspectInfo>(ui, "Suspect", 4);
            answers = new Button[4][];
            suspects = infos.Select((info, n) =>
            {
                var dialogue = Piece<SuspectDialogueManager>(ui, "Dialogue" + n);
                dialogue.gameObject.SetActive(false);
                var windows = Many<SuspectDialogue>(dialogue, "Window", 3);
                answers[n] = windows.Select((w, k) =>
                {
                    w.gameObject.SetActive(false);
                    var b = At(Btn(w, "Truth"), 0, -120 * k);   // the answers in a column below the suspects
                    // Each window holds one line marked truthful, and its button is the one
                    // collected into answers[n][k].
                    With(w, ("_dialogueLines", new List<SuspectDialogueLines> { With(b.gameObject.AddComponent<SuspectDialogueLines>(), ("_isTruth", true), ("_dialogueButton", b), ("_answerManager", answer)) }));
                    return b;
                }).ToArray();
                // _suspectNumber n ties dialogue n to suspect n.
                With(dialogue, ("_suspectNumber", n), ("_suspectDialogues", windows.ToList()), ("_dialogueFrame", Scenes.Obj("Frame", mg.transform, false)), ("_interrogationManager", mg));
                // The suspect buttons sit in a row at y 200, at x = 200n − 300: −300, −100, 100
                // and 300.
                var button = At(Btn(info, "Button"), 200 * n - 300, 200);
                With(info, ("_suspectButton", button), ("_dialogueManager", dialogue), ("_suspectFillBar", Piece<Image>(info, "Bar")));
                return button;
            }).ToArray();
            With(mg, ("_suspectInfos", infos.ToList()));
        });
        for (int n = 0; n < 4; n++)
        {
            Click(suspects[n]);
            Frames(2);
            // The answers are pressed in window order, two frames apart.
            foreach (var a in answers[n]) { Click(a); Frames(2); }
            // 2.1 of waiting follows a suspect's last answer before the next suspect is opened.
            Wait(2.1f);
        }
        AssertWon(name);
        NoErrors();
    }

    // ---- Antidote preparation (potions, then the hexagon links) ----
    [Fact]
    public void Potions_actions_in_order_after_an_out_of_order_one_then_hexagon_link_refused_on_a_full_cell_and_linked()
    {
        const string name = "mg_antidotepreparation";
        ClickZone[] actions = null;
        HexagonElementController[] cells = null;
        PlayMg(name, _ =>
        {
            var mg = BuildMg<MgPotions>(name);
            // The potion stage is made with an Animator and starts hidden.
            var stage = Piece<MgAntidotepreparationPotionStage>(mg, "Potion", typeof(Animator));
            stage.gameObject.SetActive(false);
            // Two click zones at (−200, 220) and (200, 220), each 120 square.
            actions = Enumerable.Range(0, 2).Select(i => Body<ClickZone>(stage, "Action" + i, new Vector3(400 * i - 200, 220), size: 120)).ToArray();
            // Each action is given an empty step list rather than none.
            foreach (var a in actions) a.ActionSteps = new List<ActionStep>();
            // _rightOrder is the zones in index order, 0 then 1, and _resetOnWrongAction is on,
            // which the first click below tests.
            With(stage, ("_winEvent", Scenes.Obj("StageWin", stage.transform, false)), ("_rightOrder", actions.Cast<ActionList>().ToList()),
                ("_eventsAfterShouldCheck", new List<ActionList>()), ("_loseSteps", new List<ActionStep>()), ("_resetOnWrongAction", true));
            // the hexagon stage: a column of four cells 100 apart; a cell links to the cell two rows away
            var hexagons = Piece<MgAntidotepreparationHexagonStage>(mg, "Hexagons");
            hexagons.gameObject.SetActive(false);
            // Done makes a hidden object whose OnEnableEvent has an empty step list; it serves as
            // the win object of the stage and of the linked map.
            GameObject Done(string n) { var e = Scenes.Obj(n, hexagons.transform, false); e.AddComponent<OnEnableEvent>().ActionSteps = new List<ActionStep>(); return e; }
            cells = Enumerable.Range(0, 4).Select(row =>
            {
                // The rows sit at y = 150 − 100 × row: 150, 50, −50 and −150.
                var c = Body<HexagonElementController>(hexagons, "Cell" + row, new Vector3(0, 150 - 100 * row), true, 80);
                c.gameObject.AddComponent<DropZoneBase>();
                // Every cell has six sides, each with its own sprite and light.
                var sides = Enumerable.Range(0, 6).Select(k =>
                {
                    var side = Piece<HexagonConnectController>(c, "Side" + k);
                    return With(side, ("_sprite", Piece<SpriteRenderer>(side, "Sprite")), ("_light", Piece<SpriteRenderer>(side, "Light")));
                }).ToList();
                return With(c, ("_connectionControllers", sides), ("_sprite", c.gameObject.AddComponent<SpriteRenderer>()), ("_light", Piece<SpriteRenderer>(c, "Light")));
            }).ToArray();
            // Each cell becomes its own one-cell row of the map, four rows deep.
            var map = cells.Select(c => { var row = new Utilities.ListWrapper<HexagonElementController>(); row.Add(c); return row; }).ToList();
            // StageMap 1, 0, 0, 1 puts the links on cells 0 and 3, and WinPosition 1, 0, 1, 0
            // wants them on cells 0 and 2; the two relations mirror each other, an offset of 2
            // with indexes 3 and 0, and −2 with 0 and 3.
            With(hexagons, ("_mgName", name + "_hexagons"), ("_winEvent", Done("HexagonsWin")), ("_rightOrder", new List<ActionList>()), ("_map", map),
                ("_stages", new List<HexagonStageData> { new HexagonStageData { StageMap = new List<int> { 1, 0, 0, 1 }, WinPosition = new List<int> { 1, 0, 1, 0 }, WinEvent = Done("LinkedWin") } }),
                ("_relations", new List<MG.MgHexagons.ConnectionsRelation> { new() { IsEven = true, Connection = new[] { 2, 0 }, Index = 3, Revers = 0 },
                    new() { IsEven = true, Connection = new[] { -2, 0 }, Index = 0, Revers = 3 } }));
            // The stages are played in list order, the potions and then the hexagons.
            With(mg, ("_stages", new List<MgStage> { stage, hexagons }));
        });
        Click(actions[1]);    // the second action first: the stage resets
        Frames(3);
        // After the reset, the saved events read false, false.
        Assert.Contains("\"Events\":[false,false]", SaverAdapter.GetString(name));
        Unlocked();
        // Then the right order: action 0, three frames, action 1.
        Click(actions[0]);
        Frames(3);
        Click(actions[1]);
        Until(() => cells[3].gameObject.activeInHierarchy, "the hexagon stage");
        Unlocked();
        PickDrop(cells[3], cells[0].transform.position);   // lifted over the first cell, which holds a link: refused, both keep theirs
        Frames(2);
        // The connections still read 1, 0, 0, 1 cell by cell, as StageMap set them.
        Assert.Equal(new[] { 1, 0, 0, 1 }, cells.Select(c => c.Connections));
        PickDrop(cells[3], cells[2].transform.position);   // the lone cell's link moves next to the first cell's
        AssertWon(name);
        NoErrors();
    }

    // ---- Club secrets wires ----
    [Fact]
    public void ClubSecrets_two_points_pressed_swap_the_wires_into_place()
    {
        const string name = "mg_clubsecrets";
        ClubDropPoint[] points = null;
        ClubWirePiece[] pieces = null;
        PlayMg(name, _ =>
        {
            var mg = BuildMg<MgClubSecretsManager>(name);
            // Two drop points at x −150 and 150, each 150 square.
            points = Enumerable.Range(0, 2).Select(i => Body<ClubDropPoint>(mg, "Point" + i, new Vector3(300 * i - 150, 0), size: 150)).ToArray();
            pieces = Many<ClubWirePiece>(mg, "Wire", 2);
            for (int i = 0; i < 2; i++)
            {
                // pieces[1 − i] goes on point i, so each point starts with the other's wire: piece
                // 1 on point 0 and piece 0 on point 1.
                pieces[1 - i].transform.position = points[i].transform.position;
                // Piece 0 expects piece 1 on its right and piece 1 expects piece 0 on its left;
                // the other side of each is null.
                With(pieces[i], ("_correctToTheLeft", i == 1 ? pieces[0] : null), ("_correctToTheRight", i == 0 ? pieces[1] : null),
                    ("_leftSparkEffect", Scenes.Obj("Left", pieces[i].transform, false)), ("_rightSparkEffect", Scenes.Obj("Right", pieces[i].transform, false)));
                // Point i's correct piece is piece i, while both its set piece and its initial
                // piece are the other one.
                With(points[i], ("_mgClubSecrets", mg), ("_correctClubWirePiece", pieces[i]), ("_setClubWirePiece", pieces[1 - i]), ("_initialClubPiece", pieces[1 - i]));
            }
            With(mg, ("_clubWirePoints", points.ToList()), ("_clubWirePieces", pieces.ToList()));
        });
        // 20 frames separate the two presses, and 1 of waiting follows before the check.
        Click(points[0]);
        Frames(20);
        Click(points[1]);
        Wait(1);
        // Once swapped, piece 0 lies left of piece 1, its correct right neighbour, and its Right
        // effect is expected to be active.
        Assert.True(pieces[0].transform.Find("Right").gameObject.activeSelf, "the joint sparks");
        AssertWon(name);
        NoErrors();
    }

    // ---- Clues research ----
    [Fact]
    public void Cluesresearch_trash_gathered_on_one_point_then_trace_revealed()
    {
        const string name = "mg_cluesresearch";
        PointInMg middle = null;
        TraceInMg trace = null;
        PlayMg(name, _ =>
        {
            var mg = BuildMg<MgCluesresearch>(name);
            var stage = Piece<CluesresearchStage>(mg, "Stage");
            var points = Enumerable.Range(1, 3).Select(col =>
            {
                // The points Point_1_1 to Point_1_3 sit at x 100, 200 and 300 with ids 11, 12 and
                // 13.
                var p = Body<PointInMg>(stage, "Point_1_" + col, new Vector3(col * 100, 0), size: 80);
                return With(p, ("_id", 10 + col), ("_cluesresearchStage", stage), ("_collider", p.GetComponent<BoxCollider2D>()));
            }).ToArray();
            middle = points[1];
            trace = Body<TraceInMg>(stage, "Trace", Vector3.zero, size: 80);
            With(trace, ("_cluesresearchStage", stage), ("_collider", trace.GetComponent<BoxCollider2D>()), ("_addSelected", Scenes.Obj("Found", trace.transform, false)));
            // _defaultTrashPoints 11 and 13 put the two trashes on the end points, so id 12, the
            // middle point, lies between them.
            With(stage, ("_cluesresearch", mg), ("_traces", new[] { trace }), ("_points", points), ("_trashes", new[] { Scenes.Obj("Trash0", stage.transform), Scenes.Obj("Trash1", stage.transform) }),
                ("_defaultTrashPoints", new[] { 11, 13 }));
            With(mg, ("_cluesresearchStages", new List<CluesresearchStage> { stage }));
        });
        Assert.True(middle.GetComponent<Collider2D>().enabled, "the point between the two pieces is clickable");
        // Clicking the middle point is the move under test; 1 of waiting follows before the
        // trace's collider is read.
        Click(middle);
        Wait(1);
        Assert.True(trace.GetComponent<Collider2D>().enabled, "the trace opens once the pieces share a point");
        Unlocked();
        Click(trace);
        AssertWon(name);
        NoErrors();
    }

    // ---- Conversation with Donal ----
    [Fact]
    public void Donal_joy_questions_fill_joy_after_a_grief_question_fails_the_stage()
    {
        const string name = "mg_conversationwithdonal";
        MgConversationWithDonalQuestion[] questions = null;
        PlayMg(name, _ =>
        {
            var stage = Stage<MgConversationWithDonalFirstStage>(BuildMg<MgStagedManager>(name));
            // Meter builds an indicator with the given number of bar sprites and calls Reset only
            // after the bars are in place.
            MgConversationWithDonalIndicator Meter(string n, int bars)
            {
                var m = Piece<MgConversationWithDonalIndicator>(stage, n);
                m.IndicatorBars = Many<SpriteRenderer>(m, "Bar", bars).ToList();
                m.Reset();
                return m;
            }
            var group = Piece<CanvasGroup>(UiCanvas(stage.transform), "Questions");
            // Two questions, each with an Image, under one canvas group.
            questions = Many<MgConversationWithDonalQuestion>(group, "Question", 2, typeof(Image));
            // Question 0, at y 100, is the joy question and question 1, at y −100, the grief one.
            for (int i = 0; i < 2; i++) With(At(questions[i], 0, 100 - 200 * i), ("_isJoy", i == 0), ("_textField", Piece<TMPro.TextMeshProUGUI>(questions[i], "Text")));
            // The grief meter has one bar and the joy meter two.
            With(stage, ("_griefIndicator", Meter("Grief", 1)), ("_joyIndicator", Meter("Joy", 2)), ("_setCanvasGroup", group),
                ("_setQuestions", questions.ToList()), ("_joyQuestions", new List<string> { "joy0", "joy1" }), ("_griefQuestions", new List<string> { "grief0", "grief1" }));
        });
        Click(questions[1]);  // a grief question fills grief: the stage fails and starts over
        Wait(3);
        // After the restart the saved grief selection is empty; the escaped quote matches JSON
        // stored as a string within the saved text.
        Assert.Contains("selectedGriefQuestions\\\":[]", SaverAdapter.GetString(name));
        for (int i = 0; i < 2; i++)
        {
            // The joy question is looked up by IsJoy on each pass, not by its index.
            Click(questions.First(q => q.IsJoy));
            Wait(1.6f);
        }
        AssertWon(name);
        NoErrors();
    }

    // ---- Dark tradition variants ----
    [Fact]
    public void Darktradition_variants_cycled_to_the_right_picture_in_each_scene()
    {
        const string name = "mg_darktradition";
        MgDarktraditionVariantController[] objects = null;
        PlayMg(name, _ =>
        {
            var mg = BuildMg<MgDarktradition>(name);
            var ui = UiCanvas(mg.transform);
            objects = Enumerable.Range(0, 2).Select(n =>
            {
                // Each object sits under its own hidden Scene n on the UI canvas, with an Image
                // and a Button.
                var obj = Piece<MgDarktraditionVariantController>(Scenes.Obj("Scene" + n, ui, false).transform, "Object", typeof(Image), typeof(Button));
                // The button's click goes to the manager's OnVariantClick with this object.
                obj.GetComponent<Button>().onClick.AddListener(() => mg.OnVariantClick(obj));
                // Scene 0's object has two variants with the win at index 1; scene 1's has one
                // variant with the win at index 0.
                return With(obj, ("_sceneID", n), ("_objID", 0), ("_variants", new Sprite[2 - n]), ("_winVariantIndex", 1 - n));
            }).ToArray();
            var next = new UnityEngine.Events.UnityEvent();
            // Winning scene 0 runs this event, which sets the current scene index to 1.
            next.AddListener(() => mg.SetCurrentSceneIndex(1));
            // _winScenesIndexes lists only scene 1.
            With(mg, ("_winScenesIndexes", new List<int> { 1 }), ("_scenes", objects.Select(o => new MgDarktraditionScene { SceneObject = o.transform.parent.gameObject,
                StepsOnSceneWin = new List<ActionStep> { new ActionStep { Steptype = STEPTYPE.UNITYEVENT, Event = next } }, Objects = new[] { o } }).ToList()));
        });
        // Object 0 is clicked twice and object 1 once, with 0.7 of waiting after each click.
        foreach (var obj in new[] { objects[0], objects[0], objects[1] })
        {
            Click(obj);  // the object shows its next picture variant
            Wait(0.7f);
        }
        AssertWon(name);
        NoErrors();
    }

    // ---- Dummy mini-game (a placeholder: enabling it runs its win action, nothing else is recorded) ----
    [Fact]
    public void Dummy_enabled_runs_its_win_action()
    {
        const string name = "mg_dummy";
        PlayMg(name, _ => Scenes.Set(BuildMg<MgDummy>(name).WinAction.GetComponent<OnEnableEvent>(), "_isWaitingForLoad", true));  // it runs as the scene opens
        // The win is read from PlayerInfo as the event win_ plus the game's name.
        Until(() => PlayerInfo.Instance.IsEventDone(name, "win_" + name), "the win of " + name);
        NoErrors();
    }

    // ---- Ghost fight (match-3) ----
    [Fact]
    public void GhostFight_matches_of_the_players_kind_fill_the_attack_bar()
    {
        const string name = "mg_ghostfight";
        Board board = null;
        PlayMg(name, _ =>
        {
            // Seeding Unity's random generator with 7 makes the board's random draws repeat from
            // run to run, so the same moves are found each time.
            UnityEngine.Random.InitState(7);
            var mg = BuildMg<MgGhostFightManager>(name);
            var prefabs = Scenes.Obj("Prefabs", mg.transform, false).transform;
            board = Piece<Board>(mg, "Board");
            board.transform.position = new Vector3(-200, -200);   // six cells of 80 a side: (-200, -200) to (200, 200)
            // Panel makes a panel with a single row for one piece kind; the player panel tracks
            // kind 0 and the enemy panel kind 1.
            GhostFightPanel Panel(string n, int type)
            {
                var panel = Piece<GhostFightPanel>(mg, n);
                var row = Piece<GhostFightRow>(panel, "Row");
                row.Row = Piece<Image>(row, "Fill");
                row.Type = (PieceType)type;
                panel.Rows = new List<GhostFightRow> { row };
                return panel;
            }
            // The tile template has an 80 square box, matching the cell size of 80.
            var tile = Piece<Tile>(prefabs, "Tile", typeof(BoxCollider2D));
            tile.GetComponent<BoxCollider2D>().size = new Vector2(80, 80);
            // Three piece templates, kinds 0, 1 and 2, each with a Burst particle system.
            With(board, ("_cellSize", 80f), ("_tilePrefab", tile), ("_piecePrefabs", Enumerable.Range(0, 3).Select(t =>
                With(Piece<GamePiece>(prefabs, "Piece" + t), ("_setPieceType", (PieceType)t), ("_particles", Piece<ParticleSystem>(prefabs.Find("Piece" + t), "Burst")))).ToArray()));
            With(mg, ("_enemyPanel", Panel("Enemy", 1)), ("_playerPanel", Panel("Player", 0)), ("_match3Board", board),
                ("_playerParticle", Piece<ParticleSystem>(mg, "PlayerVfx")), ("_enemyParticle", Piece<ParticleSystem>(mg, "EnemyVfx")));
        });
        // At most 40 moves; the loop stops early once the win event is recorded.
        for (int move = 0; move < 40 && !PlayerInfo.Instance.IsEventDone(name, "win_" + name); move++)
        {
            var (from, to) = Match3Move(board);
            // The first tile is dragged to the screen point of its neighbour.
            Drag(from, ScreenPoint(to));
            // 3 of waiting passes before Match3Move reads the board again.
            Wait(3);
        }
        AssertWon(name);
        NoErrors();
    }

    /// <summary>A swap of two neighbouring tiles that makes a line of three, one of kind 0 if there is one, as a player would pick.</summary>
    static (Tile, Tile) Match3Move(Board board)
    {
        // The grid is rebuilt from the live pieces on every call, so it shows the board after the
        // last move.
        var pieces = board.GetComponentsInChildren<GamePiece>();
        // The size comes from the highest indexes: pieces up to XIndex 5 give w = 6.
        int w = pieces.Max(p => p.XIndex) + 1, h = pieces.Max(p => p.YIndex) + 1;
        var grid = new int[w, h];
        foreach (var p in pieces) grid[p.XIndex, p.YIndex] = (int)p.SetPieceType;
        // At returns −1 off the board, a value no kind has, so runs stop at the edges.
        int At(int x, int y) => x < 0 || y < 0 || x >= w || y >= h ? -1 : grid[x, y];
        int Line(int x, int y)  // the kind of a line of three through (x, y), or -1
        {
            // The run of t is counted first along x (d = 0), then along y (d = 1), the cell itself
            // plus both directions; kinds 2, 2, 2 in a row give n = 3 and return 2.
            int t = grid[x, y];
            for (int d = 0; d < 2; d++)
            {
                int dx = 1 - d, dy = d, n = 1;
                for (int k = 1; At(x + dx * k, y + dy * k) == t; k++) n++;
                for (int k = 1; At(x - dx * k, y - dy * k) == t; k++) n++;
                // A pair beside the cell on either side also counts, so 0, [0], 0 and [0], 0, 0
                // both reach n = 3.
                if (n >= 3) return t;
            }
            return -1;
        }
        var tiles = board.GetComponentsInChildren<Tile>();
        Tile T(int x, int y) => tiles.First(t => t.XIndex == x && t.YIndex == y);
        (Tile, Tile) best = default;
        // Each cell is tried with its neighbours at x + 1 and at y + 1, which covers every
        // adjacent pair exactly once.
        for (int x = 0; x < w; x++)
            for (int y = 0; y < h; y++)
                foreach (var (x2, y2) in new[] { (x + 1, y), (x, y + 1) })
                {
                    // Pairs that reach off the board are skipped.
                    if (At(x2, y2) < 0) continue;
                    (grid[x, y], grid[x2, y2]) = (grid[x2, y2], grid[x, y]);
                    // The swap is made in the grid only, both cells are checked for a line, and
                    // the grid is swapped back before the next pair is tried.
                    int a = Line(x, y), b = Line(x2, y2);
                    (grid[x, y], grid[x2, y2]) = (grid[x2, y2], grid[x, y]);
                    // A swap that lines up kind 0 is returned at once; a row 0, 0, 1, 0 with x = 2
                    // and 3 swapped becomes 0, 0, 0, 1, and Line(2, y) gives 0.
                    if (a == 0 || b == 0) return (T(x, y), T(x2, y2));
                    // Otherwise the first swap that makes a line of any kind is kept as the
                    // fallback, and later ones do not replace it.
                    if ((a >= 0 || b >= 0) && best.Item1 == null) best = (T(x, y), T(x2, y2));
                }
        // If no swap makes a line, best is still its default, two nulls.
        return best;
    }

    // ---- Light power lines ----
    (MgLightPowerCell[] cells, MgLightPowerLine[] lines) PlayLightPower(string name)
    {
        MgLightPowerCell[] cells = null;
        MgLightPowerLine[] lines = null;
        PlayMg(name, _ =>
        {
            var stage = Stage<MgLightPowerStage>(BuildMg<MgStagedManager>(name));
            // the cells in a triangle over their lines; a line's pivot at its foot, as it is stretched from its first cell to the second
            var group = Piece<CanvasGroup>(UiCanvas(stage.transform), "Group");
            lines = Many<MgLightPowerLine>(group, "Line", 2, typeof(Image));
            foreach (var line in lines) ((RectTransform)line.transform).pivot = new Vector2(0.5f, 0);
            cells = Many<MgLightPowerCell>(group, "Cell", 3, typeof(Image));
            for (int i = 0; i < 3; i++)
            {
                // The cells sit at (−200, 0), (0, 150) and (200, 0), with the middle one raised.
                At(cells[i], 200 * i - 200, i == 1 ? 150 : 0);
                // Mark makes a hidden child of the current cell.
                GameObject Mark(string n) => Scenes.Obj(n, cells[i].transform, false);
                // The middle cell takes two lines and each end cell one.
                With(cells[i], ("_maxLineCount", i == 1 ? 2 : 1), ("_add", Mark("Add")), ("_right", Mark("Right")), ("_overcup", Mark("Over")), ("_dots", new[] { Mark("Dot0"), Mark("Dot1") }));
            }
            // The winning links are 0–1 and 1–2.
            With(stage, ("_cells", cells), ("_lines", lines), ("_winConnections", new[] { new Vector2(0, 1), new Vector2(1, 2) }), ("_winSteps", new List<ActionStep>()),
                ("_canvasGroup", group));
        });
        return (cells, lines);
    }

    [Fact]
    public void LightPower_lines_placed_so_each_cell_has_its_count_after_removing_a_wrong_one()
    {
        const string name = "mg_lightpower";
        var (cells, lines) = PlayLightPower(name);
        Click(cells[0]);
        Click(cells[2]);   // a line the end cells allow but the middle one is left without
        // The first line of the pool is the one shown for that link.
        Assert.True(lines[0].gameObject.activeSelf);
        Click(lines[0]);   // clicking the line removes it
        Assert.False(lines[0].gameObject.activeSelf);
        // The clicks pair up as 0 with 1 and then 1 with 2, so the middle cell ends with two lines
        // and each end cell with one, as _maxLineCount allows.
        foreach (var c in new[] { 0, 1, 1, 2 }) Click(cells[c]);
        AssertWon(name);
        NoErrors();
    }

    [Fact]
    public void LightPower_skipped_while_a_cell_is_selected_wins()
    {
        const string name = "mg_lightpower";
        var (cells, _) = PlayLightPower(name);
        // The wait lasts up to 20000 for SkipHintTimerManager.IsSkipLoaded to report the skip as
        // charged.
        Until(SkipHintTimerManager.IsSkipLoaded, "the skip charge", 20000);
        // A cell is left selected when the skip is pressed.
        Click(cells[2]);
        Click(MgSkip);
        AssertWon(name);
        NoErrors();
    }
}
