/*
 * Builds and updates the on-screen task list for a hidden-object search in one of three modes: a
 * grid of labels for a task list, one rich-text block, or labels placed in slots of a supplied
 * panel. Each load call first clears the previous content, then records one TaskPanelObject per
 * task name in _taskPanelObjects. CompleteTask, SetTaskCount, SetTaskLock and SetTaskUnlock find
 * labels by that name to change their text or colour. When a shown task's count reaches zero, a
 * hidden waiting task takes over its position. Init must run before ShowBigText, which reads the
 * tag table that Init builds.
 */
using UnityEngine;
using TMPro;
using System.Collections.Generic;

namespace HOSystem
{
    public class TaskPanelController : MonoBehaviour
    {
        [SerializeField]
        TextMeshProUGUI _titleTextComponent;
        [SerializeField]
        Transform _labelsRoot;

        //Label
        [Header("Task List")]
        [SerializeField]
        GameObject _labelPrefab;

        [SerializeField]
        Color _activeColor = Color.white;
        [SerializeField]
        Color _lockColor = Color.magenta;
        [SerializeField]
        Color _completeColor = Color.grey;
        
        /// <summary>
        /// Keyed by task name and shared by all three modes. ClearTaskPanel destroys its label
        /// objects, and each load method then replaces the dictionary.
        /// </summary>
        Dictionary<string, TaskPanelObject> _taskPanelObjects = new Dictionary<string, TaskPanelObject>();
        /// <summary>
        /// Row index is the task count minus one. Column 0 is the number of lines, column 1 is the
        /// widest line, and columns 2 to 4 give the labels on each line. For example, 5 tasks uses
        /// {2,3,3,2,0}: two lines holding 3 and 2 labels, in a three-wide grid.
        /// </summary>
        int[,] tableSizes = { { 1, 1, 1, 0, 0 },
                              { 1, 2, 2, 0, 0 },
                              { 1, 3, 3, 0, 0 },
                              { 2, 2, 2, 2, 0 },
                              { 2, 3, 3, 2, 0 },
                              { 2, 3, 3, 3, 0 },
                              { 2, 4, 4, 3, 0 },
                              { 2, 4, 4, 4, 0 },
                              { 3, 3, 3, 3, 3 },
                              { 3, 4, 3, 4, 3 },
                              { 3, 4, 4, 3, 4 },
                              { 3, 4, 4, 4, 4 } };

        //Big Text 
        [Header("Big Text")]
        [SerializeField]
        TextMeshProUGUI _labelBig; 

        [SerializeField]
        Color _wordsDefaultColor = Color.white;
        [SerializeField]
        Color _wordsActiveColor = Color.green;
        [SerializeField]
        Color _wordsLockColor = Color.magenta;
        [SerializeField]
        Color _wordsCompleteColor = Color.grey;
        /// <summary>
        /// Built in Init from the word colours, so later changes to those colours do not reach
        /// ShowBigText.
        /// </summary>
        Dictionary<string, string> _swapWords;

        GameObject _customPanelObject;
        /// <summary>
        /// Remembers where the custom panel came from, so ClearTaskPanel can hand it back.
        /// </summary>
        Transform _defaultParentForCustomPanel;

        /// <summary>
        /// Both flags are reset to true by ClearTaskPanel and only set otherwise by LoadTaskPanel.
        /// </summary>
        bool _isTaskCountIndicatorsVisibleInPanel = true;
        bool _isTaskLockIndicatorsVisibleInPanel = true;

        public bool IsShown => _isShown;
        bool _isShown;

        /// <summary>
        /// Hides this panel's own GameObject; showing it is left to the caller, since the load
        /// methods only set _isShown.
        /// </summary>
        public void Init()
        {
            this.gameObject.SetActive(false);
            // Each tag maps to a TMP colour tag built from RGBA hex. With the default active
            // colour, "<type=active>Key</type>" becomes "<color=#00FF00FF>Key</color>".
            _swapWords = new Dictionary<string, string>
            {
                { "<type=complete>", $"<color=#{ColorUtility.ToHtmlStringRGBA(_wordsCompleteColor)}>"},
                { "<type=active>", $"<color=#{ColorUtility.ToHtmlStringRGBA(_wordsActiveColor)}>"},
                { "<type=lock>", $"<color=#{ColorUtility.ToHtmlStringRGBA(_wordsLockColor)}>"},
                { "</type>", "</color>" },
            };
            _labelBig.color = _wordsDefaultColor;
        }

        /// <summary>
        /// Needs at least one task: an empty list reads row -1 of tableSizes and throws. Task names
        /// must be unique, because Dictionary.Add throws on a repeat.
        /// </summary>
        public void LoadTaskPanel(string hoName, List<HOTask> taskList, string titleTextKey, bool isTaskCountIndicatorsVisibleInPanel = true, bool isTaskLockIndicatorsVisibleInPanel = true)
        {
            ClearTaskPanel();
            _isShown = true;
            UpdateTitle(titleTextKey);
            _isTaskCountIndicatorsVisibleInPanel = isTaskCountIndicatorsVisibleInPanel;
            _isTaskLockIndicatorsVisibleInPanel = isTaskLockIndicatorsVisibleInPanel;

            _taskPanelObjects = new Dictionary<string, TaskPanelObject>();

            int taskCount = taskList.Count;

            // The grid has room for at most 12 labels; the rest are created hidden by the loop
            // after the grid.
            if (taskCount > 12) taskCount = 12;                      

            int lineCount = tableSizes[taskCount - 1, 0];
            int maxNameCount = tableSizes[taskCount - 1, 1];
            float panelWidth = _labelsRoot.GetComponent<RectTransform>().rect.width;
            float panelHeight = _labelsRoot.GetComponent<RectTransform>().rect.height;
            int index = 0;
            for (int i = 0; i < lineCount; ++i)
            {
                int nameCountInLine = tableSizes[taskCount - 1, i + 2];
                float currentHeight = -(panelHeight / lineCount) * (i + 0.5f) + (panelHeight / 2);
                // Shifts shorter lines right by half a slot for each missing label, which centres
                // them under the widest line.
                float emptySpaceCountInLine = ((float)maxNameCount - (float)nameCountInLine) / 2;

                for (int j = 0; j < nameCountInLine; ++j)
                {                    
                    GameObject labelObject = Instantiate(_labelPrefab, _labelsRoot);
                    // With a width of 600 and three slots per line, a full line gets x = -200, 0
                    // and 200. A line of two, shifted by 0.5, gets -100 and 100.
                    float currentOffsetX = panelWidth / maxNameCount * (j + 0.5f + emptySpaceCountInLine) - panelWidth / 2;
                    labelObject.transform.localPosition = new Vector3(currentOffsetX, currentHeight, 0);
                    labelObject.name = taskList[index].TaskName + "LabelText";
                    string localizedString = taskList[index].TaskNameLocalizedString;
                    // Without a preset localized name, the lookup uses the key
                    // "tsk_<hoName>_<TaskName>" in the level_ho_tasks table.
                    if (localizedString == null || localizedString == "")
                        localizedString = LocalizationController.GetLocalizedString("level_ho_tasks", "tsk_" + hoName + "_" + taskList[index].TaskName);
                    int taskCountInPack = taskList[index].ListTaskGameObjects.Count;
                    // A task needing several objects shows an " x<count>" suffix, unless count
                    // indicators are turned off.
                    if (taskCountInPack > 1 && _isTaskCountIndicatorsVisibleInPanel)
                        labelObject.GetComponent<TextMeshProUGUI>().text =
                            localizedString + " x" + taskCountInPack;
                    else
                        labelObject.GetComponent<TextMeshProUGUI>().text = localizedString;
                    labelObject.GetComponent<TextMeshProUGUI>().color = _activeColor;

                    TaskPanelObject taskPanelObject = new TaskPanelObject(labelObject, taskCountInPack, false, true, localizedString);
                    _taskPanelObjects.Add(taskList[index].TaskName, taskPanelObject);
                    index++;
                }
            }

            // Tasks beyond the grid get inactive labels at the origin, with IsVisibleOnPanel
            // false. UpdateTaskCountIndication later moves one into the place of a completed
            // label.
            for (; index < taskList.Count; ++index)
            {                                
                GameObject labelObject = Instantiate(_labelPrefab, _labelsRoot);
                labelObject.transform.localPosition = new Vector3(0, 0, 0);
                labelObject.gameObject.SetActive(false);
                labelObject.name = taskList[index].TaskName + "LabelText";
                string localizedString = taskList[index].TaskNameLocalizedString;
                if (localizedString == null || localizedString == "")
                    localizedString = LocalizationController.GetLocalizedString("level_ho_tasks", "tsk_" + hoName + "_" + taskList[index].TaskName);
                int taskCountInPack = taskList[index].ListTaskGameObjects.Count;
                if (taskCountInPack > 1 && _isTaskCountIndicatorsVisibleInPanel)
                    labelObject.GetComponent<TextMeshProUGUI>().text =
                        localizedString + " x" + taskCountInPack;
                else
                    labelObject.GetComponent<TextMeshProUGUI>().text = localizedString;
                labelObject.GetComponent<TextMeshProUGUI>().color = _activeColor;

                TaskPanelObject taskPanelObject = new TaskPanelObject(labelObject, taskCountInPack, false, false, localizedString);
                _taskPanelObjects.Add(taskList[index].TaskName, taskPanelObject);
            }
        }

        /// <summary>
        /// Tag replacement runs in dictionary order on the whole string; text without the tags
        /// passes through unchanged.
        /// </summary>
        public void ShowBigText(string text, string titleTextKey)
        {
            ClearTaskPanel();
            _isShown = true;
            UpdateTitle(titleTextKey);
            _labelBig.enabled = true;
            foreach (var item in _swapWords)
            {
                text = text.Replace(item.Key, item.Value);
            }
            _labelBig.text =  text;
        }


        /// <summary>
        /// A group of tasks whose labels are stacked inside one slot of a custom panel.
        /// </summary>
        public class LabelsInCustomPanelInfo
        {
            public List<HOTask> TaskList;
            public GameObject SlotGameObject;
        }

        /// <summary>
        /// Unlike LoadTaskPanel, this always localizes from the task key and always shows the "
        /// x&lt;count&gt;" suffix. Every label starts visible, so no replacement takes place here.
        /// </summary>
        public void LoadCustomPanel(string hoName, GameObject customPanelObject, List<LabelsInCustomPanelInfo> labelsInCustomPanelInfos, string titleTextKey)
        {
            ClearTaskPanel();
            _isShown = true;
            UpdateTitle(titleTextKey);

            _taskPanelObjects = new Dictionary<string, TaskPanelObject>();

            //переносим кастомную панель
            _customPanelObject = customPanelObject;
            _defaultParentForCustomPanel = _customPanelObject.transform.parent;
            // SetParent keeps the world scale by default, which alters localScale. Restoring the
            // cached value keeps the panel's own local scale under the new parent.
            Vector3 customPanelObjectScaleCache = _customPanelObject.transform.localScale;
            _customPanelObject.transform.SetParent(_labelsRoot);
            _customPanelObject.transform.localPosition = Vector3.zero;
            _customPanelObject.transform.localScale = customPanelObjectScaleCache;

            foreach (var labelsInCustomPanelInfo in labelsInCustomPanelInfos)
            {
                float labelZoneSizeY = labelsInCustomPanelInfo.SlotGameObject.GetComponent<RectTransform>().sizeDelta[1];

                for (int i = 0; i < labelsInCustomPanelInfo.TaskList.Count; ++i)
                {
                    GameObject labelObject = Instantiate(_labelPrefab, labelsInCustomPanelInfo.SlotGameObject.transform);
                    // Divides the slot height evenly among its labels from top to bottom. For a
                    // height of 200 with four tasks, the labels sit at 75, 25, -25 and -75.
                    float currentOffsetY = labelZoneSizeY / 2 - labelZoneSizeY / labelsInCustomPanelInfo.TaskList.Count * (i + 0.5f);
                    labelObject.transform.localPosition = new Vector3(0, currentOffsetY, 0);
                    labelObject.name = labelsInCustomPanelInfo.TaskList[i].TaskName + "LabelText";
                    string localizedString = LocalizationController.GetLocalizedString("level_ho_tasks", "tsk_" + hoName + "_" + labelsInCustomPanelInfo.TaskList[i].TaskName);
                    int taskCountInPack = labelsInCustomPanelInfo.TaskList[i].ListTaskGameObjects.Count;
                    if (taskCountInPack > 1)
                        labelObject.GetComponent<TextMeshProUGUI>().text =
                            localizedString + " x" + taskCountInPack;
                    else
                        labelObject.GetComponent<TextMeshProUGUI>().text = localizedString;
                    labelObject.GetComponent<TextMeshProUGUI>().color = _activeColor;
                    TaskPanelObject taskPanelObject = new TaskPanelObject(labelObject, taskCountInPack, false, true, localizedString);
                    _taskPanelObjects.Add(labelsInCustomPanelInfo.TaskList[i].TaskName, taskPanelObject);
                }
            }
        }

        /// <summary>
        /// Decrements without a lower bound. Names not on the panel only log a warning.
        /// </summary>
        public void CompleteTask(string taskName)
        {
            if (_taskPanelObjects.ContainsKey(taskName))
            {
                _taskPanelObjects[taskName].Count--;
                UpdateTaskCountIndication(taskName);
            }
            else
            {
                Debug.LogWarning("Not found TaskPanelObject for task '" + taskName + "' in TaskPanel!");
            }
        }

        /// <summary>
        /// Sets the remaining count directly and refreshes the label the same way CompleteTask
        /// does.
        /// </summary>
        public void SetTaskCount(string taskName, int count)
        {
            if (_taskPanelObjects.ContainsKey(taskName))
            {
                _taskPanelObjects[taskName].Count = count;
                UpdateTaskCountIndication(taskName);
            }
            else
            {
                Debug.LogWarning("Not found TaskPanelObject for task '" + taskName + "' in TaskPanel!");
            }
        }

        /// <summary>
        /// A count above 1 rewrites the text with the suffix, and a count of 1 drops the suffix. A
        /// count of 0 greys the label; if it was shown, the first hidden task the dictionary
        /// enumerates with a count left takes its position. A negative count changes nothing.
        /// Without a waiting task, the greyed label stays in place.
        /// </summary>
        void UpdateTaskCountIndication(string taskName)
        {
            GameObject taskPanelObject = _taskPanelObjects[taskName].RootGameObjects;

            //обновление количества
            if (_taskPanelObjects[taskName].Count > 1)
            {
                taskPanelObject.GetComponent<TextMeshProUGUI>().text = _taskPanelObjects[taskName].TaskNameLocalizedString;
                if (_isTaskCountIndicatorsVisibleInPanel)
                    taskPanelObject.GetComponent<TextMeshProUGUI>().text += " x" + _taskPanelObjects[taskName].Count;
            }
            else if (_taskPanelObjects[taskName].Count == 1)
            {
                taskPanelObject.GetComponent<TextMeshProUGUI>().text = _taskPanelObjects[taskName].TaskNameLocalizedString;
            }
            else if (_taskPanelObjects[taskName].Count == 0)//Смещение текста
            {
                taskPanelObject.GetComponent<TextMeshProUGUI>().color = _completeColor;
                //метка видима
                if (_taskPanelObjects[taskName].IsVisibleOnPanel)
                {
                    //находим активную не на панели

                    TaskPanelObject replacementTaskPanelObject = null;
                    foreach (var tP in _taskPanelObjects)
                    {
                        if (!tP.Value.IsVisibleOnPanel && tP.Value.Count > 0)
                        {
                            replacementTaskPanelObject = tP.Value;
                            break;
                        }
                    }

                    if (replacementTaskPanelObject != null)
                    {
                        _taskPanelObjects[taskName].IsVisibleOnPanel = false;
                        taskPanelObject.SetActive(false);

                        replacementTaskPanelObject.IsVisibleOnPanel = true;
                        replacementTaskPanelObject.RootGameObjects.SetActive(true);
                        //Меняем позицию
                        replacementTaskPanelObject.RootGameObjects.transform.localPosition = taskPanelObject.transform.localPosition;

                        // Runs only after a label swap, which changes which task labels are shown.
                        HOManager.UpdateInputs();
                    }
                }
            }
        }

        /// <summary>
        /// Clears _isShown, removes content from all three modes and resets the indicator flags.
        /// The dictionary itself is replaced by the next load call.
        /// </summary>
        public void ClearTaskPanel()
        {
            _isShown = false;
            // Unity's Destroy takes effect at the end of the frame, so the objects still exist
            // until then.
            foreach (var item in _taskPanelObjects) Destroy(item.Value.RootGameObjects);
            _labelBig.enabled = false;
            _labelBig.text = "";
            if(_customPanelObject != null)
            {
                if (_defaultParentForCustomPanel != null)
                {
                    _customPanelObject.transform.SetParent(_defaultParentForCustomPanel);
                }
                else
                {
                    // A custom panel that had no parent before loading is destroyed instead of
                    // being returned.
                    Destroy(_customPanelObject);
                }
            }
            _customPanelObject = null;
            _defaultParentForCustomPanel = null;
            _isTaskCountIndicatorsVisibleInPanel = true;
            _isTaskLockIndicatorsVisibleInPanel = true;
        }

        /// <summary>
        /// Records the lock every time, but recolours only unfinished tasks, and only when lock
        /// indicators are visible. A completed label keeps its complete colour.
        /// </summary>
        public void SetTaskLock(string taskName)
        {
            if (_taskPanelObjects.ContainsKey(taskName))
            {
                _taskPanelObjects[taskName].IsLock = true;
                if (_taskPanelObjects[taskName].Count > 0 && _isTaskLockIndicatorsVisibleInPanel)
                {
                    _taskPanelObjects[taskName].RootGameObjects.GetComponent<TextMeshProUGUI>().color = _lockColor;
                }
            }
            else
            {
                Debug.LogWarning("Not found TaskPanelObject for task '" + taskName + "' in TaskPanel!");
            }
        }

        /// <summary>
        /// Restores the active colour under the same conditions that SetTaskLock recolours.
        /// </summary>
        public void SetTaskUnlock(string taskName)
        {
            if (_taskPanelObjects.ContainsKey(taskName))
            {
                _taskPanelObjects[taskName].IsLock = false;
                if (_taskPanelObjects[taskName].Count > 0 && _isTaskLockIndicatorsVisibleInPanel)
                {
                    _taskPanelObjects[taskName].RootGameObjects.GetComponent<TextMeshProUGUI>().color = _activeColor;
                }
            }
            else
            {
                Debug.LogWarning("Not found TaskPanelObject for task '" + taskName + "' in TaskPanel!");
            }
        }

        /// <summary>
        /// Returns tasks whose labels occupy a panel position, including completed ones that had no
        /// replacement. Hidden overflow tasks are left out.
        /// </summary>
        public List<string> GetAvailableTaskList()
        {
            List<string> availableTaskList = new List<string>();
            foreach (var taskElement in _taskPanelObjects)
            {
                if (taskElement.Value.IsVisibleOnPanel)
                {
                    availableTaskList.Add(taskElement.Key);
                }
            }
            return availableTaskList;
        }

        /// <summary>
        /// Returns a world position; for an unknown task name it falls back to the labels root's
        /// position.
        /// </summary>
        public Vector3 GetTaskLabelPosition(string taskName)
        {
            if (_taskPanelObjects.ContainsKey(taskName))
            {
                return _taskPanelObjects[taskName].RootGameObjects.transform.position;
            }
            else
            {
                return _labelsRoot.position;
            }
        }

        /// <summary>
        /// Uses the given key from the level_ho_tasks table, or the Interface/TaskList entry when
        /// the key is null or empty. Does nothing without a title component.
        /// </summary>
        void UpdateTitle(string titleTextKey)
        {
            if (_titleTextComponent != null)
            {
                if(titleTextKey != null && titleTextKey != "")
                {
                    _titleTextComponent.text = LocalizationController.GetLocalizedString("level_ho_tasks", titleTextKey);
                }
                else
                {
                    _titleTextComponent.text = LocalizationController.GetLocalizedString("Interface", "TaskList");
                }
            }
        }
    }
}
