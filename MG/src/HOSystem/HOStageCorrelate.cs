/*
 * Runs a drag-and-drop matching stage. Each entry in TaskList has an item and a zone, and an item
 * counts as correct only when it sits on the zone at its own list index. Where each item sits is
 * not kept in fields. It is a six-bit number written to per-task save events, so counters, win
 * checks, inputs, hints and marks all re-read it through GetTaskPositionID. Init wires each item's
 * drag component to StartDragEvent and DropEvent. A drop records the new position, evicts any
 * other item from that zone and, on a match, passes the zone to HOManager.TaskFound; TaskFound
 * here looks the task up by that zone. LoadStage and CompletePreviousTasks rebuild the panel, item
 * positions and marks from the saved bits.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace HOSystem
{
    public class HOStageCorrelate : HOStageBase
    {
        /// <summary>
        /// One matching pair: the item at index i belongs on the zone of the entry at the same
        /// index i. The zone's own correct and wrong marks are shown depending on what lies on it.
        /// </summary>
        [Serializable]
        public class HOTaskDragDrop
        {
            public string TaskName;
            /// <summary>
            /// The draggable object. Init reads a DraggableObjectForStageCorrelate component from
            /// it, so it must be set and carry that component.
            /// </summary>
            public GameObject DropItemGameObjects;
            /// <summary>
            /// Target area tested for overlap in DropEvent. Its list index is the position ID saved
            /// for an item placed on it.
            /// </summary>
            public GameObject DropZoneGameObjects;
            /// <summary>
            /// Check mark shown while this entry's own item sits on this entry's zone; optional.
            /// </summary>
            public GameObject CorrectGameObjects;
            /// <summary>
            /// Cross shown on this zone while a different item sits on it; optional. It is looked
            /// up through the zone index, not the item.
            /// </summary>
            public GameObject WrongGameObjects;
            /// <summary>
            /// Object handed to the item panel as this task's entry when _panelMode is ItemPanel.
            /// </summary>
            public GameObject ItemPanelGameObjects;

            public HOTaskDragDrop(string name)
            {
                TaskName = name;
            }
        }

        /// <summary>
        /// Chooses which HUD panel reports progress. It also decides where UpdateInputs and
        /// GetHintInfo get the list of available tasks.
        /// </summary>
        [SerializeField] private PanelMode _panelMode = PanelMode.BigTextCounter;
        [SerializeField] private ItemPanelController.ItemPanelSettings _itemPanelCustomParameters = new ItemPanelController.ItemPanelSettings();

        /// <summary>
        /// Default twelve pairs. With six bits per task, saved positions run from -1 to 62, so the
        /// list can hold up to 63 entries.
        /// </summary>
        [SerializeField] public List<HOTaskDragDrop> TaskList = new List<HOTaskDragDrop>()
        {
            new HOTaskDragDrop("task_1"),
            new HOTaskDragDrop("task_2"),
            new HOTaskDragDrop("task_3"),
            new HOTaskDragDrop("task_4"),
            new HOTaskDragDrop("task_5"),
            new HOTaskDragDrop("task_6"),
            new HOTaskDragDrop("task_7"),
            new HOTaskDragDrop("task_8"),
            new HOTaskDragDrop("task_9"),
            new HOTaskDragDrop("task_10"),
            new HOTaskDragDrop("task_11"),
            new HOTaskDragDrop("task_12")
        };

        /// <summary>
        /// Number of save events per task; together they store the position ID plus one as a binary
        /// number from 0 to 63.
        /// </summary>
        private const int SAVE_BIT_PER_TASK_COUNT = 6;

        public enum PanelMode
        {
            TaskPanel = 1,
            ItemPanel = 2,
            BigTextCounter = 3
        }

        /// <summary>
        /// Starts every task hidden and non-interactive, then binds the drag callbacks. LoadStage
        /// and UpdateInputs later enable input only where allowed.
        /// </summary>
        public override void Init(HOController hOController)
        {
            base.Init(hOController);

            foreach (HOTaskDragDrop task in TaskList)
            {
                if (task.CorrectGameObjects != null)
                {
                    HOManager.SetVisibleGameObject(task.CorrectGameObjects, false);
                }
                if (task.WrongGameObjects != null)
                {
                    HOManager.SetVisibleGameObject(task.WrongGameObjects, false);
                }

                HOManager.SetInputGameObject(task.DropItemGameObjects, false);
                HOManager.SetInputGameObject(task.DropZoneGameObjects, false);

                // GetComponent returns null when the component is absent, and the next assignment
                // would then throw.
                DraggableObjectForStageCorrelate controller = task.DropItemGameObjects.GetComponent<DraggableObjectForStageCorrelate>();
                controller.StartDragEvent = StartDragEvent;
                controller.DropEvent = DropEvent;
                controller.Task = task;
            }
        }

        public override void LoadStage()
        {
            base.LoadStage();

            // Each mode shows a different panel. Whichever mode is set must match the branches in
            // UpdateInputs, TaskFound and CompletePreviousTasks, which query the same panel.
            if (_panelMode == PanelMode.TaskPanel)
            {
                InterfaceController.Instance.ShowPanelRequest("hoTaskPanel");

                List<HOTask> taskPanelInfo = new List<HOTask>();
                foreach (HOTaskDragDrop task in TaskList)
                {
                    // The task panel receives one placeholder slot per task, so each task reads as
                    // a single item to complete.
                    HOTask taskInfo = new HOTask(task.TaskName)
                    {
                        ListTaskGameObjects = new List<GameObject>() { null }
                    };
                    taskPanelInfo.Add(taskInfo);
                }

                HOManager.Instance.TaskPanel.LoadTaskPanel(_hOController.HOName, taskPanelInfo, _renamedPanelTitleKey, true, true);
            }
            else if (_panelMode == PanelMode.ItemPanel)
            {
                InterfaceController.Instance.ShowPanelRequest("hoItemPanel");

                List<ItemPanelController.ItemPanelElementInfo> itemPanelInfo = new List<ItemPanelController.ItemPanelElementInfo>();
                foreach (HOTaskDragDrop task in TaskList)
                {
                    // Count 1 because each task is finished by exactly one correct drop.
                    ItemPanelController.ItemPanelElementInfo info = new ItemPanelController.ItemPanelElementInfo
                    {
                        TaskName = task.TaskName,
                        TaskGameObjectsCount = 1,
                        TaskItemPanelObject = task.ItemPanelGameObjects
                    };

                    itemPanelInfo.Add(info);
                }

                HOManager.Instance.ItemPanel.LoadItemPanelWithoutCopy(_hOController.HOName, _itemPanelCustomParameters, itemPanelInfo, _renamedPanelTitleKey, true, true);
            }
            else if (_panelMode == PanelMode.BigTextCounter)
            {
                InterfaceController.Instance.ShowPanelRequest("hoTaskPanel");

                UpdateBigText();
            }

            // Lock state runs first, then UpdateInputs narrows input to available, unfinished
            // tasks.
            UpdateLockedTaskIndication();
            UpdateInputs();
        }

        public override int GetTotalValueForCounter()
        {
            return TaskList.Count;
        }

        /// <summary>
        /// Counts items on their own zone. Example: items 0 and 3 placed correctly and item 5 on
        /// zone 2 gives 2, because a wrong placement does not count.
        /// </summary>
        public override int GetCurrentValueForCounter()
        {
            int count = 0;
            foreach (HOTaskDragDrop task in TaskList)
            {
                if (IsTaskCorrectPosition(task))
                {
                    count++;
                }
            }

            return count;
        }

        public override int GetTotalCorrectClicksCount()
        {
            return GetTotalValueForCounter();
        }

        public override int GetCurrentCorrectClicksCount()
        {
            return GetCurrentValueForCounter();
        }

        /// <summary>
        /// Item and zone become interactive only if the panel lists the task as available and the
        /// item is not already correct. In BigTextCounter mode every task is available.
        /// </summary>
        public override void UpdateInputs()
        {
            List<string> availableTaskList = null;

            if (_panelMode == PanelMode.TaskPanel)
            {
                availableTaskList = HOManager.Instance.TaskPanel.GetAvailableTaskList();
            }
            else if (_panelMode == PanelMode.ItemPanel)
            {
                availableTaskList = HOManager.Instance.ItemPanel.GetAvailableTaskList();
            }
            else if (_panelMode == PanelMode.BigTextCounter)
            {
                availableTaskList = new List<string>();
                foreach (HOTaskDragDrop task in TaskList)
                {
                    availableTaskList.Add(task.TaskName);
                }
            }

            foreach (HOTaskDragDrop task in TaskList)
            {
                bool isInputEnabled = availableTaskList.Find(x => x == task.TaskName) != null && !IsTaskCorrectPosition(task);

                HOManager.SetInputGameObject(task.DropZoneGameObjects, isInputEnabled);
                HOManager.SetInputGameObject(task.DropItemGameObjects, isInputEnabled);
            }
        }

        /// <summary>
        /// Restores the scene from saved positions when re-entering. Every placed item is moved
        /// onto its zone and gets its mark, while unplaced items stay where they are.
        /// </summary>
        public override void CompletePreviousTasks(bool isWithChangesInPanel)
        {
            foreach (HOTaskDragDrop task in TaskList)
            {
                int id = GetTaskPositionID(task);
                if (id != -1)
                {
                    // Only x and y are copied from the zone, so the item keeps its own z and draw
                    // depth.
                    Vector3 taskDropItemNewPosition = task.DropItemGameObjects.transform.position;
                    taskDropItemNewPosition.x = TaskList[id].DropZoneGameObjects.transform.position.x;
                    taskDropItemNewPosition.y = TaskList[id].DropZoneGameObjects.transform.position.y;
                    task.DropItemGameObjects.transform.position = taskDropItemNewPosition;

                    if (task.CorrectGameObjects != null)     // анимация завершённой таски в зоне (галочка)
                    {
                        HOManager.SetVisibleGameObject(task.CorrectGameObjects, IsTaskCorrectPosition(task));
                    }

                    // The cross belongs to the zone the item sits on, not to the item's own entry.
                    GameObject wrongGameObject = TaskList[GetTaskPositionID(task)].WrongGameObjects;   // анимация незавершённой таски в зоне (красный крест)
                    if (!IsTaskCorrectPosition(task) && wrongGameObject != null)
                    {
                        HOManager.SetVisibleGameObject(wrongGameObject, true);
                    }
                    // Correct items are frozen. The panel is only updated when the caller asks for
                    // panel changes.
                    if (IsTaskCorrectPosition(task))     // очистка ввода
                    {
                        HOManager.SetInputGameObject(task.DropZoneGameObjects, false);
                        HOManager.SetInputGameObject(task.DropItemGameObjects, false);

                        if (isWithChangesInPanel)
                        {
                            if (_panelMode == PanelMode.TaskPanel)
                            {
                                HOManager.Instance.TaskPanel.CompleteTask(task.TaskName);
                            }
                            else if (_panelMode == PanelMode.ItemPanel)
                            {
                                HOManager.Instance.ItemPanel.CompleteTask(task.TaskName, false);
                            }
                            else if (_panelMode == PanelMode.BigTextCounter)
                            {
                                UpdateBigText();
                            }
                        }
                    }
                }
            }

            base.CompletePreviousTasks(isWithChangesInPanel);
        }

        /// <summary>
        /// Receives the zone of a correctly matched entry, as sent from DropEvent, and finds the
        /// task whose zone it is.
        /// </summary>
        public override void TaskFound(GameObject taskGameObject, Action functionEnd)
        {
            HOTaskDragDrop task = TaskList.Find(s => s.DropZoneGameObjects == taskGameObject);

            OnTaskComplete();

            UpdateLockedTaskIndication();

            StaticInstance<AudioSystem>.Instance.PlayEffectSound(CommonSounds.hide_sfx);     // звук, когда предмет в правильном месте

            if (_panelMode == PanelMode.TaskPanel)
            {
                HOManager.Instance.TaskPanel.CompleteTask(task.TaskName);
            }
            else if (_panelMode == PanelMode.ItemPanel)
            {
                HOManager.Instance.ItemPanel.CompleteTask(task.TaskName, true);
            }
            else if (_panelMode == PanelMode.BigTextCounter)
            {
                UpdateBigText();
            }

            functionEnd.Invoke();
        }

        /// <summary>
        /// Two passes. First every unfinished task is locked in the panel and its item made
        /// undraggable. Then, only when no note is open and no zone is active, the same tasks are
        /// unlocked and their items made draggable again. Correct tasks are never touched here.
        /// </summary>
        public override void UpdateLockedTaskIndication()
        {
            foreach (HOTaskDragDrop task in TaskList)
            {
                if (!IsTaskCorrectPosition(task))
                {
                    if (_panelMode == PanelMode.TaskPanel)
                    {
                        HOManager.Instance.TaskPanel.SetTaskLock(task.TaskName);
                    }
                    else if (_panelMode == PanelMode.ItemPanel)
                    {
                        HOManager.Instance.ItemPanel.SetTaskLock(task.TaskName);
                    }

                    HOManager.SetInputGameObject(task.DropItemGameObjects, false);
                }
            }

            // Выполнено с учётом зон
            if (HOManager.CurrentOpenedNote == null && PlayerInfo.Instance.ActiveZone == null)
            {
                foreach (HOTaskDragDrop task in TaskList)
                {
                    if (!IsTaskCorrectPosition(task))
                    {
                        if (_panelMode == PanelMode.TaskPanel)
                        {
                            HOManager.Instance.TaskPanel.SetTaskUnlock(task.TaskName);
                        }
                        else if (_panelMode == PanelMode.ItemPanel)
                        {
                            HOManager.Instance.ItemPanel.SetTaskUnlock(task.TaskName);
                        }

                        HOManager.SetInputGameObject(task.DropItemGameObjects, true);
                    }
                }
            }
        }

        /// <summary>
        /// True only when every item is on its own zone; an empty TaskList also counts as won.
        /// </summary>
        public override bool IsWin()
        {
            bool isFind = true;
            foreach (HOTaskDragDrop task in TaskList)
            {
                if (!IsTaskCorrectPosition(task))
                {
                    isFind = false;
                    break;
                }
            }

            return isFind;
        }

        public override void WinStage(Action functionEnd)
        {
            base.WinStage(functionEnd);
        }

        /// <summary>
        /// Builds one [item, zone] pair per available, unfinished task, in list order, and lets
        /// HOManager.GetOneHintVariant choose from them.
        /// </summary>
        public override List<GameObject> GetHintInfo()
        {
            List<List<GameObject>> hintObjects = new List<List<GameObject>>();

            List<string> availableTaskList = null;

            if (_panelMode == PanelMode.TaskPanel)
            {
                availableTaskList = HOManager.Instance.TaskPanel.GetAvailableTaskList();
            }
            else if (_panelMode == PanelMode.ItemPanel)
            {
                availableTaskList = HOManager.Instance.ItemPanel.GetAvailableTaskList();
            }
            else if (_panelMode == PanelMode.BigTextCounter)
            {
                availableTaskList = new List<string>();
                foreach (HOTaskDragDrop task in TaskList)
                {
                    availableTaskList.Add(task.TaskName);
                }
            }

            foreach (HOTaskDragDrop task in TaskList)
            {
                if (availableTaskList.Find(x => x == task.TaskName) != null && !IsTaskCorrectPosition(task))
                {
                    List<GameObject> taskObjectList = new List<GameObject>();
                    taskObjectList.Add(task.DropItemGameObjects);
                    taskObjectList.Add(task.DropZoneGameObjects);
                    hintObjects.Add(taskObjectList);
                }
            }

            return HOManager.GetOneHintVariant(hintObjects, true);
        }

        /// <summary>
        /// Lists six keys per task, ordered by task and then by bit index. The twelve default tasks
        /// give 72 keys.
        /// </summary>
        public override List<string> GetIDListForSaveInBit()
        {
            List<string> locs = new List<string>();
            foreach (HOTaskDragDrop task in TaskList)
            {
                for (int i = 0; i < SAVE_BIT_PER_TASK_COUNT; i++)
                {
                    locs.Add(StageName + "_" + task.TaskName + i.ToString());
                }
            }

            return locs;
        }

        /// <summary>
        /// Fills the localized template's placeholders. &lt;count1&gt; is placed correctly,
        /// &lt;count2&gt; is the total and &lt;count3&gt; is the remaining count. Example: 12 tasks
        /// with 3 correct gives 3, 12 and 9, all tagged active. Once all 12 are correct it gives
        /// 12, 12 and 0 tagged complete.
        /// </summary>
        private void UpdateBigText()
        {
            string text = LocalizationController.GetLocalizedString("level_ho_tasks", "tsk_" + _hOController.HOName + "_" + StageName);
            int taskActiveCount = 0;
            foreach (HOTaskDragDrop task in TaskList)
            {
                if (!IsTaskCorrectPosition(task))
                {
                    taskActiveCount++;
                }
            }

            string dynamicTextColor = "complete";
            if (taskActiveCount > 0)
            {
                dynamicTextColor = "active";
            }

            text = text.Replace("<count1>", "<type=" + dynamicTextColor + ">" + (TaskList.Count - taskActiveCount).ToString() + "</type>");
            text = text.Replace("<count2>", "<type=" + dynamicTextColor + ">" + TaskList.Count.ToString() + "</type>");
            text = text.Replace("<count3>", "<type=" + dynamicTextColor + ">" + taskActiveCount.ToString() + "</type>");
            HOManager.Instance.TaskPanel.ShowBigText(text, _renamedPanelTitleKey);
        }

        /// <summary>
        /// A task is correct only when its saved position equals its own index. An unplaced item
        /// reads -1, which never matches an index.
        /// </summary>
        private bool IsTaskCorrectPosition(HOTaskDragDrop task)
        {
            return GetTaskPositionID(task) == TaskList.IndexOf(task);
        }

        /// <summary>
        /// Reads the six events as binary, with event i worth 2^i, and subtracts one. Example:
        /// events 0 and 2 set gives 1+4=5, so position 4. No events set gives 0, so -1, meaning not
        /// on any zone.
        /// </summary>
        private int GetTaskPositionID(HOTaskDragDrop task)
        {
            int id = 0;
            int bit = 1;
            for (int i = 0; i < SAVE_BIT_PER_TASK_COUNT; i++)
            {
                if (IsEventDone(task.TaskName + i.ToString()))
                {
                    id += bit;
                }
                bit *= 2;
            }

            return id - 1;
        }

        /// <summary>
        /// Stores positionID+1 so that -1 is written as all six events cleared. Example: position 4
        /// becomes 5, which sets events 0 and 2 and clears 1, 3, 4 and 5.
        /// </summary>
        private void SetTaskPositionID(HOTaskDragDrop task, int positionID)
        {
            positionID++;   // -1 не нужен, но выравнивание в GetTaskPositionID должно быть общим
            if (positionID > Math.Pow(2, SAVE_BIT_PER_TASK_COUNT))
            {
                Debug.LogWarning("ID is too big for save in " + SAVE_BIT_PER_TASK_COUNT.ToString() + " bit!");
            }

            // Every slot is written, set or cleared, so no bit from an older position survives.
            for (int i = 0; i < SAVE_BIT_PER_TASK_COUNT; i++)
            {
                if (BitOperations.Contains(positionID, Bits.GetBit(i)))
                {
                    SetEventDone(task.TaskName + i.ToString());
                }
                else
                {
                    SetEventUndone(task.TaskName + i.ToString());
                }
            }
        }

        /// <summary>
        /// Returns the first task whose saved position is this zone's index, or null if the zone is
        /// empty.
        /// </summary>
        private HOTaskDragDrop GetTaskItemOnThisZone(HOTaskDragDrop zone)
        {
            HOTaskDragDrop task = null;

            int zonePositionID = TaskList.IndexOf(zone);
            for (int i = 0; i < TaskList.Count; i++)
            {
                if (GetTaskPositionID(TaskList[i]) == zonePositionID)
                {
                    task = TaskList[i];
                    break;
                }
            }

            return task;
        }

        /// <summary>
        /// Picking an item up clears both marks tied to where it lay: its own check mark and the
        /// cross on the zone it occupied. The saved position itself is only rewritten in DropEvent.
        /// </summary>
        private void StartDragEvent(DraggableObjectForStageCorrelate draggableObject)
        {
            if (draggableObject.Task.CorrectGameObjects != null)     // анимация завершённой таски в зоне (галочка)
            {
                HOManager.SetVisibleGameObject(draggableObject.Task.CorrectGameObjects, false);
            }

            if (GetTaskPositionID(draggableObject.Task) != -1) // анимация незавершённой таски в зоне (красный крест)
            {
                GameObject wrongGameObject = TaskList[GetTaskPositionID(draggableObject.Task)].WrongGameObjects;
                if (wrongGameObject != null)
                {
                    HOManager.SetVisibleGameObject(wrongGameObject, false);
                }
            }
        }

        /// <summary>
        /// Resolves a drop. The first zone in list order that overlaps the item wins. The saved
        /// positions of the item and of any displaced occupant are updated before the move
        /// animation, and marks and task completion follow in its callback.
        /// </summary>
        private void DropEvent(DraggableObjectForStageCorrelate draggableObject)
        {
            HOTaskDragDrop dropPlace = null;

            for (int i = 0; i < TaskList.Count; i++)
            {
                if (DraggableObjectsController.IsGameObjectsIntersects(draggableObject.gameObject, TaskList[i].DropZoneGameObjects))
                {
                    dropPlace = TaskList[i];
                    break;
                }
            }

            // With no zone hit, IndexOf(null) is -1, which differs from any real index, so a miss
            // is never correct.
            bool isCorrectPlace = TaskList.IndexOf(draggableObject.Task) == TaskList.IndexOf(dropPlace); // перетащили предмет на правильное место

            HOTaskDragDrop taskItemOnThisZone = null;
            if (dropPlace != null)
            {
                taskItemOnThisZone = GetTaskItemOnThisZone(dropPlace);
                // Another item already on the target zone is picked up by its drag component and
                // marked unplaced, so one zone holds at most one item. Dropping an item back on
                // its own zone skips this.
                if (taskItemOnThisZone != null && taskItemOnThisZone != draggableObject.Task)
                {
                    taskItemOnThisZone.DropItemGameObjects.GetComponent<DraggableObjectForStageCorrelate>().StartDrag();
                    SetTaskPositionID(taskItemOnThisZone, -1);
                }

                SetTaskPositionID(draggableObject.Task, TaskList.IndexOf(dropPlace));
                // Input on the zone and item is off during the move. The callback turns it back on
                // only for a wrong placement.
                HOManager.SetInputGameObject(dropPlace.DropZoneGameObjects, false);
                HOManager.SetInputGameObject(draggableObject.Task.DropItemGameObjects, false);
            }
            else
            {
                // A drop outside every zone clears the saved position, so the item reads as
                // unplaced.
                SetTaskPositionID(draggableObject.Task, -1);
            }

            draggableObject.EndDragAndMoveToPosition(dropPlace != null ? dropPlace.DropZoneGameObjects : null, () =>   // перетаскиваемый предмет встаёт в правильную/неправильную зону
            {
                if (dropPlace != null)
                {
                    // A correct drop goes through HOManager.TaskFound with the task's own zone,
                    // which is the object TaskFound in this class looks up.
                    if (isCorrectPlace)     // если перетаскиваемый предмет в правильной зоне
                    {
                        HOManager.TaskFound(draggableObject.Task.DropZoneGameObjects);
                    }
                    else     // если предмет в неправильной зоне
                    {
                        HOManager.SetInputGameObject(dropPlace.DropZoneGameObjects, true);
                        HOManager.SetInputGameObject(draggableObject.Task.DropItemGameObjects, true);
                    }


                    // отображение анимаций в зависимости от того, правильная ли зона или неправильная
                    if (isCorrectPlace && draggableObject.Task.CorrectGameObjects != null)     // анимация завершённой таски в зоне (галочка)
                    {
                        HOManager.SetVisibleGameObject(draggableObject.Task.CorrectGameObjects, true);
                    }

                    if (!isCorrectPlace && dropPlace.WrongGameObjects != null)     // анимация незавершённой таски в зоне (красный крест)
                    {
                        HOManager.SetVisibleGameObject(dropPlace.WrongGameObjects, true);
                    }
                }
            });
        }
    }
}
