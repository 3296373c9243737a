using System;
using System.Collections.Generic;
using System.Linq;
using MG.Base;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>Mini-games of JOBS.md rows 166..194 (the loose Mg*/Mmg* files), each played to its win in its own scene.</summary>
public class MgLooseTests : MgTest
{
    // ---- shared builders ----
    static S With<S>(S c, params (string field, object value)[] fields)
    {
        foreach (var (f, v) in fields) Scenes.Set(c, f, v);
        return c;
    }

    static T[] Many<T>(Component parent, string prefix, int count, params Type[] extra) where T : Component =>
        Enumerable.Range(0, count).Select(i => Piece<T>(parent, prefix + i, extra)).ToArray();

    /// <summary>PlayMg, plus the achievement pop-up slot the boot scene lacks (a quick win shows the one-minute achievement).</summary>
    void Play(string mgName, Action<UnityEngine.SceneManagement.Scene> build)
    {
        PlayMg(mgName, build);
        var achievements = UnityEngine.Object.FindObjectOfType<AchievementsViewController>();
        var slot = Scenes.Add<AchievementsViewSlot>("Slot", achievements.transform);
        foreach (var f in new[] { "_name", "_description" }) Scenes.Set(slot, f, Scenes.Add<TMPro.TextMeshProUGUI>(f, slot.transform));
        Scenes.Set(slot, "_icon", Scenes.Add<Image>("Icon", slot.transform));
        achievements.Slots.Add(slot);
        slot.Init();
    }

    static void Dump() { foreach (var l in StandIn.Engine.Logs) if (l.Type != LogType.Log && l.Type != LogType.Warning) Console.WriteLine("DBG " + l); }

    static void Wait(float seconds) => Frames((int)(seconds * 60) + 2);

    static Button Btn(Component parent, string name, UnityEngine.Events.UnityAction action = null)
    {
        var b = Piece<Button>(parent, name, typeof(Image));
        if (action != null) b.onClick.AddListener(action);
        return b;
    }

    static void PointAt(Vector3 world) => StandIn.Engine.PointerPosition = CameraController.Instance.Camera.WorldToScreenPoint(world);

    /// <summary>Drags target with the pointer to world point to (pointer down, drag there, pointer up).</summary>
    static void DragTo(GameObject target, Vector3 to)
    {
        PointAt(target.transform.position);
        Down(target);
        PointAt(to);
        var data = Pointer(target, StandIn.Engine.PointerPosition);
        ExecuteEvents.Execute(target, data, ExecuteEvents.dragHandler);
        Frames();
        Up(target, StandIn.Engine.PointerPosition);
    }

    /// <summary>Click-pick/drop: a press on target picks it up, the pointer moves to world point to, the next press drops it.</summary>
    static void PickAndDrop(GameObject target, Vector3 to)
    {
        PointAt(target.transform.position);
        Down(target);
        Frames(2);
        PointAt(to);
        Frames(2);
        StandIn.Engine.PointerPressed = true;
        Frames(2);
        StandIn.Engine.PointerPressed = false;
        Frames();
    }

    // ---- row 166: Accident picture ----
    [Fact]
    public void Row166_AccidentPicture_questions_answered_then_piece_dragged_into_its_slot()
    {
        const string name = "mg_accidentpicture";
        Button[] truths = null;
        AccidentPicturePiece piece = null;
        Play(name, _ =>
        {
            var mg = BuildMg<MgStagedManager>(name);
            var first = Stage<AccidentPictureFirstStage>(mg, "First");
            first.gameObject.AddComponent<Spine.Unity.SkeletonAnimation>();
            var questions = Many<AccidentPictureQuestion>(first, "Question", 2);
            truths = questions.Select(q =>
            {
                q.gameObject.SetActive(false);
                var b = Btn(q, "True");
                With(Piece<AccidentPictureAnswer>(q, "True"), ("setPictureQuestionManager", first), ("_setButton", b), ("_isTruth", true));
                return b;
            }).ToArray();
            With(first, ("_questions", questions.ToList()), ("_fillImage", Piece<Image>(first, "Fill")), ("_setSkeletonAnimation", first.GetComponent<Spine.Unity.SkeletonAnimation>()));
            var second = Stage<AccidentPictureSecondStage>(mg, "Second");
            second.gameObject.SetActive(false);
            piece = Piece<AccidentPicturePiece>(second, "Piece");
            var slot = Piece<Transform>(second, "Slot");
            slot.position = new Vector3(3, 0);
            With(piece, ("_setStage", second), ("_setSlot", slot), ("_initialPoint", Piece<Transform>(second, "Start")), ("_distanceToSlot", 0.5f), ("_minOpenPosition", 0.1f));
            With(second, ("_setPieces", new List<AccidentPicturePiece> { piece }));
        });
        foreach (var t in truths) { Click(t); Frames(5); }
        Until(() => piece.gameObject.activeInHierarchy, "the second stage");
        Frames(5);
        DragTo(piece.gameObject, new Vector3(3, 0));
        AssertWon(name);
        NoErrors();
    }

    /// <summary>An object under parent at world position pos with a 2D box collider (a trigger with a kinematic body if moving).</summary>
    static C Body<C>(Component parent, string name, Vector3 pos, bool moving = false) where C : Component
    {
        var c = Piece<C>(parent, name, typeof(BoxCollider2D));
        c.transform.position = pos;
        if (moving)
        {
            c.GetComponent<BoxCollider2D>().isTrigger = true;
            c.gameObject.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
        }
        return c;
    }

    // ---- row 167: Dodging stones ----
    [Fact]
    public void Row167_DodgingStones_four_stones_shot_while_the_aim_is_on_a_target()
    {
        const string name = "mg_dodgingstones";
        Button shoot = null;
        Play(name, _ =>
        {
            var mg = BuildMg<MgDodgingStonesManager>(name);
            var spawner = Piece<StoneSpawner>(mg, "Spawner");
            var aimManager = Piece<AimManager>(mg, "AimManager");
            var aim = Body<AimController>(mg, "Aim", Vector3.zero, true);
            shoot = Btn(mg, "Shoot");
            With(aim, ("_setStoneSpawner", spawner), ("_aimRenderer", aim.gameObject.AddComponent<SpriteRenderer>()), ("_shootButton", shoot));
            var p1 = Piece<Transform>(mg, "P1"); p1.position = new Vector3(-5, 0);
            var p2 = Piece<Transform>(mg, "P2"); p2.position = new Vector3(5, 0);
            With(aimManager, ("_p1", p1), ("_p2", p2), ("_aimTransform", aim.transform), ("_aimController", aim),
                ("_leftTarger", Body<AimTarget>(mg, "Left", p1.position).gameObject), ("_rightTarger", Body<AimTarget>(mg, "Right", p2.position).gameObject));
            var stone = Piece<StoneMovement>(Scenes.Obj("Prefabs", mg.transform, false).transform, "Stone");
            With(spawner, ("_stoneMovement", stone), ("_spawnPoint", Piece<Transform>(mg, "Spawn")), ("_floorPoint", Piece<Transform>(mg, "Floor")),
                ("_stonePoint", Piece<Transform>(mg, "StonePoint")), ("_leftDodgePoint", p1), ("_rightDodgePoint", p2),
                ("_damageImage", Piece<Image>(mg, "Damage")), ("_aimManager", aimManager), ("_mgDodgingStonesManager", mg));
            With(mg, ("_fillScale", Piece<Image>(mg, "Fill")), ("_dodgeAim", aim.gameObject), ("_aimManager", aimManager), ("_stoneSpawner", spawner), ("_shootButton", shoot));
        });
        Until(() => InterfaceController.Instance.GetQueueSize() == 0, "the start caption");
        StandIn.Engine.PointerPressed = true;   // the tap that starts the stones
        Frames(2);
        StandIn.Engine.PointerPressed = false;
        for (int i = 0; i < 4; i++) { Wait(1.6f); Click(shoot); }
        AssertWon(name);
        NoErrors();
    }

    // ---- row 168: Escape trap (knots) ----
    [Fact]
    public void Row168_EscapeTrap_knot_moved_knot_permuted_three_knots_unwound()
    {
        const string name = "mg_escapetrap";
        KnotElement element = null;
        KnotPermutation permuted = null;
        KnotMovement[] unwound = null;
        Play(name, _ =>
        {
            var mg = BuildMg<MgEscapeTrapManager>(name);
            T Stage<T>(string n) where T : EscapeTrapStage => With(Piece<T>(mg, n), ("mgInfo", ""), ("_escapeTrapManager", mg), ("stageChangeSprites", new List<SpriteRenderer>()));
            var order = Stage<KnotOrderStage>("Order");
            var a = Body<EscapeDropPoint>(order, "PointA", Vector3.zero);
            a.IsBusy = true;
            var b = Body<EscapeDropPoint>(order, "PointB", new Vector3(3, 0));
            element = Body<KnotElement>(order, "Knot", Vector3.zero, true);
            With(element, ("_intialDropPoint", a), ("_setDropPoint", a), ("_correctDropPoint", b), ("_knotOrderStage", order), ("_selectionRing", Scenes.Obj("Ring", element.transform)));
            With(order, ("_knotBackground", Scenes.Obj("Background", order.transform)), ("_knotElements", new List<KnotElement> { element }),
                ("_dropPoints", new List<EscapeDropPoint> { a, b }), ("_setLines", new List<LineRenderer>()));

            var perm = Stage<KnotPermutationStage>("Permutation");
            var paths = Many<PossibleKnotPaths>(perm, "Path", 2);
            paths[1].transform.position = new Vector3(3, 0);
            paths[0].PossiblePaths = new List<PossibleKnotPaths> { paths[1] };
            paths[1].PossiblePaths = new List<PossibleKnotPaths> { paths[0] };
            permuted = With(Piece<KnotPermutation>(perm, "Knot"), ("_initialPath", paths[0]), ("_currentPathPoint", paths[0]), ("_selectedPath", paths[1]),
                ("permutationStage", perm), ("_highlight", Scenes.Obj("Highlight", perm.transform)));
            With(perm, ("_stageKnots", new List<KnotPermutation> { permuted }), ("_stageSprites", new List<SpriteRenderer>()), ("_stagePaths", paths.ToList()));

            var unwind = Stage<UnwindStage>("Unwind");
            unwound = Enumerable.Range(0, 3).Select(i =>
            {
                var path = Body<MotionPath>(unwind, "Path" + i, new Vector3(1.5f, i * 5));
                path.GetComponent<BoxCollider2D>().size = new Vector2(6, 2);
                var segment = Body<PathSegment>(unwind, "Segment" + i, new Vector3(3, i * 5));
                With(segment, ("_segmentSprite", segment.gameObject.AddComponent<SpriteRenderer>()), ("lastPath", true));
                var knot = Body<KnotMovement>(unwind, "Knot" + i, new Vector3(0, i * 5));
                var inner = Body<KnotInternalCollider>(knot, "Inner", knot.transform.position, true);
                With(inner, ("_knotMovement", knot));
                return With(knot, ("_currentRenderer", knot.gameObject.AddComponent<SpriteRenderer>()), ("_selectionRing", Scenes.Obj("Ring", knot.transform)),
                    ("_knotCollider", knot.gameObject.AddComponent<CircleCollider2D>()), ("_knotInternalCollider", inner.gameObject.AddComponent<CircleCollider2D>()),
                    ("_setMotionPath", path), ("_setSegments", new List<PathSegment> { segment }), ("_unwindStage", unwind), ("substageIndex", i));
            }).ToArray();
            With(unwind, ("_passedKnots", unwound.ToList()));
            With(mg, ("_mgStages", new List<EscapeTrapStage> { order, perm, unwind }), ("stageChangeWaitTime", 0.5f));
        });
        PointAt(Vector3.zero);
        Down(element.gameObject);           // pick the knot up, carry it to the free point, click to drop it
        PointAt(new Vector3(3, 0));
        Frames(3);
        Down(element.gameObject);
        Until(() => permuted.gameObject.activeInHierarchy, "the permutation stage");
        Frames(2);
        Down(permuted.gameObject);          // the knot moves to its free neighbour, its target
        Until(() => unwound[0].gameObject.activeInHierarchy, "the unwind stage");
        foreach (var knot in unwound)
        {
            PointAt(knot.transform.position);
            Down(knot.gameObject);
            PointAt(knot.transform.position + new Vector3(3, 0));
            Frames(90);
            Up(knot.gameObject);
        }
        AssertWon(name);
        NoErrors();
    }

    // ---- row 169: New escape trap (points) ----
    [Fact]
    public void Row169_NewEscapeTrap_route_through_every_point_after_reaching_the_end_too_early()
    {
        const string name = "mg_newescapetrap";
        EscapeTrapNewPoint[] points = null;
        Play(name, _ =>
        {
            var stage = Stage<NewEscapeTrapStage>(BuildMg<MgStagedManager>(name));
            points = Many<EscapeTrapNewPoint>(stage, "Point", 3);
            var cursor = Piece<EscapeTrapNewCursor>(stage, "Cursor");
            With(cursor, ("_initialPoint", points[0]), ("_setPoint", points[0]));
            for (int i = 0; i < 3; i++)
            {
                points[i].transform.position = new Vector3(i * 2, 0);
                With(points[i], ("_isSet", i == 0), ("_isLast", i == 2), ("_setIcon", Scenes.Obj("Icon", points[i].transform, i == 0)), ("_setStage", stage),
                    ("_setCursor", cursor), ("_setConnections", points.Skip(i + 1).ToList()));
            }
            With(stage, ("_setPoints", points.ToList()), ("_setCursor", cursor));
        });
        Down(points[2].gameObject);   // the end reached with a point left: the route starts over
        Wait(1.5f);
        Assert.False(points[2].IsSet);
        Assert.Contains("lastPosition\\\":0", SaverAdapter.GetString(name));
        Down(points[1].gameObject);
        Wait(0.6f);
        Down(points[2].gameObject);
        AssertWon(name);
        NoErrors();
    }

    // ---- row 170: Rock-down fight ----
    [Fact]
    public void Row170_Fight_indicator_kept_centred_then_target_hit_as_it_crosses()
    {
        const string name = "mg_rockdownfight";
        FirstStageFightController first = null;
        Button left = null, right = null, hit = null;
        Transform indicator = null, target = null;
        Play(name, _ =>
        {
            CameraController.Instance.Camera.orthographicSize = 540;   // the game's pixel-sized world
            var mg = BuildMg<MgStagedManager>(name);
            var animation = Piece<FightSkeletalAnimation>(mg, "Fighters", typeof(Spine.Unity.SkeletonAnimation));
            With(animation, ("_setAnimation", animation.GetComponent<Spine.Unity.SkeletonAnimation>()), ("_staticName", "idle"));
            first = Stage<FirstStageFightController>(mg, "First");
            var background = Piece<SpriteRenderer>(first, "Background");
            background.size = new Vector2(1700, 1080);
            indicator = Piece<Transform>(first, "Indicator");
            left = Btn(first, "Left");
            right = Btn(first, "Right");
            With(first, ("_background", background), ("_indicatorHolder", indicator), ("_animation", animation), ("_moveLeft", left), ("_moveRight", right),
                ("_timeFill", Piece<Image>(first, "Time")), ("_hitPoints", new[] { 0.5f }), ("_playerHitSounds", new List<AudioClip> { null }));
            var second = Stage<SecondStageFightController>(mg, "Second");
            second.gameObject.SetActive(false);
            var point = Piece<Image>(second, "Target");
            point.transform.position = new Vector3(0, 300);
            target = point.transform;
            hit = Btn(second, "ClickArea");
            With(second, ("_targetPoint", point), ("_clickArea", hit), ("_animation", animation), ("_playerHitSounds", new List<AudioClip> { null }));
        });
        // stage 1: push the drifting indicator back toward the centre whenever it strays
        for (int i = 0; i < 200 && first.gameObject.activeSelf; i++)
        {
            if (Mathf.Abs(indicator.position.x) > 60) Click(indicator.position.x > 0 ? left : right);
            Frames(20);
        }
        Until(() => hit.gameObject.activeInHierarchy, "the second stage");
        Click(hit);         // the target is still far from the centre: a miss
        Frames(2);
        Assert.DoesNotContain("\"HitCount\":1", SavedState(name).GetSerializedStageState(1) ?? "");
        for (int i = 0; i < 3; i++)
        {
            Until(() => Mathf.Abs(target.position.y) < 80, "the target at the centre");
            Click(hit);
            Frames(40);
        }
        AssertWon(name);
        NoErrors();
    }

    // ---- row 171: Acquaintance interrogation ----
    [Fact]
    public void Row171_Interrogation_every_suspect_questioned_with_truthful_answers()
    {
        const string name = "mg_acquaintanceinterrogation";
        Button[] suspects = null;
        Button[][] answers = null;
        Play(name, _ =>
        {
            var mg = BuildMg<MGAcquaintanceInterrogationManager>(name);
            var answer = Piece<AnswerManager>(mg, "Answer");
            With(answer, ("_answerGroup", Piece<CanvasGroup>(answer, "Group")), ("_answerText", Piece<TMPro.TextMeshProUGUI>(answer, "Text")));
            var infos = Many<SuspectInfo>(mg, "Suspect", 4);
            answers = new Button[4][];
            suspects = infos.Select((info, n) =>
            {
                var dialogue = Piece<SuspectDialogueManager>(mg, "Dialogue" + n);
                dialogue.gameObject.SetActive(false);
                var windows = Many<SuspectDialogue>(dialogue, "Window", 3);
                answers[n] = windows.Select(w =>
                {
                    w.gameObject.SetActive(false);
                    var b = Btn(w, "Truth");
                    With(w, ("_dialogueLines", new List<SuspectDialogueLines> { With(b.gameObject.AddComponent<SuspectDialogueLines>(), ("_isTruth", true), ("_dialogueButton", b), ("_answerManager", answer)) }));
                    return b;
                }).ToArray();
                With(dialogue, ("_suspectNumber", n), ("_suspectDialogues", windows.ToList()), ("_dialogueFrame", Scenes.Obj("Frame", mg.transform, false)), ("_interrogationManager", mg));
                var button = Btn(info, "Button");
                With(info, ("_suspectButton", button), ("_dialogueManager", dialogue), ("_suspectFillBar", Piece<Image>(info, "Bar")));
                return button;
            }).ToArray();
            With(mg, ("_suspectInfos", infos.ToList()));
        });
        for (int n = 0; n < 4; n++)
        {
            Click(suspects[n]);
            Frames(2);
            foreach (var a in answers[n]) { Click(a); Frames(2); }
            Wait(2.1f);
        }
        AssertWon(name);
        NoErrors();
    }

    // ---- row 172: Antidote preparation (potions) ----
    [Fact]
    public void Row172_Potions_actions_done_in_order_after_an_out_of_order_one_resets()
    {
        const string name = "mg_antidotepreparation";
        ClickZone[] actions = null;
        Play(name, _ =>
        {
            var mg = BuildMg<MgPotions>(name);
            var stage = Piece<MgAntidotepreparationPotionStage>(mg, "Potion", typeof(Animator));
            stage.gameObject.SetActive(false);
            actions = Many<ClickZone>(stage, "Action", 2);
            foreach (var a in actions) a.ActionSteps = new List<ActionStep>();
            With(stage, ("_winEvent", Scenes.Obj("StageWin", stage.transform, false)), ("_rightOrder", actions.Cast<ActionList>().ToList()),
                ("_eventsAfterShouldCheck", new List<ActionList>()), ("_loseSteps", new List<ActionStep>()), ("_resetOnWrongAction", true));
            With(mg, ("_stages", new List<MgStage> { stage }));
        });
        Down(actions[1].gameObject);    // the second action first: the stage resets
        Frames(3);
        Assert.Contains("\"Events\":[false,false]", SaverAdapter.GetString(name));
        Down(actions[0].gameObject);
        Frames(3);
        Down(actions[1].gameObject);
        AssertWon(name);
        NoErrors();
    }

    // ---- row 173: Club secrets wires ----
    [Fact]
    public void Row173_ClubSecrets_two_points_pressed_swap_the_wires_into_place()
    {
        const string name = "mg_clubsecrets";
        ClubDropPoint[] points = null;
        ClubWirePiece[] pieces = null;
        Play(name, _ =>
        {
            var mg = BuildMg<MgClubSecretsManager>(name);
            points = Many<ClubDropPoint>(mg, "Point", 2);
            pieces = Many<ClubWirePiece>(mg, "Wire", 2);
            for (int i = 0; i < 2; i++)
            {
                points[i].transform.position = pieces[1 - i].transform.position = new Vector3(i * 2, 0);
                With(pieces[i], ("_correctToTheLeft", i == 1 ? pieces[0] : null), ("_correctToTheRight", i == 0 ? pieces[1] : null),
                    ("_leftSparkEffect", Scenes.Obj("Left", pieces[i].transform, false)), ("_rightSparkEffect", Scenes.Obj("Right", pieces[i].transform, false)));
                With(points[i], ("_mgClubSecrets", mg), ("_correctClubWirePiece", pieces[i]), ("_setClubWirePiece", pieces[1 - i]), ("_initialClubPiece", pieces[1 - i]));
            }
            With(mg, ("_clubWirePoints", points.ToList()), ("_clubWirePieces", pieces.ToList()));
        });
        Down(points[0].gameObject);
        Frames(20);
        Down(points[1].gameObject);
        Wait(1);
        Assert.True(pieces[0].transform.Find("Right").gameObject.activeSelf, "the joint sparks");
        AssertWon(name);
        NoErrors();
    }

    // ---- row 174: Clues research ----
    [Fact]
    public void Row174_Cluesresearch_trash_gathered_on_one_point_then_trace_revealed()
    {
        const string name = "mg_cluesresearch";
        PointInMg middle = null;
        TraceInMg trace = null;
        Play(name, _ =>
        {
            var mg = BuildMg<MgCluesresearch>(name);
            var stage = Piece<CluesresearchStage>(mg, "Stage");
            var points = Enumerable.Range(1, 3).Select(col =>
            {
                var p = Body<PointInMg>(stage, "Point_1_" + col, new Vector3(col * 100, 0));
                return With(p, ("_id", 10 + col), ("_cluesresearchStage", stage), ("_collider", p.GetComponent<BoxCollider2D>()));
            }).ToArray();
            middle = points[1];
            trace = Body<TraceInMg>(stage, "Trace", Vector3.zero);
            With(trace, ("_cluesresearchStage", stage), ("_collider", trace.GetComponent<BoxCollider2D>()), ("_addSelected", Scenes.Obj("Found", trace.transform, false)));
            With(stage, ("_cluesresearch", mg), ("_traces", new[] { trace }), ("_points", points), ("_trashes", new[] { Scenes.Obj("Trash0", stage.transform), Scenes.Obj("Trash1", stage.transform) }),
                ("_defaultTrashPoints", new[] { 11, 13 }));
            With(mg, ("_cluesresearchStages", new List<CluesresearchStage> { stage }));
        });
        Assert.True(middle.GetComponent<Collider2D>().enabled, "the point between the two pieces is clickable");
        Down(middle.gameObject);
        Wait(1);
        Assert.True(trace.GetComponent<Collider2D>().enabled, "the trace opens once the pieces share a point");
        Down(trace.gameObject);
        AssertWon(name);
        NoErrors();
    }

    // ---- row 175: Conversation with Donal ----
    [Fact]
    public void Row175_Donal_joy_questions_fill_joy_after_a_grief_question_fails_the_stage()
    {
        const string name = "mg_conversationwithdonal";
        MgConversationWithDonalQuestion[] questions = null;
        Play(name, _ =>
        {
            var stage = Stage<MgConversationWithDonalFirstStage>(BuildMg<MgStagedManager>(name));
            MgConversationWithDonalIndicator Meter(string n, int bars)
            {
                var m = Piece<MgConversationWithDonalIndicator>(stage, n);
                m.IndicatorBars = Many<SpriteRenderer>(m, "Bar", bars).ToList();
                m.Reset();
                return m;
            }
            questions = Many<MgConversationWithDonalQuestion>(stage, "Question", 2);
            for (int i = 0; i < 2; i++) With(questions[i], ("_isJoy", i == 0), ("_textField", Piece<TMPro.TextMeshProUGUI>(questions[i], "Text")));
            With(stage, ("_griefIndicator", Meter("Grief", 1)), ("_joyIndicator", Meter("Joy", 2)), ("_setCanvasGroup", Piece<CanvasGroup>(stage, "Questions")),
                ("_setQuestions", questions.ToList()), ("_joyQuestions", new List<string> { "joy0", "joy1" }), ("_griefQuestions", new List<string> { "grief0", "grief1" }));
        });
        Down(questions[1].gameObject);  // a grief question fills grief: the stage fails and starts over
        Wait(3);
        Assert.Contains("selectedGriefQuestions\\\":[]", SaverAdapter.GetString(name));
        for (int i = 0; i < 2; i++)
        {
            Down(questions.First(q => q.IsJoy).gameObject);
            Wait(1.6f);
        }
        AssertWon(name);
        NoErrors();
    }

    // ---- row 176: Dark tradition variants ----
    [Fact]
    public void Row176_Darktradition_variants_cycled_to_the_right_picture_in_each_scene()
    {
        const string name = "mg_darktradition";
        MgDarktraditionVariantController[] objects = null;
        Play(name, _ =>
        {
            var mg = BuildMg<MgDarktradition>(name);
            objects = Enumerable.Range(0, 2).Select(n =>
            {
                var obj = Piece<MgDarktraditionVariantController>(Scenes.Obj("Scene" + n, mg.transform, false).transform, "Object", typeof(Image), typeof(Button));
                obj.GetComponent<Button>().onClick.AddListener(() => mg.OnVariantClick(obj));
                return With(obj, ("_sceneID", n), ("_objID", 0), ("_variants", new Sprite[2 - n]), ("_winVariantIndex", 1 - n));
            }).ToArray();
            var next = new UnityEngine.Events.UnityEvent();
            next.AddListener(() => mg.SetCurrentSceneIndex(1));
            With(mg, ("_winScenesIndexes", new List<int> { 1 }), ("_scenes", objects.Select(o => new MgDarktraditionScene { SceneObject = o.transform.parent.gameObject,
                StepsOnSceneWin = new List<ActionStep> { new ActionStep { Steptype = STEPTYPE.UNITYEVENT, Event = next } }, Objects = new[] { o } }).ToList()));
        });
        foreach (var obj in new[] { objects[0], objects[0], objects[1] })
        {
            Click(obj);  // the object shows its next picture variant
            Wait(0.7f);
        }
        AssertWon(name);
        NoErrors();
    }

    // ---- row 177: Dummy mini-game (a placeholder: enabling it runs its win action, nothing else is recorded) ----
    [Fact]
    public void Row177_Dummy_enabled_runs_its_win_action()
    {
        const string name = "mg_dummy";
        Play(name, _ => Scenes.Set(BuildMg<MgDummy>(name).WinAction.GetComponent<OnEnableEvent>(), "_isWaitingForLoad", true));  // it runs as the scene opens
        Until(() => PlayerInfo.Instance.IsEventDone(name, "win_" + name), "the win of " + name);
        NoErrors();
    }

    // ---- row 178: Ghost fight (match-3) ----
    [Fact]
    public void Row178_GhostFight_matches_of_the_players_kind_fill_the_attack_bar()
    {
        const string name = "mg_ghostfight";
        Board board = null;
        Play(name, _ =>
        {
            UnityEngine.Random.InitState(7);
            var mg = BuildMg<MgGhostFightManager>(name);
            var prefabs = Scenes.Obj("Prefabs", mg.transform, false).transform;
            board = Piece<Board>(mg, "Board");
            GhostFightPanel Panel(string n, int type)
            {
                var panel = Piece<GhostFightPanel>(mg, n);
                var row = Piece<GhostFightRow>(panel, "Row");
                row.Row = Piece<Image>(row, "Fill");
                row.Type = (PieceType)type;
                panel.Rows = new List<GhostFightRow> { row };
                return panel;
            }
            With(board, ("_tilePrefab", Piece<Tile>(prefabs, "Tile", typeof(BoxCollider2D))), ("_piecePrefabs", Enumerable.Range(0, 3).Select(t =>
                With(Piece<GamePiece>(prefabs, "Piece" + t), ("_setPieceType", (PieceType)t), ("_particles", Piece<ParticleSystem>(prefabs.Find("Piece" + t), "Burst")))).ToArray()));
            With(mg, ("_enemyPanel", Panel("Enemy", 1)), ("_playerPanel", Panel("Player", 0)), ("_match3Board", board),
                ("_playerParticle", Piece<ParticleSystem>(mg, "PlayerVfx")), ("_enemyParticle", Piece<ParticleSystem>(mg, "EnemyVfx")));
        });
        for (int move = 0; move < 40 && !PlayerInfo.Instance.IsEventDone(name, "win_" + name); move++)
        {
            var (from, to) = Match3Move(board);
            Down(from.gameObject);
            ExecuteEvents.Execute(to.gameObject, Pointer(to.gameObject), ExecuteEvents.pointerEnterHandler);
            Up(from.gameObject);
            Wait(3);
        }
        AssertWon(name);
        NoErrors();
    }

    /// <summary>A swap of two neighbouring tiles that makes a line of three, one of kind 0 if there is one, as a player would pick.</summary>
    static (Tile, Tile) Match3Move(Board board)
    {
        var pieces = board.GetComponentsInChildren<GamePiece>();
        int w = pieces.Max(p => p.XIndex) + 1, h = pieces.Max(p => p.YIndex) + 1;
        var grid = new int[w, h];
        foreach (var p in pieces) grid[p.XIndex, p.YIndex] = (int)p.SetPieceType;
        int At(int x, int y) => x < 0 || y < 0 || x >= w || y >= h ? -1 : grid[x, y];
        int Line(int x, int y)  // the kind of a line of three through (x, y), or -1
        {
            int t = grid[x, y];
            for (int d = 0; d < 2; d++)
            {
                int dx = 1 - d, dy = d, n = 1;
                for (int k = 1; At(x + dx * k, y + dy * k) == t; k++) n++;
                for (int k = 1; At(x - dx * k, y - dy * k) == t; k++) n++;
                if (n >= 3) return t;
            }
            return -1;
        }
        var tiles = board.GetComponentsInChildren<Tile>();
        Tile T(int x, int y) => tiles.First(t => t.XIndex == x && t.YIndex == y);
        (Tile, Tile) best = default;
        for (int x = 0; x < w; x++)
            for (int y = 0; y < h; y++)
                foreach (var (x2, y2) in new[] { (x + 1, y), (x, y + 1) })
                {
                    if (At(x2, y2) < 0) continue;
                    (grid[x, y], grid[x2, y2]) = (grid[x2, y2], grid[x, y]);
                    int a = Line(x, y), b = Line(x2, y2);
                    (grid[x, y], grid[x2, y2]) = (grid[x2, y2], grid[x, y]);
                    if (a == 0 || b == 0) return (T(x, y), T(x2, y2));
                    if ((a >= 0 || b >= 0) && best.Item1 == null) best = (T(x, y), T(x2, y2));
                }
        return best;
    }

    // ---- row 179: Light power lines ----
    [Fact]
    public void Row179_LightPower_lines_placed_so_each_cell_has_its_count_after_removing_a_wrong_one()
    {
        const string name = "mg_lightpower";
        MgLightPowerCell[] cells = null;
        MgLightPowerLine[] lines = null;
        Play(name, _ =>
        {
            var stage = Stage<MgLightPowerStage>(BuildMg<MgStagedManager>(name));
            cells = Many<MgLightPowerCell>(stage, "Cell", 3);
            for (int i = 0; i < 3; i++)
            {
                cells[i].transform.position = new Vector3(i * 100, 0);
                GameObject Mark(string n) => Scenes.Obj(n, cells[i].transform, false);
                With(cells[i], ("_maxLineCount", i == 1 ? 2 : 1), ("_add", Mark("Add")), ("_right", Mark("Right")), ("_overcup", Mark("Over")), ("_dots", new[] { Mark("Dot0"), Mark("Dot1") }));
            }
            lines = Many<MgLightPowerLine>(stage, "Line", 2, typeof(RectTransform), typeof(Image));
            With(stage, ("_cells", cells), ("_lines", lines), ("_winConnections", new[] { new Vector2(0, 1), new Vector2(1, 2) }), ("_winSteps", new List<ActionStep>()),
                ("_canvasGroup", Piece<CanvasGroup>(stage, "Group")));
        });
        Wait(0.6f);
        Click(cells[0]);
        Click(cells[2]);   // a line the end cells allow but the middle one is left without
        Assert.True(lines[0].gameObject.activeSelf);
        Click(lines[0]);   // clicking the line removes it
        Assert.False(lines[0].gameObject.activeSelf);
        foreach (var c in new[] { 0, 1, 1, 2 }) Click(cells[c]);
        AssertWon(name);
        NoErrors();
    }

    // ---- row 180: Memories spiral ----
    [Fact]
    public void Row180_Memories_pieces_dropped_in_the_order_that_spirals_them_home_after_a_wrong_order()
    {
        const string name = "mg_memories";
        MemoryPiece[] pieces = null;
        Play(name, _ =>
        {
            var stage = Stage<MgMemoriesStage>(BuildMg<MgStagedManager>(name));
            var points = Many<Transform>(stage, "Point", 3);
            for (int i = 0; i < 3; i++) points[i].position = new Vector3(i * 200, 0);
            var layer = Piece<Transform>(stage, "Pieces");
            pieces = Many<MemoryPiece>(layer, "Memory", 2, typeof(Image));
            for (int i = 0; i < 2; i++) pieces[i].transform.position = new Vector3(i * 200, 500);
            With(stage, ("_isWithWaypoints", false), ("_points", points), ("_memoryPieces", pieces), ("_dragLayer", Piece<Transform>(stage, "Drag")), ("_piecesLayer", layer));
        });
        foreach (var i in new[] { 0, 1 }) { PickAndDrop(pieces[i].gameObject, Vector3.zero); Wait(0.5f); }  // the first dropped ends outermost: wrong order
        Wait(2);
        Assert.Contains("[-1,-1]", SaverAdapter.GetString(name));
        foreach (var i in new[] { 1, 0 }) { PickAndDrop(pieces[i].gameObject, Vector3.zero); Wait(0.5f); }
        AssertWon(name);
        NoErrors();
    }

    // ---- row 181: Milverton's fears ----
    [Fact]
    public void Row181_MilvertonsFears_piece_picked_up_and_dropped_on_its_point_swaps_the_occupant()
    {
        const string name = "mg_milvertonsfears";
        MgMilvertonsFearsPiece piece = null;
        MgMilvertonsFearsPoint[] points = null;
        Play(name, _ =>
        {
            var stage = Stage<MgMilvertonsFearsFirstStage>(BuildMg<MgStagedManager>(name));
            points = Many<MgMilvertonsFearsPoint>(stage, "Point", 2);
            var pieces = Many<MgMilvertonsFearsPiece>(stage, "Piece", 2);
            for (int i = 0; i < 2; i++)
            {
                points[i].transform.position = pieces[1 - i].transform.position = new Vector3(i * 3, 0);
                With(pieces[i], ("_currentPoint", points[1 - i]), ("_correctPoint", points[i]), ("_minPlaceDistance", 0.5f));
            }
            piece = pieces[0];
            With(stage, ("_canvasGroup", Piece<CanvasGroup>(stage, "Group")), ("_dragPieceRoot", Piece<Transform>(stage, "Drag")), ("_setPieces", pieces), ("_setPoints", points));
        });
        PointAt(piece.transform.position);
        Down(piece.gameObject);          // picked up: it follows the pointer
        PointAt(points[0].transform.position);
        Frames(2);
        Down(piece.gameObject);          // dropped on its point; the piece there takes the freed one
        AssertWon(name);
        NoErrors();
    }

    // ---- row 182: Mysterious systems (untangle) ----
    [Fact]
    public void Row182_MysteriousSystems_knot_moved_until_no_ropes_cross()
    {
        const string name = "mg_mysterioussystems";
        MysteriousKnot knot = null;
        Play(name, _ =>
        {
            var mg = BuildMg<MgMysteriousSystemsManager>(name);
            var knots = Many<MysteriousKnot>(mg, "Knot", 4);
            var at = new[] { new Vector3(0, 0), new Vector3(2, 2), new Vector3(0, 2), new Vector3(2, 0) };
            for (int i = 0; i < 4; i++)
            {
                knots[i].transform.position = at[i];
                With(knots[i], ("_mysteriousSystems", mg), ("_setDropPoint", Piece<MysteriousDropPoint>(mg, "Drop" + i)), ("_correctPoint", knots[i].transform),
                    ("_knotRenderer", knots[i].gameObject.AddComponent<SpriteRenderer>()), ("_setSounds", new List<AudioClip> { null }));
            }
            knot = knots[1];
            var lines = Enumerable.Range(0, 2).Select(i => With(Piece<MysteriousLineLogic>(mg, "Rope" + i, typeof(LineRenderer)),
                ("_lineStart", knots[i * 2].transform), ("_lineEnd", knots[i * 2 + 1].transform))).ToList();
            foreach (var l in lines) l.SetRenderer = l.GetComponent<LineRenderer>();
            With(mg, ("_setLines", lines), ("_setKnots", knots.ToList()), ("_visualLines", new List<LineRenderer>()), ("_connectionKnot", Piece<SpriteRenderer>(mg, "Connection")),
                ("_ropeGreenMaterial", new Material((Shader)null)), ("_ropeRedMaterial", new Material((Shader)null)));
        });
        Wait(3);
        Assert.False(PlayerInfo.Instance.IsEventDone(name, "win_" + name), "the ropes start crossed");
        PointAt(knot.transform.position);
        Down(knot.gameObject);            // picked up
        PointAt(new Vector3(1, -2));
        Frames(3);
        Down(knot.gameObject);            // dropped where its rope crosses no other
        AssertWon(name);
        NoErrors();
    }

    // ---- row 183: Pursuit (rotating pieces) ----
    [Fact]
    public void Row183_Pursuit_selected_piece_rotated_back_to_position_zero()
    {
        const string name = "mg_pursuit";
        Button piece = null, rotate = null;
        Play(name, _ =>
        {
            var stage = Stage<global::MgPursuitStage>(BuildMg<MgStagedManager>(name));
            var puzzle = Piece<MgPursuitPuzzle>(stage, "Puzzle");
            With(puzzle, ("_add", Scenes.Obj("Add", puzzle.transform, false)));
            piece = Btn(puzzle, "Select", () => stage.SelectPuzzle(0));
            rotate = Btn(stage, "Rotate", stage.RotatePuzzle);
            With(stage, ("_puzzles", new[] { puzzle }), ("_startRotations", new[] { 2 }), ("_canvasGroup", Piece<CanvasGroup>(stage, "Group")), ("_progressBarCell", Piece<Image>(stage, "Progress")),
                ("_path", Piece<Image>(stage, "Path")), ("_puzzleField", Scenes.Obj("Field", stage.transform)), ("_fader", Piece<CanvasGroup>(stage, "Fader")));
        });
        Wait(0.6f);
        Click(piece);
        Click(rotate);     // position 2 turns on to 0
        AssertWon(name);
        NoErrors();
    }

    // ---- row 184: Release (blades) ----
    [Fact]
    public void Row184_Release_rows_slid_so_both_blades_drop_together_after_an_uneven_drop_fails()
    {
        const string name = "mg_release";
        MgReleaseBoard board = null;
        MgReleaseAxe blade = null;
        Play(name, _ =>
        {
            var stage = Stage<MgReleaseFirstStage>(BuildMg<MgStagedManager>(name));
            var prefabs = Scenes.Obj("Prefabs", stage.transform, false).transform;
            var pack = Piece<MgReleaseButtonPack>(prefabs, "Buttons");
            With(pack, ("_leftButton", Btn(pack, "Left")), ("_rightButton", Btn(pack, "Right")));
            var row = Piece<MgReleaseRow>(prefabs, "Row");
            row.Blocks = new List<MgReleaseBlock>();
            board = Piece<MgReleaseBoard>(stage, "Board");
            board.CustomCellDrawing = new bool[4, 2];
            board.CustomCellDrawing[0, 0] = board.CustomCellDrawing[1, 0] = board.CustomCellDrawing[1, 1] = true;
            With(board, ("_pivot", Piece<Transform>(stage, "Pivot")), ("_setBlockPrefab", Piece<MgReleaseBlock>(prefabs, "Block")), ("_setRowPrefab", row),
                ("_setButtonPackPrefab", pack), ("_buttonCanvas", Piece<Canvas>(stage, "ButtonCanvas")), ("_scaler", 1f), ("_rows", 2), ("_columns", 4),
                ("_blockRows", new List<MgReleaseRow>()), ("_spawnedBlocks", new List<MgReleaseBlock>()));
            var axes = Many<MgReleaseAxe>(stage, "Blade", 2);
            for (int i = 0; i < 2; i++)
            {
                axes[i].transform.position = new Vector3(i, 1);
                With(axes[i], ("_setStage", stage), ("_setBoard", board), ("x", i), ("y", -1));
            }
            blade = axes[0];
            With(stage, ("_setBoard", board), ("_setAxes", axes.ToList()));
        });
        void Right(int row) { Click(board.BlockRows[row].SetButtonPack.RightButton); Wait(2.2f); }
        Click(board.BlockRows[0].SetButtonPack.RightButton);
        Wait(1.2f); // the top row slid away: one blade falls to the bottom, the other stops on the lower block
        Assert.Equal(1, blade.Y);
        Wait(3);    // the stage failed and restarts: the blades are back above the board
        Assert.Equal(-1, blade.Y);
        Right(1);
        Right(0);
        AssertWon(name);
        NoErrors();
    }

    // ---- row 185: Shooting crossbow ----
    [Fact]
    public void Row185_Shooting_slider_aims_the_crossbow_at_the_target_and_a_click_shoots()
    {
        const string name = "mg_shooting";
        Slider height = null;
        MgShootingAim aim = null;
        Play(name, _ =>
        {
            var stage = Stage<MgShootingStage>(BuildMg<MgStagedManager>(name));
            aim = Body<MgShootingAim>(stage, "Aim", Vector3.zero, true);
            aim.gameObject.AddComponent<Image>();
            With(aim, ("_aimSprites", new Sprite[3]));
            var target = Scenes.Obj("Target", stage.transform);
            With(Body<MgShootingTarget>(target.transform, "Mark", new Vector3(0, 50)), ("type", TargetType.green));
            var sliders = Many<Slider>(stage, "Slider", 3);
            height = sliders[1];
            With(stage, ("_aim", aim), ("_crossbow", Scenes.Obj("Crossbow", stage.transform)), ("_aimRotate", Scenes.Obj("AimRotate", stage.transform)),
                ("_arrow", Scenes.Obj("Arrow", stage.transform)), ("_targets", new[] { target }), ("_sliderValues", new[] { 0.5f, 0.5f, 0.5f }), ("_sliders", sliders),
                ("_canvasGroup", Piece<CanvasGroup>(stage, "Group")));
        });
        Wait(0.6f);
        height.value = 1;       // the height slider lowers the aim onto the target
        Wait(0.6f);
        Click(aim);
        AssertWon(name);
        NoErrors();
    }

    // ---- row 186: Shrew story rings ----
    [Fact]
    public void Row186_Shrewstory_ring_held_and_turned_turns_its_linked_ring_too()
    {
        const string name = "mg_shrewstory";
        MgShrewstoryCircle ring = null;
        Play(name, _ =>
        {
            var stage = Stage<MgShrewstoryStage>(BuildMg<MgStagedManager>(name));
            var rings = Many<MgShrewstoryCircle>(stage, "Ring", 2);
            With(rings[0], ("_connectedCircles", new[] { rings[1] }), ("_correctZ", 90f), ("_epsilonDifference", 5f), ("_isInverted", true));
            With(rings[1], ("_connectedCircles", new MgShrewstoryCircle[0]), ("_correctZ", 270f), ("_epsilonDifference", 5f));
            ring = rings[0];
            With(stage, ("_setCircles", rings), ("_isLastStage", true));
        });
        PointAt(new Vector3(1, 0));
        StandIn.Engine.PointerPressed = true;
        Down(ring.gameObject);
        Frames(2);
        PointAt(new Vector3(0, 1));       // a quarter turn round the ring's centre
        Frames(2);
        StandIn.Engine.PointerPressed = false;
        AssertWon(name);
        NoErrors();
    }

    // ---- row 187: Video tiles (rows/columns) ----
    [Fact]
    public void Row187_Video_tile_dragged_sideways_shifts_its_column_into_place()
    {
        const string name = "mg_video";
        MgVideoPiece tile = null;
        Play(name, _ =>
        {
            var stage = Stage<MgVideoStage>(BuildMg<MgStagedManager>(name));
            var manager = Piece<MgVideoPieceManager>(stage, "Pieces");
            var prefabs = Scenes.Obj("Prefabs", stage.transform, false).transform;
            var tiles = Many<MgVideoPiece>(manager, "Tile", 2);
            for (int i = 0; i < 2; i++)
            {
                tiles[i].transform.position = new Vector3(i * 10, 0);
                tiles[i].InitialPosition = new MgVideoPiecePosition { PieceX = i };
                tiles[i].CurrentPosition = new MgVideoPiecePosition { PieceX = i };
                tiles[i].CorrectPosition = new MgVideoPiecePosition { PieceX = 1 - i };
                With(tiles[i], ("_pieceImage", tiles[i].gameObject.AddComponent<SpriteRenderer>()));
            }
            tile = tiles[0];
            manager.VideoPieces = tiles.ToList();
            With(manager, ("_mgVideoStage", stage), ("_sizeXScaler", 10f), ("_sizeYScaler", 10f), ("_minMoveDelta", 1f), ("_rowSelection", Scenes.Obj("Row", prefabs)),
                ("_columnSelection", Scenes.Obj("Column", prefabs)), ("_rowPoints", new List<Vector3> { Vector3.zero }), ("_columnPoints", new List<Vector3> { Vector3.zero, new Vector3(10, 0) }),
                ("_swapSounds", new AudioClip[0]));
            With(stage, ("_videoPieceManager", manager));
        });
        PointAt(tile.transform.position);
        Down(tile.gameObject);
        PointAt(new Vector3(10, 0));    // dragged sideways: its column follows and the other tile gives way
        Frames(3);
        Up(tile.gameObject);
        AssertWon(name);
        NoErrors();
    }

    // ---- row 188: Mike's stuff swap ----
    [Fact]
    public void Row188_MikesStuff_pieces_sharing_colour_or_shape_swapped_into_their_slots()
    {
        const string name = "mg_mikesstuff";
        MikePieceSlots[] slots = null;
        MikePiece[] pieces = null;
        Play(name, _ =>
        {
            var stage = Stage<MikesStuffStage>(BuildMg<MgStagedManager>(name));
            var manager = With(Piece<MikesPieceManager>(stage, "Manager"), ("_mikesStuffStage", stage));
            var looks = new[] { (0, 0), (1, 1), (1, 0) };   // (colour, shape) of pieces 0..2
            pieces = Many<MikePiece>(stage, "Piece", 3);
            slots = Many<MikePieceSlots>(stage, "Slot", 3);
            var held = new[] { 2, 0, 1 };
            for (int i = 0; i < 3; i++)
            {
                With(pieces[i], ("_mainImage", pieces[i].gameObject.AddComponent<SpriteRenderer>()), ("_setColor", (MikePieceColor)looks[i].Item1),
                    ("_setType", (MikePieceType)looks[i].Item2), ("_highlightRing", Piece<SpriteRenderer>(pieces[i], "Ring")));
                slots[i].transform.position = pieces[held[i]].transform.position = new Vector3(i * 2, 0);
                With(slots[i], ("_mikesPieceManager", manager), ("_heldPiece", pieces[held[i]]), ("_correctPiece", pieces[i]), ("_initialPiece", pieces[held[i]]),
                    ("_setColor", (MikePieceColor)looks[i].Item1), ("_setType", (MikePieceType)looks[i].Item2));
            }
            With(stage, ("_pieceSlots", slots.ToList()), ("_mikePieces", pieces.ToList()));
        });
        void Swap(int a, int b) { Down(slots[a].gameObject); Down(slots[b].gameObject); Wait(1.1f); }
        Swap(1, 2);     // differing in both colour and shape: refused
        Assert.Same(pieces[0], slots[1].HeldPiece);
        Swap(0, 1);
        Swap(1, 2);
        AssertWon(name);
        NoErrors();
    }

    // ---- row 189: Breaking lock (bars) ----
    [Fact]
    public void Row189_Breakinglock_bar_dragged_until_the_target_covers_the_win_point()
    {
        const string name = "mg_breakinglock";
        MmgBreakinglockObject bar = null;
        Play(name, _ =>
        {
            var stage = Stage<MmgBreakinglockStage>(BuildMg<MgStagedManager>(name));
            bar = Body<MmgBreakinglockObject>(stage, "Bar", Vector3.zero);
            var body = bar.gameObject.AddComponent<Rigidbody2D>();
            body.bodyType = RigidbodyType2D.Kinematic;
            body.gravityScale = 0;
            var win = Scenes.Obj("WinPoint", stage.transform);
            win.transform.localPosition = new Vector3(3, 0);
            With(stage, ("_canvasGroup", Piece<CanvasGroup>(stage, "Group")), ("_objects", new[] { bar }), ("_target", bar), ("_winPosition", win));
        });
        Wait(0.6f);
        PointAt(new Vector3(3, 0));
        Down(bar.gameObject);     // the bar follows the pointer along its axis
        Wait(2);
        Up(bar.gameObject);
        AssertWon(name);
        NoErrors();
    }

    // ---- row 190: Enchantment (sun/moon) ----
    [Fact]
    public void Row190_Enchantment_steps_in_order_with_the_moon_step_under_the_moon()
    {
        const string name = "mg_enchantment";
        ClickZone[] steps = null;
        Button light = null;
        Play(name, _ =>
        {
            var mg = BuildMg<MmgEnchantment>(name);
            steps = Many<ClickZone>(mg, "Step", 2);
            for (int i = 0; i < 2; i++)
            {
                int index = i;
                var save = new UnityEngine.Events.UnityEvent();
                save.AddListener(() => mg.Save(index));
                steps[i].ActionSteps = new List<ActionStep> { new ActionStep { Steptype = STEPTYPE.UNITYEVENT, Event = save } };
            }
            light = Btn(mg, "Light", mg.ChangeLight);
            With(mg, ("_rightStructOrder", new List<MmgEnchantmentData> { new MmgEnchantmentData { Actions = steps[0] },
                new MmgEnchantmentData { Actions = steps[1], DependsOnLight = true, IsSun = false } }),
                ("animator", mg.gameObject.AddComponent<Animator>()), ("_sun", new List<ActionStep>()), ("_moon", new List<ActionStep>()), ("_loseSteps", new List<ActionStep>()));
        });
        Down(steps[0].gameObject);
        Down(steps[1].gameObject);   // the moon step under the sun: the enchantment starts over
        Frames(3);
        Assert.Contains("\"Events\":[false,false]", SaverAdapter.GetString(name));
        Down(steps[0].gameObject);
        Click(light);                // the moon rises
        Down(steps[1].gameObject);
        AssertWon(name);
        NoErrors();
    }

    // ---- row 191: Evil princess weapons ----
    [Fact]
    public void Row191_EvilPrincess_weapons_placed_in_their_zones_then_the_lever_beats_the_enemies()
    {
        const string name = "mg_evilprincess";
        MmgEvilPrincessDraggableObject[] weapons = null;
        MmgEvilPrincessDropZone[] zones = null;
        Button lever = null;
        Play(name, _ =>
        {
            var stage = Stage<MmgEvilPrincessStage>(BuildMg<MgStagedManager>(name));
            weapons = Enumerable.Range(0, 2).Select(i => Body<MmgEvilPrincessDraggableObject>(Scenes.Obj("Rack" + i, stage.transform).transform, "Weapon", new Vector3(0, i * 3), true)).ToArray();
            zones = Enumerable.Range(0, 2).Select(i =>
            {
                var z = Body<MmgEvilPrincessDropZone>(stage, "Zone" + i, new Vector3(5, i * 3));
                z._correctSteps = new List<ActionStep>();
                z._wrongSteps = new List<ActionStep>();
                return z;
            }).ToArray();
            lever = Btn(stage, "Lever");
            With(stage, ("_draggableObjects", weapons), ("_dropZones", zones), ("_weapons", Many<CanvasGroup>(stage, "WeaponView", 2)), ("_enemies", Many<CanvasGroup>(stage, "Enemy", 2)),
                ("_canvasGroup", Piece<CanvasGroup>(stage, "Group")), ("_winSelection", new[] { 1, 2 }), ("_leverBtn", lever),
                ("_onLeverClickSteps", new List<ActionStep>()), ("_onLeverClickEndSteps", new List<ActionStep>()));
        });
        Wait(0.6f);
        for (int i = 0; i < 2; i++) PickAndDrop(weapons[i].gameObject, zones[i].transform.position);
        Assert.Same(zones[1].transform, weapons[1].transform.parent);
        Click(lever);
        AssertWon(name);
        NoErrors();
    }

    // ---- row 192: Game with ghosts (shell game) ----
    [Fact]
    public void Row192_GameWithGhosts_correct_card_found_after_the_shuffle_then_the_final_card()
    {
        const string name = "mg_gamewithghosts";
        MmgGameWithGhostsManager manager = null;
        MmgGameWithGhostsCard correct = null;
        MmgGameWithGhostsFinalCard final = null;
        Play(name, _ =>
        {
            var stage = Stage<MmgGameWithGhostsStage>(BuildMg<MgStagedManager>(name));
            stage.MaxStages = 2;
            var indicator = Piece<MmgGameWithGhostStageIndicator>(stage, "Indicator");
            With(indicator, ("_checkMarks", Many<Image>(indicator, "Mark", 2).ToList()));
            manager = Piece<MmgGameWithGhostsManager>(stage, "Table");
            var top = Piece<Transform>(manager, "Top");
            var cards = Many<MmgGameWithGhostsCard>(manager, "Card", 2, typeof(Image));
            for (int i = 0; i < 2; i++)
            {
                cards[i].transform.localPosition = new Vector3(i * 200, 0);
                With(cards[i], ("_topLayer", top), ("_setRenderer", cards[i].GetComponent<Image>()), ("_isCorrect", i == 0));
            }
            correct = cards[0];
            MmgGameWithGhostsHand Hand(string n) { var h = Piece<MmgGameWithGhostsHand>(manager, n); return With(h, ("_setHandOpen", Scenes.Obj("Open", h.transform)), ("_setHandClosed", Scenes.Obj("Closed", h.transform))); }
            final = With(Piece<MmgGameWithGhostsFinalCard>(manager, "FinalCard"), ("_setManager", manager));
            final.gameObject.SetActive(false);
            With(manager, ("_setStageManager", stage), ("_lHand", Hand("LeftHand")), ("_rHand", Hand("RightHand")), ("_correctCard", correct), ("_finalCard", final),
                ("_swapTime", 0.3f), ("_setCards", cards.ToList()), ("_shuffleAudio", new List<AudioClip> { null }));
            With(stage, ("_stageIndicator", indicator));
        });
        Until(() => !manager.CardsLocked, "the shuffle");
        Down(correct.gameObject);
        Until(() => final.gameObject.activeSelf && !manager.CardsLocked, "the final round");
        Down(final.gameObject);
        AssertWon(name);
        NoErrors();
    }

    // ---- row 193: Main characters swap ----
    [Fact]
    public void Row193_MainCharacters_two_figures_clicked_swap_places()
    {
        const string name = "mg_maincharacters";
        MmgMainCharactersFigure[] figures = null;
        Play(name, _ =>
        {
            var stage = Stage<MmgMainCharactersStage>(BuildMg<MgStagedManager>(name));
            figures = Many<MmgMainCharactersFigure>(stage, "Figure", 2);
            foreach (var f in figures) With(f, ("_addObj", Scenes.Obj("Add", f.transform, false)));
            With(stage, ("_figures", figures), ("_winPositions", new[] { 1, 0 }), ("_startPositions", new[] { 0, 1 }), ("_points", new[] { Vector2.zero, new Vector2(100, 0) }),
                ("_canvasGroup", Piece<CanvasGroup>(stage, "Group")));
        });
        Click(figures[0]);
        Click(figures[1]);
        AssertWon(name);
        NoErrors();
    }

    // ---- row 194: Terrible toys hearts ----
    [Fact]
    public void Row194_TerribleToys_heart_taken_swapped_and_placed_in_the_right_slots()
    {
        const string name = "mg_terribletoys";
        MmgTerribleToysSlot[] slots = null;
        Play(name, _ =>
        {
            var stage = Stage<MmgTerribleToysFirstStage>(BuildMg<MgStagedManager>(name));
            var hearts = Piece<Transform>(stage, "Hearts");
            var set = Many<MmgTerribleToysHeart>(hearts, "Heart", 2);
            foreach (var h in set) With(h, ("_highlightImage", Piece<Image>(h, "Highlight")));
            slots = Many<MmgTerribleToysSlot>(stage, "Slot", 2);
            for (int i = 0; i < 2; i++)
            {
                slots[i].transform.localPosition = set[i].transform.localPosition = new Vector3(i * 100, 0);
                With(slots[i], ("_setHeart", set[i]), ("_initialHeart", set[i]), ("_correctHeart", set[1 - i]));
            }
            With(stage, ("_heartSlots", slots.ToList()), ("_setHearts", set.ToList()), ("_hearts", hearts));
        });
        Down(slots[0].gameObject);   // take the heart
        Down(slots[1].gameObject);   // put it here and take this one
        Down(slots[0].gameObject);   // put that one in the emptied slot
        AssertWon(name);
        NoErrors();
    }
}
