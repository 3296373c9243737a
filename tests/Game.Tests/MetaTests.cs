using System.Collections.Generic;
using System.IO;
using System.Linq;
using MainMenu;
using MainMenu.MoreGames;
using StandIn;
using StrategyGuide;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using VideoSystem;
using Xunit;

/// <summary>Jobs 273-292: main menu, profiles, saves, achievements, hints, settings, tutorials, coins, shop, guide.</summary>
public class MetaTests : GameTest, System.IDisposable
{
    // A fresh process has no Settings of an earlier boot subscribed to PlayerInfo's static event.
    // nor messages it queued, nor a currency singleton loaded from another player's file.
    static void ForgetEarlierBoots()
    {
        const System.Reflection.BindingFlags Static = System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic;
        typeof(PlayerInfo).GetField(nameof(PlayerInfo.OnPlayerChanged), Static).SetValue(null, null);
        var queue = typeof(MessageWindowWithQueueController).GetField("_messagesQueue", Static).GetValue(null);
        queue.GetType().GetMethod("Clear").Invoke(queue, null);
        typeof(Shop.PlayerCurrencyController).GetField("_instance", Static).SetValue(null, null);
    }

    public MetaTests() => ForgetEarlierBoots();
    void System.IDisposable.Dispose()
    {
        ForgetEarlierBoots();
        foreach (var f in _fixtures) File.Delete(f);
        Dispose();
    }

    // Files a shipped build holds (assets under Resources, string.xml beside the player), written for one test.
    readonly List<string> _fixtures = new List<string>();
    protected void Fixture(string path, string content)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
        File.WriteAllText(path, content);
        _fixtures.Add(path);
    }

    // ---- shared builders ----
    protected static Button Btn(string name, Transform parent, bool active = true)
    {
        var b = Scenes.Add<Button>(name, parent, active);
        b.gameObject.AddComponent<Image>();
        return b;
    }

    protected static TextMeshProUGUI Txt(string name, Transform parent) => Scenes.Add<TextMeshProUGUI>(name, parent);

    protected static Button TxtBtn(string name, Transform parent)
    {
        var b = Btn(name, parent);
        Txt("Text", b.transform);
        return b;
    }

    protected static T Group<T>(string name, Transform parent, bool active = true) where T : Component
    {
        var go = Scenes.Obj(name, parent, active);
        go.AddComponent<CanvasGroup>();
        return go.AddComponent<T>();
    }

    protected static MessageWindowController Message(Transform parent)
    {
        var m = Group<MessageWindowController>("MessageWindow", parent, false);
        return Scenes.Set(Scenes.Set(Scenes.Set(Scenes.Set(m, "_messageText", Txt("Text", m.transform)), "_okButton", Btn("Ok", m.transform)),
            "_yesButton", Btn("Yes", m.transform)), "_noButton", Btn("No", m.transform));
    }

    // Main menu scene parts the tests press.
    protected class Menu
    {
        public MainMenuScript Script;
        public Button Play, Options, Guide, MoreGames, Bonus, PlayerName, ChangePlayer, Quit;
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

    protected static Menu M;

    /// <summary>The "MainMenu" scene as its file would hold it; the pre-intro already played this run.</summary>
    protected static void BuildMenu(Scene scene)
    {
        typeof(MainMenuScript).GetField("_isPreintroPlayed", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, true);
        M = new Menu();
        var root = Scenes.Obj("MainMenuCanvas").AddComponent<RectTransform>().transform;
        root.gameObject.AddComponent<Canvas>();
        var mini = ScriptableObject.CreateInstance<MiniBackStorageContainer>();
        mini.Minibacks = new MiniBackStorageDictionary();
        Scenes.Set(Scenes.Add<MiniBackStorage>("MiniBackStorage"), "_container", mini);
        M.MessageWindow = Message(root);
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
        var games = Enumerable.Range(0, 2).Select(i =>
        {
            var game = Scenes.Add<MoreGamesObjectController>("Game" + i, more.transform);
            game.gameObject.AddComponent<Image>();
            foreach (var f in new[] { "_seEditionURLWindows", "_seEditionURLMac", "_ceEditionURLWindows", "_ceEditionURLMac" })
                Scenes.Set(game, f, "https://store.example/game" + i + f);
            return game.transform;
        }).ToArray();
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
            Scenes.Set(page, "_pageNumber", Txt("Number", page.transform)).SetChapter = chapter;
            return page;
        }).ToList();
        Scenes.Set(chapter, "_pages", pages);
        foreach (var (f, v) in new (string, object)[] { ("_setHeadLines", new List<Button> { (M.GuideHeadline = Btn("Headline", guide.transform)) }),
            ("_nextPage", M.GuideNext = Btn("Next", guide.transform)), ("_previousPage", Btn("Previous", guide.transform)),
            ("_startPanel", Scenes.Obj("Contents", guide.transform)), ("_setChapters", new List<Chapter> { chapter }), ("_messageWindow", M.MessageWindow) })
            Scenes.Set(guide, f, v);

        var preintro = Scenes.Add<PreIntroPlayer>("PreIntro", root);
        var menu = M.Script = Scenes.Add<MainMenuScript>("MainMenu", root, false);
        foreach (var (f, v) in new (string, object)[] { ("playerWindowsController", players), ("_playChoice", choice), ("_moreGamesController", more),
            ("_messageWindow", M.MessageWindow), ("_messageWindowWithQueue", queue), ("_strategyGuideController", guide), ("_preintroPlayer", preintro),
            ("_playButton", M.Play = Btn("Play", root)), ("_optionsButton", M.Options = Btn("Options", root)), ("_strategyGuideButton", M.Guide = Btn("Guide", root)),
            ("_moreGamesButton", M.MoreGames = Btn("MoreGames", root)), ("_bonusContentButton", M.Bonus = Btn("Bonus", root)),
            ("_playerNameButton", M.PlayerName = Btn("PlayerName", root)), ("_changePlayerButton", M.ChangePlayer = Btn("ChangePlayer", root)),
            ("_quitGameButton", M.Quit = Btn("Quit", root)) })
            Scenes.Set(menu, f, v);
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

    protected static void BuildOptions()
    {
        O = new OptionsParts();
        var options = O.Script = Scenes.Add<OptionsScript>("Options", Settings.Instance.transform, false);
        var t = options.transform;
        var root = Scenes.Obj("OptionsRoot", t);
        Slider Slide(string name, Transform parent, float max = 100)
        {
            var s = Scenes.Add<Slider>(name, parent, false);
            s.maxValue = max;
            Scenes.Set(s.gameObject.AddComponent<SliderValueToTMP>(), "_text", Txt("Value", s.transform));
            s.gameObject.SetActive(true);
            return s;
        }
        var sliders = new[] { "Music", "Effects", "Environment", "Voice" }.Select(n => Slide(n, root.transform)).ToArray();
        var sounds = Scenes.Add<OptionsSoundsScript>("Sounds", t);
        sounds.SetSources = sliders.Select(s => new SlidersAudiosSources
        {
            sliderHandleSound = Scenes.Set(s.gameObject.AddComponent<SliderHandleSound>(), "_audioSource", s.gameObject.AddComponent<AudioSource>()),
            sliderAudioSource = s.GetComponent<AudioSource>()
        }).ToList();
        Toggle Tog(string name, Transform parent) { var x = Scenes.Add<Toggle>(name, parent); x.gameObject.AddComponent<Image>(); return x; }
        var toggles = new[] { "FullScreen", "WideScreen", "CustomIcons", "SpecialEffects" }.Select(n => Tog(n, root.transform)).ToArray();
        toggles[0].onValueChanged.AddListener(options.OnFullScreenChanged);
        toggles[1].onValueChanged.AddListener(options.OnWideScreenChanged);
        toggles[2].onValueChanged.AddListener(options.OnCustomIconsChanged);
        toggles[3].onValueChanged.AddListener(options.OnSpecialEffectsChanged);
        O.WideScreen = toggles[1];

        var modes = Scenes.Add<GameModeSettings>("GameMode", t, false);
        O.Modes = Enumerable.Range(0, 4).Select(i => Tog("Mode" + i, modes.transform)).ToArray();
        for (var i = 0; i < 4; i++) { var mode = i; O.Modes[i].onValueChanged.AddListener(_ => modes.GameModeChange(mode)); }
        var custom = Scenes.Add<CustomModeSettings>("CustomMode", t, false);
        O.CustomToggles = new[] { "PlusItems", "Sparkles", "IconChange", "Tutorial", "MapIcons", "Texts", "Hint", "Skip" }
            .Select(n => { var x = Tog(n + "Toggle", custom.transform); x.SetIsOnWithoutNotify(true); return x; }).ToArray();
        O.CustomSliders = new[] { "HintTime", "SkipTime" }.Select(n => Slide(n + "Slider", custom.transform, 1)).ToArray();
        Scenes.Set(Scenes.Set(Scenes.Set(custom, "_buttonOk", O.CustomOk = Btn("Ok", custom.transform)), "_toggles", O.CustomToggles), "_sliders", O.CustomSliders);
        foreach (var (f, v) in new (string, object)[] { ("_buttonOk", O.ModeOk = Btn("Ok", modes.transform)), ("_buttonClose", Btn("Close", modes.transform)),
            ("_customModeSettingsGO", custom.gameObject), ("_options", root), ("_gameModesToggles", O.Modes), ("_customModeToggle", O.Modes[3]) })
            Scenes.Set(modes, f, v);

        foreach (var (f, v) in new (string, object)[] { ("_buttonOk", O.Ok = Btn("Ok", root.transform)), ("_buttonMenu", Btn("Menu", root.transform)),
            ("_buttonGameMode", O.GameMode = Btn("GameMode", root.transform)), ("_buttonCredits", Btn("Credits", root.transform)), ("_gameModeSettings", modes),
            ("_gameModeText", Txt("GameModeText", root.transform)), ("_optionsRootGO", root), ("_passedOptionsSoundsScript", sounds),
            ("_settingsGroup", options.gameObject.AddComponent<CanvasGroup>()), ("_musicVolumeSlider", O.Music = sliders[0]), ("_effectsVolumeSlider", sliders[1]),
            ("_environmentVolumeSlider", sliders[2]), ("_voiceVolumeSlider", sliders[3]), ("_gammaSlider", O.Gamma = Slide("Gamma", root.transform)),
            ("_fullScreenToggle", toggles[0]), ("_wideScreenToggle", toggles[1]), ("_customIconsToggle", toggles[2]), ("_specialEffectsToggle", toggles[3]) })
            Scenes.Set(options, f, v);
        Scenes.Set(Settings.Instance, "_optionsScript", options);
    }

    /// <summary>Boots, then goes to the main menu as the game's options "menu" button does.</summary>
    protected void BootToMenu()
    {
        Boot(null, ("MainMenu", BuildMenu));
        BuildOptions();
        GoTo("MainMenu");
        Frames(30);
    }


    /// <summary>To a hub scene that never becomes the player's current one, as OfficeController/ShopScreen switch (doNotSave).</summary>
    protected static void GoToHub(string name)
    {
        SceneTransition.SwitchToScene(name, null, true);
        Until(() => BootScene.CurrentSceneName == name && !BootScene.IsLoadingInProgress, "scene " + name);
    }

    protected static Dictionary<string, object> Common() => Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(
        File.ReadAllLines(Path.Combine(SaveFileController.GetSaveFolder(), "common.json"))[0]);

    /// <summary>Menu with a second profile "Bob" whose file on disk holds <paramref name="save"/>; Bob is chosen in the profiles window.</summary>
    protected void ChooseBob(string save)
    {
        Boot(null, ("MainMenu", BuildMenu));
        BuildOptions();
        SaverAdapter.CommonSetString("saveSlot1", "Bob");
        SaverAdapter.CommonSave();
        File.WriteAllText(Path.Combine(SaveFileController.GetSaveFolder(), "save1.json"), save);
        GoTo("MainMenu");
        Frames(30);
        Click(M.ChangePlayer);
        Click(M.Slots[1]);
        Frames(30);
    }

    protected static Dictionary<string, object> Save1() => Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(
        File.ReadAllLines(Path.Combine(SaveFileController.GetSaveFolder(), "save1.json"))[0]);

    /// <summary>The interface parts the boot scene leaves empty: an achievement popup slot, the achievements asset's
    /// entries, and the tutorials asset holding the achievements tutorial.</summary>
    protected static GameObject WireAchievements(params string[] moreTutorials)
    {
        var view = Object.FindObjectOfType<AchievementsViewController>();
        var slot = Scenes.Add<AchievementsViewSlot>("Slot", view.transform);
        foreach (var f in new[] { "_name", "_description" }) Scenes.Set(slot, f, Txt(f, slot.transform));
        Scenes.Set(slot, "_icon", Scenes.Add<Image>("Icon", slot.transform));
        view.Slots.Add(slot);
        slot.Init();
        AchievementsController.Instance.Container.Data = System.Enum.GetValues(typeof(ACHIEVEMENTTYPE)).Cast<ACHIEVEMENTTYPE>().Select(t =>
        {
            var data = ScriptableObject.CreateInstance<AchievementData>();
            data.Type = t;
            return Scenes.Set(data, "_name", t.ToString());
        }).ToArray();
        var tutorials = Object.FindObjectOfType<TutorialCanvas>();
        var tutorial = Group<TutorialController>("AchievementsTutorial", tutorials.transform, false);
        Scenes.Set(Scenes.Set(tutorial, "_targets", new List<TutorialTarget>()), "_back", tutorial.transform);
        var container = ScriptableObject.CreateInstance<TutorialContainer>();
        Scenes.Set(container, "_data", moreTutorials.Select(n => Scenes.Add<TutorialController>(n, tutorials.transform, false).gameObject).Prepend(tutorial.gameObject).ToList());
        Scenes.Set(tutorials, "_container", container);
        return slot.gameObject;
    }

    /// <summary>rm_office with a trophy button wired (as in the inspector) to InterfaceButtonOptions.GiveAchievement(NOMISSCLICKHO).</summary>
    protected static Button Trophy;
    protected static void TrophyScene(Scene scene)
    {
        var options = Scenes.Add<InterfaceButtonOptions>("Trophy");
        Trophy = options.gameObject.AddComponent<Button>();
        Trophy.onClick.AddListener(() => options.GiveAchievement((int)ACHIEVEMENTTYPE.NOMISSCLICKHO));
    }

    // The "ShopScreen" scene: sections, the lots window with its lot template, message window, free gift lot.
    protected static Shop.ShopScreen ShopRoot;
    protected static Button Wallpapers;
    protected static Shop.ShopMessageWindow ShopMessage;
    protected static Shop.ShopScreenLotView FreeLot;

    protected static Shop.ShopScreenLotView LotView(string name, Transform parent, bool active)
    {
        var lot = Scenes.Add<Shop.ShopScreenLotView>(name, parent, active);
        var t = lot.transform;
        foreach (var (f, v) in new (string, object)[] { ("_txtName", Txt("Name", t)), ("_txtPrice", Txt("Price", t)), ("_panelPrice", Scenes.Obj("PricePanel", t)),
            ("_btnPreview", Btn("Preview", t)), ("_btnBuy", Btn("Buy", t)), ("_btnDownload", Btn("Download", t)), ("_imgButtonIcon", Scenes.Add<Image>("Icon", t)),
            ("_imgNotEnoughCurrency", Scenes.Add<Image>("NotEnough", t)) })
            Scenes.Set(lot, f, v);
        return lot;
    }

    protected static void BuildShop(Scene scene)
    {
        var shop = ShopRoot = Scenes.Add<Shop.ShopScreen>("ShopScreen", null, false);
        var t = shop.transform;
        var list = Scenes.Add<Shop.ItemsListWindow>("Lots", t, false);
        var container = Scenes.Add<VerticalLayoutGroup>("Container", list.transform);
        Scenes.Set(Scenes.Set(Scenes.Set(Scenes.Set(list, "_canvasGroup", list.gameObject.AddComponent<CanvasGroup>()), "_lotsContainer", container),
            "_lotPrefab", LotView("LotPrefab", t, false)), "_btnClose", Btn("Close", list.transform));
        list.gameObject.SetActive(true);
        var message = ShopMessage = Group<Shop.ShopMessageWindow>("Message", t, false);
        Scenes.Set(Scenes.Set(Scenes.Set(Scenes.Set(message, "_messageText", Txt("Text", message.transform)), "_okButton", Btn("Ok", message.transform)),
            "_yesButton", Btn("Yes", message.transform)), "_noButton", Btn("No", message.transform));
        var preview = Scenes.Add<Shop.ShowLotPreviewWindow>("Preview", t);
        Scenes.Set(Scenes.Set(Scenes.Set(Scenes.Set(preview, "_canvasGroup", preview.gameObject.AddComponent<CanvasGroup>()), "_imgPreivew", Scenes.Add<Image>("Image", preview.transform)),
            "_btnClose", Btn("Close", preview.transform)), "_txtHeader", Txt("Header", preview.transform));
        var coins = Scenes.Add<Shop.ShopCoinsInfoWindow>("CoinsInfo", t, false);
        Scenes.Set(Scenes.Set(coins, "_canvasGroup", coins.gameObject.AddComponent<CanvasGroup>()), "_btnClose", Btn("Close", coins.transform));
        foreach (var (f, v) in new (string, object)[] { ("_canvasGroup", shop.gameObject.AddComponent<CanvasGroup>()), ("_btnWallpapers", Wallpapers = Btn("Wallpapers", t)),
            ("_btnScreensavers", Btn("Screensavers", t)), ("_btnSoundtracks", Btn("Soundtracks", t)), ("_btnClose", Btn("Close", t)), ("_btnCoinsInfo", Btn("CoinsInfo", t)),
            ("_lotsWindow", list), ("_txtCurrencyCounter", Txt("Coins", t)), ("_freeLotView", FreeLot = LotView("FreeLot", t, true)), ("_messageWindow", message),
            ("_previewWindow", preview), ("_coinsInfoWindow", coins) })
            Scenes.Set(shop, f, v);
        shop.gameObject.SetActive(true);
    }

    /// <summary>The edition's lots asset (a free gift and a wallpaper at 5 coins), with its art, as the build ships it.</summary>
    protected void ShopLots()
    {
        Fixture(Path.Combine(System.AppContext.BaseDirectory, "Resources", "ShopLotsDatabase_CE.json"),
            "{\"Lots\":[{\"Id\":\"free\",\"Price\":0,\"Type\":2},{\"Id\":\"wp1\",\"Price\":5,\"Type\":2}]}");
        foreach (var lot in Resources.Load<Shop.ShopLotsDatabase>("ShopLotsDatabase_CE").Lots)
            lot.Object = Sprite.Create(new Texture2D(8, 8), new Rect(0, 0, 8, 8), Vector2.zero);
    }

    /// <summary>Boots with <paramref name="coins"/> earned, opens the shop and its wallpapers, and buys the wallpaper (confirmed).</summary>
    protected void BuyWallpaper(int coins)
    {
        Boot(null, ("ShopScreen", BuildShop));
        ShopLots();
        Shop.PlayerCurrencyController.Instance.Count = coins;
        GoToHub("ShopScreen");
        Click(Wallpapers);
        var lot = ShopRoot.GetComponentsInChildren<Shop.ShopScreenLotView>().Single(v => v.LotId == "wp1");
        Click(lot.transform.Find("Buy").gameObject);
        Frames(40);
        Click(ShopMessage.transform.Find("Yes").gameObject);
        Frames(40);
    }

    static List<string> OwnedLots => Newtonsoft.Json.JsonConvert.DeserializeObject<Shop.ShopSoftCurrencyController.State>(SaverAdapter.CommonPlayerGetString("Player_shop")).OwnedLots;

    // ---- 273 Main menu ----
    [Fact]
    public void MainMenu_quit_asks_then_quits()
    {
        BootToMenu();
        Click(M.Quit);
        Frames(30);
        Assert.True(M.MessageWindow.gameObject.activeSelf);
        Assert.False(Engine.QuitRequested);
        Click(M.MessageWindow.transform.Find("Yes").gameObject);
        Assert.True(Engine.QuitRequested);
        NoErrors();
    }

    // ---- 274 Player profiles ----
    [Fact]
    public void Profiles_new_player_in_empty_slot_becomes_current()
    {
        BootToMenu();
        Click(M.ChangePlayer);
        Click(M.Slots[2]);
        M.NameInput.text = "Anna";
        Click(M.NameOk);
        Frames(30);
        var common = Common();
        Assert.Equal("Anna", common["saveSlot2"]);
        Assert.Equal(2L, common["currentPlayer"]);
        Assert.Equal("Anna", M.Slots[2].GetComponentInChildren<TMP_Text>().text);
        NoErrors();
    }

    [Fact]
    public void Profiles_empty_name_is_refused()
    {
        BootToMenu();
        Click(M.ChangePlayer);
        Click(M.Slots[1]);
        M.NameInput.text = "";
        Click(M.NameOk);
        Frames(30);
        Assert.True(M.MessageWindow.gameObject.activeSelf);
        Assert.False(SaverAdapter.CommonHasKey("saveSlot1"));
        Assert.Equal(0, SaverAdapter.CommonGetInt("currentPlayer", -1));
        NoErrors();
    }

    // ---- 275 Play choice: reset ----
    [Fact]
    public void PlayChoice_reset_clears_standard_progress()
    {
        BootToMenu();
        Assert.True(SaverAdapter.HasKey(PlayerInfo.Instance.CurrentSceneKey, PlayerInfo.LevelMode.standart));
        Click(M.Play);
        Frames(30);
        Assert.True(M.PlayChoice.gameObject.activeSelf);
        Click(M.ResetStandard);
        Click(M.Yes);
        Frames(30);
        Assert.False(SaverAdapter.HasKey(PlayerInfo.Instance.CurrentSceneKey, PlayerInfo.LevelMode.standart));
        Assert.True(O.ModeOk.gameObject.activeInHierarchy); // the new game starts with the difficulty choice
        NoErrors();
    }

    // ---- 276 Saving / loading: a corrupted profile file is refused, then recreated ----
    [Fact]
    public void Save_corrupted_player_file_is_reported_and_recreated()
    {
        ChooseBob("{ not json");
        var queue = Object.FindObjectOfType<MessageWindowWithQueueController>();
        Assert.True(queue.gameObject.activeSelf);
        Assert.Equal("Bob", SaverAdapter.CommonGetString("saveSlot1"));
        // The queue may first show the start-up "no sound device" message (a machine without playback devices).
        for (var i = 0; i < 2 && PlayerInfo.Instance.PlayerName != "Bob"; i++)
        {
            Click(queue.transform.Find("Ok").gameObject);
            Frames(30);
        }
        Assert.Equal(1, SaverAdapter.CommonGetInt("currentPlayer"));
        Assert.Equal("1.0.0.0", Save1()[SaveFileController.VERSION_KEY]);
        Assert.Equal("Bob", PlayerInfo.Instance.PlayerName);
        NoErrors();
    }

    // ---- 277 Save migration ----
    [Fact]
    public void Migration_old_version_save_is_upgraded_on_load()
    {
        ChooseBob("{\"save_version\":\"0.9.0.0\",\"save_edition\":1,\"standart_Bob_currentScene\":\"rm_old\"}");
        Assert.True(SaveSystem.Migration.MigrationController.WasMigratedLastTime);
        var save = Save1();
        Assert.Equal("1.0.0.0", save[SaveFileController.VERSION_KEY]);
        Assert.False(save.ContainsKey("standart_Bob_currentScene"));
        Assert.Equal(1L, Common()["currentPlayer"]);
        NoErrors();
    }

    // ---- 279 Achievements ----
    [Fact]
    public void Achievement_button_grants_once_and_slides_in()
    {
        Boot(TrophyScene);
        var slot = WireAchievements();
        Click(Trophy);
        Frames(5);
        Assert.Equal(1, SaverAdapter.CommonPlayerGetInt("Achievement_" + (int)ACHIEVEMENTTYPE.NOMISSCLICKHO));
        Assert.True(slot.activeSelf);
        NoErrors();
    }

    // ---- 286 Tutorials ----
    [Fact]
    public void Tutorial_shown_with_first_achievement_is_marked_seen_on_click()
    {
        Boot(TrophyScene);
        WireAchievements();
        var tutorials = InterfaceController.Instance.Tutorials;
        Click(Trophy);
        Frames(5);
        var shown = tutorials.GetComponentsInChildren<TutorialController>().Single();
        Assert.Equal("AchievementsTutorial(Clone)", shown.name);
        ExecuteEvents.Execute(shown.gameObject, Pointer(shown.gameObject), ExecuteEvents.pointerDownHandler);
        Frames(60);
        Assert.Equal(1, SaverAdapter.GetInt("SeenTutorials", 0, PlayerInfo.LevelMode.standart));
        Assert.True(tutorials.IsTutorialRead("AchievementsTutorial"));
        Assert.Empty(tutorials.GetComponentsInChildren<TutorialController>());
        NoErrors();
    }

    // ---- 285 Localization: string.xml overrides a table entry before the first scene ----
    [Fact]
    public void Localization_string_xml_overrides_table_entry()
    {
        Fixture(Path.Combine(System.AppContext.BaseDirectory, "Resources", "Localization", "Menu.json"), "{\"Quit question\":\"Quit?\"}");
        Fixture("string.xml", "<strings><table name=\"Menu\"><key><id>Quit question</id><text>Leave the case?</text></key></table></strings>");
        BootToMenu();
        Click(M.Quit);
        Assert.Equal("Leave the case?", M.MessageWindow.transform.Find("Text").GetComponent<TMP_Text>().text);
        Assert.Equal("NOT FOUND!", LocalizationController.GetLocalizedString("Menu", "no such key"));
        NoErrors();
    }

    // ---- 287 Collectibles in scenes ----
    [Fact]
    public void Collectibles_found_are_saved_and_all_give_achievement()
    {
        CollectiblesPuzzlesController[] found = null;
        Boot(scene => found = Enumerable.Range(0, 2).Select(i =>
        {
            var go = Scenes.Obj("Collectible" + i);
            go.AddComponent<BoxCollider2D>();
            go.AddComponent<Animator>();
            var c = go.AddComponent<CollectiblesPuzzlesController>();
            c.Type = "Collectibles"; c.ID = i; c.TotalNumberOfItems = 2;
            c.CollectibleData = ScriptableObject.CreateInstance<CollectibleData>();
            return c;
        }).ToArray());
        WireAchievements();
        Down(found[1].gameObject);
        Assert.Equal("[0,1]", SaverAdapter.CommonPlayerGetString("Collectibles"));
        Assert.False(SaverAdapter.CommonPlayerHasKey("Achievement_" + (int)ACHIEVEMENTTYPE.COMPLETE_GAME_COLLECTIBLES));
        Down(found[0].gameObject);
        Frames(5);
        Assert.Equal("[1,1]", SaverAdapter.CommonPlayerGetString("Collectibles"));
        Assert.Equal(1, SaverAdapter.CommonPlayerGetInt("Achievement_" + (int)ACHIEVEMENTTYPE.COMPLETE_GAME_COLLECTIBLES));
        NoErrors();
    }

    // ---- 288 Coins / 289 Shop (in-game soft currency only) ----
    [Fact]
    public void Shop_buys_wallpaper_with_coins()
    {
        BuyWallpaper(12);
        Assert.Equal(new[] { "wp1" }, OwnedLots);
        Assert.Equal(7, Shop.PlayerCurrencyController.Instance.Count);
        Assert.Contains("\"Count\":7", SaverAdapter.CommonPlayerGetString("Player_currency"));
        Assert.Equal("7", ShopRoot.transform.Find("Coins").GetComponent<TMP_Text>().text);
        NoErrors();
    }

    [Fact]
    public void Shop_refuses_purchase_with_too_few_coins()
    {
        BuyWallpaper(3);
        Assert.Empty(OwnedLots);
        Assert.Equal(3, Shop.PlayerCurrencyController.Instance.Count);
        Assert.Equal("Not enough currency", ShopMessage.transform.Find("Text").GetComponent<TMP_Text>().text);
        NoErrors();
    }

    // ---- 278 Export files to disk: the shop's free gift wallpaper saved as PNG in Documents ----
    [Fact]
    public void Export_free_wallpaper_to_documents_as_png()
    {
        // The player's desktop session names its Documents folder.
        Directory.CreateDirectory(Path.Combine(Home, "Documents"));
        Fixture(Path.Combine(Home, ".config", "user-dirs.dirs"), "XDG_DOCUMENTS_DIR=\"$HOME/Documents\"\n");
        Boot(null, ("ShopScreen", BuildShop));
        ShopLots();
        GoToHub("ShopScreen");
        Frames();
        Click(FreeLot.transform.Find("Download").gameObject);
        Frames(40);
        Click(ShopMessage.transform.Find("Yes").gameObject);
        Frames(40);
        var file = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), Application.productName, "Free.png");
        Assert.StartsWith(Home, file);
        Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, File.ReadAllBytes(file).Take(4));
        Assert.Equal("File saved!", ShopMessage.transform.Find("Text").GetComponent<TMP_Text>().text);
        NoErrors();
    }

    // ---- 290 Album & office hub ----
    [Fact]
    public void Office_album_shows_photographed_room_and_shop_button_opens_shop()
    {
        WIAlbumController album = null;
        Button shopButton = null, albumButton = null;
        Boot(null, ("ShopScreen", BuildShop), ("Office", scene =>
        {
            var office = Scenes.Add<OfficeController>("Office");
            shopButton = Btn("Shop", office.transform);
            shopButton.onClick.AddListener(office.OnShopButtonPressed);
            album = Scenes.Add<WIAlbumController>("Album", office.transform, false);
            WIPhotoInfo Photo(string room) => new WIPhotoInfo { room = room, localizationId = new UnityEngine.Localization.LocalizedString("Album", room) };
            foreach (var (f, v) in new (string, object)[] { ("_photos", new List<WIPhotoInfo> { Photo("rm_hall"), Photo("rm_office") }), ("_pageEnumerators", new List<Sprite> { null }),
                ("_leftImage", Scenes.Add<Image>("Left", album.transform)), ("_rightImage", Scenes.Add<Image>("Right", album.transform)),
                ("_leftText", Scenes.Add<UnityEngine.Localization.Components.LocalizeStringEvent>("LeftText", album.transform)),
                ("_rightText", Scenes.Add<UnityEngine.Localization.Components.LocalizeStringEvent>("RightText", album.transform)),
                ("_pageCounter", Scenes.Add<Image>("Counter", album.transform)), ("_leftButton", Scenes.Obj("LeftArrow", album.transform)), ("_rightButton", Scenes.Obj("RightArrow", album.transform)) })
                Scenes.Set(album, f, v);
            albumButton = Btn("AlbumButton", office.transform);
            albumButton.onClick.AddListener(() => album.gameObject.SetActive(true));
        }));
        ShopLots();
        SaverAdapter.SetBool("rm_office_camera_interactive", true); // the camera interactive photographed the office
        GoToHub("Office");
        Click(albumButton);
        Frames();
        Assert.False(album.transform.Find("Left").gameObject.activeSelf);
        Assert.True(album.transform.Find("Right").gameObject.activeSelf);
        Assert.True(TimeManager.Pause);
        album.OnBackButtonClick();
        Click(shopButton);
        Until(() => BootScene.CurrentSceneName == "ShopScreen" && !BootScene.IsLoadingInProgress, "the shop scene");
        Assert.Equal(BootScene.FirstSceneStandartLevel, PlayerInfo.Instance.GetCurrentScene());
        Assert.NotNull(Object.FindObjectOfType<Shop.ShopScreen>());
        NoErrors();
    }

    // ---- 280 Hints ----
    /// <summary>The hint controller's serialized behaviours (zone, HO win, dialogue, location) and highlight prefab,
    /// set as the boot scene's file holds them, before it wakes.</summary>
    static void HintBehaviours()
    {
        PlayerInfo.OnLoaded -= HintBehaviours;
        var hint = Object.FindObjectOfType<HintSystem.HintController>();
        var prefab = Scenes.Add<HintAnimationController>("HintAnimation", hint.transform, false);
        GameObject Vfx(string name)
        {
            var vfx = Scenes.Obj(name, prefab.transform, false);
            vfx.AddComponent<ParticleSystem>();
            vfx.AddComponent<SpriteRenderer>();
            Scenes.Obj("Sprite", vfx.transform).AddComponent<SpriteRenderer>();
            return vfx;
        }
        var start = Vfx("vfx_hint");
        start.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController(new AnimationClip("vfx_hint", 1f));
        Scenes.Set(Scenes.Set(prefab, "vfxHint", start), "vfxHintEnd", Vfx("vfx_hint_end"));
        Scenes.Set(hint, "_hintAnimationPrefab", prefab.gameObject);
        ((List<HintSystem.HintBehaviour>)typeof(HintSystem.HintController).GetField("_hints", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(hint))
            .AddRange(new HintSystem.HintBehaviour[] { new HintSystem.ActiveZoneHandler(), new HintSystem.HOWinHandler(), new HintSystem.DialogueHandler(), new HintSystem.LocationHandler() });
    }

    [Fact]
    public void Hint_button_highlights_next_action_then_needs_recharge()
    {
        GameObject box = null;
        PlayerInfo.OnLoaded += HintBehaviours;
        Boot(scene =>
        {
            var location = Scenes.Add<LocationController>("Location");
            foreach (var f in new[] { "_areaMmgs", "_areaMhos", "_areaInteractives", "_locationCollectibles" }) Scenes.Set(location, f, new List<GameObject>());
            box = Scenes.Obj("clk_box");
            box.tag = Tags.ACTION;
            box.AddComponent<BoxCollider2D>();
            box.AddComponent<OnClickEvent>().ActionSteps = new List<ActionStep> { new ActionStep { Steptype = STEPTYPE.SAVEACTION, String1 = "clk_box" } };
            Scenes.Set(location, "_areaEvents", new List<GameObject> { box });
        });
        var button = InterfaceController.Instance.transform.Find("Buttons/hint").GetComponent<Button>();
        button.onClick.AddListener(InterfaceController.Instance.OnHintButton); // as the interface's inspector wires it
        Click(button);
        Frames(2);
        var highlight = box.GetComponentInChildren<HintAnimationController>();
        Assert.Equal("clk_box", highlight.TargetName);
        Assert.Equal(0f, SaverAdapter.CommonPlayerGetFloat("_hintPercent", -1));

        Click(button); // not recharged yet: the charging window instead of a second hint
        Frames(2);
        Assert.True(InterfaceController.Instance.SkipHintChargingWindow.gameObject.activeSelf);
        Assert.Single(box.GetComponentsInChildren<HintAnimationController>());
        NoErrors();
    }

    // ---- 282 Cat's eye hint button ----
    [Fact]
    public void CatsEye_button_raises_eye_click_once()
    {
        CatsEyeKC.CatsEyeSystem eye = null;
        Boot(scene =>
        {
            eye = Scenes.Add<CatsEyeKC.CatsEyeSystem>("CatsEye", null, false);
            eye._openBtn = Btn("Open", eye.transform);
            Scenes.Set(Scenes.Set(eye, "_closedBtn", Scenes.Obj("Closed", eye.transform, false)), "_attentionImg", Scenes.Obj("Attention", eye.transform));
            eye.gameObject.SetActive(true);
        });
        var clicks = 0;
        eye.OnEyeButtonClick += () => clicks++;
        Click(eye._openBtn);
        Assert.Equal(1, clicks);
        eye.ChangeBtnState(false);
        Assert.True(eye.transform.Find("Closed").gameObject.activeSelf);
        Assert.False(eye._openBtn.gameObject.activeSelf);
        NoErrors();
    }

    // ---- 288 Coins (soft currency): a hidden-object scene won after one miss-click gives 2 coins ----
    [Fact]
    public void Coins_awarded_for_ho_by_miss_clicks()
    {
        const string ho = "ho_coins";
        GameObject item = null, empty = null;
        Boot(null, (ho, scene =>
        {
            Scenes.Add<WIGetMoneyManager>("WIGetMoneyManager");
            var win = Scenes.Obj("win_" + ho, null, false);
            win.AddComponent<OnEnableEvent>().ActionSteps = new List<ActionStep> { new ActionStep { Steptype = STEPTYPE.SAVEACTION, String1 = win.name } };
            var location = Scenes.Add<LocationController>("Location");
            foreach (var f in new[] { "_areaMmgs", "_areaMhos", "_areaInteractives", "_locationCollectibles" }) Scenes.Set(location, f, new List<GameObject>());
            Scenes.Set(location, "_areaEvents", new List<GameObject> { win });
            empty = Scenes.Obj("Background");
            empty.AddComponent<BoxCollider2D>();
            empty.AddComponent<HOMissClicksZone>();
            item = Scenes.Obj("cup");
            item.AddComponent<BoxCollider2D>();
            item.AddComponent<HOSystem.OnHOSpriteFoundClickEvent>().disableAfterFoundObjects = new List<GameObject>();
            Scenes.Obj("cupItemPanelObject");
            var controller = Scenes.Add<HOSystem.HOController>("HOController");
            controller.WinObject = win;
            controller.WinType = HOSystem.HOWINTYPE.WithoutDialogWindow;
            controller.HOStages = new List<HOSystem.HOStageBase> { new HOSystem.HOStageWithItemPanel { StageName = "s1", WinActionList = new List<ActionStep>(),
                TaskList = new List<HOSystem.HOTask> { new HOSystem.HOTask("cup") { ListTaskGameObjects = new List<GameObject> { item } } } } };
        }));
        WireAchievements("HOTaskListTutorial", "HOhintTutorial");
        InterfaceController.Instance.Tutorials.SkipAll(); // the player skipped the tutorials
        if (!ProgramAnimationsManager.Instance) Scenes.Add<ProgramAnimationsManager>("ProgramAnimationsManager");
        var items = HOSystem.HOManager.Instance.ItemPanel;
        Scenes.Set(items, "_itemsRoot", Scenes.Obj("Items", items.transform).transform);
        Scenes.Set(items, "_lockSpritePrefab", Scenes.Obj("Lock", items.transform, false));
        Scenes.Set(items, "_counterPrefab", Txt("Counter", items.transform).gameObject);
        items._arrowLeftButton = Btn("Left", items.transform);
        items._arrowRightButton = Btn("Right", items.transform);
        GoTo(ho);
        Frames(2);
        Down(empty);
        Assert.Equal(1, SaverAdapter.GetInt(ho + "_missclickcount"));
        Down(item);
        Until(() => PlayerInfo.Instance.IsEventDone(ho, "win_" + ho), "the HO win");
        Assert.Equal(2, Shop.PlayerCurrencyController.Instance.Count);
        Assert.Contains("\"Count\":2", SaverAdapter.CommonPlayerGetString("Player_currency"));
        Assert.Equal(2, SaverAdapter.CommonPlayerGetInt(ho + "_receivedcoins"));
        Assert.False(SaverAdapter.HasKey(ho + "_missclickcount"));
        NoErrors();
    }

    // ---- 283 Settings / options ----
    [Fact]
    public void Options_volume_and_widescreen_saved_on_ok()
    {
        BootToMenu();
        Click(M.Options);
        Frames(30);
        Assert.True(TimeManager.Pause);
        O.Music.value = 80;
        Click(O.WideScreen);
        Click(O.Ok);
        Frames(30);
        Assert.False(O.Script.gameObject.activeSelf);
        var common = Common();
        Assert.Equal(80L, common["_MusicVolume"]);
        Assert.Equal(0b1101L, common["_OtherOptions"]); // fullscreen, custom icons, effects; no widescreen
        Assert.Equal(0.8f, AudioSystem.Instance.MusicSource.volume);
        NoErrors();
    }

    // ---- 284 Game mode / difficulty ----
    [Fact]
    public void GameMode_custom_mode_saved_with_its_options()
    {
        BootToMenu();
        Click(M.Options);
        Click(O.GameMode);
        Click(O.Modes[3]);
        Assert.True(O.CustomOk.gameObject.activeInHierarchy);
        Click(O.CustomToggles[6]); // hint off
        O.CustomSliders[0].value = 1; // hint recharge 90 s
        Click(O.CustomOk);
        Click(O.ModeOk);
        Frames(30);
        Assert.Equal(3, SaverAdapter.CommonPlayerGetInt("gamemode"));
        Assert.Equal(0xFF & ~(1 << 6), SaverAdapter.CommonPlayerGetInt("boolOptions"));
        Assert.Equal(90, SaverAdapter.CommonPlayerGetInt("intOptions0"));
        Assert.False(Settings.Instance.BoolGamemodeOptions[BOOLOPTIONS.HINT]);
        NoErrors();
    }

    // ---- 291 Strategy guide ----
    [Fact]
    public void StrategyGuide_headline_and_next_page_are_saved()
    {
        BootToMenu();
        Click(M.Guide);
        Assert.True(TimeManager.Pause);
        Click(M.GuideHeadline);
        Click(M.GuideNext);
        Assert.Equal(1, SaverAdapter.CommonPlayerGetInt("strategy_guide_page", -1));
        Assert.True(M.GuideController.SetChapters[0].Pages[1].gameObject.activeSelf);
        NoErrors();
    }

    // ---- 292 More games ----
    [Fact]
    public void MoreGames_open_and_play_opens_store_url()
    {
        BootToMenu();
        Click(M.MoreGames);
        Frames(60);
        Assert.True(M.MoreGamesController.transform.Find("Screen").gameObject.activeSelf);
        Click(M.MoreGamesPlay);
        Assert.Equal(new[] { "https://store.example/game1_ceEditionURLWindows" }, Engine.OpenedUrls);
        NoErrors();
    }
}
