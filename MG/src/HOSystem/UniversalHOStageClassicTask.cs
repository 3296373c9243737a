/*
 * Describes one classic-stage task whose state comes from its required events. It is complete when
 * every required event is complete, and available when at least one event is not complete, not
 * locked and not hidden. It also owns a list of effects that are shown when the task completes, or
 * loaded again on restore.
 */
using System;
using UnityEngine;

namespace HOSystem {
    public class UniversalHOStageClassicTask : MonoBehaviour {
        [SerializeField] 
        private string _taskName;
        
        [SerializeField] 
        private UniversalHOStageClassicTaskItemPanelObject _itemPanelObject;

        [SerializeField] 
        private AUniversalHOStageClassicEvent[] _requiredEvents = Array.Empty<AUniversalHOStageClassicEvent>();

        [SerializeField] 
        private AdditionalHideEffectsList _completeEffectsList = new AdditionalHideEffectsList();

        public string TaskName { get => _taskName; set => _taskName = value; }
        public AUniversalHOStageClassicEvent[] RequiredEvents => _requiredEvents;
        public UniversalHOStageClassicTaskItemPanelObject ItemPanelGameObject { get => _itemPanelObject; set => _itemPanelObject = value; }

        public UniversalHOStageClassicTask(string name) {
            _taskName = name;
            _requiredEvents = Array.Empty<AUniversalHOStageClassicEvent>();
        }

        public void ShowCompleteEffects(MonoBehaviour monoBehaviour, Action functionEnd) {
            _completeEffectsList.Show(monoBehaviour, null, true, functionEnd);
        }

        public void LoadCompleteEffects() {
            _completeEffectsList.Load();
        }

        /// <summary>
        /// With no required events, the task counts as complete.
        /// </summary>
        public bool IsCompleted() {
            bool result = true;
            foreach (AUniversalHOStageClassicEvent requiredEvent in _requiredEvents) {
                if (!requiredEvent.IsCompleted) {
                    result = false;
                    break;
                }
            }
            
            return result;
        }
        
        /// <summary>
        /// With no required events, the effects count as already shown.
        /// </summary>
        public bool IsCompleteEffectsOfRequiredEventsShown() {
            bool result = true;
            foreach (AUniversalHOStageClassicEvent requiredEvent in _requiredEvents) {
                if (!requiredEvent.IsCompleteEffectsShown) {
                    result = false;
                    break;
                }
            }
            
            return result;
        }
        
        /// <summary>
        /// With no required events, the task is never available.
        /// </summary>
        public bool IsAvailable() {
            bool result = false;
            foreach (AUniversalHOStageClassicEvent requiredEvent in _requiredEvents) {
                if (!requiredEvent.IsCompleted && !requiredEvent.IsLocked && !requiredEvent.IsHidden) {
                    result = true;
                    break;
                }
            }
            
            return result;
        }

        public bool IsCompleteEffectsListEmpty() => _completeEffectsList.IsEffectsListEmpty();

        /// <summary>
        /// Counts the events whose complete effects are not shown yet, whether or not those events
        /// are complete.
        /// </summary>
        public int GetUnshownCompletedEffectsRequiredEventsCount() {
            int result = 0;
            
            foreach (AUniversalHOStageClassicEvent requiredEvent in _requiredEvents) {
                if (!requiredEvent.IsCompleteEffectsShown)
                    result += 1;
            }

            return result;
        }
    }
}
