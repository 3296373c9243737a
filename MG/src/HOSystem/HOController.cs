/*
 * Runs a hidden-object scene as an ordered list of stages. Start records names, initializes every
 * stage, hooks ZZController open and close to refresh locked-task indication and builds a
 * bit-packed save state. In story mode it loads that state; otherwise it starts a replay timer. It
 * then skips past stages that are already won. Input, marks, hints and found tasks go to the
 * current stage. Once a stage is won and all pending found-task animations finish, the controller
 * advances, and after the last stage HOManager.Win leads to Win. Progress is one bit per stage
 * save ID in _saveInt, saved on every change in story mode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace HOSystem
{
    public class HOController : HOControllerBase, IHintable
    {
        [SerializeField] private bool isBlockMapLocations;

        /// <summary>
        /// Objects whose names must all be recorded as done events of the current scene before
        /// IsHOActive can return true.
        /// </summary>
        public List<GameObject> EventsBeforeStartHO = new List<GameObject>();

        [SerializeField] private bool _isCounterCommonForAllStages;

        public bool IsCounterCommonForAllStages => _isCounterCommonForAllStages;

        [SerializeReference, SerializeReferenceButton] public List<HOStageBase> HOStages;

        /// <summary>
        /// Number of found-task callbacks still pending; the stage advance in TaskFound waits until
        /// this returns to zero.
        /// </summary>
        protected int disappearObjectCount;

        private float _timer;
        private Coroutine _runningTimerCoroutine;
        private Coroutine _runningReplayTimerCoroutine;
        private float _hoReplayTime;

        protected List<string> _eventsBeforeStartHONames = new List<string>();
        private string _sceneName;
        public List<HOZoneComponent> childZonesOfScene = new List<HOZoneComponent>();

        private void Start()
        {
            _sceneName = SceneTransition.Instance.CurrentSceneName;
            // _hOName, the object's own scene name, prefixes the save keys. _sceneName, from
            // SceneTransition, is the scene that IsHOActive checks events against.
            _hOName = gameObject.scene.name;
            _winObjectName = WinObject.name;

            foreach (var obj in EventsBeforeStartHO)
            {
                _eventsBeforeStartHONames.Add(obj.name);
            }

            foreach (var stage in HOStages)
            {
                stage.Init(this);
            }

            ZZController[] zzs = FindObjectsOfType<ZZController>(true);
            foreach (var zz in zzs)
            {
                // Removing before adding keeps HOManager.UpdateLockedTaskIndication registered
                // only once, even if Start runs again or on several controllers.
                zz.OnOpen.RemoveListener(HOManager.UpdateLockedTaskIndication);
                zz.OnOpen.AddListener(HOManager.UpdateLockedTaskIndication);
                zz.OnClose.RemoveListener(HOManager.UpdateLockedTaskIndication);
                zz.OnClose.AddListener(HOManager.UpdateLockedTaskIndication);
            }

            childZonesOfScene = HOManager.AddAndInitAndReturnWithounParentHOZones();

            // StateInit must run before StateLoad because it sizes _saveInt.
            StateInit();

            if (PlayerInfo.Instance.IsStoryMode)
            {
                StateLoad();
            }
            else
            {
                _runningReplayTimerCoroutine = StartCoroutine(TrackMgReplayTime());
            }

            // Runs after loading so that each stage's IsWin sees saved progress.
            CompletePreviousTasksInStages();
            AddBackMissClickArea();
        }

        /// <summary>
        /// For an active HO, walks the stages in order. Each won stage gets
        /// CompletePreviousTasks(false), the first unwon stage is loaded and gets true, and all
        /// later stages get false. For example, with three stages where only the first is won,
        /// _currentStage ends at 1, stage 1 is loaded and stage 2 gets false. An inactive HO gives
        /// every stage false.
        /// </summary>
        public void CompletePreviousTasksInStages()
        {
            if (IsHOActive())
            {
                HOManager.CurrentHO = this;
                disappearObjectCount = 0;
                if (PlayerInfo.Instance.IsStoryMode && isBlockMapLocations)
                {
                    Map.MapManager.Instance.BlockAllLocations();
                }
                if (PlayerInfo.Instance.IsStoryMode)
                {
                    StartTrackingHoAchievements();
                }

                // If every stage is won, _currentStage ends equal to HOStages.Count and the loop
                // below runs zero times.
                _currentStage = 0;
                while (_currentStage < HOStages.Count)
                {
                    if (!HOStages[_currentStage].IsWin())
                    {
                        HOStages[_currentStage].LoadStage();
                        HOStages[_currentStage].CompletePreviousTasks(true);
                        break;
                    }

                    HOStages[_currentStage].CompletePreviousTasks(false);
                    if (_currentStage == HOStages.Count - 1)
                    {
                        // The win is raised here only when the win object's event is not already
                        // recorded, so a reload after winning does not repeat it.
                        if (!PlayerInfo.Instance.IsEventDone(_hOName, _winObjectName))
                        {
                            HOManager.Win();
                        }
                    }

                    _currentStage++;
                }
                for (int i = _currentStage + 1; i < HOStages.Count; i++)
                {
                    HOStages[i].CompletePreviousTasks(false);
                }
            }
            else
            {
                foreach (HOStageBase stage in HOStages)
                {
                    stage.CompletePreviousTasks(false);
                }
            }
        }

        private void OnDisable()
        {
            if (IsHOActive())
            {
                OnHOClose();
            }
        }

        public override void UpdateInputs()
        {
            if (_currentStage >= 0 && _currentStage < HOStages.Count)
            {
                HOStages[_currentStage].UpdateInputs();
            }
        }

        /// <summary>
        /// Each found task increments the counter, and the stage is expected to call endFunction
        /// when its handling ends. The last pending callback on a won stage unlocks input and moves
        /// to the next stage. If the stage calls endFunction synchronously, the counter is back to
        /// 0 before the check below, so no lock is taken.
        /// </summary>
        public override void TaskFound(GameObject spriteName)
        {
            disappearObjectCount++;
            System.Action endFunction = () =>
            {
                disappearObjectCount--;
                if (disappearObjectCount == 0)
                {
                    if (HOStages[_currentStage].IsWin())
                    {
                        LockController.Instance.UnLock(this);
                        GoToNextStage();
                    }
                }
            };

            HOStages[_currentStage].TaskFound(spriteName, endFunction);

            // Holds input while the won stage still has pending animations; endFunction releases
            // it.
            if(disappearObjectCount != 0 && HOStages[_currentStage].IsWin())
            {
                LockController.Instance.Lock(this);
            }

            // PreWin runs as soon as the last stage reports a win, before the animations and the
            // stage transition finish, so the achievement checks use the time of that find.
            if (HOStages[HOStages.Count - 1].IsWin())
            {
                PreWin();
            }
        }

        public override void MarkExecute(string markName)
        {
            if (_currentStage >= 0 && _currentStage < HOStages.Count)
            {
                HOStages[_currentStage].MarkExecute(markName);
            }
        }

        /// <summary>
        /// The stage's WinStage runs first and calls back. Only then does the index advance,
        /// loading the next stage, or calling HOManager.Win past the last one.
        /// </summary>
        public virtual void GoToNextStage()
        {
            System.Action endFunction = () =>
            {
                _currentStage++;
                if (_currentStage < HOStages.Count)
                {
                    HOStages[_currentStage].LoadStage();
                }
                else
                {
                    HOManager.Win();
                }
            };

            HOStages[_currentStage].WinStage(endFunction);
        }

        public void CheckFastItemFoundHOAchievements()
        {
            if (PlayerInfo.Instance.IsStoryMode)
            {
                AchievementsController.Instance.CheckFastItemFoundHOAchievements();
            }
        }

        public override void PreWin()
        {
            if (PlayerInfo.Instance.IsStoryMode)
            {
                AchievementsController.Instance.CheckHintSkipAchievement(HOName, false);
                AchievementsController.Instance.CheckTimeAchievement(HOName, _timer);
                StopAchievementTimer();
            }
        }

        public override void Win()
        {
            // The replay unlock flag is saved in every mode, not only story mode.
            SaverAdapter.CommonPlayerSetBool("replay_unlocked_" + _hOName, true);
            SaverAdapter.Save();

            WIGetMoneyManager.CheckHOMissClickCount();

            if (PlayerInfo.Instance.IsStoryMode)
            {
                base.Win();
            }
            else
            {
                ShowHoReplayTimersMessage();
            }

            OnHOClose();
        }

        public override void PressWinOkButton()
        {
            InterfaceController.Instance.ShowPanelRequest("inventoryPanel");

            base.PressWinOkButton();
            if (PlayerInfo.Instance.IsStoryMode)
            {
                AchievementsController.Instance.GiveHintSkipAchievement(HOName);
                AchievementsController.Instance.GiveTimeAchievements(HOName);
                AchievementsController.Instance.GiveHONoMissclickAchievement(HOName);
            }

            if (PlayerInfo.Instance.IsStoryMode && isBlockMapLocations)
            {
                Map.MapManager.Instance.UnblockTemporarilyBlockedLocations();
            }
        }

        public override void UpdateLockedTaskIndication()
        {
            if (_currentStage >= 0 && _currentStage < HOStages.Count)
            {
                HOStages[_currentStage].UpdateLockedTaskIndication();
            }
        }

        public override List<GameObject> GetHintInfo()
        {
            AchievementsController.Instance.CheckHintSkipAchievement(HOName, true);
            if(_currentStage >= 0 && _currentStage < HOStages.Count && !HOStages[_currentStage].IsWin())
            {
                return HOStages[_currentStage].GetHintInfo();
            }

            return null;
        }

        /// <summary>
        /// Gives every save ID of every stage a consecutive bit index in stage order. For example,
        /// 40 IDs get 0 to 39 and need (40-1)/32+1 = 2 ints. With zero IDs, integer division
        /// truncates (-1)/32 to 0, so one int is still allocated. A duplicate ID makes
        /// Dictionary.Add throw.
        /// </summary>
        protected override void StateInit()
        {
            _saveIDBitNumbers = new Dictionary<string, int>();
            int index = 0;
            foreach (HOStageBase stage in HOStages)
            {
                foreach (string id in stage.GetIDListForSaveInBit())
                {
                    _saveIDBitNumbers.Add(id, index);
                    index++;
                }
            }

            _saveInt = new int[(_saveIDBitNumbers.Count - 1) / 32 + 1];
        }

        protected override void StateLoad()
        {
            for (int i = 0; i < _saveInt.Length; i++)
            {
                // Each packed int is stored under the HO name, an underscore and its array index.
                _saveInt[i] = SaverAdapter.GetInt(_hOName + "_" + i.ToString());
            }
        }

        protected override void StateSave()
        {
            for (int i = 0; i < _saveInt.Length; i++)
            {
                SaverAdapter.SetInt(_hOName + "_" + i.ToString(), _saveInt[i]);
            }
            SaverAdapter.Save();
        }

        public override bool IsEventDone(string eventName)
        {
            // Bit index 37 maps to _saveInt[1] with Bits.GetBit(5). An ID that StateInit did not
            // register makes the dictionary indexer throw.
            int bitIndex = _saveIDBitNumbers[eventName];
            return BitOperations.Contains(_saveInt[bitIndex / 32], Bits.GetBit(bitIndex % 32));
        }

        public override void SetEventDone(string eventName)
        {
            int bitIndex = _saveIDBitNumbers[eventName];
            _saveInt[bitIndex / 32] = BitOperations.Add(_saveInt[bitIndex / 32], Bits.GetBit(bitIndex % 32));

            if (PlayerInfo.Instance.IsStoryMode)
            {
                StateSave();
            }
        }

        public override void SetEventUndone(string eventName)
        {
            int bitIndex = _saveIDBitNumbers[eventName];
            _saveInt[bitIndex / 32] = BitOperations.Remove(_saveInt[bitIndex / 32], Bits.GetBit(bitIndex % 32));

            if (PlayerInfo.Instance.IsStoryMode)
            {
                StateSave();
            }
        }

        /// <summary>
        /// True only when every prerequisite event is recorded for the scene and the win object's
        /// event is not. With no prerequisites, only the win check applies.
        /// </summary>
        protected bool IsHOActive()
        {
            bool isHOActive = true;
            foreach (string eventName in _eventsBeforeStartHONames)
            {
                if (!PlayerInfo.Instance.IsEventDone(_sceneName, eventName))
                {
                    isHOActive = false;
                    break;
                }
            }

            if (isHOActive)
            {
                if (PlayerInfo.Instance.IsEventDone(_sceneName, _winObjectName))
                {
                    return false;
                }
                return true;
            }
            
            return false;
        }

        public void StartTrackingHoAchievements()
        {
            if (PlayerInfo.Instance.IsStoryMode)
            {
                _runningTimerCoroutine = StartCoroutine(TimerCoroutine());
            }
        }

        /// <summary>
        /// Counts up to 600 seconds and then stops, leaving 601 so that any run over the limit
        /// reads as past it.
        /// </summary>
        private IEnumerator TimerCoroutine()
        {
            _timer = 0;
            while (_timer < 10 * 60)
            {
                _timer += Time.deltaTime;
                yield return null;
            }

            _runningTimerCoroutine = null;
            _timer = 10 * 60 + 1;
        }

        /// <summary>
        /// Never ends by itself; ShowHoReplayTimersMessage and LeaveHoReplay stop it.
        /// </summary>
        private IEnumerator TrackMgReplayTime()
        {
            _hoReplayTime = 0;
            while (true)
            {
                _hoReplayTime += Time.deltaTime;
                yield return null;
            }
        }

        protected void ShowHoReplayTimersMessage()
        {
            StopCoroutine(_runningReplayTimerCoroutine);

            // With no stored best, the current time counts as the best, so the first completion
            // always writes it. For example, with a stored 95 and a current 80, 80 is saved and
            // shown as best; with a current 120, 95 stays.
            int savedTime = SaverAdapter.CommonPlayerHasKey("replay_timer_" + _hOName)
                ? SaverAdapter.CommonPlayerGetInt("replay_timer_" + _hOName)
                : (int)_hoReplayTime;

            if ((int)_hoReplayTime <= savedTime)
            {
                savedTime = (int)_hoReplayTime;
                SaverAdapter.CommonPlayerSetInt("replay_timer_" + _hOName, savedTime);
                SaverAdapter.Save();
            }

            string message = LocalizationController.GetLocalizedString("BonusRoom", "great_work_message");
            message += "\n\n";
            message += LocalizationController.GetLocalizedString("BonusRoom", "mg_ho_current_time");
            message += "\n";
            message += TimerMethods.ConvertSecondsToTimeString((int)_hoReplayTime);
            message += "\n\n";
            message += LocalizationController.GetLocalizedString("BonusRoom", "mg_ho_best_time");
            message += "\n";
            message += TimerMethods.ConvertSecondsToTimeString(savedTime);

            InterfaceController.Instance.OpenMessageWindow(message, true, LeaveHoReplay);
        }

        public void LeaveHoReplay()
        {
            AudioSystem.Instance.StopAllVoices();
            AudioSystem.Instance.StopAllEffects();

            StopCoroutine(_runningReplayTimerCoroutine);
            InterfaceController.Instance.CloseMessageWindow();

            BonusRoom.BonusRoomController.Mode = PlayerInfo.CurrentLevelMode;
            PlayerInfo.Instance.SetCurrentLevelMode(PlayerInfo.LevelMode.none);
            SceneTransition.SwitchToScene("BonusRoom");
        }

        /// <summary>
        /// Stops the achievement timer in story mode, notifies every stage and clears
        /// HOManager.CurrentHO only if this controller is still the current one.
        /// </summary>
        private void OnHOClose()
        {
            if(PlayerInfo.Instance.IsStoryMode && HOName != null)
            {
                StopAchievementTimer();
                AchievementsController.Instance.CheckTimeAchievement(HOName, 301f);
            }

            foreach (HOStageBase hoStage in HOStages)
            {
                hoStage.OnHOClose();
            }

            if(HOManager.CurrentHO == this)
            {
                HOManager.CurrentHO = null;
            }
        }

        protected void StopAchievementTimer()
        {
            if (_runningTimerCoroutine != null)
            {
                StopCoroutine(_runningTimerCoroutine);
                _runningTimerCoroutine = null;
            }
        }
        
        /// <summary>
        /// Creates one scene-level BackMissClickArea, a 1366 by 768 box collider at z 101, unless
        /// an object with that name already exists. Then every ZZController, including inactive
        /// ones, gets a HOMissClickArea if it lacks one.
        /// </summary>
        protected void AddBackMissClickArea()
        {
            string objectName = "BackMissClickArea";
            if(GameObject.Find(objectName) == null)
            {
                GameObject go = new GameObject(objectName);
                go.transform.SetParent(this.transform);
                go.transform.SetParent(null);
                go.transform.localPosition = new Vector3(0, 0, 101);
                go.AddComponent<BoxCollider2D>().size = new Vector2(1366, 768);
                go.AddComponent<HOMissClickArea>();
            }
            
            ZZController[] zzs = FindObjectsOfType<ZZController>(true);
            foreach (ZZController zz in zzs)
            {
                if (zz.GetComponent<HOMissClickArea>() == null)
                {
                    zz.gameObject.AddComponent<HOMissClickArea>();
                }
            }
        }

        /// <summary>
        /// When only the current stage is asked for, _currentStage must be a valid index, because
        /// it is used without a range check.
        /// </summary>
        public override int GetTotalValueForCounter(bool isForOnlyCurrentStage)
        {
            int value = 0;
            if (isForOnlyCurrentStage)
            {
                value = value + HOStages[_currentStage].GetTotalValueForCounter();
            }
            else
            {
                foreach (HOStageBase stage in HOStages)
                {
                    value = value + stage.GetTotalValueForCounter();
                }
            }

            return value;
        }

        public override int GetCurrentValueForCounter(bool isForOnlyCurrentStage)
        {
            int value = 0;
            if (isForOnlyCurrentStage)
            {
                value = value + HOStages[_currentStage].GetCurrentValueForCounter();
            }
            else
            {
                foreach (HOStageBase stage in HOStages)
                {
                    value = value + stage.GetCurrentValueForCounter();
                }
            }

            return value;
        }

        public override int GetTotalCorrectClicksCount()
        {
            int count = 0;
            foreach (HOStageBase stage in HOStages)
            {
                count = count + stage.GetTotalCorrectClicksCount();
            }

            return count;
        }

        public override int GetCurrentCorrectClicksCount()
        {
            int count = 0;
            foreach (HOStageBase stage in HOStages)
            {
                count = count + stage.GetCurrentCorrectClicksCount();
            }

            return count;
        }

        /// <summary>
        /// Returns the first top-level zone, in childZonesOfScene order, whose check accepts the
        /// objects, or null if none does.
        /// </summary>
        public HOZoneComponent GetTopZoneForGameObject(List<GameObject> gameObjects)
        {
            foreach (HOZoneComponent zone in childZonesOfScene)
            {
                if (zone.IsGameObjectsInThisZoneAndChildZones(gameObjects))
                {
                    return zone;
                }
            }

            return null;
        }

        public string GetName()
        {
            return SceneTransition.Instance.CurrentSceneName;
        }

        public virtual bool IsHintable()
        {
            return gameObject.activeSelf && IsHOActive();
        }

        /// <summary>
        /// Fallback that logs a warning and returns null; subclasses are expected to override it.
        /// </summary>
        public virtual List<GameObject> GetHintTarget(ref bool isResetHint)
        {
            isResetHint = false;
            Debug.LogWarning(GetType().Name + ": something went wrong");
            return null;
        }

        public virtual List<string> GetObjectsBlockedByThis()
        {
            return new List<string>();
        }
    }
}
