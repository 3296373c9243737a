/*
 * Defines the stage controller that the managers drive. The typed subclass turns a JSON string
 * into its own state type and applies it. The base class holds two serialized task lists, run in
 * order when a stage begins and when it ends. Subclasses supply the events for state changes,
 * completion and failure, plus the default state, the win check, reset visibility and the skip
 * coroutine.
 */
using System;
using System.Collections;
using MG.Base.Tasks;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Localization;

namespace MG.Base {
    public abstract class AMgStageController<T> : AMgStageControllerBase where T : IMgStageState {
        /// <summary>
        /// Set by SetSerializedState; subclasses read it and change it in place.
        /// </summary>
        protected T _state;
        public abstract void UpdateState(T state);

        public override void SetSerializedState(string serializedState) {
            // Deserializes into the concrete type T, so the string must have come from the same
            // state type.
            _state = JsonConvert.DeserializeObject<T>(serializedState);
            UpdateState(_state);
        }
    }

    public abstract class AMgStageControllerBase : MonoBehaviour {
        [SerializeField] private LocalizedString _infoString;
        [SerializeField] AudioClip _overrideMgResetSfx;

        [SerializeReference] private AMgStageTask[] _beginTasks;
        [SerializeReference] private AMgStageTask[] _endTasks;

        private MgStageTasksSequence _beginTasksSequence;
        private MgStageTasksSequence _endTasksSequence;

        public bool IsSkippableInChain;

        /// <summary>
        /// Returns null when no localized string is assigned or it is empty, which makes the staged
        /// manager fall back to a per-stage info key.
        /// </summary>
        public string InfoString =>
            _infoString == null || _infoString.IsEmpty ? null : _infoString.GetLocalizedString();

        public AudioClip OverrideResetSfx => _overrideMgResetSfx;

        public abstract event Action<IMgStageState> OnStateUpdate;

        public abstract event Action OnStageCompleted;
        public abstract event Action OnStageFailed;

        /// <summary>
        /// Kill stops the tasks of both sequences and drops their completion callbacks, so a
        /// disabled manager gets no late stage begin or end callbacks.
        /// </summary>
        public void OnManagerDisabled() {
            _beginTasksSequence?.Kill();
            _endTasksSequence?.Kill();
        }

        public abstract void Init();

        public abstract IMgStageState GetDefaultState();

        public abstract void SetSerializedState(string serializedState);

        public void InitBeginTasks() {
            MgStageTasksSequence.InitTasks(_beginTasks);
        }

        /// <summary>
        /// Calls Load on every begin and end task. Managers use it for stages already passed and
        /// for a game that is already won.
        /// </summary>
        public void LoadSteps() {
            MgStageTasksSequence.LoadTasks(_beginTasks);
            MgStageTasksSequence.LoadTasks(_endTasks);
        }

        /// <summary>
        /// Creating the sequence starts it at once. onComplete fires after the last task, or
        /// straight away if the task list is null.
        /// </summary>
        public virtual void BeginStage(Action onComplete) {
            _beginTasksSequence = new MgStageTasksSequence(_beginTasks, onComplete);
        }

        public virtual void EndStage(Action onComplete) {
            _endTasksSequence = new MgStageTasksSequence(_endTasks, onComplete);
        }

        public abstract void SetVisibleForReset(bool isVisible, Action onComplete);

        public abstract bool CheckWin();

        public abstract IEnumerator Skip(bool isChained);
    }
}
