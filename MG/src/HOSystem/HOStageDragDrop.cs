/*
 * Runs a hidden-object stage in which each task is finished by dragging an item onto its drop
 * zone, and keeps the chosen panel (task list, item panel or counter text) in step with progress.
 * Init turns off every task's input. LoadStage fills the panel, then UpdateInputs and
 * UpdateLockedTaskIndication decide which tasks and marks can be used. Progress is stored as done
 * events keyed by each drop zone's name and each mark's name, and the counters, win check, hints
 * and save IDs all read those events. TaskFound and MarkExecute record new events and refresh
 * inputs and locks, while CompletePreviousTasks replays events already done onto the scene.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace HOSystem
{
    /// <summary>
    /// Tasks are tied to events only through DropZoneGameObjects, so each task needs a drop zone
    /// whose name is unique in the stage. Most methods read that name without a null check.
    /// </summary>
    public class HOStageDragDrop : HOStageBase
    {
        /// <summary>
        /// Chooses which UI shows progress. Members start at 1, so ItemPanel is 2 and
        /// BigTextCounter is 3, and Unity stores the serialized field as that number.
        /// </summary>
        public enum PanelMode
        {
            TaskPanel = 1,
            ItemPanel,
            BigTextCounter
        }

        /// <summary>
        /// One drag-drop task: the item to drag, the zone it must reach, an optional object shown
        /// on completion and the object drawn in the item panel.
        /// </summary>
        [Serializable]
        public class HOTaskDragDrop
        {
            public string TaskName;
            public GameObject DropItemGameObjects;
            public GameObject DropZoneGameObjects;
            public GameObject CompletedGameObjects;
            public GameObject ItemPanelGameObjects;

            /// <summary>
            /// Only the name is set here; the object fields are filled from the serialized data.
            /// </summary>
            public HOTaskDragDrop(string name)
            {
                TaskName = name;
            }
        }

        /// <summary>
        /// Read only by GetHintInfo, as a fallback source of hint positions when no direct hint is
        /// found; may be null.
        /// </summary>
        public HOPagesBase PageComponent;

        /// <summary>
        /// Defaults to ItemPanel and picks the branch taken in every panel-related method below.
        /// </summary>
        [SerializeField] private PanelMode _panelMode = PanelMode.ItemPanel;
        [SerializeField] private ItemPanelController.ItemPanelSettings _itemPanelCustomParameters = new ItemPanelController.ItemPanelSettings();

        /// <summary>
        /// The default holds twelve named tasks with no objects, so each entry needs its objects
        /// assigned before Init runs.
        /// </summary>
        [SerializeField] public List<HOTaskDragDrop> TaskList = new List<HOTaskDragDrop>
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
        /// Marks gate tasks: while a mark's event is not done, the objects in its UnlockObjects get
        /// no input and their tasks show as locked.
        /// </summary>
        public List<HOMark> MarkList;

        #region stage section

        /// <summary>
        /// Puts the stage in a waiting state: base setup first, then all task and mark inputs off,
        /// so nothing can be dragged before LoadStage.
        /// </summary>
        public override void Init(HOController hOController)
        {
            base.Init(hOController);

            // Every task gets its inputs turned off until LoadStage, and a completed object, if
            // any, is hidden.
            foreach (HOTaskDragDrop task in TaskList)
            {
                HOManager.SetInputGameObject(task.DropItemGameObjects, false);
                HOManager.SetInputGameObject(task.DropZoneGameObjects, false);
                if (task.CompletedGameObjects != null)
                {
                    HOManager.SetVisibleGameObject(task.CompletedGameObjects, false);
                }
            }

            foreach (HOMark mark in MarkList)
            {
                mark.UpdateInput(false);
            }
        }

        /// <summary>
        /// Shows the panel matching _panelMode, fills it with one entry per task, then works out
        /// inputs and locks.
        /// </summary>
        public override void LoadStage()
        {
            base.LoadStage();

            if (_panelMode == PanelMode.TaskPanel)
            {
                InterfaceController.Instance.ShowPanelRequest("hoTaskPanel", null);

                List<HOTask> taskList = new List<HOTask>();
                foreach (HOTaskDragDrop item in TaskList)
                {
                    // Each HOTask gets a one-element list holding null, so the panel counts one
                    // object per task without referencing the drop zone.
                    HOTask task = new HOTask(item.TaskName) { ListTaskGameObjects = new List<GameObject> { null } };
                    taskList.Add(task);
                }

                HOManager.Instance.TaskPanel.LoadTaskPanel(_hOController.HOName, taskList, _renamedPanelTitleKey, true, true);

            }
            else if (_panelMode == PanelMode.ItemPanel)
            {
                InterfaceController.Instance.ShowPanelRequest("hoItemPanel", null);

                List<ItemPanelController.ItemPanelElementInfo> itemPanelInfoList = new List<ItemPanelController.ItemPanelElementInfo>();
                foreach (HOTaskDragDrop item in TaskList)
                {
                    // A TaskGameObjectsCount of 1 matches one drop per task; the panel draws the
                    // task's ItemPanelGameObjects.
                    ItemPanelController.ItemPanelElementInfo itemPanelInfo = new ItemPanelController.ItemPanelElementInfo
                    {
                        TaskName = item.TaskName,
                        TaskGameObjectsCount = 1,
                        TaskItemPanelObject = item.ItemPanelGameObjects
                    };
                    itemPanelInfoList.Add(itemPanelInfo);
                }

                HOManager.Instance.ItemPanel.LoadItemPanelWithoutCopy(_hOController.HOName, null, itemPanelInfoList, _renamedPanelTitleKey, true, true);
            }
            else if (_panelMode == PanelMode.BigTextCounter)
            {
                // The counter text lives in the task panel, so that panel is shown and then filled
                // by UpdateBigText instead of a task list.
                InterfaceController.Instance.ShowPanelRequest("hoTaskPanel", null);

                UpdateBigText();
            }

            // Turns every task on first; UpdateInputs right after narrows this to tasks that are
            // available, not done and not gated by a mark, so these steps must stay in this order.
            foreach (HOTaskDragDrop task in TaskList)
            {
                HOManager.SetInputGameObject(task.DropItemGameObjects, true);
                HOManager.SetInputGameObject(task.DropZoneGameObjects, true);
            }

            UpdateInputs();
            UpdateLockedTaskIndication();
        }

        #endregion

        /// <summary>
        /// The total is the task count; marks are not counted.
        /// </summary>
        public override int GetTotalValueForCounter()
        {
            return TaskList.Count;
        }

        /// <summary>
        /// Counts tasks whose drop zone event is done. With 12 tasks and 3 drops made, the counter
        /// reads 3 of 12.
        /// </summary>
        public override int GetCurrentValueForCounter()
        {
            int currentValue = 0;

            foreach (HOTaskDragDrop task in TaskList)
            {
                if (IsEventDone(task.DropZoneGameObjects.name))
                {
                    currentValue += 1;
                }
            }

            return currentValue;
        }

        /// <summary>
        /// Correct clicks here are drag-drop completions, so both click counts reuse the counter
        /// values.
        /// </summary>
        public override int GetTotalCorrectClicksCount()
        {
            return GetTotalValueForCounter();
        }

        public override int GetCurrentCorrectClicksCount()
        {
            return GetCurrentValueForCounter();
        }

        #region inputs

        public override void UpdateInputs()
        {
            // Available names come from the panel in use; in BigTextCounter mode every task is
            // treated as available.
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
                // A task gets input only when it is both available and not done; if either check
                // fails, its zone and item lose input.
                bool isAvailableTask = availableTaskList.Find(x => x == task.TaskName) != null;

                if (!IsEventDone(task.DropZoneGameObjects.name) & isAvailableTask)
                {
                    HOManager.SetInputGameObject(task.DropZoneGameObjects, true);
                    HOManager.SetInputGameObject(task.DropItemGameObjects, true);
                }
                else
                {
                    HOManager.SetInputGameObject(task.DropZoneGameObjects, false);
                    HOManager.SetInputGameObject(task.DropItemGameObjects, false);
                }
            }

            // Runs after the task loop so a mark that is not done can switch off the unlock
            // objects it gates, overriding input turned on above. The mark itself gets input only
            // when no other mark locks it. Done marks are left unchanged.
            foreach (HOMark mark in MarkList)
            {
                if (!IsEventDone(mark.MarkName))
                {
                    foreach (GameObject obj in mark.UnlockObjects)
                    {
                        HOManager.SetInputGameObject(obj, false);
                    }

                    if (!HOManager.IsMarkLockedByOtherMarks(mark, MarkList, this))
                    {
                        mark.UpdateInput(true);
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Restores the scene for events already done, for example after loading progress, without
        /// playing the find sequence of TaskFound.
        /// </summary>
        public override void CompletePreviousTasks(bool isWithChangesInPanel)
        {
            foreach (HOTaskDragDrop task in TaskList)
            {
                if (IsEventDone(task.DropZoneGameObjects.name))
                {
                    // A done task ends with zone and item hidden and without input, and its
                    // completed object shown if one is set.
                    HOManager.SetVisibleGameObject(task.DropZoneGameObjects, false);
                    HOManager.SetInputGameObject(task.DropZoneGameObjects, false);

                    HOManager.SetVisibleGameObject(task.DropItemGameObjects, false);
                    HOManager.SetInputGameObject(task.DropItemGameObjects, false);

                    if (task.CompletedGameObjects != null)
                    {
                        HOManager.SetVisibleGameObject(task.CompletedGameObjects, true);
                    }

                    // If the drop zone carries an OnHOSpriteFoundClickEvent, its extra hide
                    // effects are loaded as well.
                    OnHOSpriteFoundClickEvent effectComponent = task.DropZoneGameObjects.GetComponent<OnHOSpriteFoundClickEvent>();
                    if (effectComponent != null)
                    {
                        effectComponent.LoadAdditionalHideEffects();
                    }

                    // The panel changes only when asked to. In BigTextCounter mode the text is
                    // rebuilt once for each done task.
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

            // Done marks are looked up by name plus a suffix. GameObject.Find returns only active
            // objects, so an inactive one is skipped. A found object loses input, and its action
            // steps run again through Executor.Load to restore their result.
            foreach (HOMark mark in MarkList)
            {
                if (IsEventDone(mark.MarkName))
                {
                    if (mark.MarkType == HOMARKTYPE.CLICK)
                    {
                        GameObject objectMarkForClick = GameObject.Find(mark.MarkName + "ClickZone");
                        if (objectMarkForClick)
                        {
                            HOManager.SetInputGameObject(objectMarkForClick, false);
                            Executor.Load(objectMarkForClick.GetComponent<OnClickEvent>().ActionSteps, null);
                        }
                    }
                    else if (mark.MarkType == HOMARKTYPE.DRAGDROP)
                    {
                        GameObject objectMarkForDrag = GameObject.Find(mark.MarkName + "DropItem");
                        if (objectMarkForDrag)
                        {
                            HOManager.SetInputGameObject(objectMarkForDrag, false);
                            Executor.Load(objectMarkForDrag.GetComponent<HOMarkActionSteps>().ActionSteps, null);
                        }
                    }
                }
            }

            // Base runs last, after this stage's objects reflect the stored events.
            base.CompletePreviousTasks(isWithChangesInPanel);
        }

        /// <summary>
        /// Called with the drop zone that received its item. Its name is recorded as a done event,
        /// and the task is found by that same object, so taskGameObject must be one of the drop
        /// zones: Find returns null otherwise, and task.TaskName is read right away.
        /// </summary>
        public override void TaskFound(GameObject taskGameObject, Action functionEnd)
        {
            SetEventDone(taskGameObject.name);
            OnTaskComplete();

            HOTaskDragDrop task = TaskList.Find(s => s.DropZoneGameObjects == taskGameObject);
            string taskName = task.TaskName;

            // Bundles the hide sound, the hide effect (which is handed functionEnd) and the panel
            // update. It is invoked last, after lock states are refreshed.
            Action actionFunctionCallback = () =>
            {
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(CommonSounds.hide_sfx);
                HOManager.HideSpriteWithFx(taskGameObject, functionEnd);

                HOManager.SetVisibleGameObject(taskGameObject, false);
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
            };

            // The completed object appears and zone input stops before the lock refresh, which
            // skips done zones.
            if (task.CompletedGameObjects != null)
            {
                HOManager.SetVisibleGameObject(task.CompletedGameObjects, true);
            }
            HOManager.SetInputGameObject(taskGameObject, false);

            // Update locked tasks
            UpdateLockedTaskIndication();

            // Action
            actionFunctionCallback.Invoke();
        }

        public override void MarkExecute(string markName)
        {
            // Names not in MarkList are ignored, so marks of other stages leave this stage's
            // events unchanged. After recording, inputs and locks are refreshed, since the mark
            // may free gated tasks.
            if (MarkList.Find(x => x.MarkName == markName) != null)
            {
                SetEventDone(markName);
                UpdateInputs();
                UpdateLockedTaskIndication();
            }
        }

        /// <summary>
        /// Sets lock state in the task or item panel; BigTextCounter mode makes no panel calls
        /// here. The first step locks every task that is not done.
        /// </summary>
        public override void UpdateLockedTaskIndication()
        {
            foreach (HOTaskDragDrop task in TaskList)
            {
                if (!IsEventDone(task.DropZoneGameObjects.name))
                {
                    if (_panelMode == PanelMode.TaskPanel)
                    {
                        HOManager.Instance.TaskPanel.SetTaskLock(task.TaskName);
                    }
                    else if (_panelMode == PanelMode.ItemPanel)
                    {
                        HOManager.Instance.ItemPanel.SetTaskLock(task.TaskName);
                    }
                }
            }

            // The second step unlocks tasks that are not done and are active in the hierarchy. If
            // a note is open, or the active zone is a ZZController, that zone's HOZoneComponent
            // limits unlocking to drop zones inside it; otherwise every such task is unlocked.
            HOZoneComponent HOZoneComponet = null;
            if (HOManager.CurrentOpenedNote != null)
            {
                HOZoneComponet = HOManager.CurrentOpenedNote.GetComponent<HOZoneComponent>();
            }
            else if (PlayerInfo.Instance.ActiveZone != null && PlayerInfo.Instance.ActiveZone is ZZController zz)
            { 
                HOZoneComponet = zz.Gate.GetComponent<HOZoneComponent>();
            }
            if (HOZoneComponet != null)
            {
                foreach (HOTaskDragDrop task in TaskList)
                {
                    if (IsEventDone(task.DropZoneGameObjects.name))
                        continue;

                    if (!task.DropZoneGameObjects.activeInHierarchy)
                        continue;

                    if (HOZoneComponet.IsGameObjectsInThisZone(new List<GameObject> { task.DropZoneGameObjects }))
                    {
                        if (_panelMode == PanelMode.TaskPanel)
                        {
                            HOManager.Instance.TaskPanel.SetTaskUnlock(task.TaskName);
                        }
                        else if (_panelMode == PanelMode.ItemPanel)
                        {
                            HOManager.Instance.ItemPanel.SetTaskUnlock(task.TaskName);
                        }
                    }
                }
            }
            else
            {
                foreach (HOTaskDragDrop task in TaskList)
                {
                    if (IsEventDone(task.DropZoneGameObjects.name))
                        continue;

                    if (!task.DropZoneGameObjects.activeInHierarchy)
                        continue;

                    if (_panelMode == PanelMode.TaskPanel)
                    {
                        HOManager.Instance.TaskPanel.SetTaskUnlock(task.TaskName);
                    }
                    else if (_panelMode == PanelMode.ItemPanel)
                    {
                        HOManager.Instance.ItemPanel.SetTaskUnlock(task.TaskName);
                    }
                }
            }

            // The last step relocks tasks whose drop zone or drop item is an unlock object of a
            // mark not yet done, so mark gating overrides the zone rules above.
            foreach (HOMark mark in MarkList)
            {
                if (!IsEventDone(mark.MarkName))
                {
                    foreach (GameObject obj in mark.UnlockObjects)
                    {
                        HOTaskDragDrop taskDropZone = GetTaskByTaskDropZone(obj);
                        if (taskDropZone != null)
                        {
                            if (_panelMode == PanelMode.TaskPanel)
                            {
                                HOManager.Instance.TaskPanel.SetTaskLock(taskDropZone.TaskName);
                            }
                            else if (_panelMode == PanelMode.ItemPanel)
                            {
                                HOManager.Instance.ItemPanel.SetTaskLock(taskDropZone.TaskName);
                            }
                        }

                        HOTaskDragDrop taskDropItem = GetTaskByTaskDropItem(obj);
                        if (taskDropItem != null)
                        {
                            if (_panelMode == PanelMode.TaskPanel)
                            {
                                HOManager.Instance.TaskPanel.SetTaskLock(taskDropItem.TaskName);
                            }
                            else if (_panelMode == PanelMode.ItemPanel)
                            {
                                HOManager.Instance.ItemPanel.SetTaskLock(taskDropItem.TaskName);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True only when every task's drop zone event is done; an empty TaskList counts as a win.
        /// Marks do not affect the result.
        /// </summary>
        public override bool IsWin()
        {
            bool isWin = true;

            foreach (HOTaskDragDrop task in TaskList)
            {
                if (!IsEventDone(task.DropZoneGameObjects.name))
                {
                    isWin = false;
                    break;
                }
            }

            return isWin;
        }

        public override void WinStage(Action functionEnd)
        {
            base.WinStage(functionEnd);
        }

        #region hint section

        /// <summary>
        /// Builds one hint action per usable task (available, not done, neither zone nor item gated
        /// by a mark) that points at both item and zone, plus one per mark that is not done and not
        /// locked by other marks.
        /// </summary>
        public override List<GameObject> GetHintInfo()
        {
            List<List<GameObject>> possibleHintGameObjects = new List<List<GameObject>>();
            List<HOHintAction> hintActionList = new List<HOHintAction>();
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
                bool isAvailableTask = availableTaskList.Find(x => x == task.TaskName) != null;
                if (!isAvailableTask)
                    continue;

                if (IsEventDone(task.DropZoneGameObjects.name))
                    continue;

                if (HOManager.IsGameObjectLockedByMarks(task.DropZoneGameObjects, MarkList, this))
                    continue;

                if (HOManager.IsGameObjectLockedByMarks(task.DropItemGameObjects, MarkList, this))
                    continue;

                HOHintAction taskDropHintAction = new HOHintAction();
                taskDropHintAction.ObjectsForCheckIsAvailable.Add(task.DropItemGameObjects);
                taskDropHintAction.ObjectsForCheckIsAvailable.Add(task.DropZoneGameObjects);
                taskDropHintAction.ObjectsForShowHintPoint.Add(task.DropItemGameObjects);
                taskDropHintAction.ObjectsForShowHintPoint.Add(task.DropZoneGameObjects);
                hintActionList.Add(taskDropHintAction);
            }

            foreach (HOMark mark in MarkList)
            {
                if (IsEventDone(mark.MarkName))
                    continue;

                if (HOManager.IsMarkLockedByOtherMarks(mark, MarkList, this))
                    continue;

                HOHintAction markHintAction = new HOHintAction();
                markHintAction.ObjectsForCheckIsAvailable.AddRange(mark.GetHintGameobjects());
                markHintAction.ObjectsForShowHintPoint.AddRange(mark.GetHintGameobjects());
                hintActionList.Add(markHintAction);
            }

            // HOManager turns the actions into candidate object lists for this controller.
            possibleHintGameObjects.AddRange(HOManager.GetListHintGameObjectsForAvailableActionList(hintActionList, _hOController));

            // No tasks & links. Find any etc. task on page
            if (possibleHintGameObjects.Count == 0 && PageComponent != null)
            {
                // With no candidate found, each available unfinished task is hinted through
                // PageComponent instead, using the top zone that holds its drop zone, or the drop
                // zone itself when no zone holds it.
                List<GameObject> possibleHintTaskObjects = new List<GameObject>();

                foreach (HOTaskDragDrop task in TaskList)
                {
                    bool isAvailableTask = availableTaskList.Find(x => x == task.TaskName) != null;

                    if (!IsEventDone(task.DropZoneGameObjects.name) & isAvailableTask)
                    {
                        HOZoneComponent lockObjectHOZone = _hOController.GetTopZoneForGameObject(
                            new List<GameObject> { task.DropZoneGameObjects }
                        );
                        if (lockObjectHOZone == null)
                        {
                            possibleHintTaskObjects.Add(task.DropZoneGameObjects);
                        }
                        else
                        {
                            possibleHintTaskObjects.Add(lockObjectHOZone.gameObject);
                        }
                    }
                }

                possibleHintGameObjects.AddRange(PageComponent.GetHintPositionsForObjects(possibleHintTaskObjects));
            }

            // HOManager picks one hint from all candidates collected above.
            return HOManager.GetOneHintVariant(possibleHintGameObjects, true);
        }

        #endregion

        /// <summary>
        /// Lists the event IDs kept for this stage, tasks first and then marks, each prefixed with
        /// StageName and an underscore. A stage named S with drop zone Box gives S_Box.
        /// </summary>
        public override List<string> GetIDListForSaveInBit()
        {
            List<string> _IDList = new List<string>();
            foreach (HOTaskDragDrop task in TaskList)
            {
                _IDList.Add(StageName + "_" + task.DropZoneGameObjects.name);
            }

            foreach (HOMark mark in MarkList)
            {
                _IDList.Add(StageName + "_" + mark.MarkName);
            }
            return _IDList;
        }

        #region internal

        /// <summary>
        /// Linear search returning the first task whose drop zone is the given object, or null.
        /// UpdateLockedTaskIndication uses it to map mark unlock objects to tasks.
        /// </summary>
        private HOTaskDragDrop GetTaskByTaskDropZone(GameObject taskObject)
        {
            for (int i = 0; i < TaskList.Count; i++)
            {
                if (TaskList[i].DropZoneGameObjects == taskObject)
                {
                    return TaskList[i];
                }
            }

            return null;
        }
        /// <summary>
        /// Same search, matched on the drop item instead of the drop zone.
        /// </summary>
        private HOTaskDragDrop GetTaskByTaskDropItem(GameObject taskObject)
        {
            for (int i = 0; i < TaskList.Count; i++)
            {
                if (TaskList[i].DropItemGameObjects == taskObject)
                {
                    return TaskList[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Builds the counter text from a localized string keyed by the HO name and stage name,
        /// replacing &lt;count1&gt; with the done count and &lt;count2&gt; with the task total.
        /// </summary>
        private void UpdateBigText()
        {
            string bigTextString = LocalizationController.GetLocalizedString("level_ho_tasks", "tsk_" + _hOController.HOName + "_" + StageName);
            int incompleteTasks = 0;
            foreach (HOTaskDragDrop task in TaskList)
            {
                if (IsEventDone(task.DropZoneGameObjects.name))
                    continue;

                incompleteTasks++;
            }
            // The tag is active while any task remains and complete once all are done. With 12
            // tasks and 7 left, <count1> becomes 5 and <count2> becomes 12, both tagged active.
            string activeTag = "complete";
            if (incompleteTasks > 0)
                activeTag = "active";
            bigTextString = bigTextString.Replace("<count1>", "<type=" + activeTag + ">" + (TaskList.Count - incompleteTasks).ToString() + "</type>");
            bigTextString = bigTextString.Replace("<count2>", "<type=" + activeTag + ">" + TaskList.Count.ToString() + "</type>");

            // Shown in the task panel under the renamed title key, so the panel must already be
            // visible, as LoadStage ensures.
            HOManager.Instance.TaskPanel.ShowBigText(bigTextString, _renamedPanelTitleKey);
        }

        #endregion
    }
}
