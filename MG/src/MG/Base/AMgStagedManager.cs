/*
 * Drives a mini-game made of ordered stages, each handled by a stage controller, and saves
 * progress as JSON under _mgName in story mode. When enabled, it initializes all controllers once
 * and waits for any location that is loading. It then restores or builds the state, pushes the
 * serialized stage states into the controllers, loads the tasks of finished stages, initializes
 * the rest and begins the current stage. Only the current stage's events are subscribed. When its
 * win check passes, the stage's end tasks run, CurrentStageIndex advances and a default state is
 * saved for the next stage, until ending the last stage calls Win. A skip marker lets a skip
 * continue through stages marked IsSkippableInChain, even across reloads.
 */
using System;
using System.Collections;
using MG.Base.Tasks;
using Newtonsoft.Json;
using UnityEngine;

namespace MG.Base {
    /// <summary>
    /// Concrete manager that uses the default MgStagedState.
    /// </summary>
    public class MgStagedManager : AMgStagedManager<MgStagedState> { }

    public abstract class AMgStagedManager<T> : MgManager where T : IMgStagedManagerState, new() {
        [SerializeField] protected bool _needBlockMapLocations;
        /// <summary>
        /// When true, every stage up to the current one keeps its saved state and has it reloaded.
        /// When false, earlier stage slots are cleared as each stage begins and only the current
        /// stage is restored.
        /// </summary>
        [SerializeField] protected bool _needSaveAllStageStates;

        [SerializeField] protected AMgStageControllerBase[] _stageControllers;

        protected T _state;

        /// <summary>
        /// Indexes by the saved CurrentStageIndex, so that index must stay between 0 and the
        /// controller count minus one.
        /// </summary>
        protected AMgStageControllerBase CurrentStageController => _stageControllers[_state.CurrentStageIndex];

        public AMgStageControllerBase[] StageControllers {
            get => _stageControllers;
            set => _stageControllers = value;
        }

        public bool NeedBlockMapLocations {
            get => _needBlockMapLocations;
            set => _needBlockMapLocations = value;
        }

        /// <summary>
        /// One-based key: with CurrentStageIndex 0 the key ends in "_stage_1".
        /// </summary>
        private string CurrentStageInfoKey => $"{_mgInfo}_stage_{_state.CurrentStageIndex + 1}";

        private bool _isInitialized;

        /// <summary>
        /// Kept so that OnDisable can stop a pending wait; WaitForLocationLoad clears it before
        /// starting the game.
        /// </summary>
        private Coroutine _waitForLocationLoad;

        protected virtual void Init() {
            if (_isInitialized) {
                return;
            }

            foreach (var stageController in _stageControllers) {
                stageController.Init();
            }

            _isInitialized = true;
        }

        private void OnStageCompleted() {
            CheckWin();
        }

        private void OnStateUpdate(IMgStageState newState) {
            _state.SerializeCurrentStageState(newState);
            SaveState();
        }

        private void OnEnable() {
            Init();

            if (LocationController.Current != null && LocationController.Current.IsLoading) {
                _waitForLocationLoad = StartCoroutine(WaitForLocationLoad(StartGame));
            } else {
                StartGame();
            }
        }

        /// <summary>
        /// If the manager is disabled while still waiting for the location, no stage was subscribed
        /// yet, so only the wait is stopped. Otherwise the current stage is unsubscribed and the
        /// task sequences of every controller are killed.
        /// </summary>
        protected virtual void OnDisable() {
            if (_waitForLocationLoad != null) {
                StopCoroutine(_waitForLocationLoad);
                _waitForLocationLoad = null;
                return;
            }
            
            UnsubscribeStage();

            foreach (var stageController in _stageControllers) {
                stageController.OnManagerDisabled();
            }
        }

        private void StartGame() {
            StartGame(_needBlockMapLocations);

            // Saved state is read only in story mode with an existing key. Otherwise the start
            // sound plays and a default state for stage 0 is built and saved.
            if (PlayerInfo.Instance.IsStoryMode && SaverAdapter.HasKey(_mgName)) {
                _state = JsonConvert.DeserializeObject<T>(SaverAdapter.GetString(_mgName));
            } else {
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(CommonSounds.start_mmg);
                SetDefaultState();
            }

            // Order matters: controllers get their states, then tasks are loaded or initialized,
            // then the current stage begins.
            SetStateToStageControllers();
            InitStagesTasks();

            LoadGame();
        }

        protected virtual void SetStateToStageControllers() {
            if (_needSaveAllStageStates) {
                // Walks from stage 0 through the current index inclusive. An empty slot is logged
                // and skipped, and that controller keeps whatever state it already had.
                for (var i = 0; i <= _state.CurrentStageIndex; i++) {
                    var stage = _stageControllers[i];
                    var serializedState = _state.GetSerializedStageState(i);

                    if (string.IsNullOrEmpty(serializedState)) {
                        Log.Error(Log.LogType.All, $"Tried to load stage {i}, but state is invalid!");
                        continue;
                    }

                    stage.SetSerializedState(serializedState);
                }
            } else {
                SetStateToCurrentStageController();
            }
        }

        protected void SetStateToCurrentStageController() {
            CurrentStageController.SetSerializedState(_state.GetSerializedCurrentStageState());
        }

        protected void InitStagesTasks() {
            // Stages before the current one have their tasks loaded; the current and later stages
            // only get their begin tasks initialized. For example, with 3 stages and index 1,
            // stage 0 is loaded and stages 1 and 2 are initialized.
            for (var i = 0; i < _state.CurrentStageIndex; i++) {
                _stageControllers[i].LoadSteps();
            }

            for (var i = _state.CurrentStageIndex; i < _stageControllers.Length; i++) {
                _stageControllers[i].InitBeginTasks();
            }
        }

        public override void ResetMg() {
            // A stage's own reset sound replaces the common one.
            if (CurrentStageController.OverrideResetSfx != null) {
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(CurrentStageController.OverrideResetSfx);
            } else {
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(CommonSounds.reset_mg);
            }

            LockController.Instance.Lock(this);

            // Only the current stage is reset. While it is hidden, its slot gets the default
            // state, which is saved and pushed back; the lock lasts until the stage is shown
            // again.
            CurrentStageController.SetVisibleForReset(false, (() => {
                SaveCurrentStageDefaultState();
                SetStateToCurrentStageController();
                CurrentStageController.SetVisibleForReset(true,
                    (() => { LockController.Instance.UnLock(this); }));
            }));
        }

        public override void SkipMg() {
            Log.Info(Log.LogType.Developer, "MiniGame " + _mgName + " was skipped", this);

            // Recording the skip before it plays lets a reload resume it, because LoadGame finds
            // the marker equal to the current index.
            _state.SkippingStageIndex = _state.CurrentStageIndex;
            SaveState();

            LockController.Instance.Lock(this);
            StartCoroutine(CurrentStageController.Skip(false));
        }

        protected override void CheckWin() {
            if (!CurrentStageController.CheckWin()) {
                return;
            }

            // The lock set here is held through the end tasks. For a last stage, GoToNextStage
            // releases it; otherwise it is released when the next stage's begin tasks finish
            // without a chained skip.
            LockController.Instance.Lock(this);

            EndCurrentStage();
        }

        protected override void LoadGame() {
            // A game that is already won is not subscribed or started again; only the current
            // stage's tasks are loaded.
            if (!IsMgWon()) {
                SubscribeStage();
                UpdateMgInfo();

                CurrentStageController.BeginStage(() => {
                    // After the begin tasks, one of four outcomes applies. With no skip pending,
                    // the win check runs. If the current stage is the one being skipped, its skip
                    // resumes. If an earlier stage was being skipped and this one is skippable in
                    // a chain, the marker moves here and it is skipped too. Otherwise the chain
                    // stops and the marker is cleared.
                    if (_state.SkippingStageIndex == MgStagedState.NotSkippingStageIndex) {
                        CheckWin();
                        return;
                    }
                    
                    if (_state.CurrentStageIndex == _state.SkippingStageIndex) {
                        LockController.Instance.Lock(this);
                        StartCoroutine(CurrentStageController.Skip(true));
                        return;
                    }

                    if (CurrentStageController.IsSkippableInChain) {
                        _state.SkippingStageIndex = _state.CurrentStageIndex;
                        SaveState();
                        
                        LockController.Instance.Lock(this);
                        StartCoroutine(CurrentStageController.Skip(true));
                        return;
                    }
                    
                    _state.SkippingStageIndex = MgStagedState.NotSkippingStageIndex;
                    SaveState();
                });
            } else {
                CurrentStageController.LoadSteps();
            }
        }

        protected override void SaveState() {
            if (!PlayerInfo.Instance.IsStoryMode) {
                return;
            }
            
            SaverAdapter.SetString(_mgName, JsonConvert.SerializeObject(_state));
            SaverAdapter.Save();
        }

        protected override void SetDefaultState() {
            _state = new T();
            _state.Initialize(_stageControllers.Length);

            SaveCurrentStageDefaultState();
        }

        protected override void Win() {
            EndGame();
        }

        protected virtual void BeginCurrentStage() {
            SubscribeStage();

            CurrentStageController.BeginStage(() => {
                // Arriving at a new stage during a skip chain moves the marker to that stage and
                // keeps skipping with the lock still held, if the stage allows it. Otherwise the
                // marker is cleared and saved, and the lock taken in CheckWin is released.
                if (_state.SkippingStageIndex != MgStagedState.NotSkippingStageIndex &&
                    CurrentStageController.IsSkippableInChain) {
                    _state.SkippingStageIndex = _state.CurrentStageIndex;

                    StartCoroutine(CurrentStageController.Skip(true));
                } else {
                    _state.SkippingStageIndex = MgStagedState.NotSkippingStageIndex;
                    SaveState();
                    LockController.Instance.UnLock(this);
                }
            });

            // Runs right after BeginStage is called, not after its begin tasks finish.
            if (!_needSaveAllStageStates) {
                ClearPreviousStates();
            }
        }

        private void ClearPreviousStates() {
            for (int i = 0; i < _state.CurrentStageIndex; i++) {
                _state.ClearStageState(i);
            }
            
            SaveState();
        }

        protected virtual void EndCurrentStage() {
            UnsubscribeStage();

            CurrentStageController.EndStage(GoToNextStage);
        }

        protected virtual void SubscribeStage() {
            // Unsubscribing first keeps a repeated call from adding the same handlers twice.
            UnsubscribeStage();

            var currentStage = CurrentStageController;

            currentStage.OnStateUpdate += OnStateUpdate;
            currentStage.OnStageCompleted += OnStageCompleted;
            currentStage.OnStageFailed += ResetMg;
        }

        protected virtual void UnsubscribeStage() {
            var currentStage = CurrentStageController;

            currentStage.OnStateUpdate -= OnStateUpdate;
            currentStage.OnStageCompleted -= OnStageCompleted;
            currentStage.OnStageFailed -= ResetMg;
        }

        protected virtual void GoToNextStage() {
            // The last stage ends the game: the marker is cleared and saved, the lock is released
            // and Win runs. With 3 controllers, this happens when stage index 2 ends.
            if (_state.CurrentStageIndex >= _stageControllers.Length - 1) {
                _state.SkippingStageIndex = MgStagedState.NotSkippingStageIndex;
                SaveState();

                LockController.Instance.UnLock(this);
                Win();
                return;
            }

            // The new index is saved together with the new stage's default state before that stage
            // begins, so a reload lands at its start.
            _state.CurrentStageIndex++;
            SaveCurrentStageDefaultState();

            UpdateMgInfo();
            SetStateToCurrentStageController();
            BeginCurrentStage();
        }

        protected virtual void UpdateMgInfo() {
            // Falls back to the index-based info key when the stage has no localized info of its
            // own.
            string info = CurrentStageController.InfoString;

            if (string.IsNullOrEmpty(info)) {
                InterfaceController.Instance.Panels.Mg.SetMgInfo(CurrentStageInfoKey);
                return;
            }

            InterfaceController.Instance.Panels.Mg.SetLocalizedMgInfo(info);
        }

        private void SaveCurrentStageDefaultState() {
            _state.SerializeCurrentStageState(CurrentStageController.GetDefaultState());
            SaveState();
        }

        private IEnumerator WaitForLocationLoad(System.Action onLoaded) {
            while (LocationController.Current.IsLoading) {
                yield return null;
            }

            // Cleared before invoking, so that OnDisable during play no longer sees a pending wait
            // and runs its full teardown.
            _waitForLocationLoad = null;
            onLoaded.Invoke();
        }
    }
}
