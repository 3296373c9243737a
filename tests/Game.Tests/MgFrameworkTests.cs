/*
 * Tests that a two-stage click-in-order mini-game runs through MgStagedManager and the MG panel.
 * Play builds the game, with two pieces per stage. ClickPieces clicks the first pieces of a stage,
 * and Clicks reads a stage's click counter back from its saved JSON state. The tests cover a win
 * through both stages, the panel's reset and skip buttons, an opening dialogue that moves on one
 * line per press while input stays locked, and resuming a half-played game after leaving its
 * scene. _pieces is only filled inside Play's builder, so Play (or Boot) must run before any
 * click.
 */
using System.Linq;
using MG.Base;
using MG.ClicksInTheRightOrder;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

/// <summary>The staged mini-game pipeline and the MG panel, on a two-stage click-in-order game.</summary>
public class MgFrameworkTests : MgTest
{
    const string Name = "mg_framework";
    /// <summary>
    /// Holds one array per stage, indexed [stage][piece]; the entries stay null until Play's
    /// builder callback has run.
    /// </summary>
    MmgClicksInTheRightOrderObject[][] _pieces = new MmgClicksInTheRightOrderObject[2][];

    void Play() => PlayMg(Name, _ =>
    {
        var mg = BuildMg<MgStagedManager>(Name);
        for (int s = 0; s < 2; s++)
        {
            var stage = Stage<MmgClicksInTheRightOrderStage>(mg, "Stage" + s);
            var ui = UiCanvas(stage.transform);
            var pieces = _pieces[s] = new[] { "a", "b" }.Select(n => Piece<MmgClicksInTheRightOrderObject>(ui, n, typeof(CanvasGroup), typeof(UnityEngine.UI.Image))).ToArray();
            // Places stage 0's pieces at (-100, 0) and (100, 0), and stage 1's at (-100, 150) and
            // (100, 150), so no two pieces overlap on screen.
            for (int i = 0; i < 2; i++) ((RectTransform)pieces[i].transform).anchoredPosition = new Vector2(200 * i - 100, 150 * s);
            // The correct order is the array order, "a" then "b"; empty ActionSteps means a
            // correct click triggers no extra actions.
            Scenes.Set(stage, "_clicksInTheRightOrder", pieces.Select(p => new MmgClicksInTheRightOrderStage.CorrectClick { ObjToClick = p, ActionSteps = new() }).ToArray());
            // Three wrong-click entries, each with no actions, so a wrong click only counts
            // without side effects.
            Scenes.Set(stage, "_wrongClicks", Enumerable.Range(0, 3).Select(_ => new MmgClicksInTheRightOrderStage.WrongClick { ActionSteps = new() }).ToArray());
        }
    });

    void ClickPieces(int stage, int count)
    {
        // Three frames after each click let it register before the next; the final ten frames let
        // the stage react, for example by saving or moving to the next stage.
        foreach (var p in _pieces[stage].Take(count)) { Click(p); Frames(3); }
        Frames(10);
    }

    /// <summary>
    /// Reads the counter from the saved serialized state, not from the live stage, so it only shows
    /// clicks that have already been saved.
    /// </summary>
    static int Clicks(int stage) => JsonConvert.DeserializeObject<MmgClicksInTheRightOrderStage.State>(SavedState(Name).GetSerializedStageState(stage)).ClicksCounter;

    [Fact]
    public void Staged_mg_won_through_both_stages()
    {
        Play();
        Assert.True(InterfaceController.Instance.Panels.Mg.gameObject.activeSelf, "the MG panel is shown");
        ClickPieces(0, 2);
        // Both correct clicks on stage 0 move the game to stage index 1.
        Assert.Equal(1, SavedState(Name).CurrentStageIndex);
        ClickPieces(1, 2);
        AssertWon(Name);
        NoErrors();
    }

    [Fact]
    public void Mg_panel_reset_and_skip()
    {
        Play();
        ClickPieces(0, 1);
        Assert.Equal(1, Clicks(0));
        Click(MgReset);
        Frames(10);
        // Reset must bring the saved counter of stage 0 back from 1 to 0.
        Assert.Equal(0, Clicks(0));

        // Skip can only be used once its charge has loaded, so the test waits for it with a long
        // limit.
        Until(SkipHintTimerManager.IsSkipLoaded, "the skip charge", 20000);
        Click(MgSkip);
        Until(() => SavedState(Name).CurrentStageIndex == 1, "the skip of stage 1");
        // Skipping stage 0 only moves to stage 1; the win event must not be set yet.
        Assert.False(PlayerInfo.Instance.IsEventDone(Name, "win_" + Name));
        NoErrors();
    }

    [Fact]
    public void Stage_opening_dialogue_moves_on_one_line_a_tap()
    {
        Asset("Localization/MgLines", "{\"line0\":\"First\",\"line1\":\"Second\",\"line2\":\"Third\"}");
        Boot(null, (Name, _ =>
        {
            var stage = Stage<MmgClicksInTheRightOrderStage>(BuildMg<MgStagedManager>(Name));
            var piece = Piece<MmgClicksInTheRightOrderObject>(UiCanvas(stage.transform), "a", typeof(CanvasGroup), typeof(UnityEngine.UI.Image));
            Scenes.Set(stage, "_clicksInTheRightOrder", new[] { new MmgClicksInTheRightOrderStage.CorrectClick { ObjToClick = piece, ActionSteps = new() } });
            Scenes.Set(stage, "_wrongClicks", new MmgClicksInTheRightOrderStage.WrongClick[0]);
            var lines = Enumerable.Range(0, 3).Select(i => new MG.Base.Tasks.MgStageTaskCharacterDialogue.CharacterLine
                { SpeechText = new UnityEngine.Localization.LocalizedString("MgLines", "line" + i), AutoPlayNext = false }).ToArray();
            // AutoPlayNext is false on every line, so each of the three lines waits for a press
            // before the next one shows.
            Scenes.Set(stage, "_beginTasks", new MG.Base.Tasks.AMgStageTask[] { Scenes.Set(new MG.Base.Tasks.MgStageTaskCharacterDialogue(), "_dialogueLines", lines) });
        }));
        TutorialsOff();
        GoTo(Name);
        var text = InterfaceController.Instance.BbtController.GetComponentInChildren<TMPro.TextMeshProUGUI>(true);
        foreach (var line in new[] { "First", "Second", "Third" })
        {
            Until(() => text.text == line && InterfaceController.Instance.BbtController.IsShown, "the line " + line);
            // Input stays locked for as long as the dialogue is running, including on the last
            // line before its press.
            Assert.True(LockController.Instance.IsLocked, "the dialogue goes on");
            Press();
        }
        Unlocked();
        NoErrors();
    }

    [Fact]
    public void Half_played_state_restored()
    {
        Play();
        ClickPieces(0, 2);
        ClickPieces(1, 1);
        // Leaving for another scene and coming back makes the game rebuild itself from its saved
        // state.
        GoTo(BootScene.FirstSceneStandartLevel);
        GoTo(Name);
        Frames(5);
        // Stage 0 was finished before leaving, so the game resumes at stage 1.
        Assert.Equal(1, SavedState(Name).CurrentStageIndex);
        Unlocked();
        // The restored stage waits for its second piece.
        Click(_pieces[1][1]);
        AssertWon(Name);
        NoErrors();
    }
}
