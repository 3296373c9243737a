/*
 * Shows a scrollable strip of task icons for a hidden-object scene and keeps their counters, fill
 * bars and lock marks in step with progress. A load method moves caller-supplied icon objects
 * under the items root and attaches lock and counter objects. It records each icon as an
 * ItemPanelObject keyed by task name, then lays the strip out. CompleteTask and SetTaskCount
 * change a task's remaining count, which updates its indicator and may destroy and drop the icon.
 * UpdateCells repositions every icon around a window that starts at _currentOffset and shows at
 * most _cellsCount icons; ArrowClick moves that window, and ClearItemPanel destroys the icons
 * before the next load.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;
using UnityEngine.EventSystems;

namespace HOSystem
{
    public class ItemPanelController : MonoBehaviour
    {
        /// <summary>
        /// Optional: UpdateTitle does nothing when this is not assigned.
        /// </summary>
        [SerializeField]
        private TextMeshProUGUI _titleTextComponent;
        [SerializeField]
        private Transform _itemsRoot;      
        /// <summary>
        /// Number of visible slots; icons outside the window are scaled to zero rather than
        /// deactivated.
        /// </summary>
        [SerializeField]
        private int _cellsCount = 6;
        /// <summary>
        /// Horizontal spacing in local units between slot centres; GetCellPositionByID uses it in
        /// integer arithmetic.
        /// </summary>
        [SerializeField]
        private int _cellsBetweenDistance = 100;
        /// <summary>
        /// Maps task name to panel record. Each load replaces it with a new dictionary, and an
        /// entry is removed when its icon is destroyed.
        /// </summary>
        private Dictionary<string, ItemPanelObject> _itemPanelObjects = new();
        /// <summary>
        /// Enumeration index of the first visible entry; ArrowClick and count updates keep it
        /// within 0..max(Count - _cellsCount, 0).
        /// </summary>
        private int _currentOffset;
        [SerializeField]
        public Button _arrowLeftButton;
        [SerializeField]
        public Button _arrowRightButton;
        /// <summary>
        /// Duration of the move and scale animations, and also how long ArrowClick holds the input
        /// lock.
        /// </summary>
        private float _updateCellsTime = 0.2f;

        [SerializeField]
        private GameObject _lockSpritePrefab;
        [SerializeField]
        private GameObject _counterPrefab;

        /// <summary>
        /// None after ClearItemPanel and Standart after either load; IsShown reads it.
        /// </summary>
        private ItemPanelConterMode _itemPanelConterMode;

        /// <summary>
        /// Set by each load and reset to true by ClearItemPanel.
        /// </summary>
        private bool _isTaskCountIndicatorsVisibleInPanel = true;
        private bool _isTaskLockIndicatorsVisibleInPanel = true;
        
        /// <summary>
        /// Only hides the panel's game object; nothing in this class activates it again.
        /// </summary>
        public void Init()
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Optional per-load placement of the lock and counter objects. Each offset applies only
        /// when its flag is set, and the defaults equal the fallback offsets used when the settings
        /// are null or the flag is off.
        /// </summary>
        [Serializable]
        public class ItemPanelSettings
        {
            public bool IsWithCustomLockIndicatorOffset;
            public Vector2 CustomLockIndicatorOffset = new(32f, 32f);

            public bool IsWithCustomTextCounterOffset;
            public Vector2 CustomTextCounterOffset = new(-25f, 30f);
        }
        
        /// <summary>
        /// Moves each listed object itself under _itemsRoot rather than copying it. Each task gets
        /// a hidden lock sprite. In StandartText mode it also gets a counter that shows "xN" only
        /// when N &gt; 1 and count indicators are on. In FillImage mode its filled Image starts
        /// empty. A null itemPanelCustomParameters uses the default offsets, and a repeated
        /// TaskName throws from Dictionary.Add.
        /// </summary>
        public void LoadItemPanelWithoutCopy(string hoName, ItemPanelSettings itemPanelCustomParameters, List<ItemPanelElementInfo> taskList, string titleTextKey, bool isTaskCountIndicatorsVisibleInPanel = true, bool isTaskLockIndicatorsVisibleInPanel = true)
        {
            // ClearItemPanel resets the indicator flags, so the new flags must be assigned after
            // it.
            ClearItemPanel();

            _itemPanelConterMode = ItemPanelConterMode.Standart;

            UpdateTitle(titleTextKey);

            _isTaskCountIndicatorsVisibleInPanel = isTaskCountIndicatorsVisibleInPanel;
            _isTaskLockIndicatorsVisibleInPanel = isTaskLockIndicatorsVisibleInPanel;

            // ClearItemPanel destroys the icons but leaves the old entries, so a fresh dictionary
            // is needed before adding.
            _itemPanelObjects = new Dictionary<string, ItemPanelObject>();

            int tasksCount = taskList.Count;

            for (int i = 0; i < tasksCount; i++)
            {
                GameObject rootGameObjects = taskList[i].TaskItemPanelObject;
                rootGameObjects.transform.SetParent(_itemsRoot);

                // The new instance has no parent, so its local position is its world position. It
                // is set to the icon's world position plus the offset, and SetParent keeps that
                // world placement by default. Example: an icon at (400, 80) with the default
                // offset puts the lock at (432, 112).
                GameObject lockGameObjects = Instantiate(_lockSpritePrefab);
                lockGameObjects.name = taskList[i].TaskName + "LockSprite";
                lockGameObjects.transform.localPosition = rootGameObjects.transform.position;

                if (itemPanelCustomParameters != null && itemPanelCustomParameters.IsWithCustomLockIndicatorOffset)
                {
                    lockGameObjects.transform.localPosition += new Vector3(itemPanelCustomParameters.CustomLockIndicatorOffset.x, itemPanelCustomParameters.CustomLockIndicatorOffset.y);
                }
                else
                {
                    lockGameObjects.transform.localPosition += new Vector3(32f, 32f);
                }

                lockGameObjects.transform.SetParent(rootGameObjects.transform);
                lockGameObjects.SetActive(false);

                int count = taskList[i].TaskGameObjectsCount;
                Image fillImage = taskList[i].FillImage;

                GameObject countGameObjects = null;

                if (taskList[i].CounterMode == ItemPanelElementCounterMode.StandartText)
                {
                    // Placed the same way as the lock sprite, with a default offset of (-25, 30).
                    countGameObjects = Instantiate(_counterPrefab);
                    countGameObjects.name = taskList[i].TaskName + "Counter";
                    countGameObjects.transform.localPosition = rootGameObjects.transform.position;
                    
                    if (itemPanelCustomParameters != null && itemPanelCustomParameters.IsWithCustomTextCounterOffset)
                    {
                        countGameObjects.transform.localPosition += new Vector3(itemPanelCustomParameters.CustomTextCounterOffset.x, itemPanelCustomParameters.CustomTextCounterOffset.y);
                    }
                    else
                    {
                        countGameObjects.transform.localPosition += new Vector3(-25f, 30f);
                    }
                    
                    countGameObjects.transform.SetParent(rootGameObjects.transform);

                    // A single item needs no counter, so a count of 1 or less hides it.
                    if (count > 1 && _isTaskCountIndicatorsVisibleInPanel)
                    {
                        countGameObjects.SetActive(true);
                        countGameObjects.GetComponent<TextMeshProUGUI>().text = "x" + count.ToString();
                    }
                    else
                    {
                        countGameObjects.SetActive(false);
                    }
                }
                else if (taskList[i].CounterMode == ItemPanelElementCounterMode.FillImage)
                {
                    // When no Image was supplied, the root and its descendants are searched for an
                    // object named "<root name>_fill". If none is found, the task keeps a null
                    // fill image and later fill updates are skipped.
                    if (fillImage == null)
                    {
                        Transform[] findedGameObjects = rootGameObjects.GetComponentsInChildren<Transform>();

                        foreach (var t in findedGameObjects)
                        {
                            if (t.name == rootGameObjects.name + "_fill")
                            {
                                fillImage = t.GetComponent<Image>();
                                break;
                            }
                        }
                    }

                    if (fillImage != null)
                    {
                        // Filled type with fillAmount 0 makes the bar start empty;
                        // UpdateItemCountIndication raises it as the count falls.
                        fillImage.type = Image.Type.Filled;

                        if (taskList[i].FillMode == FillMode.Vertical)
                        {
                            fillImage.fillMethod = Image.FillMethod.Vertical;
                        }
                        else
                        {
                            fillImage.fillMethod = Image.FillMethod.Horizontal;
                        }

                        fillImage.fillAmount = 0;
                    }
                }

                // The root's current localScale is stored so UpdateCells can restore it when the
                // icon scrolls back into view.
                ItemPanelObject taskItemPanelObject = new ItemPanelObject(rootGameObjects, taskList[i].CounterMode, count, countGameObjects, false, lockGameObjects, rootGameObjects.transform.localScale, fillImage, taskList[i].IsRemoveFromPanelAfterFullFill);
                _itemPanelObjects.Add(taskList[i].TaskName, taskItemPanelObject);
            }

            // On load, positions are set instantly; only later updates animate.
            UpdateCells(false);
        }
        
        /// <summary>
        /// Every task here uses a fill bar, found by the "&lt;root name&gt;_fill" naming rule and
        /// oriented by fillMode. No counter object is created, and icons are never removed on full
        /// fill. The lock sprite is instantiated directly under the root, so it keeps the prefab's
        /// local placement and ignores offsets.
        /// </summary>
        public void LoadItemPanelFillMode(string hoName, List<ItemPanelElementInfo> taskList, string titleTextKey, FillMode fillMode, bool isTaskCountIndicatorsVisibleInPanel = true, bool isTaskLockIndicatorsVisibleInPanel = true)
        {
            ClearItemPanel();

            _itemPanelConterMode = ItemPanelConterMode.Standart;

            UpdateTitle(titleTextKey);
            
            _isTaskCountIndicatorsVisibleInPanel = isTaskCountIndicatorsVisibleInPanel;
            _isTaskLockIndicatorsVisibleInPanel = isTaskLockIndicatorsVisibleInPanel;

            _itemPanelObjects = new Dictionary<string, ItemPanelObject>();

            int tasksCount = taskList.Count;

            for (int i = 0; i < tasksCount; i++)
            {
                GameObject rootGameObjects = taskList[i].TaskItemPanelObject;
                rootGameObjects.transform.SetParent(_itemsRoot);

                GameObject lockGameObjects = Instantiate(_lockSpritePrefab, rootGameObjects.transform);
                lockGameObjects.name = taskList[i].TaskName + "LockSprite";
                lockGameObjects.SetActive(false);

                Image fillImage = null;

                Transform[] findedGameObjects = rootGameObjects.GetComponentsInChildren<Transform>();

                foreach (var t in findedGameObjects)
                {
                    if (t.name == rootGameObjects.name + "_fill")
                    {
                        fillImage = t.GetComponent<Image>();

                        fillImage.type = Image.Type.Filled;

                        if (fillMode == FillMode.Vertical)
                        {
                            fillImage.fillMethod = Image.FillMethod.Vertical;
                        }
                        else
                        {
                            fillImage.fillMethod = Image.FillMethod.Horizontal;
                        }

                        fillImage.fillAmount = 0;
                        break;
                    }
                }

                ItemPanelObject taskItemPanelObject = new ItemPanelObject(rootGameObjects, ItemPanelElementCounterMode.FillImage, taskList[i].TaskGameObjectsCount, null, false, lockGameObjects, rootGameObjects.transform.localScale, fillImage, false);
                _itemPanelObjects.Add(taskList[i].TaskName, taskItemPanelObject);
            }

            UpdateCells(false);
        }
        
        /// <summary>
        /// Lowers the remaining count by one and refreshes the indicator, which may remove the
        /// icon. It then re-lays the strip, animated if requested. An unknown name only logs a
        /// warning.
        /// </summary>
        public void CompleteTask(string taskName, bool isWithAnimation)
        {
            if (_itemPanelObjects.ContainsKey(taskName))
            {
                _itemPanelObjects[taskName].Count--;

                UpdateItemCountIndication(taskName);
                UpdateCells(isWithAnimation);
            }
            else
            {
                Debug.LogWarning("Not found ItemPanelObject for task '" + taskName + "' in ItemPanel!");
            }
        }

        /// <summary>
        /// Refreshes the indicator but does not re-lay the strip, so a removal caused here leaves
        /// the other icons in place until UpdateCells runs.
        /// </summary>
        public void SetTaskCount(string taskName, int count)
        {
            if (_itemPanelObjects.ContainsKey(taskName))
            {
                _itemPanelObjects[taskName].Count = count;
                UpdateItemCountIndication(taskName);
            }
            else
            {
                Debug.LogWarning("Not found TaskPanelObject for task '" + taskName + "' in TaskPanel!");
            }
        }

        /// <summary>
        /// In text mode, a count above 1 shows "xN" (or hides the counter when indicators are off)
        /// and exactly 1 hides the counter. A count of 0 destroys the icon and drops the entry, and
        /// negative counts change nothing. In fill mode the bar is set, and the icon is removed at
        /// zero only when IsRemoveFromPanelAfterFullFill is set.
        /// </summary>
        private void UpdateItemCountIndication(string taskName)
        {
            ItemPanelObject taskItemPanelObject = _itemPanelObjects[taskName];

            if (taskItemPanelObject.CounterMode == ItemPanelElementCounterMode.StandartText)
            {
                if (taskItemPanelObject.Count > 1)
                {
                    if (_isTaskCountIndicatorsVisibleInPanel)
                    {
                        taskItemPanelObject.CountGameObjects.GetComponent<TextMeshProUGUI>().text = "x" + taskItemPanelObject.Count.ToString();
                    }
                    else
                    {
                        taskItemPanelObject.CountGameObjects.SetActive(false);
                    }
                }

                else if (taskItemPanelObject.Count == 1)
                {
                    taskItemPanelObject.CountGameObjects.SetActive(false);
                }

                else if (taskItemPanelObject.Count == 0)
                {
                    // Deactivated first so the icon vanishes now; Destroy only takes effect at the
                    // end of the frame.
                    taskItemPanelObject.RootGameObjects.SetActive(false);
                    Destroy(taskItemPanelObject.RootGameObjects);
                    _itemPanelObjects.Remove(taskName);

                    // After a removal the largest valid offset may shrink. Example: 8 tasks, 6
                    // cells and offset 2 become 7 tasks with a maximum offset of 1, so the offset
                    // drops to 1.
                    int tasksCount = _itemPanelObjects.Count - _cellsCount;
                    if (tasksCount < 0)
                    {
                        tasksCount = 0;
                    }

                    if (_currentOffset > tasksCount)
                    {
                        _currentOffset = tasksCount;
                    }
                }
            }

            else if (taskItemPanelObject.CounterMode == ItemPanelElementCounterMode.FillImage)
            {
                if (taskItemPanelObject.FillImage != null)
                {
                    // Fraction already done: start 4 and count 1 give 1 - 1/4 = 0.75.
                    taskItemPanelObject.FillImage.fillAmount = 1 - (float)taskItemPanelObject.Count/(float)taskItemPanelObject.StartCount;
                }
                
                if (taskItemPanelObject.Count == 0 && taskItemPanelObject.IsRemoveFromPanelAfterFullFill)
                {
                    taskItemPanelObject.RootGameObjects.SetActive(false);
                    Destroy(taskItemPanelObject.RootGameObjects);
                    _itemPanelObjects.Remove(taskName);

                    int tasksCount = _itemPanelObjects.Count - _cellsCount;
                    if (tasksCount < 0)
                    {
                        tasksCount = 0;
                    }

                    if (_currentOffset > tasksCount)
                    {
                        _currentOffset = tasksCount;
                    }
                }
            }
        }

        /// <summary>
        /// Returns slot id's local position centred on the items root: x = id*d - (n-1)*d/2, with n
        /// = min(_cellsCount, task count) in integer math. With d = 100 and six visible slots,
        /// slots 0..5 give -250..250; with three tasks they give -100, 0, 100. Ids outside the
        /// window land beyond the ends, and y and z stay zero.
        /// </summary>
        private Vector3 GetCellPositionByID(int id)
        {            
            Vector3 result = new Vector3(0, 0, 0);
            
            int cellsCount = _cellsCount;
            if (_itemPanelObjects.Count < _cellsCount)
            {
                cellsCount = _itemPanelObjects.Count;
            }

            result.x = id * _cellsBetweenDistance - (cellsCount - 1) * _cellsBetweenDistance / 2;

            return result;
        }

        /// <summary>
        /// Places each task at slot (enumeration index - _currentOffset), animating through
        /// ProgramAnimationsManager when asked. Only slots 0.._cellsCount-1 get their stored scale
        /// back; the others shrink to zero. The arrows are then enabled by whether the window can
        /// still move, and HOManager refreshes input.
        /// </summary>
        public void UpdateCells(bool isWithAnimation)
        {
            int taskCount = _itemPanelObjects.Count;

            int tasksCount = 0;
            foreach (KeyValuePair<string, ItemPanelObject> taskItemPanelObject in _itemPanelObjects)
            {
                GameObject rootGameObject = taskItemPanelObject.Value.RootGameObjects;

                Vector3 targetLocalPosition = GetCellPositionByID(tasksCount - _currentOffset);
                if (isWithAnimation)
                {
                    ProgramAnimationsManager.AnimateLocalPosition(rootGameObject.transform, rootGameObject.transform.localPosition, targetLocalPosition, _updateCellsTime, null);
                }
                else
                {
                    rootGameObject.transform.localPosition = GetCellPositionByID(tasksCount - _currentOffset);
                }

                Vector3 targetScale;

                if ((tasksCount - _currentOffset) >= 0 && (tasksCount - _currentOffset) < _cellsCount)
                {
                    targetScale = taskItemPanelObject.Value.LocalScale;
                }
                else
                {
                    targetScale = new Vector3(0, 0, 0);
                }
                if (isWithAnimation)
                {
                    ProgramAnimationsManager.AnimateLocalScale(rootGameObject.transform, rootGameObject.transform.localScale, targetScale, _updateCellsTime, null);
                }
                else
                {
                    rootGameObject.transform.localScale = targetScale;
                }

                tasksCount++;
            }

            if (_currentOffset == 0)
            {
                _arrowLeftButton.interactable = false;
            }
            else
            {
                _arrowLeftButton.interactable = true;
            }

            // Example: 9 tasks and 6 cells give a last offset of 3. With fewer tasks than cells it
            // is 0, so both arrows end disabled.
            int arrowRightOffeset = taskCount - _cellsCount;
            if (arrowRightOffeset < 0)
            {
                arrowRightOffeset = 0;
            }

            if (_currentOffset == arrowRightOffeset)
            {
                _arrowRightButton.interactable = false;
            }
            else
            {
                _arrowRightButton.interactable = true;
            }

            HOManager.UpdateInputs();
        }

        /// <summary>
        /// "left" or "right" moves the window one slot; any other string only re-clamps it. The
        /// refresh is animated, and the lock held for _updateCellsTime blocks input until the
        /// animation ends.
        /// </summary>
        public void ArrowClick(string side)
        {
            int itemObjectCount = _itemPanelObjects.Count;

            if (side == "left")
            {
                _currentOffset--;
            }
            else if (side == "right")
            {
                _currentOffset++;
            }

            int checkCountForOffest = itemObjectCount - _cellsCount;
            if (checkCountForOffest < 0)
            {
                checkCountForOffest = 0;
            }

            if (_currentOffset < 0)
            {
                _currentOffset = 0;
            }
            else if (_currentOffset > checkCountForOffest)
            {
                _currentOffset = checkCountForOffest;
            }

            UpdateCells(true);

            LockController.Instance.Lock(this);
            ProgramAnimationsManager.StartTimer(_updateCellsTime, () =>
            {
                LockController.Instance.UnLock(this);
            });
        }

        /// <summary>
        /// Destroys each icon root, along with its lock and counter children, and resets the mode
        /// and indicator flags. The dictionary entries stay until a load replaces the dictionary.
        /// </summary>
        public void ClearItemPanel()
        {
            foreach (KeyValuePair<string, ItemPanelObject> taskItemPanelObject in _itemPanelObjects)
            {
                Destroy(taskItemPanelObject.Value.RootGameObjects);
            }

            _itemPanelConterMode = ItemPanelConterMode.None;
            
            _isTaskCountIndicatorsVisibleInPanel = true;
            _isTaskLockIndicatorsVisibleInPanel = true;
        }

        /// <summary>
        /// The flag is always set. The lock sprite appears only while the task still has items left
        /// and lock indicators are on.
        /// </summary>
        public void SetTaskLock(string taskName)
        {
            if (_itemPanelObjects.ContainsKey(taskName))
            {
                _itemPanelObjects[taskName].IsLock = true;

                if (_itemPanelObjects[taskName].Count > 0)
                {
                    if (_isTaskLockIndicatorsVisibleInPanel)
                    {
                        _itemPanelObjects[taskName].LockGameObjects.SetActive(true);
                    }
                }
            }
            else
            {
                Debug.LogWarning("Not found ItemPanelObject for task '" + taskName + "' in ItemPanel!");
            }
        }

        /// <summary>
        /// The flag is always cleared. The sprite is hidden only under the same conditions that
        /// show it.
        /// </summary>
        public void SetTaskUnlock(string taskName)
        {
            if (_itemPanelObjects.ContainsKey(taskName))
            {
                _itemPanelObjects[taskName].IsLock = false;

                if (_itemPanelObjects[taskName].Count > 0)
                {
                    if (_isTaskLockIndicatorsVisibleInPanel)
                    {
                        _itemPanelObjects[taskName].LockGameObjects.SetActive(false);
                    }
                }
            }
            else
            {
                Debug.LogWarning("Not found ItemPanelObject for task '" + taskName + "' in ItemPanel!");
            }
        }
        
        /// <summary>
        /// Reads the dictionary directly, so an unknown name throws KeyNotFoundException instead of
        /// logging.
        /// </summary>
        public bool IsTaskLock(string taskName)
        {
            return _itemPanelObjects[taskName].IsLock;
        }

        /// <summary>
        /// Returns the tasks inside the visible window, using the same index test as the scale step
        /// in UpdateCells.
        /// </summary>
        public List<string> GetAvailableTaskList()
        {
            List<string> result = new List<string>();

            int tasksCount = 0;
            foreach (KeyValuePair<string, ItemPanelObject> taskItemPanelObject in _itemPanelObjects)
            {
                if ((tasksCount - _currentOffset) >= 0 && (tasksCount - _currentOffset) < _cellsCount)
                {
                    result.Add(taskItemPanelObject.Key);
                }

                tasksCount++;
            }

            return result;
        }

        /// <summary>
        /// Gives the icon's world position, or the items root's position when the task is not on
        /// the panel, for example after its removal.
        /// </summary>
        public Vector3 GetTaskPositionInPanel(string taskName)
        {
            if (_itemPanelObjects.ContainsKey(taskName))
            {
                return _itemPanelObjects[taskName].RootGameObjects.transform.position;
            }
            else
            {
                return _itemsRoot.position;
            }
        }

        /// <summary>
        /// A key reads the title from the "level_ho_tasks" localization table; a null or empty key
        /// falls back to the "ItemList" entry of "Interface".
        /// </summary>
        private void UpdateTitle(string titleTextKey)
        {
            if (_titleTextComponent != null)
            {
                if (titleTextKey != null && titleTextKey != "")
                {
                    _titleTextComponent.text = LocalizationController.GetLocalizedString("level_ho_tasks", titleTextKey);
                }
                else
                {
                    _titleTextComponent.text = LocalizationController.GetLocalizedString("Interface", "ItemList");
                }
            }
        }
        
        /// <summary>
        /// Chooses Image.FillMethod.Vertical or Horizontal for fill bars.
        /// </summary>
        public enum FillMode
        {
            Vertical,
            Horizontal
        }
        
        private enum ItemPanelConterMode
        {
            None,
            Standart
        }

        /// <summary>
        /// StandartText shows an "xN" counter object; FillImage drives an Image's fillAmount.
        /// </summary>
        public enum ItemPanelElementCounterMode
        {
            StandartText,
            FillImage
        }
        /// <summary>
        /// Caller-supplied description of one task; the panel moves TaskItemPanelObject into itself
        /// and later destroys it.
        /// </summary>
        public class ItemPanelElementInfo
        {
            public string TaskName;
            public int TaskGameObjectsCount;
            public GameObject TaskItemPanelObject;
            public ItemPanelElementCounterMode CounterMode;
            public Image FillImage;
            public FillMode FillMode;
            public bool IsRemoveFromPanelAfterFullFill;
        }

        /// <summary>
        /// True from a load until ClearItemPanel.
        /// </summary>
        public bool IsShown => _itemPanelConterMode != ItemPanelConterMode.None;
    }
}
