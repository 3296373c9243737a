/*
 * Data and executor for a transition that spawns a note prefab on a character bone and waits for
 * the player to close it. Execute hides the dialogue panel and requests the inventory panel with
 * the hint button. If no note instance comes back, an error is logged and onComplete runs at once.
 * Closing the note destroys it through FinalizeAfterQueueCompleted, shows the dialogue panel again
 * and requests the next node.
 */
using System;
using Character;
using Galrelio.UIElements;
using DialogueSystem.Data.Nodes.Common;
using DialogueSystem.View;
using DialogueSystem.View.Notes;
using Sirenix.OdinInspector;
using UnityEngine;

namespace DialogueSystem.Data.Nodes
{
    [Serializable]
    [GenericObjectName("ReadNote")]
    public class NodeTransitionReadNoteData : DialogueNodeTransitionAttachableData
    {
        /// <summary>
        /// AssetSelector limits the inspector picker to assets under Prefabs/DialogueSystem/Notes.
        /// </summary>
        [SerializeField]
        [HideLabel]
        [AssetSelector(Paths = "Prefabs/DialogueSystem/Notes")]
        public DialogueSmallUniversalNoteController NotePrefab;

        public override bool IsSkippable => false;
    }

    class NodeTransitionReadNoteExecutor : ADialogueNodeTransitionExecutor<NodeTransitionReadNoteData>
    {
        Action<int> OnNextNodeRequested;
        
        private DialogueView _viewController;
        private CharactersContainer _charactersContainer;

        private NodeTransitionReadNoteData _activeData;
        private DialogueSmallUniversalNoteController _noteInstance;
        
        public NodeTransitionReadNoteExecutor(DialogueView viewController, CharactersContainer charactersContainer, Action<int> nextNodeRequest)
        {
            _viewController = viewController;
            _charactersContainer = charactersContainer;
            OnNextNodeRequested = nextNodeRequest;
        }

        protected override void Execute(NodeTransitionReadNoteData data, Action onComplete)
        {
            _activeData = data;

            _viewController.SetDialogPanelVisible(false);
            InterfaceController.Instance.ShowPanelWithButtonsRequest("inventoryPanel", new System.Collections.Generic.List<string>(){"hint"});
            
            var noteInstance = _charactersContainer.AddCharacterNote(data.AttachToBoneData.CharacterId, data.AttachToBoneData.BoneIndex, data.NotePrefab);
            // On null, the error path calls onComplete instead of requesting a node, and no close
            // handler is subscribed.
            if (noteInstance == null)
            {
                Log.Error(Log.LogType.All, "Character " + data.AttachToBoneData.CharacterId + " has no assigned notes root!");
                
                onComplete.Invoke();
                return;
            }

            // The controller component is fetched from the returned object so that OnClose can be
            // subscribed.
            _noteInstance = noteInstance.GetComponent<DialogueSmallUniversalNoteController>();
            
            _noteInstance.OnClose += OnNoteClosed;
        }

        /// <summary>
        /// Copies _activeData first, because FinalizeAfterQueueCompleted clears it and destroys the
        /// note before the next node is requested.
        /// </summary>
        void OnNoteClosed()
        {
            var copyData = _activeData;
            
            FinalizeAfterQueueCompleted(null);
            _viewController.SetDialogPanelVisible(true);
            
            if (copyData == null)
            {
                Log.Error(Log.LogType.All, "Strange behaviour, data should not be null!");
                return;
            }
            // -1 keeps the interface visible; any other index hides it before the request.
            if (copyData.NextNodeIndex != -1)
                InterfaceController.Instance.SetInterfaceVisibleRequest(false,"");

            OnNextNodeRequested.Invoke(copyData.NextNodeIndex);
        }

        /// <summary>
        /// Prefers the big note while it is active. Returns null before a note exists and after
        /// finalization.
        /// </summary>
        public override GameObject GetHintTarget()
        {
            if (_noteInstance == null)
                return null;

            if (_noteInstance.BigNote != null && _noteInstance.BigNote.gameObject.activeSelf)
                return _noteInstance.BigNote.gameObject;
            
            return _noteInstance.gameObject;
        }

        /// <summary>
        /// Returns an empty array rather than null when no note exists.
        /// </summary>
        public override System.Collections.Generic.IEnumerable<GameObject> GetTutorialTargets()
        {
            if (_noteInstance == null)
                return Array.Empty<GameObject>();
            
            return new[] { _noteInstance.gameObject };
        }

        /// <summary>
        /// Unsubscribes, destroys the note object and clears state. With no note present, it only
        /// clears _activeData.
        /// </summary>
        public override void FinalizeAfterQueueCompleted(Utilities.ATaskData data)
        {
            if (_noteInstance != null)
            {
                _noteInstance.OnClose -= OnNoteClosed;
                GameObject.Destroy(_noteInstance.gameObject);
                _noteInstance = null;
            }

            _activeData = null;
        }
    }
}
