/*
 * Wraps one dialogue asset loaded from Addressables by key, exposing its start node, start and
 * finish tasks and node lookups. Lookups follow each node's transition SkipToNodeIndex, both when
 * dependencies fail and when skipping, and return null or -1 where a chain ends. ReleaseAsset only
 * drops the loaded data and keeps the handle.
 */
using DialogueSystem.Data;
using System.Collections;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using Utilities;
using DialogueSystem.Data.Nodes;
using DialogueSystem.Tasks;
using System;

namespace DialogueSystem
{
    public sealed class RuntimeDialogue
    {
        private string _key;
        private AsyncOperationHandle<DialogueData> _dialogueAssetHandle;

        private DialogueData _dialogue;

        private bool _isCommon;

        public AsyncOperationHandle<DialogueData> Handle => _dialogueAssetHandle;
        public string ID => _dialogueAssetHandle.Result.name;
        public bool IsCommon => _isCommon;
        public bool IsValid => _dialogue != null;
        public int StartNodeIndex => _dialogue.StartNodeIndex;
        public ADialogueTaskData[] StartTasks => _dialogue.StartTasks;
        public ADialogueTaskData[] FinishTasks => _dialogue.FinishTasks;

        public RuntimeDialogue(string key, bool isCommon)
        {
            _key = key;
            _isCommon = isCommon;
        }

        /// <summary>
        /// Returns at once if already loaded, and reuses a handle that already holds a result. A
        /// load that yields a null result leaves IsValid false.
        /// </summary>
        public IEnumerator LoadAsset()
        {
            if (_dialogue != null)
            {
                yield break;
            }
            if (!_dialogueAssetHandle.IsValid() || _dialogueAssetHandle.Result == null)
            {
                _dialogueAssetHandle = Addressables.LoadAssetAsync<DialogueData>(_key);
                while (!_dialogueAssetHandle.IsDone)
                {
                    yield return null;
                }
            }
            _dialogue = _dialogueAssetHandle.Result;
        }

        /// <summary>
        /// Only forgets the loaded data; the handle is not released here.
        /// </summary>
        public void ReleaseAsset()
        {
            if (_dialogue == null)
            {
                return;
            }
            _dialogue = null;
        }

        /// <summary>
        /// An out-of-range index logs an error and returns null.
        /// </summary>
        public DialogueNode GetNodeByIndex(int nodeIndex)
        {
            if (nodeIndex < 0 || nodeIndex >= _dialogue.Nodes.Length)
            {
                Log.Error(Log.LogType.All, $"Passed incorrect node index! {_dialogue.name}", _dialogue);
                return null;
            }
            return _dialogue.Nodes[nodeIndex];
        }

        /// <summary>
        /// -1 ends the chain with null. A node using dependencies that fail is replaced by its skip
        /// target, recursively; for example, node 2 failing with SkipToNodeIndex 4 gives node 4 if
        /// node 4 passes.
        /// </summary>
        public DialogueNode GetNodeByIndexOrNextChecked(int requestedNodeIndex)
        {
            if (requestedNodeIndex == -1)
            {
                return null;
            }
            DialogueNode requestedNode = _dialogue.Nodes[requestedNodeIndex];
            if (requestedNode.UseDependency && !requestedNode.IsDependenciesPassed())
            {
                requestedNode = GetNodeByIndexOrNextChecked(requestedNode.Transition.SkipToNodeIndex);
            }
            return requestedNode;
        }

        /// <summary>
        /// Walks skippable transitions from fromNode and returns the first node that is not
        /// skippable, with its index; a node that is not skippable returns itself. If a skip target
        /// is out of range, the index becomes -1 and the node is the last one reached.
        /// </summary>
        public Tuple<int, DialogueNode> GetSkipNextNode(DialogueNode fromNode)
        {
            DialogueNode skipToNode = fromNode;
            int skipToNodeIndex = GetIndexOfNode(fromNode);
            while (skipToNode.Transition.IsSkippable)
            {
                int potentialNodeIndex = skipToNode.Transition.SkipToNodeIndex;
                bool isInRange = potentialNodeIndex >= 0 && potentialNodeIndex < _dialogue.Nodes.Length;
                if (!isInRange)
                {
                    skipToNodeIndex = -1;
                    break;
                }
                skipToNode = _dialogue.Nodes[potentialNodeIndex];
                skipToNodeIndex = potentialNodeIndex;
            }
            return new(skipToNodeIndex, skipToNode);
        }

        /// <summary>
        /// Matches by reference and returns -1 if the node is not in the array.
        /// </summary>
        public int GetIndexOfNode(DialogueNode node)
        {
            return System.Array.IndexOf(_dialogue.Nodes, node);
        }
    }
}
