/*
 * Plays each DorvaFen mini-game to its win in a scene built in code. Each fact creates only the
 * objects and serialized fields its stage reads, inside PlayMg's setup callback, sometimes with a
 * saved State passed alongside. It then drives pointer input and waits, and finally checks the
 * win, the unlock and that nothing was logged as an error. The static builders return the pieces a
 * fact clicks or drags later. Those results go into locals assigned inside the callback and are
 * read only after PlayMg has returned. Waits in seconds sit between inputs so that animations
 * started by one step end before the next step or the check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MG.Base;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Mini-games of MG/src/DorvaFen, each played to its win in its own scene: shared builders and Album 7 .. London criminals.</summary>
public partial class DorvaFenTests : MgTest
{
    // ---- shared builders ----
    static T Trigger<T>(Transform parent, string name, Vector3 position) where T : Collider2D
    {
        // Makes the collider a trigger, which Unity lets other colliders overlap rather than
        // collide with. It is placed by local position, so the value is relative to parent. Size
        // is left to the caller, as CastleScheme does for its 20 by 20 slot marks and its 20 by
        // 200 wall.
        var c = Piece<T>(parent, name);
        c.isTrigger = true;
        c.transform.localPosition = position;
        return c;
    }

    // ---- Album 7 rotation ----
    [Fact]
    public void AlbumSeven_piece_rotated_upright()
    {
        const string name = "mg_album_7";
        DorvaFen.mg_album_7.Scripts.MgAlbumSevenPuzzlePiece piece = null;
        // The stage holds a single piece whose info starts at 300 degrees, so bringing that one
        // piece upright is the whole puzzle.
        PlayMg(name, _ =>
        {
            var stage = UiStaged<DorvaFen.mg_album_7.Scripts.MgAlbumSevenStage>(name);
            piece = At(Piece<DorvaFen.mg_album_7.Scripts.MgAlbumSevenPuzzlePiece>(stage, "Piece", typeof(Image)), -200, 0);
            var info = With(new DorvaFen.mg_album_7.Scripts.PuzzlePieceInfo(), ("_startAngle", 300));
            // The hover handler is a child of the piece itself, so the click below reaches the
            // piece through its own hierarchy.
            With(piece, ("_puzzlePieceInfo", info), ("_pointerEnterHandler", Piece<PointerEnterHandler>(piece, "Enter")));
            With(stage, ("_puzzlePieces", new List<DorvaFen.mg_album_7.Scripts.MgAlbumSevenPuzzlePiece> { piece }), ("_puzzle", Piece<CanvasGroup>(stage, "Puzzle")));
        });
        // One click is the only input. The 1.2 s that follows must cover whatever turn the click
        // starts, or AssertWon would check before it ends.
        Click(piece);
        Wait(1.2f);
        AssertWon(name);
        NoErrors();
    }

    // ---- Card fight ----
    [Fact]
    public void CardFight_higher_card_played_on_a_zone_scores_the_winning_point()
    {
        const string name = "mg_cardfight";
        DorvaFen.mg_cardfight.Scripts.MgCardFightPlayerHand hand = null;
        DorvaFen.mg_cardfight.Scripts.MgCardFightBaseZone zone = null;
        // The sprite index is the card's value, and the type stays at the enum's default unless
        // given; only the enemy card passes one here.
        DorvaFen.mg_cardfight.Scripts.CardSettings Card(int value, DorvaFen.mg_cardfight.Scripts.CardType type = default) => new() { Value = value, SpriteIndex = value, CardType = type };
        // The saved State starts from a dealt game: 7 and 8 left in the deck, a 14 in the player's
        // hand, an enemy 10, and one zone with base value 6 and no cards on it. With _maxScore set
        // to 1 below, one point from this zone is the whole match.
        var saved = new DorvaFen.mg_cardfight.Scripts.MgCardFightStage.State { IsCardDistributed = true, DeckCardSettings = new() { Card(7), Card(8) },   // a game already dealt
            PlayerHandCardSettings = new() { Card(14) }, EnemyHandCardSettings = new() { Card(10, DorvaFen.mg_cardfight.Scripts.CardType.Enemy) },
            BaseZoneInfos = new() { new() { BaseValue = 6, PlayedCardSettings = new() } } };
        PlayMg(name, s =>
        {
            var stage = Staged<DorvaFen.mg_cardfight.Scripts.MgCardFightStage>(name);
            var table = UiCanvas(stage.transform);
            // The card template gets its own Prefabs object on the table and is handed to the
            // battle manager as _cardPrefab. Its image, hover handler, RectTransform and focus
            // object are wired on the template itself.
            var prefab = Piece<DorvaFen.mg_cardfight.Scripts.MgCardFightCard>(Scenes.Obj("Prefabs", table, false).transform, "Card");
            With(prefab, ("CardSettings", new DorvaFen.mg_cardfight.Scripts.CardSettings()), ("_image", Piece<Image>(prefab, "Image")), ("_pointerEnterHandler", Piece<PointerEnterHandler>(prefab, "Enter")),
                ("_rectTransform", prefab.transform), ("_focusObject", Scenes.Obj("Focus", prefab.transform, false)));
            zone = Piece<DorvaFen.mg_cardfight.Scripts.MgCardFightBaseZone>(table, "Zone", typeof(Image));
            With(zone, ("_playerBase", Piece<Transform>(zone, "PlayerBase")), ("_enemyBase", Piece<Transform>(zone, "EnemyBase")), ("_playerPointText", Piece<TMPro.TextMeshProUGUI>(zone, "PlayerPoint")),
                ("_enemyPointText", Piece<TMPro.TextMeshProUGUI>(zone, "EnemyPoint")), ("_tempParent", table));
            hand = Piece<DorvaFen.mg_cardfight.Scripts.MgCardFightPlayerHand>(table, "PlayerHand");
            // _cards holds 36 null sprites, so every SpriteIndex used here (7, 8, 10 and 14)
            // indexes inside the list even though nothing is drawn.
            var battle = With(Piece<DorvaFen.mg_cardfight.Scripts.MgCardFightBattleManager>(stage, "Battle"), ("_cardPrefab", prefab), ("_cards", new List<Sprite>(new Sprite[36])),
                ("_playerHand", hand), ("_enemyHand", Piece<DorvaFen.mg_cardfight.Scripts.MgCardFightEnemyHand>(table, "EnemyHand")), ("_baseZones", new List<DorvaFen.mg_cardfight.Scripts.MgCardFightBaseZone> { zone }),
                ("_deck", Piece<PointerEventsHandler>(table, "Deck", typeof(PointerEnterHandler))), ("_deckAdd", Piece<Image>(table, "DeckAdd")), ("_deckSpawn", Piece<Transform>(table, "DeckSpawn")),
                ("_playerScoreText", Piece<TMPro.TextMeshProUGUI>(table, "PlayerScore")), ("_enemyScoreText", Piece<TMPro.TextMeshProUGUI>(table, "EnemyScore")));
            // _main is a Spine skeleton named Dealer with no skeleton data assigned; the stage
            // only needs the reference to be there.
            With(stage, ("_maxScore", 1), ("_battleManager", battle), ("_gameGroup", Piece<CanvasGroup>(stage, "Game")), ("_scoreTable", Piece<CanvasGroup>(stage, "Score")),
                ("_main", Piece<Spine.Unity.SkeletonAnimation>(stage, "Dealer")));
            // The table: the zone between the hands, the deck and the scores at the sides.
            foreach (var (part, x, y) in new (string, float, float)[] { ("Zone", 0, 100), ("PlayerHand", 0, -200), ("EnemyHand", 0, 300), ("DeckAdd", 500, 0), ("DeckSpawn", 500, 0),
                ("PlayerScore", -500, -200), ("EnemyScore", -500, 200) }) table.Find(part).localPosition = new Vector3(x, y);
        }, saved);
        // Dragging the player's only card, the 14, onto the single zone is the whole move; 3 s
        // gives the play and its scoring time to run out.
        Drag(hand._cards[0], zone);
        Wait(3f);
        AssertWon(name);
        NoErrors();
    }

    // ---- Castle scheme ----
    /// <summary>Two slots 200 apart and a wall; their triggers are small marks at their centres, the piece's picture (in the first slot) is larger.</summary>
    static DorvaFen.mg_castlescheme.Scripts.MgCastleSchemePiece CastleScheme(string name, float speed)
    {
        // The slots stand 200 apart at x 0 and 200, and the wall stands at x 350. A piece moving
        // right from the first slot passes over the second one before it could reach the wall.
        var stage = UiStaged<DorvaFen.mg_castlescheme.Scripts.MgCastleSchemeStage>(name);
        var slots = new[] { 0f, 200f }.Select((x, i) => Trigger<BoxCollider2D>(stage.transform, "Slot" + i, new Vector3(x, 0)).gameObject.AddComponent<DorvaFen.mg_castlescheme.Scripts.MgCastleSchemeSlot>()).ToArray();
        // Each slot's trigger shrinks to 20 by 20, a mark at its centre, so pointer positions away
        // from the centre miss it.
        foreach (var slot in slots) slot.GetComponent<BoxCollider2D>().size = Vector2.one * 20;
        Trigger<BoxCollider2D>(stage.transform, "Wall", new Vector3(350, 0)).size = new Vector2(20, 200);
        // The 80 by 80 picture contrasts with the collider radius of 10 set below. The body is
        // made kinematic, so gravity and forces leave it where the stage's code puts it.
        var piece = At(Piece<DorvaFen.mg_castlescheme.Scripts.MgCastleSchemePiece>(stage, "Piece", typeof(Image), typeof(CircleCollider2D), typeof(Rigidbody2D)), 0, 0, 80, 80);
        var add = Piece<Image>(piece, "Add");
        // Add is the reference size for telling a tap from a move, so its 50-unit width puts the
        // threshold at 25.
        add.rectTransform.sizeDelta = Vector2.one * 50;   // a move shorter than half its width is a tap
        With(piece, ("_add", add));
        piece.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
        piece.GetComponent<CircleCollider2D>().radius = 10;
        // _correctSlotId 1 names the second slot as the piece's goal. The speed comes from the
        // caller: 600 for the quick slide and 100 for the one that gets reset.
        With(stage, ("_pieceGroups", new[] { With(new DorvaFen.mg_castlescheme.Scripts.PieceGroup(), ("_piece", piece), ("_correctSlotId", 1)) }), ("_slots", slots),
            ("_slotsGroup", Piece<CanvasGroup>(stage, "Slots")), ("_pieceMovementSpeed", speed));
        return piece;
    }

    /// <summary>A click on the piece's picture (off the slot's mark), then one 120 to the right of it: a flick to the right.</summary>
    static void Flick(DorvaFen.mg_castlescheme.Scripts.MgCastleSchemePiece piece)
    {
        // Both clicks are 30 right and 30 above the piece's centre, so they fall on the picture
        // but outside the 10-radius collider and the slot's mark. The second click is 120 further
        // right, well over the 25-unit tap limit. The two frames between them keep the clicks on
        // separate frames.
        ClickAt(piece.transform.position + new Vector3(30, 30));
        Frames(2);
        ClickAt(piece.transform.position + new Vector3(150, 30));
    }

    [Fact]
    public void CastleScheme_piece_slides_through_a_free_slot_to_the_wall()
    {
        const string name = "mg_castlescheme";
        DorvaFen.mg_castlescheme.Scripts.MgCastleSchemePiece piece = null;
        // At speed 600 one second is enough for the flick to carry the piece through the free slot
        // to the wall.
        PlayMg(name, s => piece = CastleScheme(name, 600f));
        Flick(piece);
        Wait(1f);
        AssertWon(name);
        NoErrors();
    }

    [Fact]
    public void CastleScheme_reset_while_the_piece_slides_puts_it_back_and_it_slides_again()
    {
        const string name = "mg_castlescheme";
        DorvaFen.mg_castlescheme.Scripts.MgCastleSchemePiece piece = null;
        // Speed 100 is slow enough that a reset 0.3 s after the flick meets the piece while it is
        // still moving.
        PlayMg(name, s => piece = CastleScheme(name, 100f));
        Flick(piece);
        Wait(0.3f);
        Click(MgReset);   // while it slides towards the second slot
        Wait(1.5f);
        Assert.Equal(Vector3.zero, piece.transform.localPosition);   // back in the first slot, and still
        // Checking the parent's name shows the reset put the piece back under the first slot, not
        // just at local zero under some other parent.
        Assert.Equal("Slot0", piece.transform.parent.name);
        // A second flick from the restored spot must behave like the first; 4 s at the slower
        // speed gives it time to reach the wall.
        Flick(piece);
        Wait(4f);
        AssertWon(name);
        NoErrors();
    }

    // ---- Coin distribution ----
    /// <summary>The field (the back, width by 400, the aim on it) at the centre with a target there for each wind direction given, the sliders
    /// right of it, the wind bar above.</summary>
    static (DorvaFen.mg_coindistribution.Scripts.MgCoinDistributionStage stage, Slider[] sliders, PointerEventsHandler back, Image fill) CoinField(string name, float width, params int[] windDirections)
    {
        var stage = UiStaged<DorvaFen.mg_coindistribution.Scripts.MgCoinDistributionStage>(name);
        // The back is width wide and 400 high and takes the throw; the aim and targets lie over
        // it.
        var back = At(Piece<PointerEventsHandler>(stage, "Back", typeof(Image)), 0, 0, width, 400);
        var aim = Piece<DorvaFen.mg_coindistribution.Scripts.MgCoinDistributionAim>(stage, "Aim");
        var aimImage = At(Piece<Image>(aim, "Image"), 0, 0, 20, 20);
        aimImage.raycastTarget = false;   // a mark over the back, which takes the throw
        // The three sliders share one x, width / 2 + 200 (400 for a 400-wide field, 500 for 600),
        // and step down 100 apart at y 100, 0 and -100.
        var sliders = Many<Slider>(stage, "Slider", 3, typeof(Image));
        for (int i = 0; i < 3; i++) At(sliders[i], width / 2 + 200, 100 - 100 * i, 200, 30);
        // There is one TargetGroup per wind direction given, each with its own Target and empty
        // EndSteps. CoinField(name, 400, 1) yields one target, and CoinField(name, 600, 0, 0)
        // yields two.
        var targets = windDirections.Select(d => With(new DorvaFen.mg_coindistribution.Scripts.TargetGroup { EndSteps = new() }, ("Target", Piece<Transform>(stage, "Target")), ("_windDirection", d))).ToArray();
        // The wind bar's Fill image is returned so a fact can read its fillAmount and its turn to
        // learn the wind shown.
        var fill = Piece<Image>(At(Piece<RectTransform>(stage, "WindBar"), 0, 280, 300, 20), "Fill");
        // A single WindAnimations entry with empty right and left lists gives the stage something
        // to index without any animation to play.
        With(stage, ("_sliders", sliders), ("_aim", With(aim, ("_image", aimImage))), ("_targetGroups", targets),
            ("_backInput", back), ("_stageGroup", Piece<CanvasGroup>(stage, "Group")), ("_windBarFill", fill),
            ("_windAnimations", new[] { new DorvaFen.mg_coindistribution.Scripts.WindAnimations { RightWindAnimations = new(), LeftWindAnimations = new() } }));
        return (stage, sliders, back, fill);
    }

    [Fact]
    public void CoinDistribution_sliders_aim_at_the_target_and_the_throw_hits()
    {
        const string name = "mg_coindistribution";
        Slider[] sliders = null;
        PointerEventsHandler back = null;
        // A 400-wide field and one target with wind direction 1; the stage and the fill are
        // discarded here.
        PlayMg(name, s => (_, sliders, back, _) = CoinField(name, 400, 1));
        Drag(sliders[0], SliderPoint(sliders[0], 0.5f));   // up to the target's height
        Drag(sliders[1], SliderPoint(sliders[1], 0.5f));   // across to it
        // The click goes to the back, the throw's input; the aim image was made non-raycast so it
        // cannot take the click instead.
        Click(back);
        AssertWon(name);
        NoErrors();
    }

    [Fact]
    public void CoinDistribution_throws_in_alternating_wind_hit_aimed_by_the_wind_shown()
    {
        const string name = "mg_coindistribution";
        Slider[] sliders = null;
        PointerEventsHandler back = null;
        Image fill = null;
        // Seeding UnityEngine.Random makes any wind the game draws from it repeat on every run, so
        // the aim computed below stays the same.
        UnityEngine.Random.InitState(1);
        PlayMg(name, s =>
        {
            DorvaFen.mg_coindistribution.Scripts.MgCoinDistributionStage stage;
            (stage, sliders, back, fill) = CoinField(name, 600, 0, 0);
            // Wind strength is drawn between 0.2 and 0.8, and targets can sit up to 300 off
            // centre.
            With(stage, ("_minWindValue", 0.2f), ("_maxWindValue", 0.8f), ("_maxTargetOffset", 300f));
        });
        // The height slider is set once to its middle and keeps that value for both throws.
        Drag(sliders[0], SliderPoint(sliders[0], 0.5f));
        for (int i = 0; i < 2; i++)
        {
            // The bar unturned is a right wind, which carries the coin right: the aim goes left of the target by the wind shown.
            var x = (fill.transform.eulerAngles.z == 0 ? -1 : 1) * fill.fillAmount * 300;
            // Worked case: an unturned bar filled to 0.5 gives x = -1 * 0.5 * 300 = -150, and the
            // slider goes to 0.5 - 150 / 580, about 0.24. A turned bar at 0.5 gives about 0.76
            // instead. The bar is read again on each pass, so the second throw follows the wind
            // shown after the first.
            Drag(sliders[1], SliderPoint(sliders[1], 0.5f + x / 580));
            Click(back);
        }
        AssertWon(name);
        NoErrors();
    }

    // ---- Constance's story (two stages: story, then swaps) ----
    static (PointerEventsHandler next, DorvaFen.mg_constancesstory.Scripts.MgConstancesStorySwapItem[] items) StoryStage<S>(MgManager mg, string stageName, object animationNames, float y, int count = 2)
        where S : AMgStageControllerBase
    {
        // The pictures side by side at height y, the next-line button right of them.
        var stage = Stage<S>(mg, stageName);
        // Swap parts (the temporary parent and the wrong-drop zone) live on each stage's own
        // controller, so the two stages never share one.
        var swap = With(Piece<DorvaFen.mg_constancesstory.Scripts.MgConstancesStorySwapController>(stage, "Swap"), ("_tempParent", stage.transform), ("_wrongZone", Piece<PointerEventsHandler>(stage, "WrongZone")));
        // Containers are 300 apart and centred on zero: a count of 2 gives x -150 and 150, and a
        // count of 3 gives -300, 0 and 300, all at height y.
        var containers = Many<DorvaFen.mg_constancesstory.Scripts.MgConstancesStoryContainer>(stage, "Container", count).Select((c, i) => At(c, 300 * i - 150 * (count - 1), y)).ToArray();
        // Each picture is a child of its own container, with its hover handler and an empty info.
        // Its outline and light objects are built with the default call, while the correct-state
        // and click objects pass false.
        var items = containers.Select(c => With(Piece<DorvaFen.mg_constancesstory.Scripts.MgConstancesStorySwapItem>(c, "Picture", typeof(Image)), ("_pointerEnterHandler", Piece<PointerEnterHandler>(c, "Enter")),
            ("_swapItemInfo", new DorvaFen.mg_constancesstory.Scripts.MgConstancesStorySwapItemInfo()), ("_outLine", Scenes.Obj("Outline", c.transform)), ("_light", Scenes.Obj("Light", c.transform)),
            ("_correctOutLine", Scenes.Obj("CorrectOutline", c.transform, false)), ("_correctLight", Scenes.Obj("CorrectLight", c.transform, false)), ("_clickLight", Scenes.Obj("Click", c.transform, false)))).ToArray();
        // Containers and pictures are paired by index, so container i holds picture i.
        for (int i = 0; i < count; i++) With(containers[i], ("_swapItem", items[i]));
        // The next-line button sits at x 400 on the stage's row and is returned for the fact to
        // press.
        var next = At(Piece<PointerEventsHandler>(stage, "Next", typeof(Image)), 400, y);
        // The transcription has one dialogue with one localization key and no audio clips, so the
        // story is a single line.
        var dialogue = With(Piece<DorvaFen.mg_constancesstory.Scripts.DialogueTranscription>(stage, "Transcription"), ("_textField", Piece<TMPro.TextMeshProUGUI>(stage, "Text")),
            ("_nextDialogueLineButton", next), ("_previousDialogueLineButton", Piece<PointerEventsHandler>(stage, "Previous")), ("_nextDialogueLineButtonLight", Scenes.Obj("NextLight", stage.transform, false)),
            ("_dialogues", new List<DorvaFen.mg_constancesstory.Scripts.Dialogue> { With(new DorvaFen.mg_constancesstory.Scripts.Dialogue(), ("_audioClips", new List<AudioClip>()), ("_localizationKeys", new List<string> { "line" })) }));
        // Reflection fills every public field of the animation-names object. String fields get
        // their own field name, and every other field gets a one-element array holding "lipsync".
        // Taking the object as object lets one helper serve both stage types.
        foreach (var f in animationNames.GetType().GetFields()) f.SetValue(animationNames, f.FieldType == typeof(string) ? f.Name : new[] { "lipsync" });
        // Each container's correct place is the next one, wrapping round. With two, containers 0
        // and 1 trade places; with three, 0 belongs in 1, 1 in 2 and 2 in 0. Which field takes the
        // animation names depends on whether S is the first-stage type.
        With(stage, ("_swapElements", Piece<CanvasGroup>(stage, "SwapElements")), ("_dialoguePanel", Piece<CanvasGroup>(stage, "DialoguePanel")), ("_swapController", swap),
            ("_containersInfo", containers.Select((c, i) => new DorvaFen.mg_constancesstory.Scripts.ContainersInfo { Container = c, CorrectContainer = containers[(i + 1) % count] }).ToList()),
            (typeof(S) == typeof(DorvaFen.mg_constancesstory.Scripts.MgConstancesStoryFirstStage) ? "_firstStageAnimationNames" : "_secondStageAnimationNames", animationNames),
            ("_main", Piece<Spine.Unity.SkeletonAnimation>(stage, "Constance")), ("_dialogueTranscription", dialogue));
        return (next, items);
    }

    [Fact]
    public void ConstancesStory_story_heard_then_pictures_swapped_twice()
    {
        const string name = "mg_constancesstory";
        (PointerEventsHandler next, DorvaFen.mg_constancesstory.Scripts.MgConstancesStorySwapItem[] items)[] stages = null;
        PlayMg(name, s =>
        {
            // Both stages hang under one staged manager, the first at height 150 and the second at
            // -150, so their buttons and pictures never overlap.
            var mg = UiMg<DorvaFen.mg_constancesstory.Scripts.MgConstancesStoryStagedManager>(name);
            stages = new[] { StoryStage<DorvaFen.mg_constancesstory.Scripts.MgConstancesStoryFirstStage>(mg, "Stage1", new DorvaFen.mg_constancesstory.Scripts.FirstStageAnimationNames(), 150),
                StoryStage<DorvaFen.mg_constancesstory.Scripts.MgConstancesStorySecondStage>(mg, "Stage2", new DorvaFen.mg_constancesstory.Scripts.SecondStageAnimationNames(), -150) };
            // The second stage is found through the next button's parent, which relies on that
            // button being created directly under the stage. Its _onEnableEvent becomes the
            // OnEnableEvent on the manager's WinAction.
            With(stages[1].next.transform.parent.GetComponent<DorvaFen.mg_constancesstory.Scripts.MgConstancesStorySecondStage>(), ("_onEnableEvent", mg.WinAction.GetComponent<OnEnableEvent>()));
        });
        // The stages are played in their order: the story's button, a wait, then the two pictures
        // clicked in turn. With two containers that pair is exactly each picture's correct move.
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

    [Fact]
    public void ConstancesStory_one_of_three_pictures_placed_then_skipped_leaves_the_game_unlocked()
    {
        const string name = "mg_constancesstory";
        (PointerEventsHandler next, DorvaFen.mg_constancesstory.Scripts.MgConstancesStorySwapItem[] items) stage = default;
        // Only the first stage is built, with three containers, so one swap of the first two
        // pictures cannot finish it.
        PlayMg(name, s => stage = StoryStage<DorvaFen.mg_constancesstory.Scripts.MgConstancesStoryFirstStage>(UiMg<DorvaFen.mg_constancesstory.Scripts.MgConstancesStoryStagedManager>(name),
            "Stage1", new DorvaFen.mg_constancesstory.Scripts.FirstStageAnimationNames(), 150, 3));
        Click(stage.next);
        Wait(2f);
        Click(stage.items[0]);   // the first picture into its place, the second into the first's
        Click(stage.items[1]);
        Wait(2f);
        // The skip button is only pressed once SkipHintTimerManager reports the skip loaded; Until
        // polls for that.
        Until(SkipHintTimerManager.IsSkipLoaded, "the skip charge", 20000);
        Click(MgSkip);           // the two left move to their places
        AssertWon(name);
        // Unlocked after the win shows the skip's finishing moves left input free.
        Unlocked();
        NoErrors();
    }

    // ---- Doctor's notes ----
    [Fact]
    public void DoctorNotes_note_placed_then_the_last_page_turned()
    {
        const string name = "mg_doctornotes";
        DorvaFen.mg_doctornotes.Scripts.MgDoctorNotesPiece piece = null;
        DorvaFen.mg_doctornotes.Scripts.MgDoctorNotesSlot slot = null;
        Button right = null;
        PlayMg(name, s =>
        {
            var stage = UiStaged<DorvaFen.mg_doctornotes.Scripts.MgDoctorNotesStage>(name);
            // The note left of the page's line (its slot, the line's text), the page buttons below.
            piece = At(Piece<DorvaFen.mg_doctornotes.Scripts.MgDoctorNotesPiece>(stage, "Piece"), -250, 0);
            With(piece, ("_image", Piece<Image>(piece, "Image")));
            // The slot is 200 by 60 with a text of the same size, so the drop lands on a
            // line-sized area right of the note.
            slot = At(Piece<DorvaFen.mg_doctornotes.Scripts.MgDoctorNotesSlot>(stage, "Slot"), 150, 50, 200, 60);
            With(slot, ("_text", At(Piece<TMPro.TextMeshProUGUI>(slot, "Text"), 0, 0, 200, 60)));
            var group = With(new DorvaFen.mg_doctornotes.Scripts.MgDoctorNotesStage.PuzzlesGroups(), ("_piece", piece), ("_slot", slot));
            // Two pages with empty forward and back animations, and _isClickStage on. The right
            // button is captured through the assignment inside the tuple, so the fact can press it
            // later.
            With(stage, ("_puzzlesGroups", new[] { group }), ("_pages", Many<CanvasGroup>(stage, "Page", 2)), ("_leftButton", At(Btn(stage, "Left"), -300, -200)), ("_rightButton", right = At(Btn(stage, "Right"), 300, -200)),
                ("_pagesAnimation", Enumerable.Range(0, 2).Select(_ => new DorvaFen.mg_doctornotes.Scripts.MgDoctorNotesStage.PageAnimation { ForwardSteps = new(), BackSteps = new() }).ToArray()),
                ("_noteBook", Piece<CanvasGroup>(stage, "Notebook")), ("_isClickStage", true));
        });
        Assert.False(right.interactable);   // the last page opens once every note is placed
        // Placing the only note is what the earlier check waits on. After it, the same right
        // button that was disabled is pressed to turn to the last page.
        PickDrop(piece, slot);
        Click(right);
        AssertWon(name);
        NoErrors();
    }

    // ---- Dog assembling ----
    [Fact]
    public void DogAssembling_bone_turned_upright_and_dropped_on_the_skeleton()
    {
        const string name = "mg_dogassembling";
        DorvaFen.mg_dogassembling.Scripts.MgDogAssemblingPuzzlePiece bone = null;
        DorvaFen.mg_dogassembling.Scripts.MgDogAssemblingBaseZone zone = null;
        Button right = null;
        PlayMg(name, s =>
        {
            var stage = UiStaged<DorvaFen.mg_dogassembling.Scripts.MgDogAssemblingStage>(name);
            // The bone left, its place on the skeleton right, the turn buttons below.
            var holder = At(Piece<RectTransform>(stage, "BoneHolder"), -200, 0);
            // The bone sits inside its holder, and the holder is passed as _parent, giving the
            // bone a home inside the holder.
            bone = Piece<DorvaFen.mg_dogassembling.Scripts.MgDogAssemblingPuzzlePiece>(holder, "Bone", typeof(PointerEnterHandler));
            With(bone, ("_puzzlePieceInfo", new DorvaFen.mg_dogassembling.Scripts.PuzzlePieceInfo()), ("_image", Piece<Image>(bone, "Image")), ("_parent", holder));
            zone = At(Piece<DorvaFen.mg_dogassembling.Scripts.MgDogAssemblingBaseZone>(stage, "Zone", typeof(Image)), 200, 0);
            var main = Piece<Spine.Unity.SkeletonAnimation>(stage, "Dog");
            // The Dog skeleton starts inactive; _startAnim hands the stage the name "start".
            main.gameObject.SetActive(false);
            With(stage, ("_puzzleGroup", Piece<CanvasGroup>(stage, "Puzzle")), ("_dog", Piece<CanvasGroup>(stage, "DogGroup")), ("_collar", Piece<Image>(stage, "Collar")),
                ("_boneDependencies", new[] { new DorvaFen.mg_dogassembling.Scripts.BoneDependency { PuzzlePiece = bone, Bone = Piece<Image>(stage, "Skeleton"), Zone = zone } }),
                ("_leftButton", At(Btn(stage, "Left"), -100, -200)), ("_rightButton", right = At(Btn(stage, "Right"), 100, -200)), ("_main", main), ("_startAnim", "start"));
        });
        // At most six presses: at 60 degrees each, six turns make a full circle, so any start
        // angle that is a multiple of 60 reaches 0 within them. The loop stops as soon as
        // CurrentAngle reads 0, and 0.6 s lets each turn end before the angle is read again.
        for (int i = 0; i < 6 && bone.GetPuzzlePieceInfo.CurrentAngle != 0; i++)
        {
            Click(right);   // every piece turns 60 degrees
            Wait(0.6f);
        }
        PickDrop(bone, zone);
        AssertWon(name);
        NoErrors();
    }

    [Fact]
    public void DogAssembling_bone_placed_then_arrow_pressed_stays_placed_after_a_return()
    {
        const string name = "mg_dogassembling";
        DorvaFen.mg_dogassembling.Scripts.MgDogAssemblingPuzzlePiece[] bones = null;
        DorvaFen.mg_dogassembling.Scripts.MgDogAssemblingBaseZone[] zones = null;
        Button right = null;
        // The State skips the start animation and restores the first bone at 0 and the second at
        // 60, so only the second needs turning.
        var saved = new DorvaFen.mg_dogassembling.Scripts.MgDogAssemblingStage.State { IsStartAnimationPlayed = true,   // the first bone upright, the second turned
            PuzzlePieceInfo = new() { new() { CurrentAngle = 0 }, new() { CurrentAngle = 60 } } };
        PlayMg(name, s =>
        {
            var stage = UiStaged<DorvaFen.mg_dogassembling.Scripts.MgDogAssemblingStage>(name);
            // The bones left, their places on the skeleton right, the turn buttons below.
            var holders = Many<RectTransform>(stage, "BoneHolder", 2).Select((h, i) => At(h, -200, 150 - 300 * i)).ToArray();
            bones = holders.Select(h => Piece<DorvaFen.mg_dogassembling.Scripts.MgDogAssemblingPuzzlePiece>(h, "Bone", typeof(PointerEnterHandler))).ToArray();
            for (int i = 0; i < 2; i++) With(bones[i], ("_puzzlePieceInfo", new DorvaFen.mg_dogassembling.Scripts.PuzzlePieceInfo()), ("_image", Piece<Image>(bones[i], "Image")), ("_parent", holders[i]));
            zones = Many<DorvaFen.mg_dogassembling.Scripts.MgDogAssemblingBaseZone>(stage, "Zone", 2, typeof(Image)).Select((z, i) => At(z, 200, 150 - 300 * i)).ToArray();
            // Each BoneDependency ties bone i to zone i and its own skeleton image, Skeleton0 or
            // Skeleton1.
            With(stage, ("_puzzleGroup", Piece<CanvasGroup>(stage, "Puzzle")), ("_dog", Piece<CanvasGroup>(stage, "DogGroup")), ("_collar", Piece<Image>(stage, "Collar")),
                ("_boneDependencies", Enumerable.Range(0, 2).Select(i => new DorvaFen.mg_dogassembling.Scripts.BoneDependency { PuzzlePiece = bones[i], Bone = Piece<Image>(stage, "Skeleton" + i), Zone = zones[i] }).ToArray()),
                ("_leftButton", At(Btn(stage, "Left"), -100, -330)), ("_rightButton", right = At(Btn(stage, "Right"), 100, -330)));
        }, saved);
        // The first bone is already upright, so it can be dropped onto its zone at once.
        PickDrop(bones[0], zones[0]);
        Wait(0.5f);
        Click(right);   // the second bone turns, and the bones are saved
        Wait(0.6f);
        // Leaving for the first standard level and coming back reloads the game from the state the
        // arrow click saved; five frames let the reload run before the checks.
        GoTo(BootScene.FirstSceneStandartLevel);
        GoTo(name);
        Frames(5);
        Unlocked();
        Assert.False(bones[0].gameObject.activeSelf, "the placed bone is back among the loose ones");
        NoErrors();
    }

    // ---- Fight with ghosts (chain shooter) ----
    // The stage with a round for each of the health points given, each with its own ghost and path; returns its chain, gun, ghosts and health fills.
    static (DorvaFen.mg_fightwithghosts.Scripts.MgFightWithGhostsGameController game, Transform gun, Spine.Unity.SkeletonAnimation[] ghosts, GameObject[] fills) FightWithGhosts(string name, params int[] health)
    {
        // The ball template lives under its own Prefabs object with a kinematic body and BallSize
        // 1, and the spawn controller receives it as _ball.
        var stage = Staged<DorvaFen.mg_fightwithghosts.Scripts.MgFightWithGhostsStage>(name);
        var ball = Piece<DorvaFen.mg_fightwithghosts.Scripts.MgFightWithGhostsBall>(Scenes.Obj("Prefabs", stage.transform, false).transform, "Ball", typeof(CircleCollider2D), typeof(Rigidbody2D));
        ball.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
        ball.BallSize = 1;
        With(ball, ("_circleCollider", ball.GetComponent<CircleCollider2D>()), ("_ball", Piece<Image>(ball, "Image")));
        var spawn = With(Piece<DorvaFen.mg_fightwithghosts.Scripts.MgFightWithGhostsSpawnController>(stage, "Spawn"), ("_ball", ball));
        // Four control points at y 2 and x -7, -2, 2 and 7 are shared by every round. There is one
        // PathContainer per health entry, so each round's path follows the same line.
        var points = new[] { -7f, -2f, 2f, 7f }.Select((x, i) => { var p = Piece<Transform>(stage, "Point" + i); p.position = new Vector3(x, 2); return p; }).ToList();
        var path = With(Piece<DorvaFen.mg_fightwithghosts.Scripts.PathController>(stage, "Path"), ("_pathContainers", health.Select(_ =>
            With(new DorvaFen.mg_fightwithghosts.Scripts.PathContainer(), ("_controlPoints", points))).ToList()));
        var gun = Piece<Transform>(stage, "Gun");
        // The gun is placed in world units at (0, -3), below the path's line at y 2.
        gun.position = new Vector3(0, -3);
        // The input area over the field, in a canvas drawn over the chain's balls.
        var field = UiCanvas(stage.transform);
        field.GetComponent<Canvas>().sortingOrder = 1;
        // A shot travels 800 units: a miss leaves the screen (384 units above and below the camera), slow enough to meet the small balls.
        var shooting = With(Piece<DorvaFen.mg_fightwithghosts.Scripts.MgFightWithGhostsBallShootingController>(stage, "Shooting"), ("_distanceToTravel", 800), ("_spawnController", spawn),
            ("_gundEndTransform", gun), ("_inputArea", At(Piece<PointerEventsHandler>(field, "Input", typeof(Image)), 0, 0, 600, 300)), ("_light", Piece<Image>(stage, "Light").gameObject),
            ("_arrow", Piece<Image>(stage, "Arrow").gameObject), ("_arrowLight", Piece<Image>(stage, "ArrowLight")));
        // _timeMoveToIndexPath 2 and a gap of 0.05 between balls are the chain's timing and
        // spacing.
        var game = With(Piece<DorvaFen.mg_fightwithghosts.Scripts.MgFightWithGhostsGameController>(stage, "Game"), ("_timeMoveToIndexPath", 2f), ("_gapBetweenBallsSize", 0.05f),
            ("_pathController", path), ("_spawnController", spawn), ("_shootingController", shooting));
        var ghosts = Many<Spine.Unity.SkeletonAnimation>(stage, "Ghost", health.Length);
        // There is one health fill per point of the largest health given: (1) yields one and (1,
        // 1, 2) yields two, shared by all rounds.
        var fills = Enumerable.Range(0, health.Max()).Select(i => Scenes.Obj("Hp" + i, stage.transform)).ToArray();
        // Each Turn pairs its own CanvasGroup and health with ghost i, and ghost i also gets an
        // Animations entry with the names static, attack and end. The player may shoot at most 20
        // times, with one null attack sound.
        With(stage, ("_turns", health.Select((hp, i) => new DorvaFen.mg_fightwithghosts.Scripts.Turn { CanvasGroup = Piece<CanvasGroup>(stage, "Turn" + i), HealthPoints = hp,
                SkeletonAnimations = new() { new() { Skeleton = ghosts[i] } } }).ToList()), ("_maxPlayerShotCount", 20), ("_gameController", game), ("_shootingController", shooting),
            ("_balls", Piece<CanvasGroup>(stage, "Balls")), ("_progressBarHpFills", fills), ("_progressBarTotalHps", Many<Image>(stage, "Total", health.Length)),
            ("_dangerScreen", Scenes.Obj("Danger", stage.transform, false)), ("_attackSounds", new List<AudioClip> { null }),
            ("_animations", ghosts.Select(g => new DorvaFen.mg_fightwithghosts.Scripts.Animations { Skeleton = g, Static = "static", Attack = "attack", EndAnimation = "end" }).ToList()));
        return (game, gun, ghosts, fills);
    }

    // The player shoots (at most 12 shots) until done. They see the ball in the gun and the chain's colours: aim at a ball of that colour, best one
    // with a same-coloured neighbour (a hit), else one alone (the shot joins it, making a pair); with none, shoot away to get the next colour.
    static void ShootGhosts(DorvaFen.mg_fightwithghosts.Scripts.MgFightWithGhostsGameController game, Transform gun, Func<bool> done)
    {
        // The chain is read through the game controller's private _balls field by reflection,
        // once, and its current value is fetched on every shot.
        var chainField = typeof(DorvaFen.mg_fightwithghosts.Scripts.MgFightWithGhostsGameController).GetField("_balls", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        Wait(4f);   // the chain rolls in (it reaches the path's end after 28 s)
        for (int shot = 0; shot < 12 && !done(); shot++)
        {
            // The colour to match is that of the ball currently under the gun.
            var colour = gun.GetComponentInChildren<DorvaFen.mg_fightwithghosts.Scripts.MgFightWithGhostsBall>().GetColor;
            var chain = (List<DorvaFen.mg_fightwithghosts.Scripts.MgFightWithGhostsBall>)chainField.GetValue(game);
            bool Same(int i) => i >= 0 && i < chain.Count && chain[i].GetColor == colour;
            // Indices matching the colour are ranked with those that have a same-coloured
            // neighbour first; the stable sort keeps index order within each group. For a red shot
            // and a chain of blue, red, red, green, both reds have a neighbour and index 1 wins.
            // For a chain of red, blue, index 0 is picked alone. With no match the cast to int?
            // yields null.
            var target = Enumerable.Range(0, chain.Count).Where(Same).OrderByDescending(i => Same(i - 1) || Same(i + 1)).Cast<int?>().FirstOrDefault();
            // A target is hit 0.25 to the right of its centre. With no target the click goes to
            // (0, -10), below the gun at y -3, which shoots the ball away.
            ClickAt(target == null ? new Vector3(0, -10) : chain[target.Value].transform.position + new Vector3(0.25f, 0));
            Frames(2);
            // Two frames let the shot start before Until waits for the lock to lift, so the next
            // shot reads a settled chain.
            Until(() => !LockController.Instance.IsLocked, "the shot and the chain to settle");
        }
    }

    [Fact]
    public void FightWithGhosts_shot_into_a_same_coloured_pair_of_the_chain_defeats_the_ghost()
    {
        const string name = "mg_fightwithghosts";
        (DorvaFen.mg_fightwithghosts.Scripts.MgFightWithGhostsGameController game, Transform gun, Spine.Unity.SkeletonAnimation[], GameObject[]) fight = default;
        // A single round with 1 health; shooting stops as soon as the win event is recorded.
        PlayMg(name, s => fight = FightWithGhosts(name, 1));
        ShootGhosts(fight.game, fight.gun, () => PlayerInfo.Instance.IsEventDone(name, "win_" + name));
        AssertWon(name);
        NoErrors();
    }

    [Fact]
    public void FightWithGhosts_round_loaded_ends_its_own_ghost_and_a_reset_restores_the_next_rounds_health()
    {
        const string name = "mg_fightwithghosts";
        (DorvaFen.mg_fightwithghosts.Scripts.MgFightWithGhostsGameController game, Transform gun, Spine.Unity.SkeletonAnimation[] ghosts, GameObject[] fills) fight = default;
        // The player left in the second of three rounds and comes back.
        PlayMg(name, s => fight = FightWithGhosts(name, 1, 1, 2), new DorvaFen.mg_fightwithghosts.Scripts.MgFightWithGhostsStage.State { CurrentTurn = 1 });
        // The round counts as done once stage 0's serialized saved state contains "CurrentTurn":2,
        // meaning the loaded second round has ended.
        ShootGhosts(fight.game, fight.gun, () => SavedState(name).GetSerializedStageState(0).Contains("\"CurrentTurn\":2"));
        Unlocked();
        // The ghost just beaten played its end and is gone; the first round's ghost is untouched.
        Assert.Equal(new[] { true, false }, fight.ghosts.Take(2).Select(g => g.gameObject.activeSelf));

        Click(MgReset);   // the third round starts again, its ghost at its full health of 2
        Unlocked();
        // With healths of 1, 1 and 2 there are two fills, and both must be shown again for the
        // third round's 2 points.
        Assert.All(fight.fills, f => Assert.True(f.activeSelf));
        NoErrors();
    }

    // ---- Fight with Harley Quin ----
    static DorvaFen.mg_fightwithharleyquin.Scripts.MgFightWithHarleyQuinClickItem[] HarleyQuin(string name, out Image playerHealth)
    {
        var stage = UiStaged<DorvaFen.mg_fightwithharleyquin.Scripts.MgFightWithHarleyQuinStage>(name);
        // Two click items at x -150 and 150, y -150, each using its own Image as _image.
        var items = Many<DorvaFen.mg_fightwithharleyquin.Scripts.MgFightWithHarleyQuinClickItem>(stage, "Item", 2, typeof(Image));
        for (int i = 0; i < 2; i++) With(At(items[i], 300 * i - 150, -150), ("_image", items[i].GetComponent<Image>()));
        // The single click group has one wrong sprite and empty correct and wrong steps, so a pick
        // only moves the health bars.
        var group = With(new DorvaFen.mg_fightwithharleyquin.Scripts.ClickGroup(), ("_wrongItems", new Sprite[1]), ("_correctSteps", new List<ActionStep>()), ("_wrongSteps", new List<ActionStep>()));
        With(stage, ("_playerProgressBar", playerHealth = Piece<Image>(stage, "Player")), ("_enemyProgressBar", Piece<Image>(stage, "Enemy")), ("_clickSequence", new[] { group }),
            ("_clickItems", items), ("_task", Piece<Image>(stage, "Task")), ("_gameGroup", Piece<CanvasGroup>(stage, "Group")));
        return items;
    }

    [Fact]
    public void HarleyQuin_right_item_picked()
    {
        const string name = "mg_fightwithharleyquin";
        DorvaFen.mg_fightwithharleyquin.Scripts.MgFightWithHarleyQuinClickItem[] items = null;
        PlayMg(name, s => items = HarleyQuin(name, out _));
        // Item 0 is the right pick, and one right pick finishes the only group.
        Click(items[0]);
        AssertWon(name);
        NoErrors();
    }

    [Fact]
    public void HarleyQuin_wrong_item_costs_the_last_hp_and_restarts_the_fight()
    {
        const string name = "mg_fightwithharleyquin";
        DorvaFen.mg_fightwithharleyquin.Scripts.MgFightWithHarleyQuinClickItem[] items = null;
        Image health = null;
        PlayMg(name, _ => items = HarleyQuin(name, out health));
        // Item 1 is wrong: the player's bar is empty at once, full again after 2 s, and no win has
        // been recorded, so the fight starts over and item 0 still wins it.
        Click(items[1]);
        Assert.Equal(0f, health.fillAmount);
        Wait(2f);
        Assert.Equal(1f, health.fillAmount);   // reset: full health again
        Assert.False(PlayerInfo.Instance.IsEventDone(name, "win_" + name));
        Click(items[0]);
        AssertWon(name);
        NoErrors();
    }

    // ---- Final battle units ----
    [Fact]
    public void FinalBattle_swordsman_placed_in_reach_of_the_enemy_defeats_it()
    {
        const string name = "mg_finalbattle";
        DorvaFen.mg_finalbattle.Scripts.MgFinalBattleSwordsman swordsman = null;
        DorvaFen.mg_finalbattle.Scripts.MgFinalBattleBaseZone sea = null;
        PlayMg(name, s =>
        {
            var stage = UiStaged<DorvaFen.mg_finalbattle.Scripts.MgFinalBattleStage>(name);
            // The swordsman left, the sea zone right of the centre, the enemy beyond it.
            sea = With(At(Piece<DorvaFen.mg_finalbattle.Scripts.MgFinalBattleBaseZone>(stage, "Sea", typeof(Image)), 100, 0, 150, 150), ("BaseZoneInfo", new DorvaFen.mg_finalbattle.Scripts.BaseZoneInfo()));
            var enemy = At(Piece<DorvaFen.mg_finalbattle.Scripts.MgFinalBattleEnemyUnit>(stage, "Enemy", typeof(BoxCollider2D), typeof(Rigidbody2D)), 250, 0);
            // The enemy's body is kinematic with an 80 by 80 box, so the swordsman's trigger area
            // can overlap it without physics pushing it.
            enemy.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            enemy.GetComponent<BoxCollider2D>().size = Vector2.one * 80;
            With(enemy, ("EnemyUnitInfo", new DorvaFen.mg_finalbattle.Scripts.EnemyUnitInfo { StartHealthPoints = 5 }), ("_deathIcon", Piece<Image>(stage, "Death")), ("_health", Piece<TMPro.TextMeshProUGUI>(stage, "Health")));
            swordsman = At(Piece<DorvaFen.mg_finalbattle.Scripts.MgFinalBattleSwordsman>(stage, "Swordsman"), -250, 0);
            // The swordsman's reach, shown while it is over a zone: pictures and a trigger area (on the Ignore Raycast layer) the pointer passes through.
            var range = Scenes.Obj("Zone", swordsman.transform, false);
            range.layer = 2;
            range.AddComponent<Image>().raycastTarget = false;
            var reach = range.AddComponent<CircleCollider2D>();
            reach.isTrigger = true;
            // A reach of 200 is more than the 150 between the sea zone's centre and the enemy, so
            // a swordsman standing on that zone has the enemy in range.
            reach.radius = 200;
            var red = Piece<Image>(swordsman, "Red");
            red.raycastTarget = false;
            // An attack of 5 equals the enemy's start health of 5, so one strike is enough.
            With(swordsman, ("PlayerUnitInfo", new DorvaFen.mg_finalbattle.Scripts.PlayerUnitInfo { AttackValue = 5 }), ("_zoneNormal", range.GetComponent<Image>()), ("_zoneRed", red),
                ("_zoneCollider", reach), ("_pointerEnterHandler", Piece<PointerEnterHandler>(swordsman, "Enter")), ("_image", Piece<Image>(swordsman, "Image")));
            // There are no ship zones, and the sea is the only zone the swordsman can be dropped
            // on.
            With(stage, ("_playerUnits", new DorvaFen.mg_finalbattle.Scripts.MgFinalBattlePlayerUnit[] { swordsman }), ("_enemyUnits", new[] { enemy }), ("_allZones", new[] { sea }),
                ("_shipZones", new DorvaFen.mg_finalbattle.Scripts.MgFinalBattleBaseZone[0]), ("_gameGroup", Piece<CanvasGroup>(stage, "Game")), ("_rules", Piece<CanvasGroup>(stage, "Rules")),
                ("_showRules", Piece<Button>(stage, "ShowRules")), ("_hideRules", Piece<Button>(stage, "HideRules")));
        });
        // Picking up the swordsman and dropping it on the sea is the only input.
        PickDrop(swordsman, sea);
        AssertWon(name);
        NoErrors();
    }

    // ---- Hostage release ----
    [Fact]
    public void HostageRelease_good_circles_let_through()
    {
        const string name = "mg_hostagerelease";
        PlayMg(name, _ =>
        {
            var stage = Staged<DorvaFen.mg_hostagerelease.Scripts.MgHostageReleaseManager>(name);
            With(stage, ("_passIndicator", Piece<Image>(stage, "Pass")));
            var prefabs = Scenes.Obj("Prefabs", stage.transform, false);   // the circle prefab, an asset
            var good = With(Piece<HostageCircle>(prefabs.transform, "Good"), ("_isGood", true));
            // The one circle template is marked good, so every spawned circle is one to let
            // through. A spawn delay of 0.2 and a maximum radius of 100 set the pace, and the fact
            // gives no input at all.
            With(Piece<HostageCircleManager>(stage, "Circles"), ("_hostageReleaseManager", stage), ("_innerCircle", Scenes.Obj("Inner", stage.transform)),
                ("_spawnDelay", 0.2f), ("_maxRadius", 100f), ("_setCircles", new List<HostageCircle> { good }));
        });
        AssertWon(name);
        NoErrors();
    }

    // ---- Interim result notebook ----
    [Fact]
    public void InterimResult_page_turned_and_photo_dropped_in_its_slot()
    {
        const string name = "mg_interimresult";
        DorvaFen.mg_interimresult.Scripts.MgInterimResultPiece photo = null;
        DorvaFen.mg_interimresult.Scripts.MgInterimResultSlot slot = null;
        Button right = null;
        CanvasGroup[] pages = null;
        PlayMg(name, s =>
        {
            var stage = UiStaged<DorvaFen.mg_interimresult.Scripts.MgInterimResultStage>(name);
            // The photo strip left, the notebook's slot right, the page buttons below.
            var ui = Scenes.Obj("Notebook", stage.transform);
            var scroll = At(Piece<ScrollRect>(ui.transform, "Scroll"), -250, 0, 200, 300);
            // The photo strip is a ScrollRect with a Viewport and a Content. Setting
            // scroll.content makes the photo, a child of Content, scroll with the strip.
            var content = Scenes.Obj("Content", Scenes.Obj("Viewport", scroll.transform).transform).GetComponent<RectTransform>();
            scroll.content = content;
            photo = Piece<DorvaFen.mg_interimresult.Scripts.MgInterimResultPiece>(content, "Photo");
            With(photo, ("_image", Piece<Image>(photo, "Image")));
            slot = At(Piece<DorvaFen.mg_interimresult.Scripts.MgInterimResultSlot>(ui.transform, "Slot", typeof(Image)), 150, 50, 200, 100);
            With(slot, ("_text", Piece<TMPro.TextMeshProUGUI>(slot, "Text")));
            pages = Many<CanvasGroup>(ui.transform, "Page", 2);
            // A VerticalLayoutGroup is added to the content and passed as _verticalLayout; the
            // notebook object itself carries the CanvasGroup.
            With(stage, ("_puzzlesGroups", new[] { With(new DorvaFen.mg_interimresult.Scripts.PuzzlesGroups(), ("_piece", photo), ("_slot", slot)) }), ("_pages", pages),
                ("_photoScroll", scroll), ("_slider", Piece<Slider>(ui.transform, "Slider")), ("_upButton", Piece<Button>(ui.transform, "Up")), ("_downButton", Piece<Button>(ui.transform, "Down")),
                ("_leftButton", At(Btn(ui.transform, "Left"), -100, -200)), ("_rightButton", right = At(Btn(ui.transform, "Right"), 100, -200)),
                ("_verticalLayout", content.gameObject.AddComponent<VerticalLayoutGroup>()), ("_noteBook", ui.AddComponent<CanvasGroup>()));
        });
        // The right button is pressed first, and the second page must be active before the photo
        // is dropped.
        Click(right);
        Wait(1f);
        Assert.True(pages[1].gameObject.activeSelf);
        PickDrop(photo, slot);
        Wait(0.5f);
        AssertWon(name);
        NoErrors();
    }

    // ---- Investigation board (two stages, each a swap board) ----
    static DorvaFen.mg_investigationboard.Scripts.MgInvestigationBoardSwapItem[] BoardStage<S>(MgManager mg, string stageName, float y) where S : AMgStageControllerBase
    {
        var stage = Stage<S>(mg, stageName);
        var swap = Piece<DorvaFen.mg_investigationboard.Scripts.MgInvestigationBoardSwapController>(stage, "Swap");
        // Two containers at x -150 and 150 on the stage's row, each told the other is its correct
        // place, so one swap solves a board.
        var containers = Many<DorvaFen.mg_investigationboard.Scripts.MgInvestigationBoardContainer>(stage, "Container", 2).Select((c, i) => At(c, 300 * i - 150, y)).ToArray();
        var items = containers.Select(c => With(Piece<DorvaFen.mg_investigationboard.Scripts.MgInvestigationBoardSwapItem>(c, "Item", typeof(Image)),
            ("_pointerEnterHandler", Piece<PointerEnterHandler>(c, "Enter")), ("_swapItemInfo", new DorvaFen.mg_investigationboard.Scripts.SwapItemInfo()),
            ("_greenLight", Scenes.Obj("Green", c.transform, false)), ("_redLight", Scenes.Obj("Red", c.transform, false)))).ToArray();
        for (int i = 0; i < 2; i++) With(containers[i], ("_swapItem", items[i]));
        // The board handler is passed as _board; the swap controller keeps the stage's transform
        // as its temporary parent.
        With(swap, ("_tempParent", stage.transform), ("_board", Piece<PointerEventsHandler>(stage, "Board")),
            ("_containersInfo", containers.Select((c, i) => new DorvaFen.mg_investigationboard.Scripts.ContainersInfo { Container = c, CorrectContainer = containers[1 - i] }).ToList()));
        With(stage, ("_swapController", swap));
        return items;
    }

    [Fact]
    public void InvestigationBoard_notes_then_photos_swapped_into_place()
    {
        const string name = "mg_investigationboard";
        DorvaFen.mg_investigationboard.Scripts.MgInvestigationBoardSwapItem[] first = null, second = null;
        PlayMg(name, _ =>
        {
            var mg = UiMg<MgStagedManager>(name);   // each stage's board at its own height
            first = BoardStage<DorvaFen.mg_investigationboard.Scripts.MgInvestigationBoardFirstStage>(mg, "Stage1", 150);
            second = BoardStage<DorvaFen.mg_investigationboard.Scripts.MgInvestigationBoardSecondStage>(mg, "Stage2", -150);
            // The second stage also gets a bottle object and its target position, both under the
            // manager.
            With(second[0].GetComponentInParent<DorvaFen.mg_investigationboard.Scripts.MgInvestigationBoardSecondStage>(),
                ("_bottleAssy", Scenes.Obj("Bottle", mg.transform)), ("_bottleAssyPosition", Piece<Transform>(mg, "BottlePos")));
        });
        // The boards are played in stage order, two clicks per board. The 1.5 s wait lets each
        // swap end before the next board or the check.
        foreach (var items in new[] { first, second })
        {
            Click(items[0]);
            Click(items[1]);
            Wait(1.5f);
        }
        AssertWon(name);
        NoErrors();
    }

    // ---- Invitation differences ----
    [Fact]
    public void Invitation_difference_found()
    {
        const string name = "mg_invitation";
        DorvaFen.mg_invitation.Scripts.MgInvitationZone zone = null;
        PlayMg(name, _ =>
        {
            var stage = UiStaged<DorvaFen.mg_invitation.Scripts.MgInvitationStage>(name);
            // The invitation (the back, which takes a miss) with the difference's zone on it.
            var back = At(Piece<PointerEventsHandler>(stage, "Back", typeof(Image)), 0, 0, 600, 400);
            // The difference's zone sits at (150, 50) on the 600 by 400 back, which takes clicks
            // that miss.
            zone = At(Piece<DorvaFen.mg_invitation.Scripts.MgInvitationZone>(stage, "Zone"), 150, 50);
            With(zone, ("_emptyGraphic", Piece<EmptyGraphic>(zone, "Graphic")), ("_correctImage", Piece<Image>(zone, "Correct")));
            With(stage, ("_zoneGroups", new[] { With(new DorvaFen.mg_invitation.Scripts.ZoneGroups(), ("_zones", new[] { zone })) }),
                ("_differencesLeft", Piece<TMPro.TextMeshProUGUI>(stage, "Left")), ("_gameGroup", Piece<CanvasGroup>(stage, "Group")),
                ("_redSparkle", Piece<Image>(stage, "Sparkle")), ("_back", back));
        });
        // A single zone in a single group, so clicking it finds the only difference.
        Click(zone);
        AssertWon(name);
        NoErrors();
    }

    // ---- List matching rotation ----
    [Fact]
    public void ListMatching_piece_turned_upright()
    {
        const string name = "mg_listmatching";
        DorvaFen.mg_listmatching.Scripts.MgListMatchingPuzzlePiece piece = null;
        // The saved State carries the piece's angle, 270 at the start and now. The info given in
        // the scene is empty and is filled from the State.
        var saved = new DorvaFen.mg_listmatching.Scripts.MgListMatchingStage.State();
        saved.PuzzlePieceInfo.Add(new() { StartAngle = 270, CurrentAngle = 270 });
        PlayMg(name, _ =>
        {
            var stage = UiStaged<DorvaFen.mg_listmatching.Scripts.MgListMatchingStage>(name);
            piece = At(Piece<DorvaFen.mg_listmatching.Scripts.MgListMatchingPuzzlePiece>(stage, "Piece", typeof(PointerEnterHandler), typeof(Image)), -200, 0);
            With(piece, ("_puzzlePieceInfo", new DorvaFen.mg_listmatching.Scripts.PuzzlePieceInfo()));
            With(stage, ("_puzzlePieces", new List<DorvaFen.mg_listmatching.Scripts.MgListMatchingPuzzlePiece> { piece }), ("_puzzle", Piece<CanvasGroup>(stage, "Puzzle")));
        }, saved);
        // One click, then 1.2 s for the turn, must be enough to bring a 270-degree piece upright.
        Click(piece);
        Wait(1.2f);
        AssertWon(name);
        NoErrors();
    }

    // ---- London criminals swap ----
    [Fact]
    public void LondonCriminals_items_swapped_and_boards_open()
    {
        const string name = "mg_londoncriminals";
        DorvaFen.mg_londoncriminals.Scripts.SwapItem[] items = null;
        PlayMg(name, _ =>
        {
            var swap = Scenes.Add<DorvaFen.mg_londoncriminals.Scripts.SwapController>("Swap");   // wakes before the manager starts the stage
            var stage = UiStaged<MgLondonCriminalsStage>(name);
            // Two containers at x -150 and 150, each told the other is its correct place.
            var containers = Many<DorvaFen.mg_londoncriminals.Scripts.Container>(stage, "Container", 2).Select((c, i) => At(c, 300 * i - 150, 0)).ToArray();
            items = containers.Select(c => With(Piece<DorvaFen.mg_londoncriminals.Scripts.SwapItem>(c, "Item", typeof(Image)),
                ("_pointerEnterHandler", Piece<PointerEnterHandler>(c, "Enter")), ("_swapItemInfo", new DorvaFen.mg_londoncriminals.Scripts.SwapItemInfo()),
                ("_back", Scenes.Obj("Back", c.transform, false)), ("_highLight", Scenes.Obj("High", c.transform, false)))).ToArray();
            for (int i = 0; i < 2; i++) With(containers[i], ("_swapItem", items[i]));
            // The controller gets left and right board click areas alongside the containers'
            // correct places.
            With(swap, ("_tempParent", stage.transform), ("_leftBoard", Piece<PointerEventsHandler>(stage, "LeftClick")), ("_rightBoard", Piece<PointerEventsHandler>(stage, "RightClick")),
                ("_containersInfo", containers.Select((c, i) => new DorvaFen.mg_londoncriminals.Scripts.ContainersInfo { Container = c, CorrectContainer = containers[1 - i] }).ToList()));
            var left = Scenes.Obj("Left", stage.transform);
            // The left board starts at x -300 in world space; its closed position is a separate
            // transform given to the stage.
            left.transform.position = new Vector3(-300, 0);
            With(stage, ("_swapController", swap), ("_leftBoard", left), ("_rightBoard", Scenes.Obj("Right", stage.transform)),
                ("_leftBoardClosedPosition", Piece<Transform>(stage, "LeftClosed")), ("_rightBoardClosedPosition", Piece<Transform>(stage, "RightClosed")),
                ("_horizontalNote", Piece<PointerEventsHandler>(stage, "HNote")), ("_verticalNote", Piece<PointerEventsHandler>(stage, "VNote")),
                ("_openNote", Piece<PointerEventsHandler>(stage, "OpenNote", typeof(CanvasGroup))), ("_docs", Piece<PointerEventsHandler>(stage, "Docs")),
                ("_openDocs", Piece<PointerEventsHandler>(stage, "OpenDocs", typeof(CanvasGroup))), ("_noteBbt", new List<ActionStep>()), ("_docsBbt", new List<ActionStep>()));
        });
        // Clicking both items swaps them into their correct containers; 2 s covers the swap and
        // the boards opening.
        Click(items[0]);
        Click(items[1]);
        Wait(2f);
        AssertWon(name);
        NoErrors();
    }
}
