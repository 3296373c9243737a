/*
 * Data and executor for a transition where the player drops an inventory object onto a use event.
 * Without a CharacterId, the event is created under the characters container, either from the
 * custom prefab or as a common event, then moved to the world origin and activated. With a
 * CharacterId, it is attached to the given bone, and the custom prefab is used when one is set. A
 * successful drop clears state, shows the dialogue panel again and requests the next node.
 */
using System;
using Character;
using Galrelio.UIElements;
using DialogueSystem.Data.Nodes.Common;
using DialogueSystem.View;
using Sirenix.OdinInspector;
using UnityEngine;
using Utilities;

namespace DialogueSystem.Data.Nodes
{
    [Serializable]
    [GenericObjectName("UseEvent")]
    public class NodeTransitionUseEventData : DialogueNodeTransitionAttachableData
    {
        /// <summary>
        /// InventoryObjectData and Size feed only the common event. CustomUseEventPrefab, when set,
        /// replaces it.
        /// </summary>
        public DefaultInventoryObjectData InventoryObjectData;
        public Vector2 Size = new Vector2(150, 150);
        
        public OnDropEvent CustomUseEventPrefab;
        
        public override bool IsSkippable => false;
        /// <summary>
        /// When true, the UseEvent tutorial starts after the drop handler is subscribed.
        /// </summary>
        public bool ActivateTutorial;
    }

    class NodeTransitionUseEventExecutor : ADialogueNodeTransitionExecutor<NodeTransitionUseEventData>
    {
        Action<int> OnNextNodeRequested;
        
        private CharactersContainer _charactersContainer;
        private DialogueView _viewController;

        private NodeTransitionUseEventData _activeData;
        private OnDropEvent _activeEvent;

        public NodeTransitionUseEventExecutor(DialogueView viewController, CharactersContainer charactersContainer, Action<int> nextNodeRequest)
        {
            _viewController = viewController;
            _charactersContainer = charactersContainer;
            OnNextNodeRequested = nextNodeRequest;
        }

        protected override void Execute(NodeTransitionUseEventData data, Action onComplete)
        {
            _activeData = data;

            _viewController.SetDialogPanelVisible(false);
            InterfaceController.Instance.ShowPanelWithButtonsRequest("inventoryPanel", new System.Collections.Generic.List<string>(){"hint"});

            // A null or empty CharacterId takes the unattached path, and this is logged at Info
            // level rather than as an error.
            if (string.IsNullOrEmpty(data.AttachToBoneData.CharacterId))
            {
                Log.Info(Log.LogType.TechDesign, "Requested to add custom use event, but character was not specified. Spawned at transform", _charactersContainer);
                
                if (data.CustomUseEventPrefab != null)
                {
                    var dropEvent = GameObject.Instantiate(data.CustomUseEventPrefab, _charactersContainer.transform);
                    
                    // Cleanup for the instantiated prefab: on a successful drop, its game object
                    // is handed to the container's DestroyAfterDeactivate.
                    dropEvent.OnDropSuccess += () => _charactersContainer.DestroyAfterDeactivate(dropEvent.gameObject);
                    _activeEvent = dropEvent;
                }
                else
                {
                    _activeEvent = _charactersContainer.CreateUseEvent(
                        data.InventoryObjectData, 
                        data.Size,
                        _charactersContainer.transform);
                }
                
                // Both unattached variants are moved to world position zero and activated.
                // Attached events are left as the container returns them.
                _activeEvent.transform.position = Vector3.zero;
                _activeEvent.gameObject.SetActive(true);
            }
            else if (data.CustomUseEventPrefab != null)
            {
                _activeEvent = _charactersContainer.AddCharacterUseEventCustom(data.AttachToBoneData.CharacterId, data.AttachToBoneData.BoneIndex, data.CustomUseEventPrefab);
            }
            else
                _activeEvent = _charactersContainer.AddCharacterUseEventCommon(data.AttachToBoneData.CharacterId, data.AttachToBoneData.BoneIndex, data.InventoryObjectData, data.Size);

            // One subscription covers all three creation paths.
            _activeEvent.OnDropSuccess += OnEventDropped;
            
            if (data.ActivateTutorial)
                DialogueManager.ActivateTutorial(DialogueManager.TutorialType.UseEventTutorial);
        }

        void OnEventDropped()
        {
            // Copying _activeData before finalization keeps NextNodeIndex readable after it is
            // cleared. An index of -1 leaves the interface visible; any other index hides it
            // before the request.
            var copyData = _activeData;
            
            FinalizeAfterQueueCompleted(null);
            _viewController.SetDialogPanelVisible(true);
            
            if (copyData == null)
            {
                Log.Error(Log.LogType.All, "Strange behaviour, data should not be null!");
                return;
            }
            if (copyData.NextNodeIndex != -1)
                InterfaceController.Instance.SetInterfaceVisibleRequest(false,"");

            OnNextNodeRequested.Invoke(copyData.NextNodeIndex);
        }

        /// <summary>
        /// Reads _activeEvent, which is null before Execute and after finalization.
        /// </summary>
        public override GameObject GetHintTarget()
        {
            return _activeEvent.gameObject;
        }

        public override System.Collections.Generic.IEnumerable<GameObject> GetTutorialTargets()
        {
            return new[] { _activeEvent.gameObject };
        }

        /// <summary>
        /// Removes only this executor's drop handler and clears state. The event object itself is
        /// not destroyed here.
        /// </summary>
        public override void FinalizeAfterQueueCompleted(Utilities.ATaskData data)
        {
            if (_activeEvent != null)
            {
                _activeEvent.OnDropSuccess -= OnEventDropped;
                _activeEvent = null;
            }

            _activeData = null;
        }
    }
}
