/*
 * Holds one task label's state for TaskPanelController: the label object, remaining count, lock
 * flag, whether it currently holds a panel position, and the localized name used to rebuild its
 * text.
 */
using UnityEngine;
using TMPro;

namespace HOSystem
{
    public class TaskPanelObject
    {
        public GameObject RootGameObjects;
        public int Count;
        public bool IsLock;
        public bool IsVisibleOnPanel;
        public string TaskNameLocalizedString;

        public TaskPanelObject()
        {
        }

        public TaskPanelObject(GameObject rootGameObjects, int count, bool isLock, bool isVisibleOnPanel, string taskNameLocalizedString)
        {
            RootGameObjects = rootGameObjects;
            Count = count;
            IsLock = isLock;
            IsVisibleOnPanel = isVisibleOnPanel;
            TaskNameLocalizedString = taskNameLocalizedString;
        }
    }
}
