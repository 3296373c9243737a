/*
 * Saved dialogue progress, serialized with Newtonsoft.Json: the active dialogue, its checkpoint
 * node, a pending requested next node and the completed node indices, plus finished dialogue ids
 * grouped by scene name.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace DialogueSystem
{
    [System.Serializable]
    public class DialogueState
    {
        /// <summary>
        /// -2 means no pending request, as distinct from -1, which the manager treats as the end of
        /// the dialogue.
        /// </summary>
        public const int RequestedNextNodeIndexNone = -2; 

        public string ActiveDialogueId;
        public int CurrentNodeIndex;
        public int RequestedNextNodeIndex;
        public List<int> CompletedNodes;

        /// <summary>
        /// Key is a Scene Name - Dialogue Id
        /// </summary>
        public Dictionary<string, List<string>> CompletedDialogues;

        public DialogueState()
        {
            ActiveDialogueId = null;
            CurrentNodeIndex = -1;
            RequestedNextNodeIndex = RequestedNextNodeIndexNone;
            CompletedDialogues = new();
            CompletedNodes = new();
        }

        /// <summary>
        /// Adds the active id under the scene, creating the scene's list on first use, then resets
        /// all per-dialogue progress.
        /// </summary>
        public void CompleteActiveDialogue(string sceneName)
        {
            if (CompletedDialogues.TryGetValue(sceneName, out List<string> dialoguesList))
            {
                dialoguesList.Add(ActiveDialogueId);
            }
            else
            {
                CompletedDialogues.Add(sceneName, new List<string>() { ActiveDialogueId });
            }
            ClearActiveDialogueState();
        }

        public void ClearActiveDialogueState()
        {
            ActiveDialogueId = null;
            CurrentNodeIndex = -1;
            RequestedNextNodeIndex = RequestedNextNodeIndexNone;
            CompletedNodes.Clear();
        }

        /// <summary>
        /// False when the scene has no entry.
        /// </summary>
        public bool IsCompleted(string sceneName, string dialogueId)
        {
            return CompletedDialogues.TryGetValue(sceneName, out var dialogueIdsList) && dialogueIdsList.Contains(dialogueId);
        }
    }
}
