/*
 * Runs a hidden-object stage in which each task is a group of scene objects and an item panel
 * tracks the tasks. Init turns off input on task objects. LoadStage builds the panel and then sets
 * inputs and lock indications. Each found object is recorded with SetEventDone, and the "done"
 * checks drive the counters, inputs, hints, win checks and the restoring of state on reload. Marks
 * hold back the tasks of their unlock objects until the mark itself is done; after each change
 * UpdateInputs and UpdateLockedTaskIndication must both run again to keep input and panel in step.
 */
using Sirenix.OdinInspector;
using System;
using System.Collections.Generic;
using UnityEngine;
using static HOSystem.HOManager;
using static HOSystem.ItemPanelController;

namespace HOSystem
{
    /// <summary>
    /// Stage whose tasks are shown as entries of the hidden-object item panel; extends HOStageBase
    /// and overrides its counter, input, hint, win and save hooks.
    /// </summary>
    public class HOStageWithItemPanel : HOStageBase
    {
        /// <summary>
        /// Chooses how a found task object leaves the scene in TaskFound, and how
        /// CompletePreviousTasks restores that look when state is reloaded.
        /// </summary>
        public enum TASKFOUNDDISAPPEARMODE
        {
            /// <summary>
            /// Plays HideSpriteWithFx on the object and hides it; the panel update waits for that
            /// effect.
            /// </summary>
            HIDEWITHFX = 0,
            /// <summary>
            /// Leaves the object visible and fades in the matching "&lt;name&gt;Light" object.
            /// </summary>
            SHOWLIGHT = 1,
            /// <summary>
            /// Combines both; the panel update waits only for the hide effect, not for the light
            /// fade.
            /// </summary>
            HIDEWITHFXANDSHOWLIGHT = 2,
            /// <summary>
            /// Flies the object to its task's slot in the item panel.
            /// </summary>
            FLIGHTTOPANEL = 3
        }

        /// <summary>
        /// Chooses which item panel loader LoadStage calls.
        /// </summary>
        public enum ItemPanelConterMode
        {
            /// <summary>
            /// Uses LoadItemPanelWithoutCopy together with _itemPanelCustomParameters.
            /// </summary>
            Standart = 0,
            /// <summary>
            /// Uses LoadItemPanelFillMode together with _fillMode.
            /// </summary>
            Fill = 1
        }

        /// <summary>
        /// Read by Init, CompletePreviousTasks and TaskFound; all three must agree for a reloaded
        /// stage to look like a played one.
        /// </summary>
        public TASKFOUNDDISAPPEARMODE TaskFoundDisappearMode;
        [SerializeField]
        private ItemPanelConterMode _itemPanelConterMode;
        [SerializeField]
        private FillMode _fillMode;
        /// <summary>
        /// TASK counts whole tasks and SUBTASK counts single objects; any other value makes both
        /// counter methods return 0.
        /// </summary>
        public HOStageCounterMode CounterMode;
        /// <summary>
        /// When set, TaskFound shows the localized task text next to the found object.
        /// </summary>
        public bool IsFoundTaskTextAppearance;
        /// <summary>
        /// Optional; used only when GetHintInfo finds no regular hint.
        /// </summary>
        public HOPagesBase PageComponent;
        /// <summary>
        /// When assigned, replaces the common found sound in PlayFoundSound.
        /// </summary>
        public AudioClip CustomFoundSound;
        [SerializeField]
        private ItemPanelController.ItemPanelSettings _itemPanelCustomParameters;

        [SerializeField]
        public List<HOTask> TaskList;
        /// <summary>
        /// Marks whose UnlockObjects stay blocked until the mark's own event is done.
        /// </summary>
        public List<HOMark> MarkList;

        /// <summary>
        /// Starts with twelve placeholder tasks, "task_1" to "task_12", and counts by whole tasks;
        /// the values set in the inspector replace these defaults.
        /// </summary>
        public HOStageWithItemPanel ()
        {
            this.CounterMode = HOStageCounterMode.TASK;
            this._itemPanelCustomParameters = new ItemPanelController.ItemPanelSettings();
            this.TaskList = new List<HOTask>()
            {
                new HOTask("task_1"),
                new HOTask("task_2"),
                new HOTask("task_3"),
                new HOTask("task_4"),
                new HOTask("task_5"),
                new HOTask("task_6"),
                new HOTask("task_7"),
                new HOTask("task_8"),
                new HOTask("task_9"),
                new HOTask("task_10"),
                new HOTask("task_11"),
                new HOTask("task_12")
            };
            this.MarkList = new List<HOMark>();
        }

        /// <summary>
        /// Starts with input off on every task object; it is turned on later by UpdateInputs in
        /// LoadStage. For light modes the "&lt;name&gt;Light" objects start hidden, so that only
        /// found objects get lit.
        /// </summary>
        public override void Init(HOController hOController)
        {
            base.Init(hOController);
            
            foreach (HOTask task in this.TaskList)
            {
                foreach (var objectInTask in task.ListTaskGameObjects)
                {
                    SetInputGameObject(objectInTask, false);
                    if (this.TaskFoundDisappearMode == TASKFOUNDDISAPPEARMODE.SHOWLIGHT || this.TaskFoundDisappearMode == TASKFOUNDDISAPPEARMODE.HIDEWITHFXANDSHOWLIGHT)
                    {
                        SetVisibleGameObjectByName(objectInTask.name + "Light", false);
                    }
                }
            }

            // Marks also start without input; UpdateInputs later turns on the ones that are free.
            foreach (HOMark mark in this.MarkList)
            {
                mark.UpdateInput(false);
            }
        }

        /// <summary>
        /// Loads the item panel first and only then refreshes inputs, because UpdateInputs and
        /// UpdateLockedTaskIndication read the panel's available task list and lock state.
        /// </summary>
        public override void LoadStage()
        {
            base.LoadStage();

            InterfaceController.Instance.ShowPanelRequest("hoItemPanel");

            if (_itemPanelConterMode == ItemPanelConterMode.Standart)
            {
                // One panel entry per task, in TaskList order, with its object count and an
                // optional panel object found by name in this controller's scene.
                var addParametersList = new List<ItemPanelElementInfo>();
                foreach (HOTask task in this.TaskList)
                {
                    var itemPanelElementBase = new ItemPanelElementInfo()
                    {
                        TaskName = task.TaskName,
                        TaskGameObjectsCount = task.ListTaskGameObjects.Count,
                        TaskItemPanelObject = HOManager.Instance.FindChildObjectsByName(task.TaskName + "ItemPanelObject", this._hOController.gameObject.scene)
                    };
                    addParametersList.Add(itemPanelElementBase);
                }
                // Standart mode also hands over the custom panel settings and the renamed title
                // key.
                HOManager.Instance.ItemPanel.LoadItemPanelWithoutCopy(this._hOController.HOName,
                    _itemPanelCustomParameters, addParametersList, this._renamedPanelTitleKey);
            }
            else if(_itemPanelConterMode == ItemPanelConterMode.Fill)
            {
                var addParametersList = new List<ItemPanelElementInfo>();
                foreach (HOTask task in this.TaskList)
                {
                    var itemPanelElementBase = new ItemPanelElementInfo()
                    {
                        TaskName = task.TaskName,
                        TaskGameObjectsCount = task.ListTaskGameObjects.Count,
                        TaskItemPanelObject = HOManager.Instance.FindChildObjectsByName(task.TaskName + "ItemPanelObject", this._hOController.gameObject.scene)
                    };
                    addParametersList.Add(itemPanelElementBase);
                }
                // Fill mode builds the same entry list but loads with _fillMode instead of the
                // custom settings.
                HOManager.Instance.ItemPanel.LoadItemPanelFillMode(_hOController.HOName, addParametersList, _renamedPanelTitleKey, _fillMode);
            }

            this.UpdateInputs();
            this.UpdateLockedTaskIndication();
        }

        /// <summary>
        /// Gives the counter's maximum. For example, three tasks holding 2, 1 and 3 objects give 3
        /// in TASK mode and 2+1+3 = 6 in SUBTASK mode.
        /// </summary>
        public override int GetTotalValueForCounter()
        {
            int value = 0;
            if (this.CounterMode == HOStageCounterMode.TASK)
            {
                value = this.TaskList.Count;
            }
            else if (this.CounterMode == HOStageCounterMode.SUBTASK)
            {
                foreach (HOTask task in this.TaskList)
                {
                    value += task.ListTaskGameObjects.Count;
                }
            }
            return value;
        }

        /// <summary>
        /// Gives the counter's current value in the same units as GetTotalValueForCounter. In TASK
        /// mode a task counts only when every one of its objects is done, and a task with no
        /// objects counts as complete.
        /// </summary>
        public override int GetCurrentValueForCounter()
        {
            int value = 0;
            if (this.CounterMode == HOStageCounterMode.TASK)
            {
                foreach (HOTask task in this.TaskList)
                {
                    // The break stops at the first object not yet found, since one missing object
                    // is enough to leave the task open.
                    bool isComplete = true;
                    foreach (var objectInTask in task.ListTaskGameObjects)
                    {
                        if (!IsEventDone(objectInTask.name))
                        {
                            isComplete = false;
                            break;
                        }
                    }
                    if (isComplete)
                    {
                        value++;
                    }
                }
            }
            else if (this.CounterMode == HOStageCounterMode.SUBTASK)
            {
                foreach (HOTask task in this.TaskList)
                {
                    foreach (var objectInTask in task.ListTaskGameObjects)
                    {
                        if (IsEventDone(objectInTask.name))
                        {
                            value++;
                        }
                    }
                }
            }
            return value;
        }

        /// <summary>
        /// Every task object is one correct click, whatever the CounterMode.
        /// </summary>
        public override int GetTotalCorrectClicksCount()
        {
            int value = 0;
            foreach (HOTask task in this.TaskList)
            {
                value += task.ListTaskGameObjects.Count;
            }
            return value;
        }

        /// <summary>
        /// Counts the objects already found; together with the total it gives the click progress.
        /// </summary>
        public override int GetCurrentCorrectClicksCount()
        {
            int value = 0;
            foreach (HOTask task in this.TaskList)
            {
                foreach (var objectInTask in task.ListTaskGameObjects)
                {
                    if (IsEventDone(objectInTask.name))
                    {
                        value++;
                    }
                }
            }
            return value;
        }

        /// <summary>
        /// An object takes input only while it is not found and its task name is in the panel's
        /// available list. Marks are handled after tasks, so their blocking wins over the task
        /// loop.
        /// </summary>
        public override void UpdateInputs()
        {
            List<string> itemPanelUpdatedList = HOManager.Instance.ItemPanel.GetAvailableTaskList();
            foreach (HOTask task in this.TaskList)
            {
                // Find returns null when no entry equals the name, so null means the task is not
                // available on the panel now.
                bool isTaskAvailable = itemPanelUpdatedList.Find(x => x == task.TaskName) != null;
                foreach (var objectInTask in task.ListTaskGameObjects)
                {
                    if (!IsEventDone(objectInTask.name) && isTaskAvailable)
                    {
                        SetInputGameObject(objectInTask, true);
                    }
                    else
                    {
                        SetInputGameObject(objectInTask, false);
                    }
                }
            }
            // Each open mark turns its unlock objects' input back off, even those the task loop
            // just turned on, and the mark itself takes input only when no other mark locks it.
            foreach (HOMark mark in this.MarkList)
            {
                if (!IsEventDone(mark.MarkName))
                {
                    foreach (var objectInMark in mark.UnlockObjects)
                    {
                        SetInputGameObject(objectInMark, false);
                    }
                    if (!IsMarkLockedByOtherMarks(mark, MarkList, this))
                    {
                        mark.UpdateInput(true);
                    }
                }
            }
        }

        /// <summary>
        /// Brings the scene to match state that is already saved: found objects get their
        /// disappear-mode look without animation, their hide effects are loaded, and done marks
        /// have their action steps run again. The base class runs last.
        /// </summary>
        public override void CompletePreviousTasks(bool isWithChangesInPanel)
        {
            foreach (HOTask task in this.TaskList)
            {
                foreach (var objectInTask in task.ListTaskGameObjects)
                {
                    if (IsEventDone(objectInTask.name))
                    {
                        // Same look as the end of TaskFound for each mode, but applied at once.
                        if (TaskFoundDisappearMode == TASKFOUNDDISAPPEARMODE.HIDEWITHFX || TaskFoundDisappearMode == TASKFOUNDDISAPPEARMODE.FLIGHTTOPANEL)
                        {
                            SetVisibleGameObject(objectInTask, false);
                        }
                        else if (TaskFoundDisappearMode == TASKFOUNDDISAPPEARMODE.SHOWLIGHT)
                        {
                            SetVisibleGameObjectByName(objectInTask.name + "Light", true);
                        }
                        else if (TaskFoundDisappearMode == TASKFOUNDDISAPPEARMODE.HIDEWITHFXANDSHOWLIGHT)
                        {
                            SetVisibleGameObject(objectInTask, false);
                            SetVisibleGameObjectByName(objectInTask.name + "Light", true);
                        }
                        OnHOSpriteFoundClickEvent activatedGOEvent = objectInTask.GetComponent<OnHOSpriteFoundClickEvent>();
                        if (activatedGOEvent != null)
                        {
                            activatedGOEvent.LoadAdditionalHideEffects();
                        }
                        
                        // Runs once for each found object, so a task with three found objects is
                        // completed on the panel three times; the false argument differs from the
                        // true passed in TaskFound.
                        if (isWithChangesInPanel)
                            HOManager.Instance.ItemPanel.CompleteTask(task.TaskName, false);
                       
                    }
                }
                // Complete effects load only when every object of the task is found.
                if (IsTaskCompleted(task))
                {
                    task.LoadCompleteEffects();
                }
            }

            foreach (HOMark mark in this.MarkList)
            {
                if (IsEventDone(mark.MarkName))
                {
                    if (mark.MarkType == HOMARKTYPE.CLICK)
                    {
                        // GameObject.Find returns only active objects, so a done click mark whose
                        // "<MarkName>ClickZone" is inactive or missing is skipped.
                        var markObject = GameObject.Find(mark.MarkName + "ClickZone");
                        if (markObject)
                        {
                            SetInputGameObject(markObject, false);
                            // Runs the zone's OnClickEvent steps again so that their effects are
                            // present after a reload.
                            Executor.Load(markObject.GetComponent<OnClickEvent>().ActionSteps, null);
                        }
                    }
                    else if (mark.MarkType == HOMARKTYPE.DRAGDROP)
                    {
                        // Drag-drop marks are found through their "<MarkName>DropItem" object and
                        // replay its HOMarkActionSteps.
                        var markObject = GameObject.Find(mark.MarkName + "DropItem");
                        if (markObject)
                        {
                            SetInputGameObject(markObject, false);
                            Executor.Load(markObject.GetComponent<HOMarkActionSteps>().ActionSteps, null);
                        }
                    }
                }
            }
            base.CompletePreviousTasks(isWithChangesInPanel);
        }


        /// <summary>
        /// Handles a click on a task object: it records the find, plays the disappear mode's
        /// animation and, when that ends, updates the panel and calls functionEnd, first showing
        /// the task's complete effects if this was its last object.
        /// </summary>
        public override void TaskFound(GameObject taskGameObject, Action functionEnd)
        {
            var task = GetTaskByTaskGameObject(TaskList, taskGameObject);

            // Must come before IsTaskCompleted, so that the object just clicked counts toward
            // finishing its task.
            SetEventDone(taskGameObject.name);

            OnTaskComplete();

            // Taken now instead of inside the callback, so the answer reflects this click and not
            // later ones.
            bool isLastTask = IsTaskCompleted(task);

            // Runs once the animation ends; the panel entry and lock indications change only after
            // the object has visibly left.
            Action functionAnimationEnd = () =>
            {
                HOManager.Instance.ItemPanel.CompleteTask(task.TaskName, true);
                UpdateLockedTaskIndication();
                if (isLastTask)
                    task.ShowCompleteEffects(_hOController, functionEnd);
                else
                    functionEnd();
            };

            if (this.TaskFoundDisappearMode == TASKFOUNDDISAPPEARMODE.HIDEWITHFX)
            {
                PlayFoundSound(CommonSounds.hide_sfx);
                // The hide effect gets the callback, and the object is hidden and made unclickable
                // right away so it cannot be found twice.
                HideSpriteWithFx(taskGameObject, functionAnimationEnd);
                SetVisibleGameObject(taskGameObject, false);
                SetInputGameObject(taskGameObject, false);
            }
            else if (this.TaskFoundDisappearMode == TASKFOUNDDISAPPEARMODE.SHOWLIGHT)
            {
                PlayFoundSound(CommonSounds.hide_sfx);
                // In this mode the object stays visible, so turning off its input is what stops a
                // second find.
                SetInputGameObject(taskGameObject, false);
                var lightTask = GameObject.Find(taskGameObject.name + "Light");
                if (lightTask != null)
                {
                    SetVisibleGameObject(lightTask, true);
                    // Fades the light from alpha 0 to 1 over 0.2; the callback fires when the fade
                    // ends.
                    ProgramAnimationsManager.AnimateGameObjectAlpha(lightTask, 0f, 1f, 0.2f, functionAnimationEnd);
                }
                else
                {
                    // Without a light object there is nothing to wait for, so the callback runs at
                    // once.
                    functionAnimationEnd();
                }
            }
            else if(this.TaskFoundDisappearMode == TASKFOUNDDISAPPEARMODE.HIDEWITHFXANDSHOWLIGHT)
            {
                PlayFoundSound(CommonSounds.hide_sfx);
                HideSpriteWithFx(taskGameObject, functionAnimationEnd);
                SetVisibleGameObject(taskGameObject, false);
                SetInputGameObject(taskGameObject, false);
                var lightTask = GameObject.Find(taskGameObject.name + "Light");
                if (lightTask != null)
                {
                    SetVisibleGameObject(lightTask, true);
                    // No callback here; completion is left to HideSpriteWithFx above.
                    ProgramAnimationsManager.AnimateGameObjectAlpha(lightTask, 0f, 1f, 0.2f);
                }
            }
            else if (this.TaskFoundDisappearMode == TASKFOUNDDISAPPEARMODE.FLIGHTTOPANEL)
            {
                PlayFoundSound(CommonSounds.hide_sfx);
                // Reads the slot position before the flight starts, so the object flies to where
                // its task sits on the panel.
                Vector3 taskPositionInPanel = HOManager.Instance.ItemPanel.GetTaskPositionInPanel(task.TaskName);
                HOManager.HideFlightToPanel(taskGameObject, taskPositionInPanel, () => functionAnimationEnd());
                SetVisibleGameObject(taskGameObject, false);
                SetInputGameObject(taskGameObject, false);
            }


            if (IsFoundTaskTextAppearance)
            {
                // The key is built as "tsk_<HOName>_<TaskName>"; for HOName "kitchen" and task
                // "task_3" it reads "tsk_kitchen_task_3" from the "level_ho_tasks" table.
                ShowTaskTextWithHide(taskGameObject, LocalizationController.GetLocalizedString("level_ho_tasks", "tsk_" + _hOController.HOName + "_" + task.TaskName));
            }
        }

        /// <summary>
        /// Marks the named mark done and refreshes inputs and lock indications so its unlock
        /// objects become usable. An unknown name does nothing.
        /// </summary>
        public override void MarkExecute(string markName)
        {
            var markExecute = MarkList.Find(x => x.MarkName == markName);
            if (markExecute != null)
            {
                SetEventDone(markName);
                foreach (var checkObject in markExecute.UnlockObjects)
                {
                    string taskCheckObject = GetTaskByTaskGameObject(TaskList, checkObject).TaskName;
                }

                UpdateInputs();
                UpdateLockedTaskIndication();
            }
        }


        /// <summary>
        /// Rebuilds the lock state on the panel in three passes: it locks every task that still has
        /// an unfound object, unlocks tasks that have an unfound, active object in reach, then
        /// locks again the tasks held by open marks.
        /// </summary>
        public override void UpdateLockedTaskIndication()
        {
            foreach (HOTask task in this.TaskList)
            {
                foreach (var objectInTask in task.ListTaskGameObjects)
                {
                    // One unfound object is enough to lock the task, so the loop stops there.
                    // Fully found tasks are left as they are.
                    if (!IsEventDone(objectInTask.name))
                    {
                        HOManager.Instance.ItemPanel.SetTaskLock(task.TaskName);
                        break;
                    }
                }
            }

            HOZoneComponent currentZoneComponent = null;

            // An open note's zone takes priority; without one, an active ZZController zone is used
            // through its Gate.
            if(CurrentOpenedNote != null)
            {
                currentZoneComponent = CurrentOpenedNote.GetComponent<HOZoneComponent>();
            }
            else if (PlayerInfo.Instance.ActiveZone != null && PlayerInfo.Instance.ActiveZone is ZZController)
            {
                currentZoneComponent = (PlayerInfo.Instance.ActiveZone as ZZController).Gate.GetComponent<HOZoneComponent>();
            }
            


            // Inside a zone, only objects that lie in that zone unlock their task. For example, a
            // task whose only unfound object lies outside the current zone stays locked.
            if (currentZoneComponent != null)
            {
                foreach (HOTask task in this.TaskList)
                {
                    foreach (var objectInTask in task.ListTaskGameObjects)
                    {
                        // Inactive objects cannot unlock a task even when unfound, so a task whose
                        // remaining objects are all hidden stays locked.
                        if (!IsEventDone(objectInTask.name) && objectInTask.activeInHierarchy)
                        {
                            if (currentZoneComponent.IsGameObjectsInThisZone(new List<GameObject>() { objectInTask }))
                            {
                                HOManager.Instance.ItemPanel.SetTaskUnlock(task.TaskName);
                            }
                        }
                    }
                }
            }
            else
            {
                foreach (HOTask task in this.TaskList)
                {
                    foreach (var objectInTask in task.ListTaskGameObjects)
                    {
                        if (!IsEventDone(objectInTask.name) && objectInTask.activeInHierarchy)
                        {
                            HOManager.Instance.ItemPanel.SetTaskUnlock(task.TaskName);
                        }
                    }
                }
            }

            // Runs last so that open marks override any unlock above; a task with an object behind
            // an open mark stays locked.
            foreach (HOMark mark in this.MarkList)
            {
                if (!IsEventDone(mark.MarkName))
                {
                    foreach (var gameObjectInMark in mark.UnlockObjects)
                    {
                        var task = HOManager.GetTaskByTaskGameObject(this.TaskList, gameObjectInMark);
                        HOManager.Instance.ItemPanel.SetTaskLock(task.TaskName);
                    }
                }
            }
        }

        /// <summary>
        /// True only when every object of every task is found; marks do not count, and an empty
        /// TaskList wins at once.
        /// </summary>
        public override bool IsWin()
        {
            bool isWin = true;
            foreach (HOTask task in TaskList)
            {
                foreach (var taskObject in task.ListTaskGameObjects)
                {
                    if (!IsEventDone(taskObject.name))
                    {
                        isWin = false;
                        // The break leaves only the inner loop; the outer loop goes on, but isWin
                        // can no longer become true again.
                        break;
                    }
                }
            }
            return isWin;
        }

        public override void WinStage(Action functionEnd)
        {
            base.WinStage(functionEnd);
        }

        /// <summary>
        /// Collects possible hint actions for available, unfound and unblocked task objects and for
        /// free open marks. If none remain it falls back to page positions, then returns a single
        /// variant through HOManager.GetOneHintVariant.
        /// </summary>
        public override List<GameObject> GetHintInfo()
        {
            List<List<GameObject>> result = new List<List<GameObject>>();
            List<HOHintAction> mainHintActionsList = new List<HOHintAction>();

            List<string> itemPanelUpdatedList = HOManager.Instance.ItemPanel.GetAvailableTaskList();
            foreach (HOTask task in this.TaskList)
            {
                bool isTaskAvailable = itemPanelUpdatedList.Find(x => x == task.TaskName) != null;
                if (isTaskAvailable)
                {
                    foreach (var objectInTask in task.ListTaskGameObjects)
                    {
                        // Objects behind an open mark are skipped, because the mark has to be
                        // solved first.
                        if (!IsEventDone(objectInTask.name) && !IsGameObjectLockedByMarks(objectInTask, MarkList, this))
                        {
                            var hintAction = new HOHintAction();
                            hintAction.ObjectsForCheckIsAvailable.Add(objectInTask);
                            hintAction.ObjectsForShowHintPoint.Add(objectInTask);
                            mainHintActionsList.Add(hintAction);
                        }
                    }
                }
            }

            foreach (HOMark mark in this.MarkList)
            {
                if (!IsEventDone(mark.MarkName) && !IsMarkLockedByOtherMarks(mark, MarkList, this))
                {
                    var hintAction = new HOHintAction();
                    // A mark's hint uses the same objects both for the availability check and for
                    // the hint point.
                    hintAction.ObjectsForCheckIsAvailable.AddRange(mark.GetHintGameobjects());
                    hintAction.ObjectsForShowHintPoint.AddRange(mark.GetHintGameobjects());
                    mainHintActionsList.Add(hintAction);
                }
            }

            // HOManager keeps only the actions it finds available for this controller.
            result.AddRange(HOManager.GetListHintGameObjectsForAvailableActionList(mainHintActionsList, _hOController));

            if (result.Count == 0)
            {
                // The page fallback is used only when the stage has a page component.
                if (this.PageComponent != null)
                {
                    List<GameObject> hintObjects = new List<GameObject>();
                    foreach (HOTask task in this.TaskList)
                    {
                        bool isTaskAvailable = itemPanelUpdatedList.Find(x => x == task.TaskName) != null;
                        foreach (var objectInTask in task.ListTaskGameObjects)
                        {
                            if (!IsEventDone(objectInTask.name) && isTaskAvailable)
                            {
                                // An object inside a zone is hinted by its top zone, so the player
                                // is pointed at the zone to open instead of the hidden object.
                                HOZoneComponent zoneComponentForObject = _hOController.GetTopZoneForGameObject(new List<GameObject>() { objectInTask });
                                if (zoneComponentForObject == null)
                                {
                                    hintObjects.Add(objectInTask);
                                }
                                else
                                {
                                    hintObjects.Add(zoneComponentForObject.gameObject);
                                }
                            }
                        }
                    }
                    result.AddRange(PageComponent.GetHintPositionsForObjects(hintObjects));
                }
            }

            return HOManager.GetOneHintVariant(result);
        }

        /// <summary>
        /// Builds one ID per task object and then one per mark, in list order, each as
        /// "&lt;StageName&gt;_&lt;name&gt;"; for example, stage "stage1" and object "cup" give
        /// "stage1_cup". Editing TaskList or MarkList changes the content and order of this list.
        /// </summary>
        public override List<string> GetIDListForSaveInBit()
        {
            List<string> idList = new List<string>();
            foreach (HOTask task in this.TaskList)
            {
                foreach (var objectInTask in task.ListTaskGameObjects)
                {
                    idList.Add(this.StageName + "_" + objectInTask.name);
                }
            }
            foreach (HOMark mark in this.MarkList)
            {
                idList.Add(this.StageName + "_" + mark.MarkName);
            }

            return idList;
        }

        #region Methods

        /// <summary>
        /// True when every object of the task is found; a task with no objects counts as completed.
        /// </summary>
        public bool IsTaskCompleted(HOTask task)
        {
            bool isTaskCompleted = true;
            for (int i = 0; i < task.ListTaskGameObjects.Count; i++)
            {
                if (!IsEventDone(task.ListTaskGameObjects[i].name))
                {
                    isTaskCompleted = false;
                    break;
                }
            }
            return isTaskCompleted;
        }

        /// <summary>
        /// A CustomFoundSound replaces the given common sound for every find in this stage;
        /// otherwise commonSound plays.
        /// </summary>
        private void PlayFoundSound(CommonSounds commonSound)
        {
            if(CustomFoundSound != null)
            {
                AudioSystem.Instance.PlayEffectSound(CustomFoundSound, false);
            }
            else
            {
                AudioSystem.Instance.PlayEffectSound(commonSound);
            }
        }

        #endregion
    }
}
