/*
 * Data and executor for a dialogue transition where the player clicks a "get" event object
 * attached to a character bone. Execute hides the dialogue panel, requests the inventory panel
 * with the hint button, spawns either a custom prefab or a common event built from inventory data,
 * and subscribes to the event's click completion. If the node's tasks include a non-looping
 * animation for the same character, the event ignores raycasts until that animation reports it has
 * executed. On click, the executor clears its state, shows the dialogue panel again and requests
 * the next node.
 */
using System;
using System.Linq;
using Character;
using Galrelio.UIElements;
using DialogueSystem.Data.Nodes.Common;
using DialogueSystem.Tasks;
using DialogueSystem.View;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;

namespace DialogueSystem.Data.Nodes
{
    [Serializable]
    [GenericObjectName("GetEvent")]
    public class NodeTransitionGetEventData : DialogueNodeTransitionAttachableData
    {
        /// <summary>
        /// Use this among other sprites are inside inventory
        /// </summary>
        [ShowIf("CustomGetEventPrefab", null)]
        public InventoryObjectData InventoryObjectData;
        /// <summary>
        /// Size and MultiInventoryIndex, like InventoryObjectData and EventSprite, go only to
        /// AddCharacterGetEventCommon. The ShowIf attributes hide them in the inspector once
        /// CustomGetEventPrefab is set.
        /// </summary>
        [ShowIf("CustomGetEventPrefab", null)]
        public Vector2 Size = new Vector2(150, 150);
        [ShowIf("CustomGetEventPrefab", null)]
        public int MultiInventoryIndex = 0;
        /// <summary>
        /// Use this among other sprites are located in the world (if not using multi sprite inventory)
        /// </summary>
        [ShowIf("CustomGetEventPrefab", null)]
        public Sprite EventSprite;
        
        /// <summary>
        /// Use this to override the previous one and use your own prefab
        /// </summary>
        public OnClickEvent CustomGetEventPrefab;

        /// <summary>
        /// Marked not skippable; the transition advances through the event's click callback.
        /// </summary>
        public override bool IsSkippable => false;
        /// <summary>
        /// When true, Execute starts the GetEvent tutorial after the event is spawned.
        /// </summary>
        public bool ActivateTutorial;
    }

    class NodeTransitionGetEventExecutor : ADialogueNodeTransitionExecutor<NodeTransitionGetEventData>
    {
        Action<int> OnNextNodeRequested;
        
        private CharactersContainer _charactersContainer;
        private DialogueView _viewController;

        /// <summary>
        /// _activeData and _activeEvent are set by Execute and cleared by
        /// FinalizeAfterQueueCompleted. The three fields below are set only while a non-looping
        /// animation is holding the event back.
        /// </summary>
        private NodeTransitionGetEventData _activeData;
        private OnClickEvent _activeEvent;
        
        TaskCharacterPlayAnimationData _animationData;
        CanvasGroup _eventCanvasGroup;
        GetEventParticles _particles;

        public NodeTransitionGetEventExecutor(DialogueView viewController, CharactersContainer charactersContainer, Action<int> nextNodeRequest)
        {
            _viewController = viewController;
            _charactersContainer = charactersContainer;
            OnNextNodeRequested = nextNodeRequest;
        }

        protected override void Execute(NodeTransitionGetEventData data, Action onComplete)
        {
            _activeData = data;

            _viewController.SetDialogPanelVisible(false);
            InterfaceController.Instance.ShowPanelWithButtonsRequest("inventoryPanel", new System.Collections.Generic.List<string>(){"hint"});
            
            // A custom prefab takes precedence. Otherwise the common event is built from the
            // inventory data, multi-inventory index, sprite and size.
            if (data.CustomGetEventPrefab != null)
            {
                _activeEvent = _charactersContainer.AddCharacterGetEventCustom(data.AttachToBoneData.CharacterId, data.AttachToBoneData.BoneIndex, data.CustomGetEventPrefab);
            }
            else
            {
                _activeEvent = _charactersContainer.AddCharacterGetEventCommon(
                    data.AttachToBoneData.CharacterId, 
                    data.AttachToBoneData.BoneIndex, 
                    data.InventoryObjectData, 
                    data.MultiInventoryIndex,
                    data.EventSprite,
                    data.Size);
            }
            
            _activeEvent.OnClickEventComplete += OnEventClickComplete;
            // Called after subscribing. It may leave the event unclickable until the attached
            // character's animation finishes.
            DisableEventUntilAnimationExecuted(data, _activeEvent.gameObject);
            
            if (data.ActivateTutorial)
                DialogueManager.ActivateTutorial(DialogueManager.TutorialType.GetEventTutorial);
        }

        /// <summary>
        /// The data is copied before FinalizeAfterQueueCompleted nulls _activeData, because
        /// NextNodeIndex is read afterwards.
        /// </summary>
        void OnEventClickComplete()
        {
            var copyData = _activeData;
            
            FinalizeAfterQueueCompleted(null);
            _viewController.SetDialogPanelVisible(true);
            
            if (copyData == null)
            {
                Log.Error(Log.LogType.All, "Strange behaviour, data should not be null!");
                return;
            }
            // The interface is hidden only when moving to another node; -1 leaves it visible.
            if (copyData.NextNodeIndex != -1)
                InterfaceController.Instance.SetInterfaceVisibleRequest(false,"");

            OnNextNodeRequested.Invoke(copyData.NextNodeIndex);
        }

        /// <summary>
        /// Reads _activeEvent, which is set only between Execute and finalization.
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
        /// Finds the first task on the node that plays an animation on the character the event is
        /// attached to. With no such task, or a looping one, the event is clickable at once.
        /// Otherwise raycasts stay blocked and the particles are refreshed until OnExecuted fires.
        /// </summary>
        void DisableEventUntilAnimationExecuted(DialogueNodeTransitionAttachableData data, GameObject eventObj)
        {
            var taskAnimationData = data.Tasks.FirstOrDefault(task => task is TaskCharacterPlayAnimationData animTask 
                                        && animTask.CharacterId == data.AttachToBoneData.CharacterId);

            if (taskAnimationData is null)
                return;

            var animData = taskAnimationData as TaskCharacterPlayAnimationData;
            
            if (!animData.IsLooped)
            {
                _animationData = animData;
                // The event object needs both a CanvasGroup and a GetEventParticles component on
                // this path.
                _eventCanvasGroup = eventObj.gameObject.GetComponent<CanvasGroup>();
                _particles = eventObj.gameObject.GetComponent<GetEventParticles>();
                
                _eventCanvasGroup.blocksRaycasts = false;
                _particles.UpdateState();
                
                _animationData.OnExecuted += OnAnimationTaskCompleted;
            }
        }
        
        /// <summary>
        /// Turns raycasts back on, refreshes the particles and unsubscribes, so it runs once for
        /// each held event.
        /// </summary>
        void OnAnimationTaskCompleted()
        {
            _eventCanvasGroup.blocksRaycasts = true;
            _particles.UpdateState();

            _animationData.OnExecuted -= OnAnimationTaskCompleted;
            _animationData = null;
            _eventCanvasGroup = null;
            _particles = null;
        }
        
        /// <summary>
        /// Unsubscribes from the animation task and the click event and clears all state; the data
        /// argument is not read. Each step checks for null first, so a second call only sets
        /// _activeData to null again.
        /// </summary>
        public override void FinalizeAfterQueueCompleted(Utilities.ATaskData data)
        {
            if (_animationData != null)
            {
                _animationData.OnExecuted -= OnAnimationTaskCompleted;
                _animationData = null;
                _eventCanvasGroup = null;
                _particles = null;
            }
            
            if (_activeEvent != null)
            {
                _activeEvent.OnClickEventComplete -= OnEventClickComplete;
                _activeEvent = null;
            }
            _activeData = null;
        }
    }
}
