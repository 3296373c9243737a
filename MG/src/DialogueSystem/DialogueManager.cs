/*
 * Runs dialogue playback. It indexes dialogue assets by id for the common folder and for each
 * story-mode location. It loads one dialogue at a time through a coroutine and steps through its
 * nodes by pairing a transition executor with a task queue. Progress is saved to a DialogueState
 * after every step (active id, checkpoint node, requested next node, completed nodes), so a
 * dialogue that was running when play stopped restarts at its checkpoint once its folder is
 * indexed again. Initialize must run before Load, because Load fills the dictionaries and uses the
 * view that Initialize sets up.
 */
using DG.Tweening;
using DialogueSystem.Data;
using DialogueSystem.Data.Nodes;
using DialogueSystem.Tasks;
using DialogueSystem.View;
using GameSystems;
using Newtonsoft.Json;
using Notes;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using Utilities;

namespace DialogueSystem
{
    public sealed class DialogueManager : Singleton<DialogueManager>, IDialogueManager, IGameSystem
    {
        private const string STATE_KEY = "Dialogues";
        private const string COMMON_FOLDER_NAME = "Common";

        /// <summary>
        /// Persisted progress; every Save* helper writes it to SaverAdapter under STATE_KEY
        /// straight away.
        /// </summary>
        private DialogueState _state;

        private DialogueView _view;

        /// <summary>
        /// Both maps go from a dialogue id (the trimmed addressable name) to its full addressable
        /// key: one for the common folder, one replaced on each location preload.
        /// </summary>
        private Dictionary<string, string> _commonDialogues;
        private Dictionary<string, string> _currentLocationDialogues;

        private RuntimeDialogue _activeDialogue;
        private DialogueNode _currentNode;
        private bool _isDebugMode;

        private Coroutine _requestedDialogueCoroutine;
        private Coroutine _loadingDialogueCoroutine;

        /// <summary>
        /// Holds the handles of dialogue assets loaded since Load, one per distinct asset, and
        /// releases them only in Unload.
        /// </summary>
        private List<AsyncOperationHandle<DialogueData>> _dataHandles;

        /// <summary>
        /// The executor runs the current node's transition; the queue runs node, start, finish and
        /// skip tasks.
        /// </summary>
        private TaskManualExecutor _nodeTransitionExecutor;
        private TaskQueue _nodeTasksQueue;

        public event Action OnDialogueStart;
        public event Action OnDialogueFinish;

        public enum TutorialType
        {
            AnswersTutorial,
            GetEventTutorial,
            UseEventTutorial
        }

        public bool IsInitialized { get; private set; }

        public bool IsLoaded { get; private set; }

        public bool IsDialogueActive { get; private set; }

        /// <summary>
        /// Initialize comes before Load because Load relies on the dictionaries and view set up by
        /// Initialize.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            ((IGameSystem)this).Initialize();
            ((IGameSystem)this).Load();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            ((IGameSystem)this).Unload();
        }

        void IGameSystem.Initialize()
        {
            // Forwards the instance events to the wrapper's static actions, so listeners can
            // subscribe without knowing which manager is in use.
            OnDialogueStart += () => DialogueManagerWrapper.OnDialogueStart?.Invoke();
            OnDialogueFinish += () => DialogueManagerWrapper.OnDialogueFinish?.Invoke();
            _commonDialogues = new();
            _currentLocationDialogues = new();

            _dataHandles = new();
            // The view is searched among children, inactive ones included, and is used at once, so
            // it must exist.
            _view = transform.GetComponentInChildren<DialogueView>(true);
            _view.Initialize();
            _view.OnNextNodeRequested += OnNextNodeRequested;
            _view.OnSkipClicked += OnSkipClicked;

            // Must follow the view lookup, since the executors come from the view.
            InitializeQueue();

            _activeDialogue = null;
            IsDialogueActive = false;
            _currentNode = null;
            _isDebugMode = false;
            IsInitialized = true;
        }

        void IGameSystem.Load()
        {
            LoadState();
            LoadDialogues(ref _commonDialogues, COMMON_FOLDER_NAME);
            LocationController.OnLocationPreLoad += OnLocationPreLoad;
            IsLoaded = true;
        }

        void IGameSystem.Unload()
        {
            // Pending coroutines are stopped first, so none of them carries on after unload.
            if (_requestedDialogueCoroutine != null)
            {
                Executor.Instance.StopCoroutine(_requestedDialogueCoroutine);
            }
            if (_loadingDialogueCoroutine != null)
            {
                Executor.Instance.StopCoroutine(_loadingDialogueCoroutine);
            }
            if (_activeDialogue != null)
            {
                // An active dialogue is abandoned, not completed: its tasks are interrupted, its
                // transition finalized and the view hidden at once, while the saved checkpoint is
                // left as it was.
                _nodeTasksQueue.InterruptActive();
                if (_currentNode != null)
                {
                    _nodeTransitionExecutor.FinalizeTaskExecutor(_currentNode.Transition);
                }
                FinalizeActiveDialogue();
                _view.ForceHide();
                _isDebugMode = false;
            }
            foreach (var dataHandle in _dataHandles)
            {
                Addressables.Release(dataHandle);
            }
            _dataHandles.Clear();

            _commonDialogues.Clear();
            _currentLocationDialogues.Clear();
            _isDebugMode = false;
            LocationController.OnLocationPreLoad -= OnLocationPreLoad;
            IsLoaded = false;
        }

        private void LoadState()
        {
            // With no saved entry, a fresh state is created and written back at once, so the key
            // exists afterwards.
            if (SaverAdapter.HasKey(STATE_KEY))
            {
                string data = SaverAdapter.GetString(STATE_KEY);
                _state = JsonConvert.DeserializeObject<DialogueState>(data);
            }
            else
            {
                _state = new();
                SaveState();
            }
        }

        private void SaveState()
        {
            string data = JsonConvert.SerializeObject(_state);
            SaverAdapter.SetString(STATE_KEY, data);
            SaverAdapter.Save();
        }

        /// <summary>
        /// Passing -1 for startFromNode means the asset's own start node. The call is refused with
        /// a warning while another dialogue is active or queued. It is silently ignored for a
        /// completed dialogue unless debug mode is on. While the location is loading, the start
        /// waits for the load to end.
        /// </summary>
        public void StartDialogue(string dialogueId, bool isCommon = false, int startFromNode = -1)
        {
            if (_activeDialogue != null)
            {
                Log.Warning(Log.LogType.All, $"Tried to start new dialogue while another dialogue is active! {dialogueId}", _view);
                return;
            }
            if (_requestedDialogueCoroutine != null)
            {
                Log.Warning(Log.LogType.All, $"Tried to start new dialogue while another dialogue is requested! {dialogueId}", _view);
                return;
            }
            string sceneName = GetDialogueSceneName(isCommon);
            if (IsDialogueCompleted(dialogueId, sceneName) && !_isDebugMode)
            {
                return;
            }

            if (LocationController.Current != null && LocationController.Current.IsLoading)
            {
                Log.Info(Log.LogType.Developer, $"Requested to start dialogue {dialogueId}", this);
                _requestedDialogueCoroutine = Executor.Instance.StartCoroutine(StartDialogueAfterAreaLoaded(dialogueId, isCommon, startFromNode));
            }
            else
            {
                _loadingDialogueCoroutine = Executor.Instance.StartCoroutine(StartDialogueCoroutine(dialogueId, isCommon, startFromNode));
            }
        }

        private string GetDialogueSceneName(bool isCommon)
        {
            // Completion is recorded per folder: "Common" for common dialogues, otherwise the name
            // of the current scene.
            return isCommon ? COMMON_FOLDER_NAME : SceneTransition.Instance.CurrentSceneName;
        }

        private IEnumerator StartDialogueAfterAreaLoaded(string dialogueId, bool isCommon, int startFromNode)
        {
            // With no location there is nothing to wait on, so the request is dropped and its slot
            // cleared; later starts are then not refused.
            if (LocationController.Current == null)
            {
                _requestedDialogueCoroutine = null;
                yield break;
            }
            // Polls once per frame.
            while (LocationController.Current.IsLoading)
            {
                yield return null;
            }

            yield return StartDialogueCoroutine(dialogueId, isCommon, startFromNode);
        }

        private IEnumerator StartDialogueCoroutine(string dialogueId, bool isCommon, int startFromNode)
        {
            // Clears the request slot; from here on, _activeDialogue is what blocks a second
            // start.
            _requestedDialogueCoroutine = null;
            if ((isCommon ? _commonDialogues : _currentLocationDialogues).TryGetValue(dialogueId, out string key))
            {
                _activeDialogue = new(key, isCommon);
            }
            else
            {
                Log.Error(Log.LogType.All, $"Dialogue {dialogueId} not found! IsCommon: {isCommon}", this);
                yield break;
            }

            // Input stays locked while the asset loads and is unlocked whether or not the load
            // succeeds.
            LockController.Instance.Lock(this);
            yield return _activeDialogue.LoadAsset();
            LockController.Instance.UnLock(this);
            if (!_activeDialogue.IsValid)
            {
                Log.Error(Log.LogType.All, $"Dialogue {dialogueId} not loaded! IsCommon: {isCommon}", this);
                FinalizeActiveDialogue();
                yield break;
            }
            // Handles are compared by their loaded asset, so starting the same dialogue twice
            // stores its handle only once.
            if (_dataHandles.All(item => item.Result != _activeDialogue.Handle.Result))
            {
                _dataHandles.Add(_activeDialogue.Handle);
            }

            Log.Info(Log.LogType.Developer, $"Started dialogue: {dialogueId}", this);
            IsDialogueActive = true;

            if (startFromNode == -1)
            {
                startFromNode = _activeDialogue.StartNodeIndex;
            }
            // Resume case: the save shows this dialogue had already asked for a next node, so that
            // step is finished first. A request of -1 completes the dialogue here. Otherwise play
            // resumes at the requested node; for example, a saved current node 3 with request 5
            // marks node 3 completed and starts at node 5.
            if (_state.ActiveDialogueId == dialogueId && _state.RequestedNextNodeIndex != DialogueState.RequestedNextNodeIndexNone)
            {
                bool isFinished = TryFinalizeNodeAndCheckFinish();
                if (isFinished)
                {
                    yield break;
                }
                startFromNode = _state.RequestedNextNodeIndex;
            }

            // Nodes whose dependencies fail are skipped along their SkipToNodeIndex chain. Null
            // means the chain reached -1, and the dialogue completes before the view is shown.
            _currentNode = _activeDialogue.GetNodeByIndexOrNextChecked(startFromNode);
            if (_currentNode == null)
            {
                OnDialogueCompleted();
                yield break;
            }

            // The interface state is stored before hiding, so OnDialogueCompleted can restore it.
            InterfaceController.Instance.MemoryzeState();
            InterfaceController.Instance.SetInterfaceVisibleRequest(false);
            InterfaceController.Instance.HideBbt();
            _view.SetVisible(true);
            OnDialogueStart?.Invoke();

            // Start tasks, then the tasks of nodes already completed in the save, go into the
            // queue before the checkpoint node plays.
            _nodeTasksQueue.Load(_activeDialogue.StartTasks);
            LoadCompletedNodes();

            StartNode(_currentNode);
            _loadingDialogueCoroutine = null;
        }

        /// <summary>
        /// Does nothing when no dialogue is active; otherwise it drops the node and the asset data.
        /// The addressable handle stays in _dataHandles until Unload.
        /// </summary>
        private void FinalizeActiveDialogue()
        {
            if (_activeDialogue == null)
            {
                return;
            }
            _currentNode = null;
            _activeDialogue.ReleaseAsset();
            _activeDialogue = null;
            IsDialogueActive = false;
        }

        private void OnLocationPreLoad(string locationName)
        {
            // Location dialogues are indexed only in story mode; otherwise the previous map is
            // left untouched.
            if (!PlayerInfo.Instance.IsStoryMode)
            {
                return;
            }
            LoadDialogues(ref _currentLocationDialogues, locationName);
        }

        /// <summary>
        /// Swaps in the folder's dialogues. If the saved active dialogue is in this folder, it
        /// restarts that dialogue at the saved checkpoint node, which is how an interrupted
        /// dialogue carries on.
        /// </summary>
        private void LoadDialogues(ref Dictionary<string, string> dialogues, string sceneName)
        {
            dialogues.Clear(); // Clearing because it's not a new dictionary after common dialogues load
            dialogues = GetDialoguesFromDirectory(sceneName);
            if (!string.IsNullOrEmpty(_state.ActiveDialogueId) && dialogues.ContainsKey(_state.ActiveDialogueId))
            {
                StartDialogue(_state.ActiveDialogueId, sceneName == COMMON_FOLDER_NAME, _state.CurrentNodeIndex);
            }
        }


        /// <summary>
        /// Takes addressable keys labelled STATE_KEY under "Dialogues/&lt;folder&gt;/" and maps
        /// each to the name left after removing that prefix and the key's last six characters. When
        /// two keys trim to the same name, the later one wins.
        /// </summary>
        private Dictionary<string, string> GetDialoguesFromDirectory(string dialoguesFolderName)
        {
            var locations = AddressablesUtils.FindResourceLocationsByLabel(STATE_KEY);
            string keyPrefix = $"{STATE_KEY}/{dialoguesFolderName}/";
            var keys = locations
               .Where(item => item.PrimaryKey.StartsWith(keyPrefix))
               .Select(item => item.PrimaryKey);
            Dictionary<string, string> toReturn = new();
            foreach (string key in keys)
            {
                string addressableLocation = key[keyPrefix.Length..^6];
                toReturn[addressableLocation] = key;
            }
            return toReturn;
        }

        private bool IsDialogueCompleted(string dialogueId, string sceneName)
        {
            return _state.IsCompleted(sceneName, dialogueId);
        }

        /// <summary>
        /// Sets the checkpoint and clears any pending request, so a reload replays this node from
        /// its start.
        /// </summary>
        private void SaveDialogueStartedNode(string dialogueId, int dialogueCheckPoint)
        {
            _state.ActiveDialogueId = dialogueId;
            _state.CurrentNodeIndex = dialogueCheckPoint;
            _state.RequestedNextNodeIndex = DialogueState.RequestedNextNodeIndexNone;
            SaveState();
        }

        /// <summary>
        /// Saved before the finish tasks run, so a stop in between resumes through the request
        /// branch in StartDialogueCoroutine.
        /// </summary>
        private void SaveDialogueRequestedNode(int nodeIndex)
        {
            _state.RequestedNextNodeIndex = nodeIndex;
            SaveState();
        }

        private void SaveCompletedNode(int nodeIndex)
        {
            // Completed node indices are stored without duplicates.
            if (!_state.CompletedNodes.Contains(nodeIndex))
            {
                _state.CompletedNodes.Add(nodeIndex);
            }
            SaveState();
        }

        private void SaveDialogueCompleted(string sceneName)
        {
            _state.CompleteActiveDialogue(sceneName);
            SaveState();
        }

        public BigNotesBackscreenController GetNotesBackScreen()
        {
            return _view.NotesBackScreen;
        }

        /// <summary>
        /// Maps the tutorial kind to a tutorial id; any other value leaves the id null, and nothing
        /// is shown.
        /// </summary>
        public static void ActivateTutorial(TutorialType tutorialType)
        {
            string tutorialId = null;
            switch (tutorialType)
            {
                case TutorialType.AnswersTutorial:
                    tutorialId = "DialogueOptionsTutorial";
                    break;
                case TutorialType.GetEventTutorial:
                    tutorialId = "DialogueGetTutorial";
                    break;
                case TutorialType.UseEventTutorial:
                    tutorialId = "DialogueUseTutorial";
                    break;
                default:
                    break;
            }
            if (!string.IsNullOrEmpty(tutorialId))
            {
                InterfaceController.Instance.ShowTutorialRequest(tutorialId);
            }
        }

        public IEnumerable<GameObject> GetTutorialTargets()
        {
            // Needs a current node. The executor registered for the transition's data type must
            // implement IDialogueNodeTransitionExecutor, or the cast throws.
            Type transitionType = _currentNode.Transition.GetType();
            var transitionExecutorAsInterface = (IDialogueNodeTransitionExecutor)_nodeTransitionExecutor.GetExecutorByDataType(transitionType);
            return transitionExecutorAsInterface.GetTutorialTargets();
        }

        public bool IsDialogueActiveOrComplete(string dialogueId)
        {
            // The saved active id counts even if that dialogue has not been loaded in this
            // session.
            if (_state.ActiveDialogueId == dialogueId)
            {
                return true;
            }
            // An id missing from the common map is checked against the current scene's name.
            bool isCommon = _commonDialogues.ContainsKey(dialogueId);
            string sceneName = GetDialogueSceneName(isCommon);
            return IsDialogueCompleted(dialogueId, sceneName);
        }

        public bool IsDialogueComplete(string dialogueId)
        {
            return IsDialogueCompleted(dialogueId, GetDialogueSceneName(_commonDialogues.ContainsKey(dialogueId)));
        }

        public GameObject GetHintTarget()
        {
            Type transitionType = _currentNode.Transition.GetType();
            var transitionExecutorAsInterface = (IDialogueNodeTransitionExecutor)_nodeTransitionExecutor.GetExecutorByDataType(transitionType);
            return transitionExecutorAsInterface.GetHintTarget();
        }

        private void LoadCompletedNodes()
        {
            // Each completed node's tasks are loaded in the order that CompletedNodes lists them.
            foreach (int nodeIndex in _state.CompletedNodes)
            {
                DialogueNode node = _activeDialogue.GetNodeByIndex(nodeIndex);
                _nodeTasksQueue.Load(node.Tasks);
            }
        }

        private void StartNode(DialogueNode node)
        {
            // The checkpoint is the node's real index, which can differ from the requested one
            // after dependency skips.
            int dialogueCheckPoint = _activeDialogue.GetIndexOfNode(node);
            SaveDialogueStartedNode(_activeDialogue.ID, dialogueCheckPoint);
            AudioSystem.Instance.StopAllVoices();

            _view.SetSkipButtonState(node.IsSkippable());
            _currentNode = node;
            ProcessNode(node);
        }

        /// <summary>
        /// The view calls this with the chosen next index, where -1 ends the dialogue. Running
        /// tasks are forced to complete, then the node's finish tasks run with
        /// FinalizeNodeAndCheckFinish as their callback.
        /// </summary>
        private void OnNextNodeRequested(int nextNodeIndex)
        {
            SaveDialogueRequestedNode(nextNodeIndex);
            _nodeTasksQueue.ForceCompleteActive();
            _nodeTasksQueue.Execute(_currentNode.FinishTasks, FinalizeNodeAndCheckFinish);
        }

        /// <summary>
        /// Either completes the dialogue or starts the requested node, again skipping nodes whose
        /// dependencies fail.
        /// </summary>
        private void FinalizeNodeAndCheckFinish()
        {
            bool isFinished = TryFinalizeNodeAndCheckFinish();
            if (isFinished)
            {
                return;
            }
            DialogueNode newNode = _activeDialogue.GetNodeByIndexOrNextChecked(_state.RequestedNextNodeIndex);
            if (newNode == null)
            {
                OnDialogueCompleted();
                return;
            }
            StartNode(newNode);
        }

        private bool TryFinalizeNodeAndCheckFinish()
        {
            // -1 is the end marker, not to be confused with RequestedNextNodeIndexNone (-2), which
            // means no request.
            if (_state.RequestedNextNodeIndex == -1)
            {
                OnDialogueCompleted();
                return true;
            }
            SaveCompletedNode(_state.CurrentNodeIndex);
            return false;
        }

        /// <summary>
        /// Completion is saved before FinalizeActiveDialogue, and the log line reads ID while the
        /// asset is still held.
        /// </summary>
        private void OnDialogueCompleted()
        {
            IsDialogueActive = false;
            AudioSystem.Instance.StopAllVoices();
            InterfaceController.Instance.RestoreState();
            InterfaceController.Instance.SetInterfaceVisibleRequest(true);
            _nodeTasksQueue.Load(_activeDialogue.FinishTasks);

            _view.SetVisible(false);

            string sceneName = GetDialogueSceneName(_activeDialogue.IsCommon);
            SaveDialogueCompleted(sceneName);

            Log.Info(Log.LogType.Developer, $"Finished dialogue: {_activeDialogue.ID}", this);
            FinalizeActiveDialogue();
            _isDebugMode = false;
            OnDialogueFinish?.Invoke();
        }

        /// <summary>
        /// Notifies the transition executor if it implements the interface. It then follows
        /// skippable transitions to the first node that is not skippable, or to -1 when a skip
        /// target is out of range. The current node's finish tasks are loaded, not executed, before
        /// moving on.
        /// </summary>
        private void OnSkipClicked()
        {
            var nodeTransitionExecutorAsInterface = _nodeTransitionExecutor.GetExecutor(_currentNode.Transition.GetType()) as IDialogueNodeTransitionExecutor;
            if (nodeTransitionExecutorAsInterface != null)
            {
                nodeTransitionExecutorAsInterface.OnNodeSkipped();
            }
            Tuple<int, DialogueNode> skipToNode = _activeDialogue.GetSkipNextNode(_currentNode);
            SaveDialogueRequestedNode(skipToNode.Item1);
            _nodeTasksQueue.Load(_currentNode.FinishTasks);
            FinalizeNodeAndCheckFinish();
        }

        private void InitializeQueue()
        {
            // The queue handles event-object tasks plus the task kinds the view supplies.
            List<ATaskExecutor> executors = new()
            {
                new TaskEnableEventObjectExecutor()
            };
            executors.AddRange(_view.GetViewTasksExecutors());
            _nodeTasksQueue = new(executors);
            _nodeTransitionExecutor = new(_view.GetNodeTransitionExecutors());
        }

        private void ProcessNode(DialogueNode node)
        {
            // The transition data is given the node's tasks before its executor runs, and the
            // queue then executes the same tasks.
            node.Transition.Tasks = node.Tasks;
            _nodeTransitionExecutor.ExecuteSingle(node.Transition);
            _nodeTasksQueue.Execute(node.Tasks);
        }
    }
}
