/*
 * Tests for dialogue, story and media features. Each test boots the game and builds the objects
 * its feature needs. It then drives the feature with clicks and frame waits and checks what the
 * feature shows and saves. Location turns a job into an inactive event whose steps end with a save
 * of the event's own name, so Done can wait on IsEventDone once the test enables the event. The
 * dialogue helpers compose DialogueData JSON with '$type' discriminators, and DialogueLocation
 * writes the Dialogue string table those lines point to. Private view fields are read by
 * reflection. The _events list carries extra area events into the next Location call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Character;
using Cutscenes;
using DialogueSystem;
using DialogueSystem.View;
using HintSystem;
using Map;
using StandIn;
using Notes;
using SwithCharacter;
using Сompanion;
using UnityEngine.Localization.Components;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VideoSystem;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>Dialogue, story and media jobs.</summary>
public class DialogueMediaTests : GameTest
{
    /// <summary>More events of the location (Location lists them after its own).</summary>
    readonly List<GameObject> _events = new List<GameObject>();

    /// <summary>A data asset as Asset writes it, in JSON with single quotes; never overwrites the game's own data.</summary>
    new void Asset(string key, string json)
    {
        // The check looks for key + ".json" under the output's Resources folder, so a test asset
        // can never shadow a file the game ships. For dialogues the key already ends in ".asset",
        // so the probed file is "<id>.asset.json".
        Assert.False(File.Exists(Path.Combine(AppContext.BaseDirectory, "Resources", key + ".json")), "the game ships " + key);
        // Every single quote becomes a double quote, so "{'a':'b'}" is stored as {"a":"b"}. As a
        // result, text in these assets can't contain an apostrophe.
        base.Asset(key, json.Replace('\'', '"'));
    }

    /// <summary>
    /// Boots into rm_office built as a location whose _areaEvents lists an inactive OnEnableEvent "name" running
    /// steps and then saving its event; build adds the job's objects first, on the scene's canvas, each laid out at its own
    /// point. Returns the event object (enable it to trigger).
    /// </summary>
    GameObject Location(string name, Func<Transform, ActionStep[]> build)
    {
        // Assigned inside the boot callback and read only after Boot returns.
        GameObject ev = null;
        Boot(scene =>
        {
            // The canvas is created with no parent, and its transform is the root that build adds
            // objects under.
            var ui = UiCanvas(null);
            // build runs before Spread, so the layout includes every object build adds. Its steps
            // go into the event below.
            var steps = build(ui);
            SceneUi.Spread(ui);
            var location = Scenes.Add<LocationController>("Location");
            // Each of the four other lists on the location is set to an empty list, so _areaEvents
            // is the only one holding objects.
            foreach (var list in new[] { "_areaMmgs", "_areaMhos", "_locationCollectibles", "_areaInteractives" }) Scenes.Set(location, list, new List<GameObject>());
            // The event starts inactive, so none of its steps run until the test enables it.
            ev = Scenes.Obj(name, null, false);
            // The SAVEACTION with the event's own name is appended after build's steps, so
            // IsEventDone(name) turns true only after everything before it has run. Done depends
            // on this.
            ev.AddComponent<OnEnableEvent>().ActionSteps = steps.Append(new ActionStep { Steptype = STEPTYPE.SAVEACTION, String1 = name }).ToList();
            // ev comes first, followed by _events in the order they were added. Because build has
            // already run in this callback, anything it adds to _events is listed too.
            Scenes.Set(location, "_areaEvents", _events.Prepend(ev).ToList());
        });
        return ev;
    }

    /// <summary>
    /// Waits until the event's name is recorded as done for the first level, then requires that
    /// nothing logged an error during the test.
    /// </summary>
    void Done(GameObject ev)
    {
        // The save can come from ev's own appended SAVEACTION or from any other step that saves
        // the same name. The story-choice test relies on the second case.
        Until(() => PlayerInfo.Instance.IsEventDone(BootScene.FirstSceneStandartLevel, ev.name), ev.name + " done");
        NoErrors();
    }

    /// <summary>
    /// Adds component T on a new object named name under parent. The object is active unless active
    /// is false.
    /// </summary>
    static T Ui<T>(string name, Transform parent, bool active = true) where T : Component => Scenes.Add<T>(name, parent, active);

    // ---- dialogue data: the JSON of a DialogueData asset under Dialogues/<location>/ ----
    static string Of(string type, string body) => "{'$type':'DialogueSystem." + type + "'," + body + "}";
    /// <summary>
    /// Builds a localized-string reference to key in the "Dialogue" table. Its keys must match the
    /// ones DialogueLocation writes.
    /// </summary>
    static string L(string key) => "{'_table':{'_name':'Dialogue'},'_entry':{'_key':'" + key + "'}}";
    /// <summary>
    /// A single spoken line by Ann. The view shows it as "Ann: " plus the localized text, e.g.
    /// "hello" becomes "Ann: Hello.".
    /// </summary>
    static string Line(string key) => Of("Tasks.TaskSetTextLineData", "'CharacterName':'Ann','SpeechLine':" + L(key));
    /// <summary>
    /// A node with exactly one line task and the given transition JSON.
    /// </summary>
    static string Node(string line, string transition) => "{'Tasks':[" + Line(line) + "],'Transition':" + transition + "}";
    /// <summary>
    /// The tests pass -1 as the next node to end the dialogue.
    /// </summary>
    static string Next(int node) => Of("Data.Nodes.NodeTransitionCommonData", "'NextNodeIndex':" + node);
    /// <summary>
    /// Joins the given answer JSONs into one answer transition. Their order is the order the answer
    /// buttons are searched in (Answer0, Answer1, ...).
    /// </summary>
    static string Answers(params string[] answers) => Of("Data.Nodes.NodeTransitionAnswerData", "'Answers':[" + string.Join(",", answers) + "]");
    /// <summary>
    /// type picks the answer class in Data.Nodes.Answers. more is pasted in raw, so it has to start
    /// with a comma, e.g. ",'SaveKey':'saw_him','Value':1".
    /// </summary>
    static string Answer(string type, string key, int next, string more = "") =>
        Of("Data.Nodes.Answers." + type, "'Text':" + L(key) + ",'NextDialogueNode':" + next + more);
    /// <summary>
    /// Every dependency built here checks the character named Companion.
    /// </summary>
    static string Needs(string dependency, string body) => Of("Data.Nodes.Dependencies." + dependency, "'CharacterName':'Companion'," + body);
    /// <summary>
    /// A node's index is its position in nodes, and playback starts at node 0. The asset path is
    /// Dialogues/&lt;first level&gt;/&lt;id&gt;.asset, which is where the later Resources.Load in
    /// the gift test finds it.
    /// </summary>
    void Dialogue(string id, params string[] nodes) =>
        Asset("Dialogues/" + BootScene.FirstSceneStandartLevel + "/" + id + ".asset", "{'StartNodeIndex':0,'Nodes':[" + string.Join(",", nodes) + "]}");

    /// <summary>
    /// Passing true lets the search include a view that is currently inactive.
    /// </summary>
    static DialogueView _view => DialogueManager.Instance.GetComponentInChildren<DialogueView>(true);
    /// <summary>
    /// Reads a private instance field of the view by reflection. The direct cast throws if the
    /// field holds a different type.
    /// </summary>
    T ViewPart<T>(string field) where T : class => (T)typeof(DialogueView).GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(_view);
    Button Continue => ViewPart<Button>("_continueButton");
    string Said => ViewPart<TMP_Text>("_npcText").text;
    /// <summary>
    /// Find returns null until that answer button exists, and ?. turns that into a null Button. The
    /// Until waits use this, and so does the check that a gated answer is never built.
    /// </summary>
    Button AnswerButton(int i) => ViewPart<RectTransform>("_answersRoot").Find("Answer" + i)?.GetComponent<Button>();

    /// <summary>rm_office with an event whose STARTDIALOGUE step starts dialogue id; the event is enabled.</summary>
    void StartDialogue(string id, Action<Transform> more = null) =>
        DialogueLocation("dialogue_" + id, root => { more?.Invoke(root); return new[] { new ActionStep { Steptype = STEPTYPE.STARTDIALOGUE, String1 = id } }; }).SetActive(true);

    GameObject DialogueLocation(string name, Func<Transform, ActionStep[]> build)
    {
        // One localization table serves every dialogue test and holds every key their lines and
        // answers use.
        Asset("Localization/Dialogue", "{'hello':'Hello.','question':'Did you see him?','bye':'Thank you.','yes':'Yes','no':'No','again':'Be brave.','brave':'I will.','trusted':'Trust me.'}");
        return Location(name, build);
    }

    /// <summary>
    /// Parses the saved "Dialogues" string again on every read, so each check sees the current
    /// save.
    /// </summary>
    static DialogueState SavedDialogues => Newtonsoft.Json.JsonConvert.DeserializeObject<DialogueState>(SaverAdapter.GetString("Dialogues"));

    [Fact]
    public void Video_request_plays_a_clip_to_its_end_then_a_placeholder_with_subtitles_until_skipped()
    {
        // The opening clip's subtitle is visible from 0 to 7 and the intro's from 0 to 9, in the
        // asset's own units. Both clips turn their skip on at 1.
        Asset("VideoSettings/Intro/OpeningClip.asset", "{'SkipIsOnInSec':1,'Subtitles':[{'StringKey':'opening_line','TimeWhenVisible':{'x':0,'y':7}}]}");
        Asset("VideoSettings/Intro/IntroClip.asset", "{'PlaceholderText':'Night falls','SkipIsOnInSec':1,'Subtitles':[{'StringKey':'intro_line','TimeWhenVisible':{'x':0,'y':9}}]}");
        Asset("Localization/Voiceovers", "{'opening_line':'Rain.','intro_line':'It was a dark night.'}");
        Boot(_ => { });
        var video = VideoController.Instance;
        // Only the opening asset gets a clip, so it can end by itself. The intro asset has no clip
        // and falls back to its placeholder text.
        Resources.Load<VideoData>("VideoSettings/Intro/OpeningClip.asset").VideoClip = new UnityEngine.Video.VideoClip(2, 640, 360);
        // VideoController keeps its skip button private, so it is read by reflection.
        var skip = (Button)typeof(VideoController).GetField("_skipButton", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(video);
        // Each finished video raises done by one: 1 after the opening clip, 2 after the intro.
        var done = 0;
        InterfaceController.Instance.PlayVideoRequest("OpeningClip", () => done++, false);
        Until(() => skip.gameObject.activeSelf, "the clip's skip button");
        Until(() => done == 1, "the clip's end");
        Assert.False(skip.gameObject.activeSelf); // gone with the clip that ended by itself
        InterfaceController.Instance.PlayVideoRequest("IntroClip", () => done++, false);
        Until(() => skip.gameObject.activeSelf, "the skip button");
        Frames(300); // 5 s in, past the end of the first clip's subtitle
        Assert.True(video.IsPlaying);
        // The intro's subtitle window runs to 9, so its line is still the one shown at this point.
        Assert.Equal("It was a dark night.", video.GetComponentInChildren<SubtitleDisplayer>().Text.text);
        // Skipping has to end playback and fire the intro's callback. The next two checks confirm
        // both.
        Click(skip);
        Until(() => done == 2, "the video's callback");
        Assert.False(video.IsPlaying);
        NoErrors();
    }

    [Fact]
    public void Cutscene_from_its_step_shows_stages_and_skip_ends_it()
    {
        Asset("Localization/Voiceovers", "{'cut_1':'The house burns.','cut_2':'Ashes.'}");
        CutsceneController cut = null;
        Button skip = null;
        TMP_Text text2 = null;
        var ev = Location("cutscene_seen", root =>
        {
            // Created inactive, so the SHOWCUTSCENE step that receives this object is what starts
            // it.
            cut = Ui<CutsceneController>("Cutscene", root, false);
            skip = Btn("Skip", cut.transform);
            text2 = Ui<TextMeshProUGUI>("Text2", cut.transform);
            var wait = new CutsceneTasks();
            // Scenes.Set returns its target, so the wait task is configured with a 1-second
            // duration and put into the array in a single expression.
            Scenes.Set(wait, "_tasks", new ACutsceneTask[] { Scenes.Set(new CutsceneTaskWaitForSeconds(), "_duration", 1f) });
            // Stage one shows cut_1 for 2 with a 1-second wait task. Stage two shows cut_2 for 30
            // and fades in a picture, long enough for the test to skip before it ends on its own.
            Scenes.Set(cut, "_stages", new[] { new CutsceneController.Stage { SubtitleKey = "cut_1", Duration = 2, Tasks = wait },
                new CutsceneController.Stage { SubtitleKey = "cut_2", Duration = 30, Picture = Ui<CanvasGroup>("Picture", cut.transform) } });
            Scenes.Set(cut, "_skipButton", skip);
            Scenes.Set(cut, "_textOutput", Ui<TextMeshProUGUI>("Text", cut.transform));
            Scenes.Set(cut, "_textOutput2", text2);
            return new[] { new ActionStep { Steptype = STEPTYPE.SHOWCUTSCENE, Obj = cut.gameObject } };
        });
        ev.SetActive(true);
        // The first stage's subtitle is checked through the second text output, not the first.
        Until(() => text2.text == "The house burns.", "the first stage");
        var picture = cut.transform.Find("Picture").GetComponent<CanvasGroup>();
        // Waits at most 400 frames for the second stage's picture to be fully visible.
        Until(() => picture.alpha == 1, "the second stage's picture", 400);
        // While the 30-long stage is still running, the cutscene step hasn't finished, so the
        // appended save hasn't happened yet.
        Assert.False(PlayerInfo.Instance.IsEventDone(BootScene.FirstSceneStandartLevel, ev.name));
        // Skip ends the cutscene, which lets the event reach its save. The cutscene object ends up
        // inactive.
        Click(skip);
        Done(ev);
        Assert.False(cut.gameObject.activeSelf);
    }

    [Fact]
    public void Dialogue_from_its_data_plays_nodes_and_answers_and_saves_completion()
    {
        // Node 0 says hello and goes to node 1. Node 1 asks the question: "yes" saves saw_him = 1
        // and goes to node 2, while "no" ends the dialogue. Node 2 says thank you and ends it.
        Dialogue("Meeting", Node("hello", Next(1)),
            Node("question", Answers(Answer("AnswerPlayerPrefs", "yes", 2, ",'SaveKey':'saw_him','Value':1"), Answer("AnswerDefault", "no", -1))),
            Node("bye", Next(-1)));
        var finished = false;
        Action onFinish = () => finished = true;
        // OnDialogueFinish is a static event, so the handler is removed again at the end to keep
        // it out of later tests.
        DialogueManagerWrapper.OnDialogueFinish += onFinish;
        StartDialogue("Meeting");
        Until(() => Said == "Ann: Hello." && Continue.gameObject.activeSelf, "the first line");
        // While the first line is shown, the saved dialogue state points at node 0.
        Assert.Equal(0, SavedDialogues.CurrentNodeIndex);
        Click(Continue);
        // Waiting for the second button makes sure both answers exist. Answer0 is "yes", the first
        // in the list.
        Until(() => AnswerButton(1) != null, "the answers");
        Assert.Equal("Ann: Did you see him?", Said);
        Click(AnswerButton(0));
        Until(() => Said == "Ann: Thank you.", "the answer's node");
        // The save under saw_him is written by the chosen AnswerPlayerPrefs answer before node 2
        // is displayed.
        Assert.Equal(1, SaverAdapter.GetInt("saw_him"));
        Click(Continue);
        Until(() => finished, "the dialogue's end");
        DialogueManagerWrapper.OnDialogueFinish -= onFinish;
        Assert.False(DialogueManager.Instance.IsDialogueActive);
        // Completion is recorded per level and dialogue id in the saved state, and the manager
        // reports it as active or complete.
        Assert.True(SavedDialogues.IsCompleted(BootScene.FirstSceneStandartLevel, "Meeting"));
        Assert.True(DialogueManager.Instance.IsDialogueActiveOrComplete("Meeting"));
        NoErrors();
    }

    [Fact]
    public void Dialogue_answer_changes_a_trait_that_opens_a_gated_answer()
    {
        // Node 0's only answer runs a CHANGETRAITS step on Companion's Courage and goes to node 1.
        // Node 1 offers "brave", which needs Courage at least 2, and "trusted", which needs Trust
        // at least 1. Both end the dialogue.
        Dialogue("Courage", Node("question", Answers(Answer("AnswerWithAction", "yes", 1,
                ",'Steps':[{'Steptype':'CHANGETRAITS','_string1':'Companion','_string2':'Courage','_int':2}]"))),
            Node("again", Answers(Answer("AnswerDefault", "brave", -1, ",'Dependencies':[" + Needs("DependencyCharacterTrait", "'TraitName':'Courage','MinValue':2") + "]"),
                Answer("AnswerDefault", "trusted", -1, ",'Dependencies':[" + Needs("DependencyCharacterRelationship", "'RelationshipName':'Trust','MinValue':1") + "]"))));
        StartDialogue("Courage", root =>
        {
            // The info object stays inactive until its characters and window are set, and is
            // activated only after that.
            var info = Scenes.Obj("CharactersInfo", root, false);
            info.AddComponent<CharactersInfoCreator>();
            var companion = new CharacterController { Name = "Companion" };
            // Both values start at 0, so after the answer Courage is 2 and Trust is still 0.
            companion.TraitsValues[CHARACTERTRAITS.Courage] = 0;
            companion.RelationshipsValues[CHARACTERRELATIONSHIPS.Trust] = 0;
            Scenes.Set(info.AddComponent<CharactersInfoController>(), "_characters", new List<CharacterController> { companion });
            Scenes.Set(info.GetComponent<CharactersInfoController>(), "_windowController", Ui<CharacterInfoWindowController>("Window", root, false));
            info.SetActive(true);
        });
        Until(() => AnswerButton(0) != null, "the first answer");
        Frames(); // drawn, laid out in their column, the frame after the dialogue's data has loaded
        Click(AnswerButton(0));
        Until(() => Said == "Ann: Be brave.", "the second node");
        // One more frame before the trait value and its save are checked.
        Frames();
        Assert.Equal(2, CharactersInfoController.Instance.GetValue(CHARACTERNAMES.Companion, CHARACTERTRAITS.Courage));
        // The new value is written to the "charactersInfo" save string as "Courage":2.
        Assert.Contains("\"Courage\":2", SaverAdapter.GetString("charactersInfo"));
        // Courage 2 opens the first answer; Trust 0 keeps the second one closed.
        Assert.NotNull(AnswerButton(0));
        Assert.Null(AnswerButton(1));
        Click(AnswerButton(0));
        Until(() => !DialogueManager.Instance.IsDialogueActive, "the dialogue's end");
        NoErrors();
    }

    [Fact]
    public void Dialogue_whose_last_node_is_skipped_by_its_dependency_ends_after_the_line_before()
    {
        // The second node depends on the saved int saw_him being 1. This test never sets saw_him,
        // so the node is skipped and its Next(-1) is never used. The dialogue completes right
        // after "hello".
        Dialogue("Farewell", Node("hello", Next(1)), "{'Tasks':[" + Line("bye") + "],'Dependencies':[" +
            Of("Data.Nodes.Dependencies.DependencyPlayerIntValue", "'SaveKey':'saw_him','Value':1") + "],'Transition':" + Next(-1) + "}");
        StartDialogue("Farewell");
        Until(() => Said == "Ann: Hello." && Continue.gameObject.activeSelf, "the first line");
        Click(Continue);
        // Completion is read from the save, because no node after the first is ever shown.
        Until(() => SavedDialogues.IsCompleted(BootScene.FirstSceneStandartLevel, "Farewell"), "the dialogue's end");
        Assert.False(DialogueManager.Instance.IsDialogueActive);
        NoErrors();
    }

    [Fact]
    public void Dialogue_character_taken_out_and_brought_back_is_shown_again()
    {
        // A stub asset so the game's character prefab path resolves. The object actually used is
        // registered below.
        Asset("Characters/Ann.prefab", "{}");
        // Builds a TaskCharacterAdd or TaskCharacterRemove task for Ann, with any extra fields
        // such as PositionX appended.
        static string Ann(string task, string more = "") => Of("Tasks.TaskCharacter" + task + "Data", "'CharacterId':'Ann'" + more);
        // Each beat runs its character task before its line and then moves to node next.
        static string Beat(string task, string line, int next) => "{'Tasks':[" + task + "," + Line(line) + "],'Transition':" + Next(next) + "}";
        // Ann is added at x 0, removed on the second line, and added again at x 0 on the third.
        Dialogue("Return", Beat(Ann("Add", ",'PositionX':0"), "hello", 1), Beat(Ann("Remove"), "question", 2), Beat(Ann("Add", ",'PositionX':0"), "bye", -1));
        StartDialogue("Return", root =>
        {
            var ann = Ui<CharacterView>("Ann", Scenes.Obj("Prefabs", root, false).transform); // the asset stays asleep
            Scenes.Set(ann, "_canvasGroup", ann.gameObject.AddComponent<CanvasGroup>());
            // The inactive Ann view is registered as the prefab loaded from
            // "Characters/Ann.prefab".
            Engine.RegisterPrefab("Characters/Ann.prefab", ann.gameObject);
        });
        Until(() => Said == "Ann: Hello." && Continue.gameObject.activeSelf, "the first line");
        Click(Continue);
        Until(() => Said == "Ann: Did you see him?" && Continue.gameObject.activeSelf, "the second line");
        Click(Continue);
        Until(() => Said == "Ann: Thank you.", "the third line");
        var container = ViewPart<CharactersContainer>("_charactersContainer");
        // Exactly one CharacterView after the re-add: the view removed on the second line doesn't
        // stay alongside the new one.
        Until(() => container.GetComponentsInChildren<CharacterView>().Length == 1, "Ann back, alone");
        NoErrors();
    }

    [Fact]
    public void Dialogue_give_item_node_shows_its_tutorial_and_hint_over_the_dialogue_and_takes_the_item_dropped_on_its_spot()
    {
        // The key, an item of the inventory's database (there before the inventory loads), given to the player before the dialogue.
        var key = ScriptableObject.CreateInstance<DefaultInventoryObjectData>();
        (key.name, key.ItemSprite) = ("inv_key", Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero));
        // A one-shot handler that removes itself, then adds the key to the inventory loader's
        // database while the player data loads. That way ADDTOINVENTORY can find the item.
        void Fill()
        {
            PlayerInfo.OnLoaded -= Fill;
            Object.FindObjectOfType<InventorySaveSystem.InventoryLoader>(true).Database.Items.Add(key);
        }
        PlayerInfo.OnLoaded += Fill;
        // The give-item node's spot, with no character, lies at the world's origin.
        Dialogue("Gift", Node("hello", Of("Data.Nodes.NodeTransitionUseEventData", "'NextNodeIndex':1,'ActivateTutorial':true,'AttachToBoneData':{}")), Node("bye", Next(-1)));
        // The event first puts the key into the inventory and then starts the dialogue.
        var ev = DialogueLocation("dialogue_Gift", root => new[] { new ActionStep { Steptype = STEPTYPE.ADDTOINVENTORY, Obj = Scenes.Obj("key", root), InvObj = key },
            new ActionStep { Steptype = STEPTYPE.STARTDIALOGUE, String1 = "Gift" } });
        // Removing the handler a second time does nothing if Fill already ran, and makes sure no
        // handler is left behind if it never did.
        PlayerInfo.OnLoaded -= Fill;
        // The spot's item, an asset the data refers to (its JSON holds no asset references).
        ((DialogueSystem.Data.Nodes.NodeTransitionUseEventData)Resources.Load<DialogueSystem.Data.DialogueData>("Dialogues/" + BootScene.FirstSceneStandartLevel + "/Gift.asset")
            .Nodes[0].Transition).InventoryObjectData = key;
        ev.SetActive(true);

        TutorialController tutorial = null;
        Until(() => (tutorial = InterfaceController.Instance.Tutorials.GetComponentInChildren<TutorialController>()) != null, "the give-item tutorial");
        // The tutorial is an instance of the DialogueUseTutorial prefab, which is why the name has
        // Unity's "(Clone)" suffix.
        Assert.Equal("DialogueUseTutorial(Clone)", tutorial.name);
        Click(tutorial);
        // A destroyed Unity object compares as false, so this waits until the tutorial has been
        // destroyed.
        Until(() => !tutorial, "the tutorial read");
        Assert.True(InterfaceController.Instance.Tutorials.IsTutorialRead("DialogueUseTutorial"));
        // The drop spot is the OnDropEvent the give-item node creates under the dialogue's
        // characters container.
        var spot = ViewPart<CharactersContainer>("_charactersContainer").GetComponentInChildren<OnDropEvent>();
        Click(InterfaceController.Instance.GetButton("hint"));
        Frames(2);
        // After the hint button is pressed, a hint animation appears under the spot within two
        // frames.
        Assert.NotNull(spot.GetComponentInChildren<HintAnimationController>());

        // Dragging the key onto the spot's position completes the give step. The dialogue moves on
        // to node 1, and the key is no longer in the inventory.
        PickDrop(Inventory.Instance.FindObjectInInventory("inv_key"), spot.transform.position);
        Until(() => Said == "Ann: Thank you.", "the node after the gift");
        Assert.Null(Inventory.Instance.FindObjectInInventory("inv_key"));
        Click(Continue);
        Until(() => SavedDialogues.IsCompleted(BootScene.FirstSceneStandartLevel, "Gift"), "the dialogue's end");
        NoErrors();
    }

    [Fact]
    public void Companion_once_received_offers_the_dialogue_its_activator_brings()
    {
        // The companion's dialogue is a single hello line that ends the dialogue.
        Dialogue("Advice", Node("hello", Next(-1)));
        СompanionController companion = null;
        GameObject getter = null, adviser = null;
        DialogueLocation("companion", root =>
        {
            companion = Ui<СompanionController>("Companion", root);
            companion.gameObject.AddComponent<Image>();
            // The companion's Animator gets a controller with one clip, "GetCompanion", of length
            // 1.
            companion.GetComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController(new AnimationClip("GetCompanion", 1));
            Scenes.Set(companion, "_companionName", "Companion");
            // The companion is tied to the current inventory's name, which makes it the current
            // character's companion.
            Scenes.Set(companion, "_namesWithThisCompanion", new List<string> { Inventory.Instance.CurrentInventoryName });
            // Each activator starts inactive with its type and the dialogue name "Advice".
            // Activating it performs its job.
            GameObject Activator(string name, CompanionActivationType type)
            {
                var a = Scenes.Obj(name, root, false);
                Scenes.Set(a.AddComponent<CompanionActivator>(), "_type", type);
                Scenes.Set(a.GetComponent<CompanionActivator>(), "_dialogueName", "Advice");
                return a;
            }
            getter = Activator("GetCompanion", CompanionActivationType.getCompanion);
            adviser = Activator("AdviceActivator", CompanionActivationType.newDialogue);
            return new ActionStep[0];
        });
        Frames();
        Assert.False(companion.gameObject.activeSelf); // not received yet
        getter.SetActive(true);
        // Receiving the companion saves a "CompanionReceived" key and a bool named after the
        // activator object plus the level, "GetCompanion_<level>".
        Until(() => SaverAdapter.HasKey("CompanionReceived") && SaverAdapter.GetBool("GetCompanion_" + BootScene.FirstSceneStandartLevel), "the companion");
        Assert.True(companion.gameObject.activeSelf);
        Click(companion); // nothing pending yet: only the "inactive" line is shown
        Frames();
        Assert.False(DialogueManager.Instance.IsDialogueActive);
        adviser.SetActive(true);
        // With the Advice dialogue brought by the newDialogue activator pending, a click on the
        // companion starts it.
        Click(companion);
        Until(() => Said == "Ann: Hello.", "the companion's dialogue");
        // The second activator saved its bool with the same name-plus-level pattern.
        Assert.True(SaverAdapter.GetBool("AdviceActivator_" + BootScene.FirstSceneStandartLevel));
        Click(Continue);
        Until(() => SavedDialogues.IsCompleted(BootScene.FirstSceneStandartLevel, "Advice"), "the dialogue's end");
        NoErrors();
    }

    [Fact]
    public void Switching_the_playable_character_shows_the_avatar_swap_until_clicked()
    {
        // The switch window takes its header, the character's display name and the specialty text
        // from this table.
        Asset("Localization/CharacterWindow", "{'WindowHeader':'New hero','Companion':'Mary','MaryTalent':'Opens locks'}");
        SwithCharacterWindow window = null;
        var ev = Location("hero_switched", root =>
        {
            window = Ui<SwithCharacterWindow>("SwitchCharacter", root);
            window.gameObject.AddComponent<Image>();
            // The window's Animator gets a "Change" clip of length 1 and a "Hide" clip of length
            // 0.5.
            window.GetComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController(new AnimationClip("Change", 1), new AnimationClip("Hide", 0.5f));
            // The avatar list has one entry for the current character and one for Companion, whose
            // specialty key is MaryTalent.
            Scenes.Set(window, "_data", new List<CharacterAvatar> { new CharacterAvatar { Name = Inventory.Instance.CurrentInventoryName, Avatar = new Sprite() },
                new CharacterAvatar { Name = "Companion", Avatar = new Sprite(), SpecialtiesKey = "MaryTalent" } });
            // Sets each of the window's six private fields from a (name, value) pair.
            foreach (var (field, value) in new (string, object)[] { ("_button", Ui<Button>("Close", window.transform)), ("_startPortrait", Ui<Image>("Start", window.transform)),
                ("_endPortrait", Ui<Image>("End", window.transform)), ("_textHeader", Ui<TextMeshProUGUI>("Header", window.transform)),
                ("_textName", Ui<TextMeshProUGUI>("Name", window.transform)), ("_textBottom", Ui<TextMeshProUGUI>("Bottom", window.transform)) })
                Scenes.Set(window, field, value);
            // The event's only own step switches the playable character to Companion.
            return new[] { new ActionStep { Steptype = STEPTYPE.CHANGEINVENTORY, String1 = "Companion" } };
        });
        Frames();
        Assert.False(window.gameObject.activeSelf);
        ev.SetActive(true);
        Until(() => window.gameObject.activeSelf, "the switch window");
        // The three texts in child order are header, name and bottom: WindowHeader, the Companion
        // name entry and MaryTalent.
        Assert.Equal("New hero Mary Opens locks", string.Join(" ", window.GetComponentsInChildren<TextMeshProUGUI>().Select(t => t.text)));
        // After 90 more frames the event still isn't done: the CHANGEINVENTORY step is waiting for
        // the window to be clicked.
        Frames(90);
        Assert.False(PlayerInfo.Instance.IsEventDone(BootScene.FirstSceneStandartLevel, ev.name));
        Click(window);
        Done(ev);
        Assert.False(window.gameObject.activeSelf);
        // The switch is saved under current_inventory_name.
        Assert.Equal("Companion", SaverAdapter.GetString("current_inventory_name"));
    }

    [Fact]
    public void Hint_with_nothing_to_do_here_offers_the_unexplored_location_and_goes_there()
    {
        Asset("Localization/Locations", "{'rm_hall':'Hall'}");
        // A one-shot handler that passes the first level and rm_hall to MapLocations while the
        // player data loads.
        void AtBoot()
        {
            PlayerInfo.OnLoaded -= AtBoot;
            MapLocations(BootScene.FirstSceneStandartLevel, "rm_hall");
        }
        PlayerInfo.OnLoaded += AtBoot;
        // Both scenes get a bare LocationController. The second scene is the target of the hint's
        // travel.
        Boot(_ => Scenes.Add<LocationController>("Location"), ("rm_hall", _ => Scenes.Add<LocationController>("Location")));
        MapManager.Instance.OnOpenLocationByScenario("rm_hall"); // as its gate does when it appears
        var prompt = HintController.Instance.DialogGoToLocation;
        Click(InterfaceController.Instance.GetButton("hint"));
        // The prompt is fully shown once its CanvasGroup reaches alpha 1.
        Until(() => prompt.GetComponent<CanvasGroup>().alpha == 1, "the go-to-location prompt");
        // The location's name comes from the Locations table, where rm_hall maps to "Hall".
        Assert.Equal("Hall", prompt.LocationName.text);
        Click(prompt.transform.Find("Go"));
        // The "Go" press loads rm_hall. The wait also requires loading to be finished, after which
        // the prompt is inactive.
        Until(() => BootScene.CurrentSceneName == "rm_hall" && !BootScene.IsLoadingInProgress, "the hall");
        Assert.False(prompt.gameObject.activeSelf);
        NoErrors();
    }

    [Fact]
    public void Story_choice_takes_the_clicked_option_once_the_buttons_unlock()
    {
        ChoiceController choice = null;
        var ev = Location("lied_to_police", root =>
        {
            // The choice is created inactive and added to _events, so Location lists it as an area
            // event after ev.
            choice = Ui<ChoiceController>("choice_police", root, false);
            _events.Add(choice.gameObject);
            choice.CanvasGroup = choice.gameObject.AddComponent<CanvasGroup>();
            choice.TimeLimit = 10;
            // One Image named "Bar" is placed under each of the two buttons as its progress bar,
            // and the time limit is set to 10.
            choice.ProgressBars = new[] { "TruthButton", "LieButton" }.Select(b => Ui<Image>("Bar", Ui<Button>(b, choice.transform).transform)).ToList();
            // Choice 0 (truth) has no steps. Choice 1 (lie) saves "lied_to_police", which is ev's
            // name. ev itself is never enabled, so the Done(ev) below passes only because the lie
            // was chosen.
            choice.Choices = new List<SerializableActionList> { new SerializableActionList { ActionSteps = new List<ActionStep>() },
                new SerializableActionList { ActionSteps = new List<ActionStep> { new ActionStep { Steptype = STEPTYPE.SAVEACTION, String1 = "lied_to_police" } } } };
            return new ActionStep[0];
        });
        choice.gameObject.SetActive(true);
        var lie = choice.transform.Find("LieButton").GetComponent<Button>();
        TutorialController tutorial = null;
        Until(() => (tutorial = InterfaceController.Instance.Tutorials.GetComponentInChildren<TutorialController>()) != null, "the choice tutorial");
        // The tutorial is only clickable once it is fully visible and input is no longer locked.
        Until(() => tutorial.GetComponent<CanvasGroup>().alpha >= 1 && !LockController.Instance.IsLocked, "the tutorial shown");
        Click(lie); // the tutorial over the screen takes the press: no choice, the tutorial is accepted
        Frames();
        // A chosen option is saved as an int under its button's name. No such key exists yet
        // because the press went to the tutorial.
        Assert.False(SaverAdapter.HasKey("LieButton"));
        Until(() => lie.interactable, "the choice buttons");
        Click(lie);
        Done(ev);
        // The lie button's name holds 1 after the choice.
        Assert.Equal(1, SaverAdapter.GetInt("LieButton"));
        Until(() => !choice.gameObject.activeSelf, "the choice to close");
        // The choice object itself is also recorded as a done event.
        Assert.True(PlayerInfo.Instance.IsEventDone(choice.gameObject));
    }

    [Fact]
    public void Flashback_plays_its_videos_click_by_click_once()
    {
        // Each flashback asset holds only its placeholder text. The clips are attached after boot.
        foreach (var clip in new[] { "Flash1", "Flash2" }) Asset("VideoSettings/Flashbacks/" + clip + ".asset", "{'PlaceholderText':'" + clip + "'}");
        FlashbackController flashback = null;
        var ev = Location("flashback_seen", root =>
        {
            flashback = Ui<FlashbackController>("Flashback", root, false);
            flashback.gameObject.AddComponent<Image>();
            Scenes.Set(flashback, "_videoKeys", new[] { "Flash1", "Flash2" });
            Scenes.Set(flashback, "_back", Scenes.Obj("Back", root));
            Scenes.Set(flashback, "_skipButton", Ui<Button>("Skip", flashback.transform));
            return new ActionStep[0];
        });
        // Set after Location returns, because ev doesn't exist yet while build is running.
        // Reaching the end of the flashback enables ev, which then saves its name.
        Scenes.Set(flashback, "_winObject", ev);
        var video = VideoController.Instance;
        var player = video.GetComponent<UnityEngine.Video.VideoPlayer>();
        var output = video.transform.Find("Output");
        // the clips the video assets reference
        var clips = new[] { "Flash1", "Flash2" }.Select(key => Resources.Load<VideoData>("VideoSettings/Flashbacks/" + key + ".asset").VideoClip = new UnityEngine.Video.VideoClip(2, 640, 360)).ToArray();
        flashback.gameObject.SetActive(true);
        foreach (var clip in clips)
        {
            // Each clip has to be the player's current clip and reach time 2 before it is checked.
            Until(() => player.clip == clip && player.time >= 2, "a clip at its loop point");
            Frames(120);
            Assert.False(player.isPlaying); // paused, its picture drifting, until clicked
            // While paused, the output is scaled above 1. A click sets it back to exactly one and
            // moves on to the next clip.
            Assert.True(output.localScale.x > 1);
            Click(flashback);
            Assert.Equal(Vector3.one, output.localScale);
        }
        Done(ev);
        // The flashback also saves a bool under "Flashback" followed by the level name, with no
        // separator.
        Assert.True(SaverAdapter.GetBool("Flashback" + BootScene.FirstSceneStandartLevel));
        // No video is playing once the flashback's two clips are done.
        Assert.False(video.IsPlaying);
    }

    [Fact]
    public void Comic_advances_frame_by_frame_on_clicks_and_timers_then_wins()
    {
        Asset("Localization/Voiceovers", "{'comic_1':'The storm came.','comic_2':'We ran.'}");
        ComicsController comic = null;
        CanvasGroup second = null;
        var ev = Location("comic_read", root =>
        {
            comic = Ui<ComicsController>("Comic", root, false);
            comic.gameObject.AddComponent<CanvasGroup>();
            comic.gameObject.AddComponent<Image>();
            (((RectTransform)comic.transform).anchorMin, ((RectTransform)comic.transform).anchorMax) = (Vector2.zero, Vector2.one); // over the screen
            // Builds a hidden frame with its subtitle key, its task type and a time.
            ComicsTask Frame(string key, ComicsTaskType type, float time)
            {
                var frame = Ui<CanvasGroup>(key, comic.transform);
                frame.alpha = 0;
                return Scenes.Set(Scenes.Set(Scenes.Set(frame.gameObject.AddComponent<ComicsTask>(), "_subKey", key), "_type", type), "_time", time);
            }
            var target = Scenes.Obj("Target", comic.transform).transform;
            // The position frame is expected to end up at this target's world point (100, 50, 0).
            target.position = new Vector3(100, 50, 0);
            // Frame 1 moves, with time 1. Frame 2 fades in, with time -1. Per the check below,
            // frame 2 waits for a click rather than ending by itself.
            Scenes.Set(comic, "_frames", new List<ComicsTask> { Frame("comic_1", ComicsTaskType.position, 1), Frame("comic_2", ComicsTaskType.alpha, -1) });
            Scenes.Set(comic, "_targets", new List<Transform> { target });
            Scenes.Set(comic, "_subtitle", Ui<TextMeshProUGUI>("Subtitle", comic.transform));
            Scenes.Set(comic, "_subtitleCanvasGroup", Ui<CanvasGroup>("SubtitlePanel", comic.transform));
            second = comic.transform.Find("comic_2").GetComponent<CanvasGroup>();
            return new ActionStep[0];
        });
        // Set after Location returns, because ev doesn't exist yet while build is running.
        Scenes.Set(comic, "_winObject", ev);
        var completed = false;
        comic.OnComplete += () => completed = true;
        comic.gameObject.SetActive(true);
        Frames();
        // The first click starts frame 1 and shows its subtitle.
        Click(comic);
        Until(() => comic.transform.Find("comic_1").position == new Vector3(100, 50, 0), "the first frame's move");
        Assert.Equal("The storm came.", comic.GetComponentInChildren<TextMeshProUGUI>().text);
        // Frame 1's time of 1 runs out, and the comic advances to the faded-in second frame and
        // its subtitle.
        Until(() => second.alpha == 1, "the second frame after the first one's time"); // its timer shows the next frame
        Assert.Equal("We ran.", comic.GetComponentInChildren<TextMeshProUGUI>().text);
        Frames(120);
        Assert.False(completed); // the last frame waits for a click
        Click(comic);
        Done(ev);
        Assert.True(completed);
        Assert.False(comic.gameObject.activeSelf);
        // Once the comic finishes, the second frame is hidden again.
        Assert.Equal(0, second.alpha);
    }

    [Fact]
    public void Comic_picked_in_the_replay_list_loads_by_address_plays_through_and_is_dropped()
    {
        Asset("Localization/Comics", "{'storm':'The Storm'}");
        Shop.ItemsListWindow list = null;
        Button open = null;
        Boot(scene =>
        {
            var prefabs = Scenes.Obj("Prefabs", new GameObject("Assets", typeof(RectTransform)).transform, false).transform; // assets stay asleep
            // The comic is a canvas of its own, over the screen and the scene's UI, taking a click anywhere.
            var canvas = UiCanvas(prefabs);
            // Sorting order 1 puts the comic's canvas in front of other canvases with a lower
            // order.
            canvas.GetComponent<Canvas>().sortingOrder = 1;
            var comic = canvas.gameObject.AddComponent<ComicsController>();
            comic.gameObject.AddComponent<CanvasGroup>();
            comic.gameObject.AddComponent<Image>();
            var frame = Ui<CanvasGroup>("Frame", comic.transform);
            frame.alpha = 0;
            // A single frame of the alpha type. Its subtitle key and time are left unset.
            Scenes.Set(comic, "_frames", new List<ComicsTask> { Scenes.Set(frame.gameObject.AddComponent<ComicsTask>(), "_type", ComicsTaskType.alpha) });
            Scenes.Set(comic, "_subtitleCanvasGroup", Ui<CanvasGroup>("SubtitlePanel", comic.transform));
            // The win object is an inactive child of the comic itself.
            Scenes.Set(comic, "_winObject", Scenes.Obj("Seen", comic.transform, false));
            // The comic is registered under the address "Comics/Storm", the same key the replay
            // entry's AssetReferenceGameObject uses.
            Engine.RegisterPrefab("Comics/Storm", comic.gameObject);
            // The list item prefab stays under the sleeping Prefabs object. Only the copies the
            // list creates are live.
            var item = Ui<WI.Comics.ComicsReplayWindowItem>("Item", prefabs);
            Scenes.Set(item, "_txtName", Ui<TextMeshProUGUI>("Name", item.transform));
            Scenes.Set(item, "_playBtn", Btn("Play", item.transform));
            var ui = UiCanvas(null);
            list = Ui<Shop.ItemsListWindow>("ComicsList", ui);
            // Sets the list window's canvas group, lot container, item prefab and close button by
            // field name.
            foreach (var (field, value) in new (string, object)[] { ("_canvasGroup", list.gameObject.AddComponent<CanvasGroup>()),
                ("_lotsContainer", Ui<VerticalLayoutGroup>("Lots", list.transform)), ("_lotPrefab", item), ("_btnClose", Ui<Button>("Close", list.transform)) })
                Scenes.Set(list, field, value);
            var replay = Scenes.Set(Ui<WI.Comics.ComicsReplayController>("ComicsReplay", null), "_listWindow", list);
            // The one replay entry uses Id "storm", which is also the key of its name in the
            // Comics table.
            Scenes.Set(replay, "_comicsDatas", new[] { new WI.Comics.ComicsReplayController.ComicsData { Id = "storm",
                AssetReference = new UnityEngine.AddressableAssets.AssetReferenceGameObject("Comics/Storm") } });
            open = Btn("ComicsButton", ui);
            ((RectTransform)open.transform).anchoredPosition = new Vector2(-300, 0);
            // Showing the replay list is wired to the button the test clicks.
            open.onClick.AddListener(replay.Show); // the menu button's listener
        });
        Click(open);
        var entry = list.GetComponentInChildren<WI.Comics.ComicsReplayWindowItem>();
        // The entry's name text is the localized value for its Id.
        Assert.Equal("The Storm", entry.GetComponentInChildren<TMP_Text>().text);
        Click(entry.transform.Find("Play"));
        var played = Object.FindObjectOfType<ComicsController>(); // the instance, not the asleep asset
        Assert.True(played.gameObject.activeInHierarchy);
        var shown = played.GetComponentInChildren<ComicsTask>().GetComponent<CanvasGroup>();
        Frames();
        // The first click shows the frame, and the second click finishes the comic. The loaded
        // instance is then destroyed, which the Unity null check on played detects.
        Click(played);
        Until(() => shown.alpha == 1, "the comic's frame");
        Click(played);
        Until(() => !played, "the played comic to be destroyed");
        NoErrors();
    }

    [Fact]
    public void Logos_show_in_turn_skip_on_release_then_menu_plays_the_edition_pre_intro()
    {
        // The pre-intro's skip is available at once.
        Asset("VideoSettings/PreIntro/PreIntroCE.asset", "{'PlaceholderText':'Collectors edition','SkipIsOnInSec':0}");
        LogoViewManager logos = null;
        Boot(_ => { }, ("logos", _ =>
        {
            logos = Ui<LogoViewManager>("Logos", UiCanvas(null));
            logos.Fade = Ui<CanvasGroup>("Fade", logos.transform);
            // The fade starts fully opaque, and the first logo counts as shown once the fade
            // reaches 0.
            logos.Fade.alpha = 1;
            // Two logos, each with a null sound, and a single time value of 2.
            logos._logos = new List<GameObject> { Ui<Image>("Studio", logos.transform).gameObject, Ui<Image>("Publisher", logos.transform).gameObject };
            logos._sound = new List<AudioClip> { null, null };
            logos._time = new List<float> { 2 };
        }));
        GoTo("logos");
        Until(() => logos._logos[0].activeSelf && logos.Fade.alpha == 0, "the first logo");
        Click(logos._logos[0]); // released: the logo is skipped
        // Waits up to 120 frames for the second logo after the first one is skipped.
        Until(() => logos._logos[1].activeSelf, "the second logo", 120);
        Assert.False(logos._logos[0].activeSelf);
        // After the last logo, the game loads MainMenu.
        Until(() => BootScene.CurrentSceneName == "MainMenu" && !BootScene.IsLoadingInProgress, "the main menu");

        // The menu's Start plays the edition's pre-intro; its skip ends it at once.
        var video = VideoController.Instance;
        var preintro = Ui<PreIntroPlayer>("PreIntro", null);
        // The edition key names the PreIntroCE video asset written at the start of this test.
        Scenes.Set(preintro, "_preintroCE", "PreIntroCE");
        Scenes.Set(preintro, "_skipButton", Ui<Button>("Skip", preintro.transform));
        var played = false;
        preintro.PlayVideo(() => played = true);
        // The pre-intro plays through VideoController, so its skip button is the one read here by
        // reflection.
        var skip = (Button)typeof(VideoController).GetField("_skipButton", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(video);
        Until(() => skip.gameObject.activeSelf && video.IsPlaying, "the pre-intro");
        Click(skip);
        Until(() => played, "the pre-intro's callback");
        NoErrors();
    }

    [Fact]
    public void Credits_swap_screens_and_close_back_to_the_game_then_outro_quits()
    {
        CreditsController credits = null;
        CanvasGroup[] screens = null;
        Button ok = null;
        // A fresh process: no scene-load handlers left by interfaces of earlier boots in this test run.
        typeof(SceneTransition).GetField("OnSceneLoaded", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, (Action<string>)(_ => { }));
        Boot(_ => Scenes.Add<LocationController>("Location"), ("rm_credits", _ =>
        {
            credits = Ui<CreditsController>("Credits", UiCanvas(null));
            screens = new[] { Ui<CanvasGroup>("Team", credits.transform), Ui<CanvasGroup>("Thanks", credits.transform) };
            // CreditsType is a private nested enum. Its member with value 1 is built with
            // Enum.ToObject.
            var swap = Enum.ToObject(typeof(CreditsController).GetNestedType("CreditsType", System.Reflection.BindingFlags.NonPublic), 1);
            // Sets the credits' mode, both close buttons, the two screens and a 1-second wait by
            // field name.
            foreach (var (field, value) in new (string, object)[] { ("_creditsType", swap), ("_buttonClose", Ui<Button>("Close", credits.transform)),
                ("_buttonSwapClose", Btn("SwapClose", credits.transform)), ("_screens", screens), ("_waitTime", 1f) })
                Scenes.Set(credits, field, value);
        }), ("rm_outro", _ =>
        {
            // The outro gets its OK button while inactive and is activated only after that.
            var outro = Ui<OutroController>("Outro", UiCanvas(null), false);
            Scenes.Set(outro, "_buttonOk", ok = Btn("Ok", outro.transform));
            outro.gameObject.SetActive(true);
        }));
        // The options' Credits button.
        Click(InterfaceController.Instance.GetButton("SettingsButton"));
        // Gives the settings panel 20 frames to open before its Credits entry is clicked.
        Frames(20);
        Click(Settings.Instance.GetComponentInChildren<OptionsScript>(true).transform.Find("OptionsRoot/Credits"));
        Until(() => BootScene.CurrentSceneName == "rm_credits" && !BootScene.IsLoadingInProgress, "the credits");
        Until(() => screens[0].alpha == 1, "the first screen");
        // The screens swap: the second becomes fully visible while the first fades to 0.
        Until(() => screens[1].alpha == 1 && screens[0].alpha == 0, "the second screen");
        Click(credits.transform.Find("SwapClose").gameObject);
        // The swap-close button returns the player to the first level.
        Until(() => BootScene.CurrentSceneName == BootScene.FirstSceneStandartLevel && !BootScene.IsLoadingInProgress, "the return to the game");

        GoTo("rm_outro");
        // The quit request must not happen until OK is pressed.
        Assert.False(Engine.QuitRequested);
        Unlocked();
        Click(ok);
        // OK on the outro sets the engine's quit request.
        Assert.True(Engine.QuitRequested);
        NoErrors();
    }
}
