/*
 * Runs the phone mini-game as a queue of tasks, each naming an action such as a call, message,
 * photo or comparison. AddTasks queues tasks and skips ids already recorded as completed. The head
 * of the queue becomes the current task, and the phone button either finishes it at once or opens
 * the matching screen sequence in IHHPhoneView, chaining dialogues where the type calls for them.
 * Finishing a task records its id in JSON state saved under one key, and an empty queue ends the
 * active phone interactive with a win. A scene load drops all pending work.
 */
using DialogueSystem;
using Map;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ProjectsFeatures.IHH
{
    public sealed class IHHPhoneManager : Singleton<IHHPhoneManager>, GameSystems.IGameSystem
    {
        /// <summary>
        /// Chosen per task. OpenPhone maps each value to a screen sequence, and OnButtonClick
        /// completes ClickPhoneButton directly.
        /// </summary>
        public enum ActionType
        {
            Recording,
            Photography,
            CallIncoming,
            CallOutcoming,
            MessageIncoming,
            MessageOutcoming,
            Comparison,
            ClickPhoneButton,
            VideoCallIncoming,
            VideoCallOutcoming,
        }

        /// <summary>
        /// NotAvailable hides the phone button; Default shows it.
        /// </summary>
        public enum ButtonState
        {
            Default,
            NotAvailable
        }

        private const string PHONE_STATE_KEY = "phone_state";

        [SerializeField] private IHHPhoneView _phoneView;
        [SerializeField] private Button _phoneButton;

        [Header("FX")]
        [SerializeField] private GameObject _fxObject;

        [Header("Recording Media")]
        [SerializeField] private GameObject _recordingIcon;

        [Header("SFX")]
        [SerializeField] private AudioClip _activatePhoneSfx;
        [SerializeField] private AudioClip _openPhoneSfx;
        [SerializeField] private AudioClip _openPhonePhotoSfx;
        [SerializeField] private AudioClip _closePhoneSfx;

        /// <summary>
        /// Persisted button state and completed task ids; loaded or created in Load.
        /// </summary>
        private State _state;
        /// <summary>
        /// Pending tasks. The current task stays at the head of the queue until EndCurrentTask
        /// dequeues it.
        /// </summary>
        private Queue<Task> _tasks;
        private Task _currentTask;

        /// <summary>
        /// Runs once, when the dialogue started by StartCallDialogue finishes.
        /// </summary>
        private Action _dialogueCompleteCallback;

        private bool IsTasksCompleted => _tasks.Count == 0;
        /// <summary>
        /// True from the moment a task is taken from the queue until it ends, is dropped on scene
        /// load, or the interactive finishes.
        /// </summary>
        public bool IsActive => _currentTask != null;
        public bool IsInitialized { get; private set; }
        public bool IsLoaded { get; private set; }

        /// <summary>
        /// Initialize must run before Load, because Load subscribes OnSceneLoadBegun, which clears
        /// the queue that Initialize creates.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            ((GameSystems.IGameSystem)this).Initialize();
            ((GameSystems.IGameSystem)this).Load();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            ((GameSystems.IGameSystem)this).Unload();
        }

        void GameSystems.IGameSystem.Initialize()
        {
            _phoneButton.onClick.AddListener(this.OnButtonClick);
            _phoneView.Initialize();

            _tasks = new Queue<Task>();

            IsInitialized = true;
        }

        void GameSystems.IGameSystem.Load()
        {
            // A saved state is restored as it is. On a first run the button starts hidden, and
            // that state is saved at once so later loads find the key.
            if (SaverAdapter.HasKey(PHONE_STATE_KEY))
            {
                _state = JsonConvert.DeserializeObject<State>(SaverAdapter.GetString(PHONE_STATE_KEY, string.Empty));
            }
            else
            {
                _state = new State { ButtonState = ButtonState.NotAvailable };
                SaveState();
            }

            UpdateButtonState();

            SceneTransition.OnSceneLoadBegun += OnSceneLoadBegun;

            IsLoaded = true;
        }

        void GameSystems.IGameSystem.Unload()
        {
            _phoneButton.onClick.RemoveListener(this.OnButtonClick);

            SceneTransition.OnSceneLoadBegun -= this.OnSceneLoadBegun;

            IsLoaded = false;
        }

        private void OnCheaterChangeScene()
        {
            SetButtonState(ButtonState.Default);
        }

        /// <summary>
        /// Pending tasks are always dropped. An active task is interrupted without being recorded
        /// as completed, so adding it again queues it again.
        /// </summary>
        private void OnSceneLoadBegun(string sceneName)
        {
            _tasks.Clear();

            if (_currentTask != null)
            {
                AudioSystem.Instance.StopEffect(_activatePhoneSfx);
                _fxObject.SetActive(false);
                // ForceClose closes without notifying, so no completion callback from the
                // interrupted task runs.
                _phoneView.ForceClose();
                _phoneView.SetBackButtonClick(null);
                _currentTask = null;
                InterfaceController.Instance.HideBbt();
            }
        }

        private void SaveState()
        {
            string stateData = JsonConvert.SerializeObject(_state);
            SaverAdapter.SetString(PHONE_STATE_KEY, stateData);
        }

        /// <summary>
        /// Tasks whose ids are already in the saved completed list are skipped. The queue only
        /// starts moving when no task is current; otherwise new tasks wait behind the current one.
        /// </summary>
        public void AddTasks(Task[] tasks)
        {
            foreach (Task task in tasks)
            {
                if (!_state.CompletedTasks.Contains(task.Id))
                {
                    _tasks.Enqueue(task);
                }
            }

            if (_currentTask == null)
            {
                TryStartNextTask();
            }
        }

        /// <summary>
        /// The close sound plays even when there is no current task; that case is only logged.
        /// </summary>
        private void EndCurrentTask()
        {
            AudioSystem.Instance.PlayEffectSound(_closePhoneSfx);

            if (_currentTask == null)
            {
                Log.Warning(Log.LogType.Developer, "Strange behaviour", this);
                return;
            }

            // The id is saved before moving on, so AddTasks skips this task in any later call that
            // reads this saved state.
            _state.CompletedTasks.Add(_currentTask.Id);
            SaveState();

            _currentTask = null;
            // Removes the task that TryStartNextTask only peeked at.
            _tasks.Dequeue();

            if (IsTasksCompleted)
            {
                FinishInteractive();
            }
            else
            {
                TryStartNextTask();
            }
        }

        /// <summary>
        /// Ends the whole sequence: it clears the queue, unblocks temporarily blocked map
        /// locations, and reports a win to the active phone interactive, logging an error if the
        /// active interactive is of another kind.
        /// </summary>
        private void FinishInteractive()
        {
            _phoneView.SetBackButtonClick(null);
            _currentTask = null;
            _tasks.Clear();

            MapManager.Instance.UnblockTemporarilyBlockedLocations();

            var phoneInteractive = PlayerInfo.Instance.ActiveInteractive as IHHPhoneInteractive;
            if (phoneInteractive == null)
            {
                Log.Error(Log.LogType.All, "There is no active phone interactive", this);
                return;
            }

            phoneInteractive.Win();
        }

        private void TryStartNextTask()
        {
            if (IsTasksCompleted)
            {
                FinishInteractive();
                return;
            }

            // Peek rather than Dequeue, so the task stays queued until EndCurrentTask.
            _currentTask = _tasks.Peek();

            if (_currentTask == null)
            {
                Log.Error(Log.LogType.All, "Current task is null!", PlayerInfo.Instance.ActiveInteractive);
                return;
            }

            // With the phone closed, the task waits for the player. Its BBT request shows now and
            // again on each back press, and a looping sound and effect run until OnButtonClick
            // stops them.
            if (_phoneView.IsOpened == false)
            {
                ShowTaskBBT();
                _phoneView.SetBackButtonClick(ShowTaskBBT);

                AudioSystem.Instance.PlayEffectSound(_activatePhoneSfx, true);
                _fxObject.SetActive(true);
            }
            else
            {
                OpenPhone(_currentTask.Type);
            }
        }

        private void ShowTaskBBT()
        {
            // The key is built from the task id; for example, task id "call1" gives
            // "bbt_task_call1".
            InterfaceController.Instance.ShowBbtRequest("bbt_task_" + _currentTask.Id, "IHH-Phone", false);
        }

        /// <summary>
        /// Clicks are ignored while a screen is open.
        /// </summary>
        private void OnButtonClick()
        {
            if (_phoneView.IsOpened)
            {
                return;
            }

            AudioSystem.Instance.StopEffect(_activatePhoneSfx);
            _fxObject.SetActive(false);

            // With no current task a fixed no-tasks message is shown. A ClickPhoneButton task is
            // satisfied by this click alone, so it never opens a screen from here.
            if (_currentTask == null)
            {
                InterfaceController.Instance.ShowBbtRequest("bbt_no_tasks", "IHH-Phone", false);
            }
            else if (_currentTask.Type == ActionType.ClickPhoneButton)
            {
                EndCurrentTask();
            }
            else
            {
                OpenPhone(_currentTask.Type);
            }
        }

        private void OpenPhone(ActionType type)
        {
            // Blocks all map locations while the task runs; FinishInteractive later calls
            // UnblockTemporarilyBlockedLocations.
            MapManager.Instance.BlockAllLocations();

            AudioSystem.Instance.PlayEffectSound(type == ActionType.Photography ? _openPhonePhotoSfx : _openPhoneSfx);

            // Depending on the type, String1 carries the contact or photo id, String2 the dialogue
            // id, and Transform the position or the message object.
            switch (type)
            {
                // The recording icon is visible only while the dialogue that follows the recording
                // screen runs.
                case ActionType.Recording:
                    _phoneView.ShowRecording(_currentTask.String1, () =>
                    {
                        _recordingIcon.SetActive(true);
                        StartCallDialogue(_currentTask.String2, () =>
                        {
                            _recordingIcon.SetActive(false);
                            EndCurrentTask();
                        });
                    });
                    break;
                case ActionType.Photography:
                    _phoneView.ShowPhotography(_currentTask.Transform.position, EndCurrentTask);
                    break;
                // An incoming call shows the call screen and starts the dialogue at once; the call
                // screen is hidden only when the dialogue ends.
                case ActionType.CallIncoming:
                    _phoneView.ShowCall(_currentTask.String1);
                    StartCallDialogue(_currentTask.String2, () =>
                    {
                        _phoneView.HideCall();
                        EndCurrentTask();
                    });
                    break;
                // Outgoing calls show the contacts first. Tapping the target contact closes that
                // screen, and only then does the call start.
                case ActionType.CallOutcoming:
                    _phoneView.ShowContacts(_currentTask.String1, () =>
                    {
                        _phoneView.ShowCall(_currentTask.String1);
                        StartCallDialogue(_currentTask.String2, () =>
                        {
                            _phoneView.HideCall();
                            EndCurrentTask();
                        });
                    });
                    break;
                // Video calls use no call screen, only the dialogue.
                case ActionType.VideoCallIncoming:
                    StartCallDialogue(_currentTask.String2, EndCurrentTask);
                    break;
                case ActionType.VideoCallOutcoming:
                    _phoneView.ShowContacts(_currentTask.String1, () =>
                    {
                        StartCallDialogue(_currentTask.String2, EndCurrentTask);
                    });
                    break;
                // The home screen comes first; its messages button closes it and opens the message
                // thread.
                case ActionType.MessageIncoming:
                    _phoneView.ShowHome(() =>
                    {
                        _phoneView.ShowMessage(_currentTask.String1, _currentTask.Transform, EndCurrentTask);
                    });
                    break;
                case ActionType.MessageOutcoming:
                    _phoneView.ShowMessage(_currentTask.String1, _currentTask.Transform, EndCurrentTask);
                    break;
                case ActionType.Comparison:
                    _phoneView.ShowComparison(_currentTask.String1, _currentTask.Transform.position, EndCurrentTask);
                    break;
                // Has no screen; OnButtonClick completes this type without opening the phone.
                case ActionType.ClickPhoneButton:
                    break;
            }
        }

        /// <summary>
        /// Unsubscribing before subscribing keeps a single handler even if an earlier handler is
        /// still attached. Only one callback is stored, so a second call replaces the first.
        /// </summary>
        private void StartCallDialogue(string dialogueId, Action onComplete)
        {
            DialogueManagerWrapper.Instance.StartDialogue(dialogueId, false);
            DialogueManagerWrapper.OnDialogueFinish -= OnDialogueFinish;
            DialogueManagerWrapper.OnDialogueFinish += OnDialogueFinish;
            _dialogueCompleteCallback = onComplete;
        }

        /// <summary>
        /// Unsubscribes before invoking, so each StartCallDialogue leads to at most one callback.
        /// </summary>
        private void OnDialogueFinish()
        {
            DialogueManagerWrapper.OnDialogueFinish -= OnDialogueFinish;
            _dialogueCompleteCallback.Invoke();
            _dialogueCompleteCallback = null;
        }

        /// <summary>
        /// The list has one element: the open screen's hint object, which may be null, or the phone
        /// button when no screen is open.
        /// </summary>
        public List<GameObject> GetHintObject()
        {
            List<GameObject> result = new List<GameObject>();
            result.Add(_phoneView.IsOpened
                ? _phoneView.GetHintObject()
                : _phoneButton.gameObject);

            return result;
        }

        /// <summary>
        /// The state is saved immediately, so the button state is kept across loads.
        /// </summary>
        public void SetButtonState(ButtonState state)
        {
            _state.ButtonState = state;
            SaveState();
            UpdateButtonState();
        }

        private void UpdateButtonState()
        {
            bool targetState = _state.ButtonState != ButtonState.NotAvailable;

            // When an interface controller exists, the phone button is toggled through it, and
            // only when its active state differs. Without one, this manager's own button is set
            // directly.
            if (InterfaceController.Instance != null)
            {
                if (InterfaceController.Instance.GetButton("phone").activeSelf != targetState)
                {
                    InterfaceController.Instance.SwitchInterfaceButtonRequest("phone", targetState);
                }
            }
            else
            {
                _phoneButton.gameObject.SetActive(targetState);
            }
        }

        private static string GetLocalizedString(string key) 
            => LocalizationController.GetLocalizedString("IHH-Phone", key);

        /// <summary>
        /// A new State starts with Default and an empty completed list; Load replaces Default with
        /// NotAvailable on a first run.
        /// </summary>
        [Serializable]
        internal sealed class State
        {
            public ButtonState ButtonState;
            public List<string> CompletedTasks;

            public State()
            {
                ButtonState = ButtonState.Default;
                CompletedTasks = new List<string>();
            }
        }

        /// <summary>
        /// One phone step; OpenPhone reads String1, String2 and Transform according to its
        /// ActionType.
        /// </summary>
        [Serializable]
        public class Task
        {
            public string Id;
            public ActionType Type;
            public string String1;
            public string String2;
            public Transform Transform;
        }

        public GameObject GetTutorialTarget()
        {
            return _phoneView.GetTutorialTarget();
        }

        /// <summary>
        /// Sorting order of the phone view's Canvas, or -1 if it has none.
        /// </summary>
        public int GetViewCanvasOrderIndex()
        {
            if (_phoneView.TryGetComponent(out Canvas canvas))
            {
                return canvas.sortingOrder;
            }
            else
            {
                return -1;
            }
        }
    }
}
