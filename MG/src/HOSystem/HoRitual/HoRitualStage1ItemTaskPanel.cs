/*
 * Drives the item panel for the first ritual stage, which holds one CanvasGroup of item slots per
 * symbol. SetTasks fades out the previous group, shows the requested one and rebuilds the
 * name-to-slot map from that group alone. CompleteTask, GetAvailableTasks and
 * GetTaskPositionInPanel therefore only see the active symbol. Awake must run before SetTasks,
 * because the map is created there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;

namespace HOSystem.HoRitual {
    public class HoRitualStage1ItemTaskPanel : MonoBehaviour {
        [Serializable]
        private struct TasksInSymbol {
            public CanvasGroup CanvasGroup;
            public HoRitualItemPanelView[] Tasks;
        }
        
        [SerializeField]
        private CanvasGroup _canvasGroup;

        [SerializeField]
        private TasksInSymbol[] _symbols;

        /// <summary>
        /// Keys are the slot GameObject names, which must match the task names used by the stage
        /// controller.
        /// </summary>
        private Dictionary<string, HoRitualItemPanelView> _itemPanelObjects;
        private CanvasGroup _activeSymbolGroup;

        private void Awake() {
            _itemPanelObjects = new Dictionary<string, HoRitualItemPanelView>();
        }

        public void SetVisible(bool isVisible) {
            _canvasGroup.DOFade(isVisible ? 1f : 0f, 0.5f);
        }

        public void SetTasks(int taskIndex, bool needAnim = true) {
            // On the first call there is no earlier group, so nothing is faded out.
            if (_activeSymbolGroup != null) {
                if (needAnim) {
                    _activeSymbolGroup.DOFade(0f, 0.5f);
                } else {
                    _activeSymbolGroup.alpha = 0f;
                }
            }
            var tasksInSymbol = _symbols[taskIndex];
            // Dictionary.Add throws if two slots in one group share a name.
            _itemPanelObjects.Clear();
            foreach (HoRitualItemPanelView itemPanelView in tasksInSymbol.Tasks) {
                _itemPanelObjects.Add(itemPanelView.name, itemPanelView);
            }
            _activeSymbolGroup = tasksInSymbol.CanvasGroup;
            if (needAnim) {
                _activeSymbolGroup.DOFade(1f, 0.5f);
            } else {
                _activeSymbolGroup.alpha = 1f;
            }
        }

        public void CompleteTask(string taskName, bool needAnim = true) {
            if (_itemPanelObjects.TryGetValue(taskName, out var taskItemPanelObject)) {
                taskItemPanelObject.SetCollected(true, needAnim);
            } else {
                // An unknown name changes nothing and only logs a warning.
                Debug.LogWarning("Not found ItemPanelObject for task '" + taskName + "' in ItemPanel!");
            }
        }

        /// <summary>
        /// Lists the active group's slots that are not yet collected, by name, for hint selection.
        /// </summary>
        public List<string> GetAvailableTasks() => _itemPanelObjects
                .Where(item => !item.Value.IsCollected)
                .Select(item => item.Key)
                .ToList();

        public Vector3 GetTaskPositionInPanel(string taskName) {
            if (_itemPanelObjects.TryGetValue(taskName, out var taskItemPanelObject)) {
                return taskItemPanelObject.transform.position;
            }
            // An unknown task name falls back to the panel's own position.
            return transform.position;
        }
    }
}
