/*
 * Plays the listed dialogues one node at a time. StartDialogue finds the dialogue, hides the
 * interface and shows its first node. The controller's next-node requests come back through
 * OnNextNodeRequested, which ends the current displayer and chooses the next index. An index
 * outside the node list reaches Finish, which stores the completion flag and restores the
 * interface. A non-null _active marks a running dialogue, and _nodeIndex and _displayer belong to
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Notes;
using UnityEngine;

namespace DialogueSystem.Old
{
    /// <summary>
    /// The legacy dialogue manager: plays dialogues set in the inspector node by node on its
    /// DialogueController. DialogueManagerWrapper falls back to it when no new DialogueManager
    /// exists. A finished dialogue is saved and never plays again.
    /// </summary>
    public class DialogueManagerOld : MonoBehaviour, IDialogueManager
    {
        [Serializable]
        public class Dialogue
        {
            public string Id;
            public List<DialogueNodeData> Nodes = new List<DialogueNodeData>();
        }

        /// <summary>
        /// The completion key is this prefix plus the dialogue id, so equal ids share one flag.
        /// </summary>
        private const string SAVE_PREFIX = "DialogueOldCompleted_";

        public static DialogueManagerOld Instance { get; private set; }

        [SerializeField] private DialogueController _controller;
        [SerializeField] private List<Dialogue> _dialogues = new List<Dialogue>();

        private Dialogue _active;
        private int _nodeIndex;
        private NodeDisplayer _displayer;

        public bool IsDialogueActive => _active != null;

        private void Awake()
        {
            Instance = this;
            _controller.OnNextNodeRequested += OnNextNodeRequested;
        }

        private void OnDestroy()
        {
            // The static is cleared only while it still points here, so a newer instance set in
            // Awake stays.
            if (Instance == this)
            {
                Instance = null;
            }
        }

        /// <summary>
        /// isCommon is not used: legacy dialogues are all listed on this manager.
        /// </summary>
        public void StartDialogue(string dialogueId, bool isCommon = false, int startFromNode = -1)
        {
            // A start while a dialogue runs is dropped, not queued, and a completed id returns
            // before the lookup, so it logs nothing.
            if (_active != null || IsDialogueCompleted(dialogueId))
            {
                return;
            }

            // Find returns the first entry with a matching Id, so later entries with the same id
            // never play.
            var dialogue = _dialogues.Find(x => x.Id == dialogueId);
            if (dialogue == null)
            {
                Log.Error(Log.LogType.All, $"Dialogue {dialogueId} not found!", this);
                return;
            }

            _active = dialogue;
            // The state is memorized before hiding, so RestoreState in Finish brings back the
            // state from before the dialogue.
            InterfaceController.Instance.MemoryzeState();
            InterfaceController.Instance.SetInterfaceVisibleRequest(false);
            DialogueManagerWrapper.OnDialogueStart?.Invoke();
            // Any negative start, including the default -1, begins at node 0. A start past the
            // last node finishes at once and saves the dialogue as completed.
            ShowNode(startFromNode < 0 ? 0 : startFromNode);
        }

        public bool IsDialogueActiveOrComplete(string dialogueId)
        {
            return _active?.Id == dialogueId || IsDialogueCompleted(dialogueId);
        }

        public bool IsDialogueComplete(string dialogueId) => IsDialogueCompleted(dialogueId);

        public GameObject GetHintTarget() => _controller.ActiveButtons.FirstOrDefault();

        public IEnumerable<GameObject> GetTutorialTargets() => _controller.ActiveButtons;

        public BigNotesBackscreenController GetNotesBackScreen() => InterfaceController.Instance.NotesBackScreen;

        private bool IsDialogueCompleted(string dialogueId) => SaverAdapter.GetBool(SAVE_PREFIX + dialogueId);

        private void OnNextNodeRequested(int nodeIndex)
        {
            if (_active == null)
            {
                return;
            }

            _displayer.OnNodeFinished();
            // FollowingNode means the next node in order, so from index 2 it asks for 3. Any other
            // value is a direct jump.
            ShowNode(nodeIndex == DialogueController.FollowingNode ? _nodeIndex + 1 : nodeIndex);
        }

        /// <summary>
        /// An index outside the node list (-1, or past the last node) ends the dialogue.
        /// </summary>
        private void ShowNode(int nodeIndex)
        {
            // For example, in a 3-node dialogue, FollowingNode from index 2 gives 3, which
            // finishes it.
            if (nodeIndex < 0 || nodeIndex >= _active.Nodes.Count)
            {
                Finish();
                return;
            }

            _nodeIndex = nodeIndex;
            var data = _active.Nodes[nodeIndex];
            // The checks go in priority order, so a node with both EventData and Answers shows
            // only the event.
            if (data.EventData != null)
                _displayer = new NodeWithEventDisplayer(data);
            else if (data.NotePrefab != null)
                _displayer = new NodeWithNoteDisplayer(data);
            else if (data.Answers.Count > 0)
                _displayer = new NodeWithAnswerDisplayer(data);
            else
                _displayer = new NodeNoAnswersDisplayer(data);
            _displayer.Display(_controller);
        }

        private void Finish()
        {
            SaverAdapter.SetBool(SAVE_PREFIX + _active.Id, true);
            SaverAdapter.Save();
            // _active is cleared before OnDialogueFinish fires, so listeners already see
            // IsDialogueActive as false.
            _active = null;
            _displayer = null;
            _controller.Hide();
            InterfaceController.Instance.RestoreState();
            InterfaceController.Instance.SetInterfaceVisibleRequest(true);
            DialogueManagerWrapper.OnDialogueFinish?.Invoke();
        }
    }
}
