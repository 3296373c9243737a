/*
 * Runs one hidden-object scene made of ordered stages. Awake loads saved stage states and wires up
 * zones and listeners. OnEnable picks the first unfinished stage and starts a timer, and each
 * stage win advances to the next until the last one leads to HOManager.Win. Story mode stores
 * stage state as JSON under the scene's name and runs a capped timer for achievements. Replay mode
 * writes no stage state; it times the run with an uncapped timer whose best value is kept. The HO,
 * MiniHO or Small setting switches zone lookup, achievements, timers and hint behaviour.
 */
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using Map;
using UnityEngine;
using UnityEngine.Events;

namespace HOSystem
{
    public class UniversalHOController : HOControllerBase, IHintable
    {
        /// <summary>
        /// Only HO gets timers, achievements, map blocking and the miss-click area. MiniHO scopes
        /// its zones to this object and closes with its parent zone. Small gets none of these
        /// extras and is never hintable.
        /// </summary>
        public enum HOType
        {
            HO,
            MiniHO,
            Small
        }

        
        [SerializeField]
        private                            HOType                      _hOType;          
        [SerializeField]
        private                            bool                        _isBlockMapLocations;
        [SerializeField]
        private                            bool                        _isCounterCommonForAllStages;
        /// <summary>
        /// Ordered stages, indexed by _currentStage, where -1 means no stage has been picked.
        /// </summary>
        [SerializeField]
        private                            List<AUniversalHOStageBase> _stages;
        
        [SerializeField]
        private                            string                      _name              = "ho_name";

        public string Name
        {
            get => _name; set => _name = value;
        }

        public HOType GetHOType => _hOType;

        public bool IsCounterCommonForAllStages => _isCounterCommonForAllStages;

        
        public List<AUniversalHOStageBase> Stages => _stages;

        /// <summary>
        /// Makes InitHO run its setup once, whether it is reached from Awake or from a later
        /// explicit call.
        /// </summary>
        private bool                       _isInited;
        protected UniversalHOControllerState _state;

        /// <summary>
        /// Story-mode seconds since StartHO; it stops at 601 once it passes 600.
        /// </summary>
        private float        _timer;
        private Coroutine    _runningTimerCoroutine;
        /// <summary>
        /// Replay-mode seconds since StartHO, with no cap.
        /// </summary>
        private float        _hoReplayTime;
        private Coroutine    _runningReplayTimerCoroutine;
        private List<HOZoneComponent>   _childZonesOfScene;
        public List<HOZoneComponent> ChildZonesOfScene => _childZonesOfScene;

        #region Functional

        #region Default

        private void Awake()
        {
            InitHO();
        }

        private void OnEnable()
        {
            // Runs on every enable, so reopening the scene re-picks the stage and restarts a
            // timer.
            StartHO();
        }

        private void OnDisable()
        {
            // Disabling always calls CloseHO, which only acts while this is still the current HO.
            CloseHO();
        }

        public void InitHO()
        {
            if (_isInited)
            {
                return;
            }
            _isInited = true;
            _hOName   = _name;
            // The stages receive their saved state here, before InitStageBase runs on them below.
            StateLoad();
            
            foreach (var HOStageBase in _stages)
            {
                HOStageBase.InitStageBase(this);
            }
            // MiniHO collects only the zones under this object; the other types use the scene-wide
            // lookup.
            if (_hOType == HOType.MiniHO)
            {
                _childZonesOfScene = HOManager.AddAndInitAndReturnWithounParentHOZonesMiniHO(gameObject);
            }
            else 
            {
                _childZonesOfScene = HOManager.AddAndInitAndReturnWithounParentHOZones();
            }

            if (_hOType == HOType.HO)
            {
                // FindObjectsOfType with true includes inactive controllers. Removing before
                // adding keeps one listener per event even when several controllers run this.
                foreach (var ZZControllerObj in FindObjectsOfType<ZZController>(true))
                {
                    ZZControllerObj.OnOpen.RemoveListener(HOManager.UpdateLockedTaskIndication);
                    ZZControllerObj.OnOpen.AddListener(HOManager.UpdateLockedTaskIndication);
                    ZZControllerObj.OnClose.RemoveListener(HOManager.UpdateLockedTaskIndication);
                    ZZControllerObj.OnClose.AddListener(HOManager.UpdateLockedTaskIndication);
                }
            }

            if (_hOType == HOType.HO)
            {
                AddBackMissClickArea();
            }

            if (_hOType == HOType.MiniHO)
            {
                // A MiniHO closes as soon as its parent zone starts closing.
                GetComponentInParent<ZoneControllerBase>(true).OnPreClose.AddListener(CloseHO);
            }
        }

        private void StartHO()
        {
            // A scene already won, with its WinObject event done, does nothing, so
            // HOManager.CurrentHO is left as it was.
            if (IsHOComplete())
            {
                return;
            }
            HOManager.CurrentHO = this;
            if (_hOType == HOType.HO)
            {
                // Map locations are blocked only in story mode and only when the inspector flag is
                // set.
                if (PlayerInfo.Instance.IsStoryMode && _isBlockMapLocations)
                {
                    MapManager.Instance.BlockAllLocations();
                }

                if (PlayerInfo.Instance.IsStoryMode)
                {
                    _runningTimerCoroutine = StartCoroutine(TrackHoTimer());
                }
                else
                {
                    _runningReplayTimerCoroutine = StartCoroutine(TrackHoReplayTimer());
                }
            }

            // Example: if stages 0 and 1 report IsWin and stage 2 does not, the loop picks 2 and
            // starts only that stage. Later unwon stages fail the -1 check.
            _currentStage = -1;

            for (int i = 0; i < _stages.Count; i++)
            {
                if (_currentStage == -1 && !_stages[i].IsWin())
                {
                    _currentStage = i;
                    _stages[_currentStage].StartStageBase();
                }
            }

            // Every stage is already won, or the list is empty, so the scene finishes through
            // HOManager without starting a stage.
            if (_currentStage == -1)
            {
                HOManager.Win();
            }
        }

        #endregion

        public override void UpdateLockedTaskIndication()
        {
            // The range check covers -1 before a stage is picked and the index past the end after
            // the last win.
            if (_currentStage >= 0 && _currentStage < _stages.Count)
            {
                _stages[_currentStage].UpdateLockedTaskIndication();
            }   
        }
        
        public AUniversalHOStageBase GetCurrentStage()
        {
            // There is no range check, so this is valid only between StartHO picking a stage and
            // the last stage's win.
            return _stages[_currentStage];
        }
        
        public void CheckIsCurrentStageWin()
        {
            // Advances only once the current stage reports a win.
            if (_stages[_currentStage].IsWin())
            {
                GoToNextStage();
            }
        }

        private void GoToNextStage()
        {
            // Input stays locked from here until the stage's win sequence calls back below.
            LockController.Instance.Lock(this);
            // On the last stage, PreWin runs before the win sequence plays, so timers stop at the
            // moment that stage is won.
            if (_currentStage == _stages.Count - 1)
            {
                PreWin();
            }
            _stages[_currentStage].WinStageBase(() =>
            {
                LockController.Instance.UnLock(this);
                // Example: with 3 stages, winning stage 2 makes this 3, which fails the bound and
                // calls HOManager.Win.
                _currentStage++;

                if (_currentStage < _stages.Count)
                {
                    _stages[_currentStage].StartStageBase();
                }
                else
                {
                    HOManager.Win();
                }
            });
        }

        /// <summary>
        /// Only the HO type stops a timer here. Story mode also passes _timer, at most 601, to the
        /// time achievement check.
        /// </summary>
        public override void PreWin()
        {
            if (_hOType == HOType.HO)
            {
                if (PlayerInfo.Instance.IsStoryMode)
                {
                    StopTrackHOTimer();
                    AchievementsController.Instance.CheckHintSkipAchievement(HOName,false);
                    AchievementsController.Instance.CheckTimeAchievement(HOName,_timer);
                }
                else
                {
                    StopTrackHOReplayTimer();
                }
            }
        }

        public override void Win()
        {
            // A standard win locks input and opens the win dialog after half a second. The
            // no-dialog type restores the inventory panel and goes straight to PressWinOkButton.
            System.Action winFunction = () =>
            {
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(CommonSounds.win_ho);
                if (WinType == HOWINTYPE.Standart)
                {
                    HOManager.Instance.DialogWin.CurrentHOController = this;
                    LockController.Instance.Lock(this);
                    ProgramAnimationsManager.StartTimer(0.5f, () => { ShowHOWin(); });
                }
                else if (WinType == HOWINTYPE.WithoutDialogWindow)
                {
                    InterfaceController.Instance.ShowPanelRequest("inventoryPanel");
                    PressWinOkButton();
                }
            };
            // For the HO type the replay flag is saved in both modes. Replay runs show the time
            // message instead of the win flow.
            if (_hOType == HOType.HO)
            {
                SaverAdapter.CommonPlayerSetBool("replay_unlocked_" + _hOName, true);
                SaverAdapter.Save();
                if (PlayerInfo.Instance.IsStoryMode)
                {
                    winFunction.Invoke();
                }
                else
                {
                    ShowHoReplayTimersMessage();
                }
            }
            else
            {
                winFunction.Invoke();
            }

            // CloseHO runs in every branch right after the win flow has been started.
            CloseHO();
        }

        public override void PressWinOkButton()
        {
            // Achievements are granted only here, once the win is confirmed. Locations blocked in
            // StartHO are unblocked under the same two conditions.
            base.PressWinOkButton();
            if (_hOType == HOType.HO)
            {
                if (PlayerInfo.Instance.IsStoryMode)
                {
                    AchievementsController.Instance.GiveHintSkipAchievement(HOName);
                    AchievementsController.Instance.GiveTimeAchievements(HOName);
                    AchievementsController.Instance.GiveHONoMissclickAchievement(HOName);
                }
                if (PlayerInfo.Instance.IsStoryMode && _isBlockMapLocations)
                {
                    MapManager.Instance.UnblockTemporarilyBlockedLocations();
                }
            }
            
        }

        public UniversalHOHintAction GetHintAction()
        {
            // For the HO type, asking for a hint notifies the hint-skip achievement check before
            // the current stage builds the hint.
            if (_hOType == HOType.HO)
            {
                AchievementsController.Instance.CheckHintSkipAchievement(HOName,true);
            }
            return _stages[_currentStage].GetHintAction();
        }

        protected override void StateLoad()
        {
            // Saved state is read only in story mode, so replay always starts from the stage
            // defaults.
            if (PlayerInfo.Instance.IsStoryMode && SaverAdapter.HasKey(_hOName))
            {
                _state = JsonConvert.DeserializeObject<UniversalHOControllerState>(SaverAdapter.GetString(_hOName));
            }
            else
            {
                GetAndSaveDefaultState();
            }
            
            SetStateStagesController();
        }
        
        protected void GetAndSaveDefaultState()
        {
            // Builds one entry per stage from each stage's default state, then saves it. In replay
            // StateSave returns early, so nothing is written.
            _state = new UniversalHOControllerState(_stages.Count);
            for (int i = 0; i < _stages.Count; i++)
            {
                _state.SerializeStageState(i, _stages[i].GetDefaultState());
            }
            StateSave();
        }
        
        protected void SetStateStagesController()
        {
            // Requires the state to hold an entry for every stage index.
            for (int i = 0; i < _stages.Count; i++)
            {
                _stages[i].SetSerializedState(_state.SerializedStagesState[i]);
            }
        }

        protected override void StateSave()
        {
            // Replay runs never write the story save.
            if (!PlayerInfo.Instance.IsStoryMode)
            {
                return;
            }
            SaverAdapter.SetString(_hOName, JsonConvert.SerializeObject(_state));
            SaverAdapter.Save();
        }

        public void SaveCurrentStage()
        {
            // Stores only the current stage's live state into its slot, then writes the whole
            // object.
            _state.SerializeStageState(_currentStage, _stages[_currentStage].GetCurrentState());
            StateSave();
        }

        #region IHintable

        public override List<GameObject> GetHintInfo()
        {
            return null;
        }

        public override void UpdateInputs() {}

        public override void TaskFound(GameObject spriteName) {}

        public override void MarkExecute(string markName) {}

        #endregion

        protected override void StateInit() {}

        #region SimpleStateHandling

        /// <summary>
        /// Named events and marks are not tracked by this controller, so this always reports false
        /// and the hooks around it do nothing.
        /// </summary>
        public override bool IsEventDone(string eventName)
        {
            return false;
        }

        public override void SetEventDone(string eventName) {}

        public override void SetEventUndone(string eventName) {}

        #endregion
        
        #endregion

        #region Counter
        
        public override int GetTotalValueForCounter(bool isForOnlyCurrentStage)
        {
            int total = 0;
            // With true, only the current stage counts, which needs a valid _currentStage. With
            // false, all stages are summed; stage totals 3, 4 and 5 give 12.
            if (isForOnlyCurrentStage)
            {
                total += _stages[_currentStage].GetTotalValueForCounter(); 
            }
            else
            {
                foreach (var universalHOStageBase in _stages)
                {
                    total += universalHOStageBase.GetTotalValueForCounter();
                }
            }
            return total;
        }
        
        public override int GetCurrentValueForCounter(bool isForOnlyCurrentStage)
        {
            int current = 0;
            if (isForOnlyCurrentStage)
            {
                current += _stages[_currentStage].GetCurrentValueForCounter(); 
            }
            else
            {
                foreach (var universalHOStageBase in _stages)
                {
                    current += universalHOStageBase.GetCurrentValueForCounter();
                }
            }

            return current;
        }
        
        public override int GetTotalCorrectClicksCount()
        {
            int total = 0;
            // Always sums every stage, whichever one is current.
            foreach (var universalHOStageBase in _stages)
            {
                total += universalHOStageBase.GetTotalCorrectClicksCount();
            }
            return total;
        }

        public override int GetCurrentCorrectClicksCount()
        {
            int current = 0;
            foreach (var universalHOStageBase in _stages)
            {
                current += universalHOStageBase.GetCurrentCorrectClicksCount();
            }
            return current;
        }
        
        #endregion

        #region HOEndMethods

        private bool IsHOComplete()
        {
            // Completion is read from the player's event record under WinObject, not from the
            // stage states.
            return PlayerInfo.Instance.IsEventDone(WinObject);
        }

        public void CheckFastItemFoundHOAchievements()
        {
            // Fast-find achievements are checked only for the HO type in story mode.
            if (_hOType == HOType.HO && PlayerInfo.Instance.IsStoryMode)
            {
                AchievementsController.Instance.CheckFastItemFoundHOAchievements();
            }
        }

        #endregion

        #region HOReplay Handling

        protected void ShowHoReplayTimersMessage()
        {
            int currentBest;
            string key = "replay_timer_" + _hOName;
            // Example: a stored best of 95 and a run of 80 gives 80 <= 95, so 80 is saved. With no
            // stored key the best starts equal to this run, so the first run always saves.
            if (SaverAdapter.CommonPlayerHasKey(key))
            {
                currentBest = SaverAdapter.CommonPlayerGetInt(key, 0);
            }
            else
            {
                currentBest = (int)_hoReplayTime;
            }

            // Times are compared as whole seconds, truncated by the int cast.
            if ((int)_hoReplayTime <= currentBest)
            {
                currentBest = (int)_hoReplayTime;
                SaverAdapter.CommonPlayerSetInt(key, currentBest);
                SaverAdapter.Save();
            }

            string message = LocalizationController.GetLocalizedString("BonusRoom", "great_work_message") +
                             "\n\n" + LocalizationController.GetLocalizedString("BonusRoom", "mg_ho_current_time") + "\n" + TimerMethods.ConvertSecondsToTimeString((int)_hoReplayTime)
                             +"\n\n" + LocalizationController.GetLocalizedString("BonusRoom", "mg_ho_best_time") + "\n" + TimerMethods.ConvertSecondsToTimeString(currentBest);
            // LeaveHoReplay is passed as the window's callback.
            InterfaceController.Instance.OpenMessageWindow(message, true, LeaveHoReplay);
        }

        public void LeaveHoReplay()
        {
            InterfaceController.Instance.CloseMessageWindow();
            // The current mode is handed to the bonus room before it is reset to none, so these
            // two lines must stay in this order.
            BonusRoom.BonusRoomController.Mode = PlayerInfo.CurrentLevelMode;
            PlayerInfo.Instance.SetCurrentLevelMode(PlayerInfo.LevelMode.none);
            SceneTransition.SwitchToScene("BonusRoom");
        }

        #endregion

        protected void AddBackMissClickArea()
        {
            string backMissClickAreaName = "BackMissClickArea";
            // Created once per scene by name; later controllers reuse the existing area.
            if (GameObject.Find(backMissClickAreaName) == null)
            {
                GameObject BackMissClickArea = new GameObject(backMissClickAreaName);
                BackMissClickArea.transform.SetParent(transform);
                // Detached right after parenting, so the area sits at the scene root and the
                // localPosition below is its world position.
                BackMissClickArea.transform.SetParent(null);
                BackMissClickArea.transform.localPosition = new Vector3(0f, 0f, 101f);
                // The area gets a 1366 by 768 box collider together with HOMissClickArea.
                BackMissClickArea.AddComponent<BoxCollider2D>().size = new Vector2(1366f, 768f);
                BackMissClickArea.AddComponent<HOMissClickArea>();
            }

            
            // Every ZZController, inactive ones included, gets its own HOMissClickArea if it lacks
            // one.
            foreach (var zzControllerObj in FindObjectsOfType<ZZController>(true))
            {
                if (zzControllerObj.GetComponent<HOMissClickArea>() == null)
                {
                    zzControllerObj.gameObject.AddComponent<HOMissClickArea>();
                }
            }

        }

        public HOZoneComponent GetTopZoneForGameObject(List<GameObject> gameObjects)
        {
            // Returns the first matching zone in _childZonesOfScene order, or null if none
            // contains the objects.
            foreach (var hoZoneComponent in _childZonesOfScene)
            {
                if (hoZoneComponent.IsGameObjectsInThisZoneAndChildZones(gameObjects))
                {
                    return hoZoneComponent;
                }
            }

            return null;
        }

        #region HO/MiniHO Close and Open windows		        
    	private void CloseHO()
        {
            // Only the controller registered as current does any cleanup, so a second call or a
            // stale controller changes nothing.
            if (HOManager.CurrentHO == this)
            {
                HOManager.CurrentHO = null;

                if (_currentStage >= 0 && _currentStage < _stages.Count)
                {
                    Stages[_currentStage].Close();
                }
                
                // The null checks let this run when those singletons are absent.
                if (InterfaceController.Instance != null)
                {
                    InterfaceController.Instance.ShowPanelRequest("inventoryPanel");
                }
                if (HOManager.Instance != null)
                {
                    if (HOManager.Instance.MiniTaskPanel != null)
                    {
                        HOManager.Instance.MiniTaskPanel.Hide();
                    }
                }
                
                if (_hOType == HOType.HO)
                {
                    if (PlayerInfo.Instance.IsStoryMode && HOName != null)
                    {
                        StopTrackHOTimer();
                        // Closing before a win passes the fixed value 300 to the time achievement
                        // check instead of _timer.
                        AchievementsController.Instance.CheckTimeAchievement(HOName, 300);
                    }
                }
            }
        }
        
        private void StopTrackHOTimer()
        {
            if (_runningTimerCoroutine != null)
            {
                StopCoroutine(_runningTimerCoroutine);
                _runningTimerCoroutine = null;
            }
        }
        
        private void StopTrackHOReplayTimer()
        {
            if (_runningReplayTimerCoroutine != null)
            {
                StopCoroutine(_runningReplayTimerCoroutine);
                _runningReplayTimerCoroutine = null;
            }
        }
        private IEnumerator TrackHoTimer()
        {
            _timer = 0;
            // Adds frame time until 600 seconds, then sets 601 and the coroutine ends, so any run
            // past 600 seconds reads as 601.
            while (_timer < 600)
            {
                _timer += Time.deltaTime;
                yield return null;
            }
            _timer = 601;
        }
        private IEnumerator TrackHoReplayTimer()
        {
            _hoReplayTime = 0;
            // Never ends by itself; in this class only StopTrackHOReplayTimer stops it.
            while (true)
            {
                _hoReplayTime += Time.deltaTime;
                yield return null;
            }
        }
        #endregion

    


        #region IHintable.DEFAULT
        public string GetName()
        {
            // HO returns the scene name, MiniHO returns its object name cached on the first call,
            // and Small returns null.
            if (_hOType == HOType.HO)
            {
                return SceneTransition.Instance.CurrentSceneName;
            }

            if (_hOType == HOType.MiniHO)
            {
                if (_hintableName == null)
                {
                    _hintableName = gameObject.name;
                }
                return _hintableName;
            }
            
            return null;
        }

        protected ZoneControllerBase _hintableRoot;
        protected string _hintableRootName;
        protected bool _isHintableInited;
        protected string _hintableName;

        public virtual bool IsHintable()
        {
            if (_hOType == HOType.HO)
            {
                return gameObject.activeSelf && !IsHOComplete();
            }
            
            if (_hOType == HOType.MiniHO)
            {
                // The parent zone and its name are looked up once and cached. With no parent zone,
                // the name falls back to GetName.
                if (!_isHintableInited)
                {
                    _isHintableInited = true;
                    _hintableRoot = GetComponentInParent<ZoneControllerBase>(true);
                    _hintableRootName = _hintableRoot == null ? GetName() : _hintableRoot.gameObject.name;
                }
                
                // && binds before ||, so this passes if the parent zone is active, or if there is
                // no parent and this object is active in the hierarchy.
                if (_hintableRoot != null && _hintableRoot.gameObject.activeInHierarchy || _hintableRoot == null && gameObject.activeInHierarchy)
                {   return gameObject.activeSelf && !IsHOComplete();
                }
                
                // With the root inactive, hints are blocked by a ZZController whose Gate is
                // inactive, or by an inventory zone whose completed object is not in the
                // inventory.
                if (_hintableRoot is ZZController && !((ZZController) _hintableRoot).Gate.activeInHierarchy || 
                    _hintableRoot is InvZoneController && Inventory.Instance.FindCompleteObjectInInventory(_hintableRootName) == null)
                {
                    return false;
                }
                    
                return gameObject.activeSelf && !IsHOComplete();
            }

            return false;
        }

        public virtual List<GameObject> GetHintTarget(ref bool isResetHint)
        {
            if (_hOType == HOType.HO)
            {
                // For the HO type this only logs a warning and returns null.
                isResetHint = false;
                Debug.LogWarning($"{GetType().Name}: something went wrong");
                return null;
            }

            if (_hOType == HOType.MiniHO)
            {
                isResetHint = false;
                if (_hintableRoot == null)
                {
                    Debug.LogWarning($"{GetType().Name}: {_hintableRootName} has no root and is inactive in hierarchy");
                    return null;
                }

                // A MiniHO under a ZZController points the hint at its Gate; any other root points
                // at the inventory object with the root's name.
                if (_hintableRoot is ZZController zzController)
                {
                    return new List<GameObject> {zzController.Gate};
                }
                else
                {
                    return new List<GameObject> {Inventory.Instance.FindObjectInInventory(_hintableRootName)};
                }
            }

            return null;
        }

        public virtual List<string> GetObjectsBlockedByThis()
        {
            return new List<string>();
        }
        #endregion
    }

    /// <summary>
    /// Result of a hint request: the objects to point at, plus the IsResetHint flag that the stages
    /// set.
    /// </summary>
    public class UniversalHOHintAction
    {
        public List<GameObject> GameObjectsForHint;
        public bool IsResetHint;
    }
}
