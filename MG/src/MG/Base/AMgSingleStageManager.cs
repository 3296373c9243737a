/*
 * Runs a mini-game with one stage on top of MgManager. When enabled, it subscribes to its stage
 * controller once and waits for any location that is still loading. It then restores the JSON
 * state saved under _mgName, or builds a fresh default, pushes that state into the controller,
 * initializes the begin tasks and starts the stage. The controller's state updates are written
 * back into the MgStagedState and saved; its completion event leads to CheckWin and its failure
 * event to ResetMg. A skip stores the current index as SkippingStageIndex before it plays, so
 * after a reload the skip resumes once the begin tasks finish.
 */
using System.Collections;
using Newtonsoft.Json;
using UnityEngine;

namespace MG.Base {
    [System.Obsolete]
    public abstract class AMgSingleStageManager<T> : MgManager where T : class, IMgStageState {
        /// <summary>
        /// Passed to the base StartGame overload when the game starts; what it does is decided in
        /// MgManager.
        /// </summary>
        [SerializeField] private bool _needBlockMapLocations;

        [SerializeField] private AMgStageController<T> _stageController;

        private AMgStageController<T> CurrentStageController => _stageController;

        /// <summary>
        /// Holds the current stage index, the skip marker and the serialized stage state. It is
        /// created in StartGame and written out by SaveState.
        /// </summary>
        private MgStagedState _state;

        private bool _isInitialized;

        /// <summary>
        /// Guards against OnEnable running again. Without the flag, each re-enable would add
        /// another set of handlers and every event would reach this manager several times.
        /// </summary>
        private void Init() {
            if (_isInitialized) {
                return;
            }

            _stageController.Init();
            _stageController.OnStateUpdate += OnStateUpdate;
            _stageController.OnStageCompleted += OnStageCompleted;
            _stageController.OnStageFailed += ResetMg;

            _isInitialized = true;
        }

        private void OnStageCompleted() {
            CheckWin();
        }

        private void OnStateUpdate(IMgStageState newState) {
            // Every state change is serialized into the current stage slot and saved at once, so a
            // reload restores progress made partway through the stage.
            _state.SerializeCurrentStageState(newState);
            SaveState();
        }

        private void OnEnable() {
            Init();

            // While a location is loading, starting is deferred until IsLoading turns false, which
            // is checked once per frame.
            if (LocationController.Current != null && LocationController.Current.IsLoading) {
                StartCoroutine(WaitForLocationLoad(StartGame));
            } else {
                StartGame();
            }
        }

        private void StartGame() {
            StartGame(_needBlockMapLocations);

            // Saved state is read only in story mode with an existing key. Otherwise the start
            // sound plays and a default state is built and saved.
            if (PlayerInfo.Instance.IsStoryMode && SaverAdapter.HasKey(_mgName)) {
                _state = JsonConvert.DeserializeObject<MgStagedState>(SaverAdapter.GetString(_mgName));
            } else {
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(CommonSounds.start_mmg);
                SetDefaultState();
            }

            // The controller must receive its state before its begin tasks are initialized and the
            // stage begins.
            SetStateToStageController();
            InitStageTasks();

            LoadGame();
        }

        private void SetStateToStageController() {
            CurrentStageController.SetSerializedState(_state.GetSerializedCurrentStageState());
        }

        private void InitStageTasks() {
            CurrentStageController.InitBeginTasks();
        }

        public override void ResetMg() {
            // Input stays locked across the hide, reset and show animations; it is released only
            // in the callback of the final show.
            LockController.Instance.Lock(this);

            CurrentStageController.SetVisibleForReset(false, (() => {
                SaveStageDefaultState();
                SetStateToStageController();
                CurrentStageController.SetVisibleForReset(true, (() => { LockController.Instance.UnLock(this); }));
            }));
        }

        public override void SkipMg() {
            Log.Info(Log.LogType.Developer, "MiniGame " + _mgName + " was skipped", this);

            // Recording the skip before it plays lets StartGame find it after a reload, where
            // LoadGame resumes it with Skip(true).
            _state.SkippingStageIndex = _state.CurrentStageIndex;
            SaveState();

            LockController.Instance.Lock(this);
            StartCoroutine(CurrentStageController.Skip(false));
        }

        protected override void CheckWin() {
            if (!CurrentStageController.CheckWin()) {
                return;
            }

            // A finished stage ends any pending skip, so the marker is cleared and saved before
            // the end tasks run.
            if (_state.SkippingStageIndex != MgStagedState.NotSkippingStageIndex) {
                _state.SkippingStageIndex = MgStagedState.NotSkippingStageIndex;
                SaveState();
            }

            LockController.Instance.Lock(this);

            CurrentStageController.EndStage(() => {
                LockController.Instance.UnLock(this);
                Win();
            });
        }

        protected override void LoadGame() {
            CurrentStageController.BeginStage(() => {
                // After the begin tasks, a saved skip marker resumes the skip. Otherwise the win
                // check runs at once, which also catches a restored state that was already solved.
                if (_state.SkippingStageIndex == MgStagedState.NotSkippingStageIndex) {
                    CheckWin();
                } else {
                    LockController.Instance.Lock(this);
                    StartCoroutine(CurrentStageController.Skip(true));
                }
            });
        }

        protected override void SaveState() {
            if (PlayerInfo.Instance.IsStoryMode) {
                SaverAdapter.SetString(_mgName, JsonConvert.SerializeObject(_state));
                SaverAdapter.Save();
            }
        }

        protected override void SetDefaultState() {
            _state = new MgStagedState();
            // There is one stage, so the state array has a single slot, at index 0.
            _state.Initialize(1);

            SaveStageDefaultState();
        }

        private void SaveStageDefaultState() {
            _state.SerializeCurrentStageState(CurrentStageController.GetDefaultState());
            SaveState();
        }

        protected override void Win() {
            EndGame();
        }

        /// <summary>
        /// Yields once per frame; LocationController.Current is read on every iteration, so it must
        /// stay non-null while waiting.
        /// </summary>
        private IEnumerator WaitForLocationLoad(System.Action onLoaded) {
            while (LocationController.Current.IsLoading) {
                yield return null;
            }

            onLoaded.Invoke();
        }
    }
}
