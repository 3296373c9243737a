/*
 * Builds the main menu scene in code, drives it with simulated clicks, and checks the save files
 * and static state that result. SceneUi.Spread places each piece of a built scene's UI in its own
 * spot, so that a click lands on the intended piece. MetaTest clears static state left by earlier
 * boots before and after each test and restores any files a test overwrote. BuildMenu fills the
 * static M with the menu's parts, and FindOptions fills O from the boot scene's options panel. A
 * test therefore reaches the menu through BootToMenu or ChooseBob before it presses anything.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MainMenu;
using MainMenu.MoreGames;
using StandIn;
using StrategyGuide;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using VideoSystem;
using Xunit;

/// <summary>
/// Lays out a scene's UI under root as its file does, each piece where the player can point at it: every Selectable, and every
/// Graphic outside one, gets its own cell (90 x 36) of a grid around its canvas's centre, clear of the boot scene's HUD along the
/// screen's edges; the Graphics inside a Selectable get its size; pieces stretched over their parent (backgrounds) keep their place.
/// </summary>
static class SceneUi
{
    /// <summary>
    /// Walks every RectTransform under root, inactive ones included, and places only those that
    /// hold a Graphic or a Selectable.
    /// </summary>
    public static void Spread(Transform root)
    {
        // Counts the pieces placed on the grid so far: column is cell % 10 and row is cell / 10.
        var cell = 0;
        foreach (var rect in root.GetComponentsInChildren<RectTransform>(true))
        {
            // GetComponentsInParent lists the component's own object first and then its ancestors,
            // so the last entry is the outermost canvas, and the grid is laid out in that canvas's
            // space.
            var canvas = rect.GetComponentsInParent<Canvas>(true).LastOrDefault();
            // Skips pieces with no canvas above them, the canvas object itself, pieces stretched
            // between different anchors (these keep their layout), and plain containers that hold
            // neither a Graphic nor a Selectable.
            if (canvas == null || canvas == rect.GetComponent<Canvas>() || rect.anchorMin != rect.anchorMax
                || rect.GetComponent<Graphic>() == null && rect.GetComponent<Selectable>() == null) continue;
            // The size is set before the owner check, so a label inside a button gets the button's
            // 90 x 36 and lies over it.
            rect.sizeDelta = new Vector2(90, 36);
            // The search starts from the parent so that a Selectable does not find itself. A piece
            // under a Selectable that belongs to root stays at its place inside that owner.
            var owner = rect.parent.GetComponentInParent<Selectable>(true);
            if (owner != null && owner.transform.IsChildOf(root)) continue;
            // Both coordinates read the same cell value, because the increment takes effect only
            // after the y term has been read. For example, cell 0 gives (-450, 170), cell 9 gives
            // (450, 170), and cell 13 gives (-150, 130). A step of 100 x 40 leaves gaps of 10 and
            // 4 between 90 x 36 cells.
            rect.position = canvas.transform.TransformPoint(new Vector3(-450 + 100 * (cell % 10), 170 - 40 * (cell++ / 10), 0));
        }
    }
}

/// <summary>Shared builders of the meta jobs: the main menu and options scenes, profiles, fixture files.</summary>
public abstract class MetaTest : GameTest, System.IDisposable
{
    // A fresh process has no Settings of an earlier boot subscribed to PlayerInfo's or OptionsScript's static events,
    // no messages queued by an earlier boot, and no currency singleton loaded from another player's file.
    static void ForgetEarlierBoots()
    {
        // The fields cleared below are private statics, so they are reached through reflection.
        const System.Reflection.BindingFlags Static = System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic;
        // Setting the event's backing field to null drops every handler that an earlier Settings
        // attached.
        typeof(PlayerInfo).GetField(nameof(PlayerInfo.OnPlayerChanged), Static).SetValue(null, null);
        // The queue's type is not named here, so its Clear is found and invoked by name.
        var queue = typeof(MessageWindowWithQueueController).GetField("_messagesQueue", Static).GetValue(null);
        queue.GetType().GetMethod("Clear").Invoke(queue, null);
        // With the singleton field empty, the next access loads currency from the current player's
        // file.
        typeof(Shop.PlayerCurrencyController).GetField("_instance", Static).SetValue(null, null);
        OptionsScript.OnGoToMainMenu = null;
    }

    /// <summary>
    /// xUnit creates a new instance for each test, so this reset runs before every test.
    /// </summary>
    protected MetaTest() => ForgetEarlierBoots();
    /// <summary>
    /// Implemented explicitly, so the plain Dispose() call at the end reaches the inherited method
    /// and not this one.
    /// </summary>
    void System.IDisposable.Dispose()
    {
        ForgetEarlierBoots();
        // A null previous content means the file did not exist before the test, so it is deleted.
        // Otherwise its old text is written back.
        foreach (var (f, before) in _fixtures) if (before == null) File.Delete(f); else File.WriteAllText(f, before);
        Dispose();
    }

    // Files a shipped build holds (assets under Resources, string.xml beside the player), written for one test.
    readonly List<(string, string)> _fixtures = new List<(string, string)>();
    /// <summary>
    /// Records the file's content before the test (null if the file was absent) and then writes the
    /// fixture. The directory is created first so that a Resources path under the binary can be
    /// written.
    /// </summary>
    protected void Fixture(string path, string content)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
        _fixtures.Add((path, File.Exists(path) ? File.ReadAllText(path) : null));
        File.WriteAllText(path, content);
    }

    // ---- shared builders ----

    protected static TextMeshProUGUI Txt(string name, Transform parent) => Scenes.Add<TextMeshProUGUI>(name, parent);

    /// <summary>
    /// A button with a "Text" child, whose label the tests read back, for example a slot's profile
    /// name.
    /// </summary>
    protected static Button TxtBtn(string name, Transform parent)
    {
        var b = Btn(name, parent);
        Txt("Text", b.transform);
        return b;
    }

    /// <summary>
    /// Every group carries a CanvasGroup on the same object. It is added before T, so it already
    /// exists when T is added.
    /// </summary>
    protected static T Group<T>(string name, Transform parent, bool active = true) where T : Component
    {
        var go = Scenes.Obj(name, parent, active);
        go.AddComponent<CanvasGroup>();
        return go.AddComponent<T>();
    }

    protected static MessageWindowController Message(Transform parent)
    {
        var m = Group<MessageWindowController>("MessageWindow", parent, false);
        // Scenes.Set returns its target, so the calls nest. The text is set first, then the Ok,
        // Yes and No buttons. The tests later find the Yes button by the name "Yes".
        return Scenes.Set(Scenes.Set(Scenes.Set(Scenes.Set(m, "_messageText", Txt("Text", m.transform)), "_okButton", Btn("Ok", m.transform)),
            "_yesButton", Btn("Yes", m.transform)), "_noButton", Btn("No", m.transform));
    }

    // Main menu scene parts the tests press.
    internal class Menu
    {
        public MainMenuScript Script;
        public Button Play, Options, Guide, MoreGames, Bonus, PlayerName, ChangePlayer, Quit;
        /// <summary>
        /// Seven profile slots. The array index is the slot number that the saved keys use, for
        /// example Slots[2] and "saveSlot2".
        /// </summary>
        public Button[] Slots;
        public Button Accept, Delete, NameOk, NameCancel, Yes, ContinueStandard, ResetStandard;
        public TMP_InputField NameInput;
        public MessageWindowController MessageWindow;
        public PlayChoiceScript PlayChoice;
        public StrategyGuideController GuideController;
        public Button GuideNext, GuideHeadline;
        public MoreGamesWithArrowsController MoreGamesController;
        public Button MoreGamesBack, MoreGamesPlay;
    }

    /// <summary>
    /// Static so that BuildMenu, run as a scene builder, can fill it. Each build replaces it, so it
    /// always points at the newest menu.
    /// </summary>
    internal static Menu M;

    /// <summary>The "MainMenu" scene as its file would hold it, its UI on an overlay canvas (the game's camera is torn down on leaving
    /// to the menu); the pre-intro already played this run.</summary>
    internal static void BuildMenu(Scene scene)
    {
        // Sets the private static flag so that the menu opens without playing the pre-intro.
        typeof(MainMenuScript).GetField("_isPreintroPlayed", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, true);
        M = new Menu();
        var root = (RectTransform)new GameObject("Canvas", typeof(RectTransform), typeof(Canvas), typeof(GraphicRaycaster)).transform;
        M.MessageWindow = Message(root);
        // The queued message window has the same four parts as M.MessageWindow, but it starts
        // active.
        var queue = Group<MessageWindowWithQueueController>("MessageQueue", root);
        Scenes.Set(Scenes.Set(Scenes.Set(Scenes.Set(queue, "_messageText", Txt("Text", queue.transform)), "_okButton", Btn("Ok", queue.transform)),
            "_yesButton", Btn("Yes", queue.transform)), "_noButton", Btn("No", queue.transform));

        // Profiles.
        var players = Scenes.Add<PlayerWindowsController>("Players", root);
        var choose = Scenes.Add<CanvasGroup>("ChoosePlayer", players.transform);
        var panel = Scenes.Obj("PlayersPanel", choose.transform);
        M.Slots = Enumerable.Range(0, 7).Select(i => TxtBtn("Slot" + i, panel.transform)).ToArray();
        var create = Scenes.Add<CanvasGroup>("CreatePlayer", players.transform);
        M.NameInput = Scenes.Add<TMP_InputField>("NameInput", create.transform);
        // Pairs of field name and value are assigned onto the profiles controller. The assignments
        // inside the tuples also store the parts the tests press into M.
        foreach (var (f, v) in new (string, object)[] { ("_activePlayerView", Txt("ActivePlayer", root)), ("_messageWindow", M.MessageWindow),
            ("_choosePlayerWindow", choose), ("_playersPanel", panel), ("_selectorLight", Scenes.Obj("Light", root)),
            ("_acceptButton", M.Accept = Btn("Accept", choose.transform)), ("_deleteProfileButton", M.Delete = Btn("Delete", choose.transform)),
            ("_createPlayerWindow", create), ("playerNameInput", M.NameInput), ("_cancelButton", M.NameCancel = Btn("Cancel", create.transform)),
            ("_OKButton", M.NameOk = Btn("Ok", create.transform)) })
            Scenes.Set(players, f, v);

        // Play choice (standard and bonus windows, shared confirmation).
        var choice = M.PlayChoice = Group<PlayChoiceScript>("PlayChoice", root, false);
        var accept = Scenes.Add<CanvasGroup>("Accept", choice.transform);
        var std = Scenes.Add<CanvasGroup>("Standard", choice.transform);
        var bonus = Scenes.Add<CanvasGroup>("Bonus", choice.transform);
        foreach (var (f, v) in new (string, object)[] { ("_acceptWindow", accept), ("_acceptText", Txt("Text", accept.transform)),
            ("_buttonYes", M.Yes = Btn("Yes", accept.transform)), ("_buttonNo", Btn("No", accept.transform)), ("_standardWindow", std),
            ("_locationMiniBackStandard", Scenes.Add<Image>("Mini", std.transform)), ("_resetButtonStandard", M.ResetStandard = Btn("Reset", std.transform)),
            ("_continueButtonStandard", M.ContinueStandard = TxtBtn("Continue", std.transform)), ("_bonusWindow", bonus),
            ("_locationMiniBackBonus", Scenes.Add<Image>("Mini", bonus.transform)), ("_resetButtonBonus", Btn("Reset", bonus.transform)),
            ("_continueButtonBonus", TxtBtn("Continue", bonus.transform)), ("_closeButtonBonus", Btn("Close", bonus.transform)) })
            Scenes.Set(choice, f, v);

        // More games carousel: two games, the second selected.
        var more = M.MoreGamesController = Scenes.Add<MoreGamesWithArrowsController>("MoreGames", root);
        // Two carousel entries, each with an Image and four store address fields. Each address
        // joins the entry's index and the field name, so a test can tell which entry and which
        // field was opened.
        var games = Enumerable.Range(0, 2).Select(i =>
        {
            var game = Scenes.Add<MoreGamesObjectController>("Game" + i, more.transform);
            game.gameObject.AddComponent<Image>();
            foreach (var f in new[] { "_seEditionURLWindows", "_seEditionURLMac", "_ceEditionURLWindows", "_ceEditionURLMac" })
                Scenes.Set(game, f, "https://store.example/game" + i + f);
            return game.transform;
        }).ToArray();
        // _indexOfDefaultSelectedObject is 1, so the second entry is selected. The screen starts
        // inactive, and its activation is what shows the carousel open.
        foreach (var (f, v) in new (string, object)[] { ("_fader", Scenes.Add<Image>("Fader", root, false)), ("_mainScreen", Scenes.Obj("Screen", more.transform, false)),
            ("_backButton", M.MoreGamesBack = Btn("Back", more.transform)), ("_objectsTransforms", games), ("_indexOfDefaultSelectedObject", 1),
            ("_leftArrowButton", Btn("Left", more.transform)), ("_rightArrowButton", Btn("Right", more.transform)), ("_playButton", M.MoreGamesPlay = Btn("Play", more.transform)) })
            Scenes.Set(more, f, v);

        // Strategy guide: one chapter of two pages.
        var guide = M.GuideController = Scenes.Add<StrategyGuideController>("StrategyGuide", root, false);
        var chapter = Scenes.Add<Chapter>("Chapter", guide.transform, false);
        var pages = Enumerable.Range(0, 2).Select(i =>
        {
            var page = Scenes.Add<Page>("Page" + i, chapter.transform, false);
            // Set returns the page, so its SetChapter is assigned in the same expression. Pages
            // start inactive until the guide shows one.
            Scenes.Set(page, "_pageNumber", Txt("Number", page.transform)).SetChapter = chapter;
            return page;
        }).ToList();
        Scenes.Set(chapter, "_pages", pages);
        // A single headline button stands for the chapter's entry in the contents. The guide
        // shares the menu's message window.
        foreach (var (f, v) in new (string, object)[] { ("_setHeadLines", new List<Button> { (M.GuideHeadline = Btn("Headline", guide.transform)) }),
            ("_nextPage", M.GuideNext = Btn("Next", guide.transform)), ("_previousPage", Btn("Previous", guide.transform)),
            ("_startPanel", Scenes.Obj("Contents", guide.transform)), ("_setChapters", new List<Chapter> { chapter }), ("_messageWindow", M.MessageWindow) })
            Scenes.Set(guide, f, v);

        var preintro = Scenes.Add<PreIntroPlayer>("PreIntro", root);
        // Added inactive and activated only after every field is set and the UI is spread, so that
        // its Awake and OnEnable see a complete scene.
        var menu = M.Script = Scenes.Add<MainMenuScript>("MainMenu", root, false);
        foreach (var (f, v) in new (string, object)[] { ("playerWindowsController", players), ("_playChoice", choice), ("_moreGamesController", more),
            ("_messageWindow", M.MessageWindow), ("_messageWindowWithQueue", queue), ("_strategyGuideController", guide), ("_preintroPlayer", preintro),
            ("_playButton", M.Play = Btn("Play", root)), ("_optionsButton", M.Options = Btn("Options", root)), ("_strategyGuideButton", M.Guide = Btn("Guide", root)),
            ("_moreGamesButton", M.MoreGames = Btn("MoreGames", root)), ("_bonusContentButton", M.Bonus = Btn("Bonus", root)),
            ("_playerNameButton", M.PlayerName = Btn("PlayerName", root)), ("_changePlayerButton", M.ChangePlayer = Btn("ChangePlayer", root)),
            ("_quitGameButton", M.Quit = Btn("Quit", root)) })
            Scenes.Set(menu, f, v);
        // Runs before activation, so every button already has its own screen spot when the menu
        // starts.
        SceneUi.Spread(root);
        menu.gameObject.SetActive(true);
    }

    // Options panel (child of the persistent Settings, as Settings._optionsScript) with its game-mode and custom-mode panels.
    protected class OptionsParts
    {
        public OptionsScript Script;
        public Button Ok, GameMode, ModeOk;
        public Slider Music, Gamma;
        public Toggle WideScreen;
        public Toggle[] Modes, CustomToggles;
        public Slider[] CustomSliders;
        public Button CustomOk;
    }

    protected static OptionsParts O;

    /// <summary>The boot scene's options panel (Settings' child) and the parts the tests press.</summary>
    protected static void FindOptions()
    {
        // Includes inactive children, because the options panel is hidden until it is opened.
        var t = Settings.Instance.GetComponentInChildren<OptionsScript>(true).transform;
        // Resolves a path relative to the options panel and returns the part of the requested type
        // found there.
        T Part<T>(string path) => t.Find(path).GetComponent<T>();
        O = new OptionsParts
        {
            Script = t.GetComponent<OptionsScript>(), Ok = Part<Button>("OptionsRoot/Ok"), GameMode = Part<Button>("OptionsRoot/GameMode"), ModeOk = Part<Button>("GameMode/Ok"),
            Music = Part<Slider>("OptionsRoot/Music"), Gamma = Part<Slider>("OptionsRoot/Gamma"), WideScreen = Part<Toggle>("OptionsRoot/WideScreen"),
            Modes = Enumerable.Range(0, 4).Select(i => Part<Toggle>("GameMode/Mode" + i)).ToArray(), CustomOk = Part<Button>("CustomMode/Ok"),
            CustomToggles = t.Find("CustomMode").GetComponentsInChildren<Toggle>(true), CustomSliders = t.Find("CustomMode").GetComponentsInChildren<Slider>(true)
        };
    }

    /// <summary>Boots, then goes to the main menu the way the player does: the interface's settings button, then the options' menu button.</summary>
    protected void BootToMenu()
    {
        // Registers BuildMenu as the builder for the scene named "MainMenu". Boot's first argument
        // is passed as null here.
        Boot(null, ("MainMenu", BuildMenu));
        ToMenu();
    }

    internal static void ToMenu()
    {
        // Runs first because the path to the menu presses a button inside the options panel, which
        // O locates.
        FindOptions();
        Click(InterfaceController.Instance.GetButton("SettingsButton"));
        // Gives the options panel frames to open before its Menu button is pressed.
        Frames(20);
        Click(O.Script.transform.Find("OptionsRoot/Menu").gameObject);
        // Waits until the menu is the current scene and loading has finished. The second argument
        // names what was awaited.
        Until(() => BootScene.CurrentSceneName == "MainMenu" && !BootScene.IsLoadingInProgress, "the main menu");
        Frames(30);
    }

    /// <summary>To a hub scene that never becomes the player's current one, as OfficeController/ShopScreen switch (doNotSave).</summary>
    protected static void GoToHub(string name)
    {
        // The last argument is true, the doNotSave switch.
        SceneTransition.SwitchToScene(name, null, true);
        Until(() => BootScene.CurrentSceneName == name && !BootScene.IsLoadingInProgress, "scene " + name);
    }

    /// <summary>
    /// Only the first line of common.json is parsed. Json.NET returns whole numbers as long, which
    /// is why tests compare with values such as 2L.
    /// </summary>
    protected static Dictionary<string, object> Common() => Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(
        File.ReadAllLines(Path.Combine(SaveFileController.GetSaveFolder(), "common.json"))[0]);

    /// <summary>Menu with a second profile "Bob" whose file on disk holds <paramref name="save"/>; Bob is chosen in the profiles window.</summary>
    protected void ChooseBob(string save)
    {
        Boot(null, ("MainMenu", BuildMenu));
        // Names slot 1 in common data and gives save1.json the raw text before the menu is
        // reached, so choosing slot 1 loads that text.
        SaverAdapter.CommonSetString("saveSlot1", "Bob");
        SaverAdapter.CommonSave();
        File.WriteAllText(Path.Combine(SaveFileController.GetSaveFolder(), "save1.json"), save);
        ToMenu();
        // Opens the profiles window and chooses slot 1, making the second profile the current one.
        Click(M.ChangePlayer);
        Click(M.Slots[1]);
        Frames(30);
    }

    /// <summary>
    /// Parses the first line of save1.json in the same way as Common.
    /// </summary>
    protected static Dictionary<string, object> Save1() => Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(
        File.ReadAllLines(Path.Combine(SaveFileController.GetSaveFolder(), "save1.json"))[0]);
}

/// <summary>Menu-side jobs: main menu, profiles, play choice, saves, migration, settings, game mode, localization, guide, more games.</summary>
public class MetaTests : MetaTest
{
    // ---- Main menu ----
    [Fact]
    public void MainMenu_quit_asks_then_quits()
    {
        BootToMenu();
        // The first press only asks: a quit is requested only after the message window's Yes.
        Click(M.Quit);
        Frames(30);
        Assert.True(M.MessageWindow.gameObject.activeSelf);
        Assert.False(Engine.QuitRequested);
        Click(M.MessageWindow.transform.Find("Yes").gameObject);
        Assert.True(Engine.QuitRequested);
        NoErrors();
    }

    // ---- Player profiles ----
    [Fact]
    public void Profiles_new_player_in_empty_slot_becomes_current()
    {
        // Slot 2 is empty, so clicking it opens the name entry window.
        BootToMenu();
        Click(M.ChangePlayer);
        Click(M.Slots[2]);
        M.NameInput.text = "Anna";
        Click(M.NameOk);
        Frames(30);
        var common = Common();
        Assert.Equal("Anna", common["saveSlot2"]);
        // The long value follows from Common's Json.NET parsing.
        Assert.Equal(2L, common["currentPlayer"]);
        // The slot's label shows the new name.
        Assert.Equal("Anna", M.Slots[2].GetComponentInChildren<TMP_Text>().text);
        NoErrors();
    }

    [Fact]
    public void Profiles_new_player_cancelled_keeps_the_current_one()
    {
        BootToMenu();
        Click(M.ChangePlayer);
        Click(M.Slots[2]);
        Frames(30);
        Assert.True(M.NameCancel.gameObject.activeInHierarchy, "cancel is offered");
        Click(M.NameCancel);
        Frames(30);
        // The create window's CanvasGroup stops blocking raycasts once it is closed by cancel.
        Assert.False(M.NameOk.GetComponentInParent<CanvasGroup>().blocksRaycasts);
        Assert.False(SaverAdapter.CommonHasKey("saveSlot2"));
        // The default of -1 would show if the key were missing, so 0 proves that the boot profile
        // stays current.
        Assert.Equal(0, SaverAdapter.CommonGetInt("currentPlayer", -1));
        NoErrors();
    }

    [Fact]
    public void Profiles_new_player_cancelled_then_current_one_deleted_leaves_the_others()
    {
        BootToMenu();
        Click(M.ChangePlayer);
        // Creating two profiles leaves the last one, slot 4, as the current one.
        foreach (var (slot, name) in new[] { (2, "Anna"), (4, "Bob") })
        {
            Click(M.Slots[slot]);
            M.NameInput.text = name;
            Click(M.NameOk);
            Frames(30);
        }
        // Cancelling an empty slot must not change the current profile, so the delete that follows
        // removes slot 4 and the current player falls back to slot 2.
        Click(M.Slots[5]);
        Click(M.NameCancel);
        Frames(30);
        Click(M.Delete);
        Click(M.MessageWindow.transform.Find("Yes").gameObject);
        Frames(30);
        Assert.Equal("Anna", SaverAdapter.CommonGetString("saveSlot2"));
        Assert.False(SaverAdapter.CommonHasKey("saveSlot4"));
        Assert.Equal(2, SaverAdapter.CommonGetInt("currentPlayer", -1));
        NoErrors();
    }

    [Fact]
    public void Profiles_empty_name_is_refused()
    {
        BootToMenu();
        Click(M.ChangePlayer);
        Click(M.Slots[1]);
        // An empty name gets a message in the window and nothing is saved.
        M.NameInput.text = "";
        Click(M.NameOk);
        Frames(30);
        Assert.True(M.MessageWindow.gameObject.activeSelf);
        Assert.False(SaverAdapter.CommonHasKey("saveSlot1"));
        Assert.Equal(0, SaverAdapter.CommonGetInt("currentPlayer", -1));
        NoErrors();
    }

    [Fact]
    public void Profiles_name_typed_past_twelve_letters_keeps_the_first_twelve()
    {
        BootToMenu();
        Click(M.ChangePlayer);
        Click(M.Slots[2]);
        M.NameInput.text = "";
        // Appended one letter at a time, so the input's per-keystroke limit applies. Fourteen
        // letters are entered and twelve are kept.
        foreach (var c in "Alexandrinetta") M.NameInput.text += c;   // typed key by key
        Click(M.NameOk);
        Frames(30);
        Assert.Equal("Alexandrinet", Common()["saveSlot2"]);
        NoErrors();
    }

    // ---- Play choice: reset ----
    [Fact]
    public void PlayChoice_reset_clears_standard_progress()
    {
        BootToMenu();
        // The booted player already has standard progress saved for the current scene key. That
        // progress is what reset removes.
        Assert.True(SaverAdapter.HasKey(PlayerInfo.Instance.CurrentSceneKey, PlayerInfo.LevelMode.standart));
        Click(M.Play);
        Frames(30);
        Assert.True(M.PlayChoice.gameObject.activeSelf);
        Click(M.ResetStandard);
        Click(M.Yes);
        Frames(30);
        Assert.False(SaverAdapter.HasKey(PlayerInfo.Instance.CurrentSceneKey, PlayerInfo.LevelMode.standart));
        // After the reset, the game mode panel's Ok is visible, because the new game opens the
        // difficulty choice.
        Assert.True(O.ModeOk.gameObject.activeInHierarchy); // the new game starts with the difficulty choice
        NoErrors();
    }

    [Fact]
    public void PlayChoice_continue_reloads_the_boot_scene_and_resumes_the_saved_scene_whose_things_take_clicks()
    {
        // Filled inside the scene builder and clicked after the saved scene is resumed.
        OnClickEvent note = null, door = null;
        // rm_street: a note on its canvas and a door sprite, each saving its event when clicked.
        Boot(null, ("MainMenu", BuildMenu), ("rm_street", _ =>
        {
            var location = Scenes.Add<LocationController>("Location");
            // Each thing holds one step that saves an action named after itself, and it is
            // registered in the location's AreaEvents.
            OnClickEvent Thing(string name, Transform parent)
            {
                var thing = Scenes.Add<OnClickEvent>(name, parent);
                thing.ActionSteps = new List<ActionStep> { new ActionStep { Steptype = STEPTYPE.SAVEACTION, String1 = name } };
                location.AreaEvents.Add(thing.gameObject);
                return thing;
            }
            (note = Thing("evt_note", UiCanvas(null))).gameObject.AddComponent<Image>();
            door = Thing("evt_door", null);
            (door.transform.position, door.gameObject.AddComponent<BoxCollider2D>().size) = (new Vector3(300, 0, 0), new Vector2(100, 100));
            door.gameObject.AddComponent<SpriteRenderer>();
        }));
        // Visiting the street makes it the saved scene before the player returns to the menu.
        GoTo("rm_street");
        ToMenu();
        Click(M.Play);
        Frames(30);
        Click(M.ContinueStandard);
        Until(() => BootScene.LoadedScenes.Last() == "rm_street" && BootScene.Reached(), "the saved scene through the boot scene");
        // The boot scene appears after "MainMenu" in the load history, so continue passed through
        // the boot scene.
        Assert.Contains(BootScene.Name, BootScene.LoadedScenes.SkipWhile(s => s != "MainMenu"));
        Unlocked();
        Click(note);
        Click(door);
        Frames(5);
        // Both clicks were recorded, one through the UI canvas and one through the collider.
        Assert.True(PlayerInfo.Instance.IsEventDone("rm_street", "evt_note"));
        Assert.True(PlayerInfo.Instance.IsEventDone("rm_street", "evt_door"));
        NoErrors();
    }

    // ---- Saving / loading: a corrupted profile file is refused, then recreated ----
    [Fact]
    public void Save_corrupted_player_file_is_reported_and_recreated()
    {
        ChooseBob("{ not json");
        var queue = Object.FindObjectOfType<MessageWindowWithQueueController>();
        // The corrupted file is reported in the queued window, and the slot keeps its name.
        Assert.True(queue.gameObject.activeSelf);
        Assert.Equal("Bob", SaverAdapter.CommonGetString("saveSlot1"));
        // The queue may first show the start-up "no sound device" message (a machine without playback devices).
        for (var i = 0; i < 2 && PlayerInfo.Instance.PlayerName != "Bob"; i++)
        {
            Click(queue.transform.Find("Ok").gameObject);
            Frames(30);
        }
        Assert.Equal(1, SaverAdapter.CommonGetInt("currentPlayer"));
        // The recreated file carries the current version key.
        Assert.Equal("1.0.0.0", Save1()[SaveFileController.VERSION_KEY]);
        Assert.Equal("Bob", PlayerInfo.Instance.PlayerName);
        NoErrors();
    }

    // ---- Save migration ----
    [Fact]
    public void Migration_old_version_save_is_upgraded_on_load()
    {
        // An older save that holds a key which migration removes.
        ChooseBob("{\"save_version\":\"0.9.0.0\",\"save_edition\":1,\"standart_Bob_currentScene\":\"rm_old\"}");
        Assert.True(SaveSystem.Migration.MigrationController.WasMigratedLastTime);
        var save = Save1();
        Assert.Equal("1.0.0.0", save[SaveFileController.VERSION_KEY]);
        Assert.False(save.ContainsKey("standart_Bob_currentScene"));
        Assert.Equal(1L, Common()["currentPlayer"]);
        NoErrors();
    }

    // ---- Localization: string.xml overrides a table entry before the first scene ----
    [Fact]
    public void Localization_string_xml_overrides_table_entry()
    {
        // The table is written beside the test binary, and string.xml is written to the working
        // directory through a relative path. Both hold the same table and key.
        Fixture(Path.Combine(System.AppContext.BaseDirectory, "Resources", "Localization", "Menu.json"), "{\"Quit question\":\"Quit?\"}");
        Fixture("string.xml", "<strings><table name=\"Menu\"><key><id>Quit question</id><text>Leave the case?</text></key></table></strings>");
        BootToMenu();
        Click(M.Quit);
        Assert.Equal("Leave the case?", M.MessageWindow.transform.Find("Text").GetComponent<TMP_Text>().text);
        // A key missing from every source returns a fixed marker text.
        Assert.Equal("NOT FOUND!", LocalizationController.GetLocalizedString("Menu", "no such key"));
        NoErrors();
    }

    // ---- Settings / options ----
    [Fact]
    public void Options_volume_and_widescreen_saved_on_ok_and_alt_enter_leaves_full_screen()
    {
        BootToMenu();
        Click(M.Options);
        Frames(30);
        // Opening the options pauses game time.
        Assert.True(TimeManager.Pause);
        Drag(O.Music, SliderPoint(O.Music, 80));
        Click(O.WideScreen);
        Click(O.Ok);
        Frames(30);
        Assert.False(O.Script.gameObject.activeSelf);
        var common = Common();
        Assert.Equal(80L, common["_MusicVolume"]);
        // Clicking WideScreen cleared the widescreen flag, and the value still has fullscreen,
        // custom icons and effects set.
        Assert.Equal(0b1101L, common["_OtherOptions"]); // fullscreen, custom icons, effects; no widescreen
        // The slider's 80 is stored as 80 and applied as a volume of 0.8.
        Assert.Equal(0.8f, AudioSystem.Instance.MusicSource.volume);
        StandIn.Engine.PressAction("AltEnter");
        Frames(1);
        Assert.False(Screen.fullScreen);
        // Only the bit worth 1 changes, from 0b1101 to 0b1100, so that bit is the full-screen flag
        // that Alt+Enter cleared.
        Assert.Equal(0b1100L, Common()["_OtherOptions"]);
        NoErrors();
    }

    // ---- Game mode / difficulty ----
    [Fact]
    public void GameMode_custom_mode_saved_with_its_options()
    {
        BootToMenu();
        Click(M.Options);
        Click(O.GameMode);
        Click(O.Modes[3]);
        Assert.True(O.CustomOk.gameObject.activeInHierarchy);
        // Unchecks toggle 6, so bit 6 is cleared from the all-set mask: 0xFF & ~0x40 gives 0xBF,
        // which is 191.
        Click(O.CustomToggles[6]); // hint off
        Drag(O.CustomSliders[0], SliderPoint(O.CustomSliders[0], 1)); // hint recharge 90 s
        Click(O.CustomOk);
        // Custom mode is confirmed first, and then the mode panel is confirmed.
        Click(O.ModeOk);
        Frames(30);
        Assert.Equal(3, SaverAdapter.CommonPlayerGetInt("gamemode"));
        Assert.Equal(0xFF & ~(1 << 6), SaverAdapter.CommonPlayerGetInt("boolOptions"));
        Assert.Equal(90, SaverAdapter.CommonPlayerGetInt("intOptions0"));
        Assert.False(Settings.Instance.BoolGamemodeOptions[BOOLOPTIONS.HINT]);
        NoErrors();
    }

    // ---- Strategy guide ----
    [Fact]
    public void StrategyGuide_headline_and_next_page_are_saved()
    {
        BootToMenu();
        Click(M.Guide);
        Click(M.GuideHeadline);
        // The headline opens page 0, and Next moves to page 1, which is saved as the player's
        // guide page and shown.
        Click(M.GuideNext);
        Assert.Equal(1, SaverAdapter.CommonPlayerGetInt("strategy_guide_page", -1));
        Assert.True(M.GuideController.SetChapters[0].Pages[1].gameObject.activeSelf);
        NoErrors();
    }

    // ---- More games ----
    [Fact]
    public void MoreGames_open_and_play_opens_store_url()
    {
        BootToMenu();
        Click(M.MoreGames);
        // Gives the fader frames to finish before the carousel screen is checked.
        Frames(60);
        Assert.True(M.MoreGamesController.transform.Find("Screen").gameObject.activeSelf);
        Click(M.MoreGamesPlay);
        // Play opens exactly one address: the Windows field of the selected second entry, with
        // index 1.
        Assert.Equal(new[] { "https://store.example/game1_ceEditionURLWindows" }, Engine.OpenedUrls);
        NoErrors();
    }
}
