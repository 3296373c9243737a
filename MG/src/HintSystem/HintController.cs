/*
 * Central hint component. The first instance to Init becomes the static Instance and gives every
 * configured HintBehaviour callbacks for adding, animating and removing hint markers. ShowHint
 * asks the behaviours in list order and runs the first whose Condition holds. Markers are prefab
 * instances parented to their targets, tracked in _activeHints, activated in pairs or singly, and
 * destroyed when their controller reports the end. Load binds to game-mode settings, which switch
 * between Standard and Hardcore presentation and start or stop the hint timer coroutine. Other
 * members read saved event lists and flag words to find which events in a location are still open
 * and which location to suggest next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Map;
using Newtonsoft.Json;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine.Events;
using UnityEngine.Serialization;

namespace HintSystem
{
    public class HintController : MonoBehaviour
    {
        private struct HintInputData
        {
            public GameObject Target;
            public int Layer;

            public HintInputData(GameObject target, int layer)
            {
                Target = target;
                Layer = layer;
            }
        }

        /// <summary>
        /// One live hint marker: the target it sits on, the instantiated animation object and its
        /// controller. Name is the target's name, and AddNewHint uses it to reject duplicates.
        /// </summary>
        private struct HintDataStruct
        {
            public string Name;
            public Transform Target;
            public GameObject Animation;
            public HintAnimationController AnimatorController;
            private GameObject _prefab;

            /// <summary>
            /// Construction has side effects. It instantiates the prefab at the target's position,
            /// parents it to the target so it follows it, and pushes the name and sorting layer
            /// into the marker's controller.
            /// </summary>
            public HintDataStruct(GameObject target, ref GameObject prefab, int layer)
            {
                Name = target.name;
                _prefab = prefab;
                Target = target.transform;
                Animation = Instantiate(_prefab, Target.position, Quaternion.identity);
                Animation.transform.SetParent(Target);
                AnimatorController = Animation.GetComponent<HintAnimationController>();
                AnimatorController.TargetName = Name;
                AnimatorController.SetLayer(layer);
            }
        }

        [SerializeField] private DialogGoToLocationController _dialogGoToLocation;
        [SerializeField] private GameObject _hintAnimationPrefab;
        [SerializeField] private HintModeStruct _mode;
        
        [SerializeReferenceButton]
        [SerializeReference] private List<HintBehaviour> _hints;

        private List<Func<bool>> _condition = new();
        private List<Func<bool>> _behavior = new();
        private ActionPriorityComparator _comp = new();

        private CustomHint _customHint;

        /// <summary>
        /// Both values are passed to every hint in Init. AddNewHint places markers at one less than
        /// these, so 122 over the interface and 94 under it.
        /// </summary>
        private int _overInterface = 123;
        private int _underInterface = 95;
        private bool _isHintSettingOn;

        private ExpeditionHandler _expedition;
        private HOWinHandler _hoWin;
        private DialogueHandler _dialogue;
        private ActiveZoneHandler _activeZone;

        /// <summary>
        /// Holds markers that are currently shown or waiting to be started. ShowHint refuses new
        /// hints while more than two are here.
        /// </summary>
        private List<HintDataStruct> _activeHints = new List<HintDataStruct>();

        public static HintController Instance;
        public CustomHint CustomHint => _customHint;
        public DialogGoToLocationController DialogGoToLocation => _dialogGoToLocation;
        public HintModeStruct HintMode => _mode;

        /// <summary>
        /// Later controllers find Instance already set and skip setup entirely, so their hints
        /// never receive callbacks.
        /// </summary>
        public void Init()
        {
            if (Instance == null)
            {
                Instance = this;
                foreach (var hint in _hints)
                {
                    hint.Init(ShowAnimation, AddNewHint, RemoveEndedHint, StartAnimation, ShowDialogueWindow,
                        _overInterface, _underInterface);
                }

                // Each lookup yields null when no hint of that type is in the list. AddNewHint
                // reads _activeZone, _hoWin and _dialogue whenever it computes a default layer.
                _expedition = _hints.Find(_ => _ is ExpeditionHandler) as ExpeditionHandler;
                _hoWin = _hints.Find(_ => _ is HOWinHandler) as HOWinHandler;
                _dialogue = _hints.Find(_ => _ is DialogueHandler) as DialogueHandler;
                _activeZone = _hints.Find(_ => _ is ActiveZoneHandler) as ActiveZoneHandler;
            }
        }

        /// <summary>
        /// Until Load runs, _isHintSettingOn is false, so an OnEnable before it picks Hardcore
        /// unless the level is in expedition mode. The custom-hint scene is restored from save, or
        /// set to empty when the key is absent.
        /// </summary>
        public void Load()
        {
            _isHintSettingOn = Settings.Instance.BoolGamemodeOptions[BOOLOPTIONS.HINT];
            Settings.Instance.OnGameModeSettingsChanged += OnSettingsChange;
            _customHint.Scene = SaverAdapter.HasKey("customHint") ? SaverAdapter.GetString("customHint") : "";
            _dialogGoToLocation.Init();
        }

        public void UnLoad()
        {
            Settings.Instance.OnGameModeSettingsChanged -= OnSettingsChange;
        }

        #region Monobehaviour

        /// <summary>
        /// Expedition mode always gets Standard mode and the hint timer, whatever the hint setting
        /// is.
        /// </summary>
        private void OnEnable()
        {
            if (_isHintSettingOn || PlayerInfo.CurrentLevelMode == PlayerInfo.LevelMode.expedition)
            {
                _mode.SetMode(Mode.Standard);
                StartCoroutine(SkipHintTimerManager.HintTimer());
            }
            else
            {
                _mode.SetMode(Mode.Hardcore);
            }
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
            // Unsubscribing again after UnLoad is harmless, since removing a handler that is not
            // attached does nothing.
            Settings.Instance.OnGameModeSettingsChanged -= OnSettingsChange;
        }

        #endregion

        #region Hint

        /// <summary>
        /// Passing a target function stores it and persists the scene under customHint. Passing
        /// none clears the scene and deletes that key. ShouldHintDischarge is replaced in both
        /// cases, and the save is flushed every time.
        /// </summary>
        public void SetCustomHint(string sceneName = "", Func<List<GameObject>> getHintTargetFunc = null,
            Func<bool> shouldHintDischarge = null)
        {
            _customHint.ShouldHintDischarge = shouldHintDischarge;
            if (getHintTargetFunc != null)
            {
                _customHint.GetHintTargetFunc = getHintTargetFunc;
                _customHint.Scene = sceneName;
                SaverAdapter.SetString("customHint", _customHint.Scene);
            }
            else
            {
                _customHint.GetHintTargetFunc = null;
                _customHint.Scene = "";
                SaverAdapter.DeleteKey("customHint");
            }

            SaverAdapter.Save();
        }

        public bool ShowHint()
        {
            // With three or more markers alive, no hint is attempted.
            if (_activeHints.Count > 2)
            {
                return false;
            }

            // The order of _hints is the priority. Only the first hint whose Condition is true
            // runs, and its Behaviour result is returned even if it is false.
            foreach (var hint in _hints)
            {
                if (hint.Condition())
                {
                    return hint.Behaviour();
                }
            }

            return false;
        }

        private void OnSettingsChange()
        {
            // Unchanged values are ignored, so repeated notifications do not restart the timer.
            if (_isHintSettingOn == Settings.Instance.BoolGamemodeOptions[BOOLOPTIONS.HINT])
            {
                return;
            }

            _isHintSettingOn = Settings.Instance.BoolGamemodeOptions[BOOLOPTIONS.HINT];
            // The new value is still recorded for the next OnEnable, but in expedition mode the
            // mode and timer are left untouched.
            if (PlayerInfo.CurrentLevelMode == PlayerInfo.LevelMode.expedition)
            {
                return;
            }

            _mode.SetMode(_isHintSettingOn ? Mode.Standard : Mode.Hardcore);
            if (!_isHintSettingOn)
            {
                // Stops every coroutine this component started, the hint timer included.
                StopAllCoroutines();
            }
            else
            {
                // StartCoroutine cannot run on an inactive object, so in that case the timer is
                // left for OnEnable to start.
                if (gameObject.activeSelf)
                {
                    StartCoroutine(SkipHintTimerManager.HintTimer());
                }
            }
        }

        #endregion

        #region ExpeditionHint

        /// <summary>
        /// Bypasses both the expedition handler's Condition and the three-marker limit that
        /// ShowHint applies.
        /// </summary>
        public bool ShowExpeditionHint()
        {
            return _expedition.Behaviour();
        }

        #endregion

        #region 3x3_Hints

        public delegate void HintHandler(string firstTargetName, string secondTargetName = null);

        /// <summary>
        /// Raised from StartAnimation with one name, or with two for a paired hint.
        /// </summary>
        public static event HintHandler LogTarget;
        public static event Action<Vector3> OnGoToLocation;
        public static event Action<Vector3> OnClickShowed;
        public static event Action<Vector3, Vector3> OnUseShowed;

        /// <summary>
        /// An index below 0 means the layer is chosen automatically. Any other value is a base
        /// layer, and the marker gets index - 1.
        /// </summary>
        private void AddNewHint(GameObject target, int index = -1)
        {
            var targetName = target.name;
            // A target that already has a marker is skipped, so repeated requests do not stack
            // markers.
            if (_activeHints.FindIndex(x => x.Name == targetName) > -1)
            {
                return;
            }

            // Example: AddNewHint(invObj, 123) gives layer 122. With no index, the layer is 122 if
            // the ActiveZoneHandler, HOWinHandler or DialogueHandler Condition holds, otherwise
            // 94.
            var layer = index < 0
                ? _activeZone.Condition() || _hoWin.Condition() || _dialogue.Condition()
                    ? _overInterface - 1
                    : _underInterface - 1
                : index - 1;
            var hint = new HintDataStruct(target, ref _hintAnimationPrefab, layer);
            // Subscribing here lets each marker remove and destroy itself once its animation ends.
            hint.AnimatorController.OnAnimationEnd += RemoveEndedHint;
            _activeHints.Add(hint);
        }

        /// <summary>
        /// Unknown controllers are ignored. A match is unsubscribed before its object is destroyed,
        /// so the handler does not stay attached to it.
        /// </summary>
        private void RemoveEndedHint(HintAnimationController current)
        {
            var index = _activeHints.FindIndex(x => x.AnimatorController == current);
            if (index > -1)
            {
                _activeHints[index].AnimatorController.OnAnimationEnd -= RemoveEndedHint;
                Destroy(_activeHints[index].Animation);
                _activeHints.RemoveAt(index);
            }
        }

        private void StartAnimation()
        {
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(CommonSounds.hint);
            // The index advances by two after a pair and by one otherwise.
            for (var i = 0; i < _activeHints.Count;)
            {
                // Two neighbouring markers that are both still inactive are shown as a pair,
                // matching how ShowAnimation queues an inventory object and its use target one
                // after the other. Example: three new markers give the pair 0 and 1, then 2 alone.
                // An already active marker is set active again and reported singly.
                if (_activeHints.Count - i > 1 && !_activeHints[i].Animation.activeSelf &&
                    !_activeHints[i + 1].Animation.activeSelf)
                {
                    _activeHints[i].Animation.SetActive(true);
                    _activeHints[i + 1].Animation.SetActive(true);
                    LogTarget?.Invoke(_activeHints[i].Name, _activeHints[i + 1].Name);
                    ShowTargetToBot(_activeHints[i].Animation, _activeHints[i + 1].Animation);
                    i += 2;
                }
                else
                {
                    _activeHints[i].Animation.SetActive(true);
                    LogTarget?.Invoke(_activeHints[i].Name);
                    ShowTargetToBot(_activeHints[i].Animation);
                    i += 1;
                }
            }
        }

        /// <summary>
        /// There are three cases: a drop target, an inventory icon, and anything else. The first
        /// two may need the inventory scrolled, so the animation starts from ScrollForHint's
        /// callback rather than immediately.
        /// </summary>
        private void ShowAnimation(GameObject target)
        {
            if (target == null)
                return;

            if (target.TryGetComponent(out OnDropEvent useTarget))
            {
                if (InterfaceController.Instance.Panels.Inventory.IsSliding)
                {
                    InterfaceController.Instance.Panels.Inventory.CoroutinesHandler(false);
                }

                // The item to highlight is looked up by the name of the object the drop event
                // expects. If it is missing, no marker is added at all.
                var invObj = Inventory.Instance.FindObjectInInventory(useTarget.InvObj.name);
                if (invObj == null)
                {
                    Debug.LogWarning("Inventory does not contain invObject for this useEvent.", target);
                    return;
                }

                // The inventory item is added first and the target second, so StartAnimation can
                // pair them.
                AddNewHint(invObj, _overInterface);
                AddNewHint(target);
                Inventory.Instance.ScrollForHint(invObj, () => { StartAnimation(); });
            }
            else if (target.TryGetComponent(out ComplexIconController complexIconController))
            {
                if (InterfaceController.Instance.Panels.Inventory.IsSliding)
                {
                    InterfaceController.Instance.Panels.Inventory.CoroutinesHandler(false);
                }

                AddNewHint(target, _overInterface);
                Inventory.Instance.ScrollForHint(target, () => { StartAnimation(); });
            }
            else
            {
                AddNewHint(target);
                StartAnimation();
            }
        }

        /// <summary>
        /// Picks by type priority: OnDropEvent, then OnClickEvent, then GateToSceneController, then
        /// whatever comes first. An empty array logs a warning and yields null.
        /// </summary>
        public static IHintable GetPriorityIHintable(GameObject obj, IHintable[] data)
        {
            IHintable result = null;
            if (data.Length == 0)
            {
                Debug.LogWarning("HintController: object " + obj.name + " does not have IHintable interface");
            }
            else
            {
                result = Array.Find(data, x => x is OnDropEvent);
                if (result == null)
                {
                    result = Array.Find(data, x => x is OnClickEvent);
                }

                if (result == null)
                {
                    result = Array.Find(data, x => x is GateToSceneController);
                }

                if (result == null)
                {
                    result = data[0];
                }
            }

            return result;
        }

        #endregion

        /// <summary>
        /// Returns null when the location has no active objects, but an empty list when all of them
        /// are done, so callers can tell the two apart.
        /// </summary>
        public List<string> GetActiveEventsOnCurrentLocation()
        {
            var objs = new List<GameObject>(LocationController.Current.GetAllActiveObjects());
            if (objs.Count > 0)
            {
                var result = new List<string>();
                string name;
                foreach (var item in objs)
                {
                    name = item.name;
                    if (!PlayerInfo.Instance.IsEventDone(LocationController.Current.AreaName, name))
                    {
                        result.Add(name);
                    }
                }

                return result;
            }

            return null;
        }

        /// <summary>
        /// True while no {scene}_firstVisit key is saved.
        /// </summary>
        public bool IsFirstVisitToLocation(string scene)
        {
            return !SaverAdapter.HasKey($"{scene}_firstVisit");
        }

        /// <summary>
        /// Event names are saved as a JSON list. Which of them are active is kept in separate
        /// integer flag words, one per block of 32 names, under {scene}_active_{block}.
        /// </summary>
        public List<string> GetActiveEvents(string scene)
        {
            var result = new List<string>();
            var result_BitArray = new List<string>();
            if (SaverAdapter.CommonPlayerHasKey(scene + "_events"))
            {
                result = JsonConvert.DeserializeObject<List<string>>(SaverAdapter.CommonPlayerGetString(scene + "_events"));
                // Example: for i = 32, the block key is {scene}_active_1, and flag bit j selects
                // result[32 + j]. A missing block key leaves activeFlags at 0, so no event from
                // that block is returned.
                for (int i = 0; i < result.Count; i += 32)
                {
                    int activeFlags = 0;
                    if (SaverAdapter.HasKey($"{scene}_active_{i / 32}"))
                    {
                        activeFlags = SaverAdapter.GetInt($"{scene}_active_{i / 32}");
                    }

                    for (int j = 0; j < 32; j++)
                    {
                        if (BitOperations.Contains(activeFlags, Bits.GetBit(j)))
                        {
                            result_BitArray.Add(result[i + j]);
                        }
                    }
                }
            }
            else
            {
                // With no saved event list, the result is an empty list.
                Debug.LogWarning("Save system does not contain any events in " + scene + " location.");
            }

            return result_BitArray;
        }

        /// <summary>
        /// Returns the active events minus any use_ events that cannot be performed right now.
        /// </summary>
        public List<string> GetAvalibleEvents(string sceneName)
        {
            var eventsList = GetActiveEvents(sceneName);
            var dependenciesSize = new List<int>();
            var dependencies = new List<string>();

            if (SaverAdapter.CommonPlayerHasKey(sceneName + "_dependencies"))
            {
                dependencies =
                    JsonConvert.DeserializeObject<List<string>>(
                        SaverAdapter.CommonPlayerGetString(sceneName + "_dependencies"));
            }

            if (SaverAdapter.CommonPlayerHasKey(sceneName + "_dependenciesSize"))
            {
                dependenciesSize =
                    JsonConvert.DeserializeObject<List<int>>(
                        SaverAdapter.CommonPlayerGetString(sceneName + "_dependenciesSize"));
            }

            // The item for a use_ event is inv_ plus the event's second underscore-separated part.
            // For example, use_key_door needs a complete inv_key in the inventory.
            eventsList.RemoveAll((x) => (x.StartsWith("use_") && (Inventory.Instance.FindCompleteObjectInInventory("inv_" + x.Split("_")[1]) == null)));

            // Dependency filtering runs only when both the dependency list and its group sizes are
            // saved.
            if (dependencies.Count > 0 && dependenciesSize.Count > 0)
            {
                eventsList.RemoveAll((x) => x.StartsWith("use_") && !DependenciesFilter(x, sceneName, dependencies, dependenciesSize));
            }

            return eventsList;
        }

        /// <summary>
        /// Suggests another location. An unexplored unblocked location wins outright. Otherwise
        /// each other unblocked location is ranked by the first prefix in needsChooseLocation that
        /// one of its available events has, lower being better, and the best one is offered.
        /// </summary>
        private void CheckOtherLocation()
        {
            var unexploredLocation = MapManager.Instance.GetAvailableUnexploredUnblockedLocation();
            if (!String.IsNullOrEmpty(unexploredLocation))
            {
                ShowDialogueWindow(unexploredLocation);
                return;
            }

            var allUnblockedLocations = MapManager.Instance.GetAllUnblockedLocations();
            allUnblockedLocations.RemoveAll(x => x == LocationController.Current.AreaName);

            var resultOrder = new List<int>();
            // A location's rank is the matching prefix's position in this array. A location with
            // nothing usable gets 9, the array's length.
            var needsChooseLocation =
                new[] {"gho_", "gmg_", "mho_", "mmg_", "intr_", "clk_", "note_", "get_", "use_"};
            for (var i = 0; i < allUnblockedLocations.Count; i++)
            {
                var activeEvents = GetAvalibleEvents(allUnblockedLocations[i]);
                if (activeEvents.Count < 1)
                {
                    resultOrder.Add(needsChooseLocation.Length);
                    continue;
                }

                for (var j = 0; j < needsChooseLocation.Length; j++)
                {
                    if (!activeEvents.Exists(x => x.StartsWith(needsChooseLocation[j])))
                    {
                        continue;
                    }

                    // Gate events count only if some gate leads to a first-visited location or one
                    // with available events, judged on the event name without its first character.
                    if (needsChooseLocation[j] == "gho_" || needsChooseLocation[j] == "gmg_")
                    {
                        var gatesList = activeEvents.FindAll(x => x.StartsWith(needsChooseLocation[j]));
                        if (gatesList.Find(x => IsFirstVisitToLocation(x.Substring(1))) == null &&
                            gatesList.Find(x => GetAvalibleEvents(x.Substring(1)).Count > 0) == null)
                        {
                            continue;
                        }
                    }

                    resultOrder.Add(j);
                    break;
                }

                // Keeps resultOrder aligned with allUnblockedLocations when no prefix matched.
                if (resultOrder.Count <= i)
                {
                    resultOrder.Add(needsChooseLocation.Length);
                }
            }

            if (resultOrder.Count > 0)
            {
                // Ties go to the earliest location. Example: ranks [8, 5, 5] choose index 1. If
                // every rank is 9, nothing is offered and a warning is logged.
                var index = resultOrder.IndexOf(resultOrder.Min(x => x));
                if (index > -1 && resultOrder[index] < needsChooseLocation.Length)
                {
                    ShowDialogueWindow(allUnblockedLocations[index]);
                    return;
                }
            }

            Debug.LogWarning("There is no active events neither in this location nor out of it");
        }

        /// <summary>
        /// Dependencies are stored as one flat list, cut into consecutive groups by
        /// dependenciesSize. An event that is not in the list passes.
        /// </summary>
        private bool DependenciesFilter(string eventName, string locationName, List<string> dependencies,
            List<int> dependenciesSize)
        {
            var index = dependencies.FindIndex(x => x == eventName);
            if (index < 0)
            {
                return true;
            }

            var indexOfSize = -1;
            var groupEnd = 0;
            // Finds the group holding index. Example: with sizes [2, 3] and index 3, groupEnd goes
            // 2 then 5, so indexOfSize is 1 and groupEnd is 5, one past the group.
            while (groupEnd <= index)
            {
                indexOfSize++;
                groupEnd += dependenciesSize[indexOfSize];
            }

            if (index == 0)
            {
                indexOfSize = 0;
                groupEnd = dependenciesSize[indexOfSize];
            }

            // Walks the group backwards from its last entry, the event itself included; in the
            // example above that is entries 4, 3 and 2. An entry passes if its inv_ item is
            // complete in the inventory or its event is done. The first entry that is neither
            // fails the filter.
            for (var i = dependenciesSize[indexOfSize]; i > 0; i--)
            {
                groupEnd--;
                if (Inventory.Instance.FindCompleteObjectInInventory("inv_" + dependencies[groupEnd].Split("_")[1]) !=
                    null)
                {
                    continue;
                }

                if (!PlayerInfo.Instance.IsEventDone(locationName, dependencies[groupEnd]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Plays the hint sound, opens the travel dialog for the location, and reports the dialog's
        /// position to OnGoToLocation listeners.
        /// </summary>
        public void ShowDialogueWindow(string locationName)
        {
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(CommonSounds.hint);
            _dialogGoToLocation.ShowWindow(locationName);
            OnGoToLocation?.Invoke(_dialogGoToLocation.transform.position);
        }

        /// <summary>
        /// Two targets are reported as a use with both positions, and one target as a click.
        /// </summary>
        private void ShowTargetToBot(GameObject firstTarget, GameObject secondTarget = null)
        {
            if (secondTarget != null)
            {
                OnUseShowed?.Invoke(firstTarget.transform.position, secondTarget.transform.position);
            }
            else
            {
                OnClickShowed?.Invoke(firstTarget.transform.position);
            }
        }

        /// <summary>
        /// Serialized pair of scene objects for the two modes. Standard shows HintAnimationObject,
        /// and any other mode shows HintHardmodeObject.
        /// </summary>
        [Serializable]
        public struct HintModeStruct
        {
            public GameObject HintAnimationObject;
            public GameObject HintHardmodeObject;
            [Tooltip("Additional looped hint-charging animation which will be played with a constant speed of 1.")]
            public GameObject[] HintAdditionalChargingAnimations;

            public void SetMode(Mode mode)
            {
                var isActive = mode == Mode.Standard;
                HintAnimationObject.SetActive(isActive);
                HintHardmodeObject.SetActive(!isActive);
                if (!isActive)
                {
                    SkipHintTimerManager.HandleAdditionalChargeAnimation(false);
                }
            }
        }
    }
}
