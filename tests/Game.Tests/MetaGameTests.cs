/*
 * Drives the game's meta features end to end. Each fact starts the game through a boot helper,
 * acts with clicks and frame waits, then checks saved player keys, singleton state and visible UI.
 * The static scene builders create objects and assign their private fields by name. They also
 * publish the buttons and windows the facts click, so those fields hold something only after their
 * builder has run inside the current boot. The shop facts share one order: boot with the shop
 * scene registered, write the lots fixture, then go to the hub scene.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>In-game meta jobs: achievements, tutorials, collectibles, hints, skip, cat's eye, coins, shop, export, office and album.</summary>
public class MetaGameTests : MetaTest
{
    /// <summary>rm_office with a trophy button wired (as in the inspector) to InterfaceButtonOptions.GiveAchievement(NOMISSCLICKHO).</summary>
    protected static Button Trophy;
    protected static void TrophyScene(Scene scene)
    {
        var options = Scenes.Add<InterfaceButtonOptions>("Trophy", UiCanvas(null));
        options.gameObject.AddComponent<Image>();
        // The Image gives the button a graphic for UI raycasts to hit, so a simulated click can
        // reach it.
        Trophy = options.gameObject.AddComponent<Button>();
        // The lambda closes over this component, so the click calls GiveAchievement on the object
        // just built. The enum is cast because the call takes an int.
        Trophy.onClick.AddListener(() => options.GiveAchievement((int)ACHIEVEMENTTYPE.NOMISSCLICKHO));
    }

    // The "ShopScreen" scene: sections, the lots window with its lot template, message window, free gift lot.
    protected static Shop.ShopScreen ShopRoot;
    /// <summary>
    /// Wallpapers, ShopMessage and FreeLot are assigned inside BuildShop, so they point at
    /// whichever shop was built last.
    /// </summary>
    protected static Button Wallpapers;
    protected static Shop.ShopMessageWindow ShopMessage;
    protected static Shop.ShopScreenLotView FreeLot;

    /// <summary>
    /// Builds a lot view whose child objects are named so tests can reach them with transform.Find,
    /// such as "Buy" or "Download". An inactive lot serves as the list's template, while an active
    /// one is the screen's free lot.
    /// </summary>
    protected static Shop.ShopScreenLotView LotView(string name, Transform parent, bool active)
    {
        var lot = Scenes.Add<Shop.ShopScreenLotView>(name, parent, active);
        var t = lot.transform;
        // Each tuple pairs a private field name of the view with the child created for it under t.
        // Scenes.Set assigns it by that name, so a renamed field would be left unassigned.
        foreach (var (f, v) in new (string, object)[] { ("_txtName", Txt("Name", t)), ("_txtPrice", Txt("Price", t)), ("_panelPrice", Scenes.Obj("PricePanel", t)),
            ("_btnPreview", Btn("Preview", t)), ("_btnBuy", Btn("Buy", t)), ("_btnDownload", Btn("Download", t)), ("_imgButtonIcon", Scenes.Add<Image>("Icon", t)),
            ("_imgNotEnoughCurrency", Scenes.Add<Image>("NotEnough", t)) })
            Scenes.Set(lot, f, v);
        return lot;
    }

    protected static void BuildShop(Scene scene)
    {
        // The screen's own canvas group blocks its raycasts while a window is open: the windows are its siblings.
        var canvas = UiCanvas(null);
        // The screen starts inactive and is activated only after every field is set, so Unity's
        // Awake and OnEnable never see it half wired.
        var shop = ShopRoot = Scenes.Add<Shop.ShopScreen>("ShopScreen", canvas, false);
        var t = shop.transform;
        // The lots window is a sibling of the screen under the same canvas, not its child. Lookups
        // for lot views must therefore start from the canvas.
        var list = Scenes.Add<Shop.ItemsListWindow>("Lots", canvas, false);
        var container = Scenes.Add<VerticalLayoutGroup>("Container", list.transform);
        // Each Set call's result becomes the target of the next, so the four assignments chain on
        // the same list. The lot prefab is kept inactive under the canvas.
        Scenes.Set(Scenes.Set(Scenes.Set(Scenes.Set(list, "_canvasGroup", list.gameObject.AddComponent<CanvasGroup>()), "_lotsContainer", container),
            "_lotPrefab", LotView("LotPrefab", canvas, false)), "_btnClose", Btn("Close", list.transform));
        // The list is switched on only once its canvas group, container, prefab and close button
        // are assigned.
        list.gameObject.SetActive(true);
        var message = ShopMessage = Group<Shop.ShopMessageWindow>("Message", canvas, false);
        Scenes.Set(Scenes.Set(Scenes.Set(Scenes.Set(message, "_messageText", Txt("Text", message.transform)), "_okButton", Btn("Ok", message.transform)),
            "_yesButton", Btn("Yes", message.transform)), "_noButton", Btn("No", message.transform));
        var preview = Scenes.Add<Shop.ShowLotPreviewWindow>("Preview", canvas);
        Scenes.Set(Scenes.Set(Scenes.Set(Scenes.Set(preview, "_canvasGroup", preview.gameObject.AddComponent<CanvasGroup>()), "_imgPreivew", Scenes.Add<Image>("Image", preview.transform)),
            "_btnClose", Btn("Close", preview.transform)), "_txtHeader", Txt("Header", preview.transform));
        var coins = Scenes.Add<Shop.ShopCoinsInfoWindow>("CoinsInfo", canvas, false);
        Scenes.Set(Scenes.Set(coins, "_canvasGroup", coins.gameObject.AddComponent<CanvasGroup>()), "_btnClose", Btn("Close", coins.transform));
        foreach (var (f, v) in new (string, object)[] { ("_canvasGroup", shop.gameObject.AddComponent<CanvasGroup>()), ("_btnWallpapers", Wallpapers = Btn("Wallpapers", t)),
            ("_btnScreensavers", Btn("Screensavers", t)), ("_btnSoundtracks", Btn("Soundtracks", t)), ("_btnClose", Btn("Close", t)), ("_btnCoinsInfo", Btn("CoinsInfo", t)),
            ("_lotsWindow", list), ("_txtCurrencyCounter", Txt("Coins", t)), ("_freeLotView", FreeLot = LotView("FreeLot", t, true)), ("_messageWindow", message),
            ("_previewWindow", preview), ("_coinsInfoWindow", coins) })
            Scenes.Set(shop, f, v);
        // Called once every window and button exists under the canvas, and before the screen
        // itself is activated.
        SceneUi.Spread(canvas);
        shop.gameObject.SetActive(true);
    }

    /// <summary>The edition's lots asset (a free gift and a wallpaper at 5 coins), with its art, as the build ships it.</summary>
    protected void ShopLots()
    {
        // The file name matches the Resources.Load call below. The ids "free" and "wp1" are the
        // ones the facts look up, and wp1's price of 5 drives the purchase arithmetic.
        Fixture(Path.Combine(System.AppContext.BaseDirectory, "Resources", "ShopLotsDatabase_CE.json"),
            "{\"Lots\":[{\"Id\":\"free\",\"Price\":0,\"Type\":2},{\"Id\":\"wp1\",\"Price\":5,\"Type\":2}]}");
        // Every loaded lot gets a blank 8x8 sprite as its art, so each lot has an image to preview
        // or save.
        foreach (var lot in Resources.Load<Shop.ShopLotsDatabase>("ShopLotsDatabase_CE").Lots)
            lot.Object = Sprite.Create(new Texture2D(8, 8), new Rect(0, 0, 8, 8), Vector2.zero);
    }

    /// <summary>Boots with <paramref name="coins"/> earned, opens the shop and its wallpapers, and buys the wallpaper (confirmed).</summary>
    protected void BuyWallpaper(int coins)
    {
        Boot(null, ("ShopScreen", BuildShop));
        ShopLots();
        // The balance is set before the shop opens, so the counter shows it from the start.
        Shop.PlayerCurrencyController.Instance.Count = coins;
        GoToHub("ShopScreen");
        Click(Wallpapers);
        // The search starts at the canvas because lot views sit in the sibling lots window. Single
        // fails the fact if wp1 is missing or appears twice.
        var lot = ShopRoot.transform.parent.GetComponentsInChildren<Shop.ShopScreenLotView>().Single(v => v.LotId == "wp1");
        Click(lot.transform.Find("Buy").gameObject);
        // The waits give the confirmation window and then the purchase time to play out before the
        // next click or assertion.
        Frames(40);
        Click(ShopMessage.transform.Find("Yes").gameObject);
        Frames(40);
    }

    /// <summary>
    /// Reads the persisted shop state: the JSON under Player_shop is deserialised into the
    /// controller's State. Assertions therefore see what was saved, not only what is in memory.
    /// </summary>
    static List<string> OwnedLots => Newtonsoft.Json.JsonConvert.DeserializeObject<Shop.ShopSoftCurrencyController.State>(SaverAdapter.CommonPlayerGetString("Player_shop")).OwnedLots;

    // ---- Achievements ----
    [Fact]
    public void Achievement_button_grants_it_and_slides_it_in()
    {
        Boot(TrophyScene);
        // The first slot is fetched before the click, so the check afterwards shows the grant
        // itself activated it.
        var slot = Object.FindObjectOfType<AchievementsViewController>().Slots[0].gameObject;
        Click(Trophy);
        Frames(5);
        // The grant is stored per achievement under "Achievement_" plus the enum's int value, with
        // 1 marking it as given.
        Assert.Equal(1, SaverAdapter.CommonPlayerGetInt("Achievement_" + (int)ACHIEVEMENTTYPE.NOMISSCLICKHO));
        Assert.True(slot.activeSelf);
        NoErrors();
    }

    // ---- Tutorials ----
    [Fact]
    public void Tutorial_shown_with_first_achievement_is_marked_seen_on_click()
    {
        Boot(TrophyScene);
        var tutorials = InterfaceController.Instance.Tutorials;
        Click(Trophy);
        TutorialController shown = null;
        // The tutorial is instantiated as a clone under the tutorials root. The lambda keeps the
        // found controller in shown for the checks below.
        Until(() => (shown = tutorials.GetComponentInChildren<TutorialController>()) != null, "the tutorial");
        Assert.Single(tutorials.GetComponentsInChildren<TutorialController>());
        Assert.Equal("AchievementsTutorial(Clone)", shown.name);
        Assert.True(shown.GetComponent<CanvasGroup>().alpha < 0.5f, "still fading in"); // it fades in over a second
        Click(shown); // pressed while it fades in
        Frames(60);
        // SeenTutorials is a bit mask whose bit index is the tutorial's position in
        // Container.Data. At index 3, for example, the stored value is 1 << 3 = 8.
        Assert.Equal(1 << tutorials.Container.Data.FindIndex(t => t.name == "AchievementsTutorial"), SaverAdapter.GetInt("SeenTutorials", 0, PlayerInfo.LevelMode.standart));
        Assert.True(tutorials.IsTutorialRead("AchievementsTutorial"));
        // Passing true includes inactive children, so the tutorial object must be gone, not merely
        // hidden.
        Assert.Empty(tutorials.GetComponentsInChildren<TutorialController>(true));
        // No interface request may be left pending once the tutorial closes.
        Assert.False(InterfaceController.Instance.IsRequestPerforming());
        NoErrors();
    }

    [Fact]
    public void Achievement_pop_up_waiting_behind_another_tutorial_hides_after_its_own()
    {
        Boot(scene =>
        {
            TrophyScene(scene);
            // A clue whose click adds the diary's first note, so the diary button shows.
            var clue = Scenes.Add<OnClickEvent>("evt_clue", null);
            // The clue carries the ACTION tag and a collider and is listed in the location's
            // AreaEvents, so it is clickable as a scene event.
            clue.gameObject.tag = Tags.ACTION;
            clue.ActionSteps = new List<ActionStep> { new ActionStep { Steptype = STEPTYPE.DIARYNOTE, String1 = "Inventory", String2 = "note0" } };
            clue.transform.position = new Vector3(300, -200, 0);
            clue.gameObject.AddComponent<BoxCollider2D>();
            Scenes.Add<LocationController>("Location").AreaEvents.Add(clue.gameObject);
        });
        var tutorials = InterfaceController.Instance.Tutorials;
        var slot = Object.FindObjectOfType<AchievementsViewController>().Slots[0];
        Click(GameObject.Find("evt_clue"));
        Until(() => DiaryManager.Instance.DiaryUIButton.gameObject.activeInHierarchy, "the diary button");
        PlayerInfo.Instance.IsStoryMode = false; // as in bonus content: no tutorial is queued with the achievement
        Click(Trophy);
        Click(DiaryManager.Instance.DiaryUIButton); // while the pop-up slides in: the diary's tutorial goes first
        // The order is asserted: the diary's tutorial must come first and the achievement's
        // second.
        foreach (var name in new[] { "InsideDiarySystemTutorial(Clone)", "AchievementsTutorial(Clone)" })
        {
            TutorialController shown = null;
            // Unlike the previous fact, each tutorial is clicked only after it has almost fully
            // faded in, with alpha above 0.9.
            Until(() => (shown = tutorials.GetComponentInChildren<TutorialController>()) != null && shown.GetComponent<CanvasGroup>().alpha > 0.9f, name);
            Assert.Equal(name, shown.name);
            Click(shown);
            Frames(60);
        }
        // The pop-up that waited behind the diary's tutorial must still hide once its own tutorial
        // closes.
        Until(() => !slot.IsShown, "the pop-up hidden");
        NoErrors();
    }

    // ---- Collectibles in scenes ----
    [Fact]
    public void Collectibles_found_are_saved_and_all_give_achievement()
    {
        CollectiblesPuzzlesController[] found = null;
        // Creates two collectibles at x = -150 and x = 150 (300 * i - 150). With 100-wide
        // colliders they do not overlap, so each click hits exactly one.
        Boot(scene => found = Enumerable.Range(0, 2).Select(i =>
        {
            var go = Scenes.Obj("Collectible" + i);
            go.transform.position = new Vector3(300 * i - 150, 0, 0);
            go.AddComponent<BoxCollider2D>().size = new Vector2(100, 100);
            go.AddComponent<Animator>();
            var c = go.AddComponent<CollectiblesPuzzlesController>();
            // Both share the same Type and a total of 2, with IDs 0 and 1 indexing the saved
            // array.
            c.Type = "Collectibles"; c.ID = i; c.TotalNumberOfItems = 2;
            c.CollectibleData = ScriptableObject.CreateInstance<CollectibleData>();
            return c;
        }).ToArray());
        Click(found[1]);
        // Finding ID 1 first sets only the second entry, and with one of two found no achievement
        // key exists yet.
        Assert.Equal("[0,1]", SaverAdapter.CommonPlayerGetString("Collectibles"));
        Assert.False(SaverAdapter.CommonPlayerHasKey("Achievement_" + (int)ACHIEVEMENTTYPE.COMPLETE_GAME_COLLECTIBLES));
        Click(found[0]);
        // A few frames pass before reading the achievement, which is granted once both entries are
        // 1.
        Frames(5);
        Assert.Equal("[1,1]", SaverAdapter.CommonPlayerGetString("Collectibles"));
        Assert.Equal(1, SaverAdapter.CommonPlayerGetInt("Achievement_" + (int)ACHIEVEMENTTYPE.COMPLETE_GAME_COLLECTIBLES));
        NoErrors();
    }

    // ---- Shop (in-game soft currency only) ----
    [Fact]
    public void Shop_buys_wallpaper_with_coins()
    {
        // 12 coins less the price of 5 leaves 7. The balance is checked in memory, in the saved
        // currency JSON and on the counter text.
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
        // 3 coins is below the price of 5, so nothing is owned, the balance stays at 3 and the
        // message window reports the shortfall.
        BuyWallpaper(3);
        Assert.Empty(OwnedLots);
        Assert.Equal(3, Shop.PlayerCurrencyController.Instance.Count);
        Assert.Equal("Not enough currency", ShopMessage.transform.Find("Text").GetComponent<TMP_Text>().text);
        NoErrors();
    }

    [Fact]
    public void Shop_coins_info_reopened_right_after_closing_stays_open()
    {
        Boot(null, ("ShopScreen", BuildShop));
        ShopLots();
        GoToHub("ShopScreen");
        // Passing true finds the window even while it is inactive, before it has been opened.
        var info = Object.FindObjectOfType<Shop.ShopCoinsInfoWindow>(true);
        Click(ShopRoot.transform.Find("CoinsInfo").gameObject);
        Frames(40);
        Click(info.transform.Find("Close").gameObject);
        Click(ShopRoot.transform.Find("CoinsInfo").gameObject); // within the half-second fade-out
        Frames(40);
        // The window must end up open even though the second click arrived while it was fading
        // out.
        Assert.True(info.gameObject.activeInHierarchy, "the coins info is open");
        NoErrors();
    }

    // ---- Export files to disk: the shop's free gift wallpaper saved as PNG in Documents ----
    [Fact]
    public void Export_free_wallpaper_to_documents_as_png()
    {
        // The player's desktop session names its Documents folder.
        Directory.CreateDirectory(Path.Combine(Home, "Documents"));
        // Writes an XDG user-dirs file that maps the Documents folder into the test home, so the
        // desktop Documents path resolves there.
        Fixture(Path.Combine(Home, ".config", "user-dirs.dirs"), "XDG_DOCUMENTS_DIR=\"$HOME/Documents\"\n");
        Boot(null, ("ShopScreen", BuildShop));
        ShopLots();
        GoToHub("ShopScreen");
        Frames();
        Click(FreeLot.transform.Find("Download").gameObject);
        Frames(40);
        Click(ShopMessage.transform.Find("Yes").gameObject);
        Frames(40);
        // The export is expected in a folder named after the product inside Documents, as
        // Free.png.
        var file = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), Application.productName, "Free.png");
        // The resolved Documents path must lie inside the test home, not outside it.
        Assert.StartsWith(Home, file);
        // The file's first four bytes must equal the PNG signature.
        Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, File.ReadAllBytes(file).Take(4));
        Assert.Equal("File saved!", ShopMessage.transform.Find("Text").GetComponent<TMP_Text>().text);
        NoErrors();
    }

    // ---- Album & office hub ----
    [Fact]
    public void Office_album_shows_photographed_room_and_shop_button_opens_shop()
    {
        WIAlbumController album = null;
        Button shopButton = null, albumButton = null, back = null;
        // Registers two scenes, the shop and an office. The office builder hands its buttons and
        // album to the locals declared above.
        Boot(null, ("ShopScreen", BuildShop), ("Office", scene =>
        {
            var canvas = UiCanvas(null);
            var office = Scenes.Add<OfficeController>("Office", canvas);
            shopButton = Btn("Shop", office.transform);
            shopButton.onClick.AddListener(office.OnShopButtonPressed);
            album = Scenes.Add<WIAlbumController>("Album", office.transform, false);
            // Each photo uses its room name both as its room and as the entry key in the "Album"
            // localization table.
            WIPhotoInfo Photo(string room) => new WIPhotoInfo { room = room, localizationId = new UnityEngine.Localization.LocalizedString("Album", room) };
            foreach (var (f, v) in new (string, object)[] { ("_photos", new List<WIPhotoInfo> { Photo("rm_hall"), Photo("rm_office") }), ("_pageEnumerators", new List<Sprite> { null }),
                ("_leftImage", Scenes.Add<Image>("Left", album.transform)), ("_rightImage", Scenes.Add<Image>("Right", album.transform)),
                ("_leftText", Scenes.Add<UnityEngine.Localization.Components.LocalizeStringEvent>("LeftText", album.transform)),
                ("_rightText", Scenes.Add<UnityEngine.Localization.Components.LocalizeStringEvent>("RightText", album.transform)),
                ("_pageCounter", Scenes.Add<Image>("Counter", album.transform)), ("_leftButton", Scenes.Obj("LeftArrow", album.transform)), ("_rightButton", Scenes.Obj("RightArrow", album.transform)) })
                Scenes.Set(album, f, v);
            (back = Btn("Back", album.transform)).onClick.AddListener(album.OnBackButtonClick);
            albumButton = Btn("AlbumButton", office.transform);
            // The album opens simply by activating its GameObject, which starts inactive.
            albumButton.onClick.AddListener(() => album.gameObject.SetActive(true));
            SceneUi.Spread(canvas);
        }));
        ShopLots();
        SaverAdapter.SetBool("rm_office_camera_interactive", true); // the camera interactive photographed the office
        GoToHub("Office");
        Click(albumButton);
        Frames();
        // The first page holds rm_hall on the left and rm_office on the right. Only rm_office has
        // its camera key set, so only the right image is shown.
        Assert.False(album.transform.Find("Left").gameObject.activeSelf);
        Assert.True(album.transform.Find("Right").gameObject.activeSelf);
        // While the album is open, the game's time manager reports a pause.
        Assert.True(TimeManager.Pause);
        Click(back);
        Click(shopButton);
        // Waits until the scene switch has finished, not just started.
        Until(() => BootScene.CurrentSceneName == "ShopScreen" && !BootScene.IsLoadingInProgress, "the shop scene");
        // The player's current scene is still the first standard level, not ShopScreen.
        Assert.Equal(BootScene.FirstSceneStandartLevel, PlayerInfo.Instance.GetCurrentScene());
        Assert.NotNull(Object.FindObjectOfType<Shop.ShopScreen>());
        NoErrors();
    }

    // ---- Hints ----
    [Fact]
    public void Hint_button_highlights_next_action_then_needs_recharge()
    {
        GameObject box = null;
        Boot(scene =>
        {
            var location = Scenes.Add<LocationController>("Location");
            // Empty lists leave the box as the location's only event, so the hint can only point
            // at it.
            foreach (var f in new[] { "_areaMmgs", "_areaMhos", "_areaInteractives", "_locationCollectibles" }) Scenes.Set(location, f, new List<GameObject>());
            box = Scenes.Obj("clk_box");
            box.tag = Tags.ACTION;
            box.transform.position = new Vector3(-200, 100, 0);
            box.AddComponent<BoxCollider2D>().size = new Vector2(100, 100);
            // The box's one action step saves the action "clk_box", which is the target the hint
            // must name.
            box.AddComponent<OnClickEvent>().ActionSteps = new List<ActionStep> { new ActionStep { Steptype = STEPTYPE.SAVEACTION, String1 = "clk_box" } };
            Scenes.Set(location, "_areaEvents", new List<GameObject> { box });
        });
        var button = InterfaceController.Instance.GetButton("hint");
        Click(button);
        Frames(2);
        var highlight = box.GetComponentInChildren<HintAnimationController>();
        Assert.Equal("clk_box", highlight.TargetName);
        // Using the hint stores a charge of 0. The default of -1 would show that the key was never
        // written.
        Assert.Equal(0f, SaverAdapter.CommonPlayerGetFloat("_hintPercent", -1));

        Click(button); // not recharged yet: the charging window instead of a second hint
        Frames(2);
        Assert.True(InterfaceController.Instance.SkipHintChargingWindow.gameObject.activeSelf);
        // Still a single highlight: the second press added none.
        Assert.Single(box.GetComponentsInChildren<HintAnimationController>());
        NoErrors();
    }

    // ---- Cat's eye hint button ----
    [Fact]
    public void CatsEye_button_raises_eye_click_once()
    {
        CatsEyeKC.CatsEyeSystem eye = null;
        Boot(scene =>
        {
            // The eye starts inactive and is activated after its buttons are assigned. Its closed
            // button also starts inactive.
            eye = Scenes.Add<CatsEyeKC.CatsEyeSystem>("CatsEye", UiCanvas(null), false);
            eye._openBtn = Btn("Open", eye.transform);
            Scenes.Set(Scenes.Set(eye, "_closedBtn", Scenes.Obj("Closed", eye.transform, false)), "_attentionImg", Scenes.Obj("Attention", eye.transform));
            eye.gameObject.SetActive(true);
        });
        var clicks = 0;
        eye.OnEyeButtonClick += () => clicks++;
        Click(eye._openBtn);
        // One click must raise the event exactly once.
        Assert.Equal(1, clicks);
        // Switching the state to false shows the closed button and hides the open one.
        eye.ChangeBtnState(false);
        Assert.True(eye.transform.Find("Closed").gameObject.activeSelf);
        Assert.False(eye._openBtn.gameObject.activeSelf);
        NoErrors();
    }

    // ---- Coins (soft currency): a hidden-object scene won after one miss-click gives 2 coins ----
    [Fact]
    public void Coins_awarded_for_ho_by_miss_clicks()
    {
        const string ho = "ho_coins";
        GameObject item = null, empty = null;
        Boot(null, (ho, scene =>
        {
            var win = WinEvent("win_" + ho);
            var location = Scenes.Add<LocationController>("Location");
            // Empty lists keep the win event as the location's only area event.
            foreach (var f in new[] { "_areaMmgs", "_areaMhos", "_areaInteractives", "_locationCollectibles" }) Scenes.Set(location, f, new List<GameObject>());
            Scenes.Set(location, "_areaEvents", new List<GameObject> { win });
            empty = Scenes.Obj("Background");
            // The background's collider spans x -300 to -100 and the cup's spans 150 to 250. A
            // click on the background therefore never hits the cup and counts as a miss.
            empty.transform.position = new Vector3(-200, 0, 0);
            empty.AddComponent<BoxCollider2D>().size = new Vector2(200, 200);
            empty.AddComponent<HOMissClicksZone>();
            item = Scenes.Obj("cup");
            item.transform.position = new Vector3(200, 0, 0);
            item.AddComponent<BoxCollider2D>().size = new Vector2(100, 100);
            item.AddComponent<HOSystem.OnHOSpriteFoundClickEvent>().disableAfterFoundObjects = new List<GameObject>();
            Scenes.Obj("cupItemPanelObject");
            var controller = Scenes.Add<HOSystem.HOController>("HOController");
            controller.WinObject = win;
            controller.WinType = HOSystem.HOWINTYPE.WithoutDialogWindow;
            // One stage holding a single task for "cup", whose only object is the cup, so finding
            // it completes the stage.
            controller.HOStages = new List<HOSystem.HOStageBase> { new HOSystem.HOStageWithItemPanel { StageName = "s1", WinActionList = new List<ActionStep>(),
                TaskList = new List<HOSystem.HOTask> { new HOSystem.HOTask("cup") { ListTaskGameObjects = new List<GameObject> { item } } } } };
        }));
        TutorialsOff();
        GoTo(ho);
        Unlocked();
        Click(empty);
        // One miss-click is recorded under the scene's missclickcount key.
        Assert.Equal(1, SaverAdapter.GetInt(ho + "_missclickcount"));
        Click(item);
        Until(() => PlayerInfo.Instance.IsEventDone(ho, "win_" + ho), "the HO win");
        // After the win with one miss, 2 coins are credited, saved in the currency JSON, and
        // recorded as the coins received for this scene.
        Assert.Equal(2, Shop.PlayerCurrencyController.Instance.Count);
        Assert.Contains("\"Count\":2", SaverAdapter.CommonPlayerGetString("Player_currency"));
        Assert.Equal(2, SaverAdapter.CommonPlayerGetInt(ho + "_receivedcoins"));
        // The miss-click counter is removed once the coins are paid.
        Assert.False(SaverAdapter.HasKey(ho + "_missclickcount"));
        NoErrors();
    }

    [Fact]
    public void Coins_of_a_new_profile_start_at_zero()
    {
        BootToMenu();
        Shop.PlayerCurrencyController.Instance.Count = 5;   // the first player's coins
        Click(M.ChangePlayer);
        // The third slot is chosen for the new profile, and the new name is confirmed with the OK
        // button.
        Click(M.Slots[2]);
        M.NameInput.text = "Anna";
        Click(M.NameOk);
        Frames(30);
        // The new profile starts at 0, so the 5 coins set for the first player do not carry over.
        Assert.Equal(0, Shop.PlayerCurrencyController.Instance.Count);
        NoErrors();
    }
}
