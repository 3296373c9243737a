/*
 * Runs a hidden-object stage whose progress is tracked per task, where each task groups scene
 * objects that must all be found, and optional marks gate which of those objects accept input.
 * Init turns input off everywhere. LoadStage then loads the task list into the panel, and
 * UpdateInputs turns input back on only for unfinished objects of tasks the panel reports as
 * available. Every method reads one shared store of done flags, keyed by object name or mark name
 * through IsEventDone and SetEventDone, so counters, win check, hints and restore all agree.
 * TaskFound sets the flag first and plays the disappear animation; only when that animation calls
 * back are the panel, lock indication and task completion effects updated, and then the caller's
 * callback runs.
 */
using System.Collections.Generic;
using UnityEngine;

namespace HOSystem
{
    public class HOStageWithTaskPanel : HOStageBase
    {
        /// <summary>
        /// Selects how a found object leaves: HIDEWITHFX and FLIGHTTOPANEL hide it, while SHOWLIGHT
        /// leaves it visible and reveals a separate object named after it plus "Light".
        /// </summary>
        public enum TASKFOUNDDISAPPEARMODE
        {
            HIDEWITHFX,
            SHOWLIGHT,
            FLIGHTTOPANEL
        }

        /// <summary>
        /// When true, LoadStage hides panels instead of showing "hoTaskPanel", but the task list is
        /// still loaded into the task panel.
        /// </summary>
        [SerializeField]
        private bool _isWithoutTaskPanel = false;

        public TASKFOUNDDISAPPEARMODE TaskFoundDisappearMode = TASKFOUNDDISAPPEARMODE.HIDEWITHFX;
        /// <summary>
        /// TASK counts whole tasks and SUBTASK counts single objects; any other mode makes both
        /// counter methods return 0.
        /// </summary>
        public HOStageCounterMode CounterMode = HOStageCounterMode.TASK;

        /// <summary>
        /// When true, TaskFound also shows localized text at the found object, looked up as "tsk_"
        /// + HOName + "_" + TaskName in the "level_ho_tasks" table.
        /// </summary>
        public bool IsFoundTaskTextAppearance = false;

        /// <summary>
        /// Used only by GetHintInfo as a fallback when no other hint variant exists.
        /// </summary>
        public HOPagesBase PageComponent;

        /// <summary>
        /// Defaults to twelve tasks, each holding one empty object slot from the HOTask
        /// constructor. Every slot has to be filled, since the methods below read each object's
        /// name.
        /// </summary>
        [SerializeField]
        public List<HOTask> TaskList = new List<HOTask>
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
            new HOTask("task_12"),
        };

        /// <summary>
        /// Marks whose completion unlocks their UnlockObjects; while a mark is unfinished, those
        /// objects keep input off and their tasks show as locked.
        /// </summary>
        public List<HOMark> MarkList = new List<HOMark>();

        /// <summary>
        /// When true, GetHintInfo returns the first hint variant instead of one chosen by
        /// HOManager.GetOneHintVariant.
        /// </summary>
        [SerializeField]
        private bool _isWithoutRandomHint = false;

        public override void Init(HOController hOController)
        {
            base.Init(hOController);

            foreach (HOTask task in this.TaskList)
            {
                foreach (GameObject taskGameObject in task.ListTaskGameObjects)
                {
                    HOManager.SetInputGameObject(taskGameObject, false);

                    // Light objects start hidden so that TaskFound or CompletePreviousTasks can
                    // reveal them once their object is found.
                    if (this.TaskFoundDisappearMode == TASKFOUNDDISAPPEARMODE.SHOWLIGHT)
                    {
                        HOManager.SetVisibleGameObjectByName(taskGameObject.name + "Light", false);
                    }
                }
            }

            foreach (HOMark mark in this.MarkList)
            {
                mark.UpdateInput(false);
            }
        }

        public override void LoadStage() 
        {
            base.LoadStage();

            if (!_isWithoutTaskPanel)
            {
                InterfaceController.Instance.ShowPanelRequest("hoTaskPanel");
            }
            else
            {
                InterfaceController.Instance.HidePanelRequest(null);
            }

            // The panel has to be loaded before UpdateInputs, because UpdateInputs asks it for the
            // names of the available tasks.
            HOManager.Instance.TaskPanel.LoadTaskPanel(_hOController.HOName, this.TaskList,_renamedPanelTitleKey, true, true);
            this.UpdateInputs();

            this.UpdateLockedTaskIndication();
        }

        /// <summary>
        /// Example: two tasks holding 2 and 3 objects give 2 in TASK mode and 5 in SUBTASK mode;
        /// marks are never counted.
        /// </summary>
        public override int GetTotalValueForCounter()
        {
            int totalValue = 0;

            if (this.CounterMode == HOStageCounterMode.TASK)
            {
                totalValue = TaskList.Count;
            }
            else if (this.CounterMode == HOStageCounterMode.SUBTASK)
            {
                foreach (HOTask task in TaskList)
                {
                    totalValue += task.ListTaskGameObjects.Count;
                }
            }

            return totalValue;
        }

        /// <summary>
        /// TASK mode counts tasks whose objects are all done, and a task with no objects counts as
        /// done. Example: task A has 1 of 2 objects found and task B has its single object found,
        /// giving 1 in TASK mode and 2 in SUBTASK mode.
        /// </summary>
        public override int GetCurrentValueForCounter()
        {
            int currentValue = 0;

            if (this.CounterMode == HOStageCounterMode.TASK)
            {
                foreach (HOTask task in TaskList)
                {
                    bool isTaskCompleted = true;
                    foreach (GameObject taskGameObject in task.ListTaskGameObjects)
                    {
                        if (!IsEventDone(taskGameObject.name))
                        {
                            isTaskCompleted = false;
                            break;
                        }
                    }

                    if (isTaskCompleted)
                    {
                        currentValue++;
                    }
                }
            }
            else if (this.CounterMode == HOStageCounterMode.SUBTASK)
            {
                foreach (HOTask task in TaskList)
                {
                    foreach (GameObject taskGameObject in task.ListTaskGameObjects)
                    {
                        if (IsEventDone(taskGameObject.name))
                        {
                            currentValue++;
                        }
                    }
                }
            }

            return currentValue;
        }

        /// <summary>
        /// Always counts objects, whatever CounterMode is, so it equals the SUBTASK total.
        /// </summary>
        public override int GetTotalCorrectClicksCount()
        {
            int totalValue = 0;

            foreach (HOTask task in TaskList)
            {
                totalValue += task.ListTaskGameObjects.Count;
            }

            return totalValue;
        }

        public override int GetCurrentCorrectClicksCount()
        {
            int currentValue = 0;

            foreach (HOTask task in TaskList)
            {
                foreach (GameObject taskGameObject in task.ListTaskGameObjects)
                {
                    if (IsEventDone(taskGameObject.name))
                    {
                        currentValue++;
                    }
                }
            }

            return currentValue;
        }

        /// <summary>
        /// An object gets input only when it is unfinished and its task name is in the panel's
        /// available list; a found object or an unavailable task turns input off.
        /// </summary>
        public override void UpdateInputs()
        {
            List<string> taskListAvailable = HOManager.Instance.TaskPanel.GetAvailableTaskList();

            foreach (HOTask task in this.TaskList)
            {
                bool isTaskInAvailableTaskList = taskListAvailable.Find(x => x == task.TaskName) != null;
                foreach (GameObject taskGameObject in task.ListTaskGameObjects)
                {
                    if (!IsEventDone(taskGameObject.name)
                        && isTaskInAvailableTaskList)
                    {
                        HOManager.SetInputGameObject(taskGameObject, true);
                    }
                    else
                    {
                        HOManager.SetInputGameObject(taskGameObject, false);
                    }
                }
            }

            // Runs after the task loop, so an unfinished mark turns input off again on the objects
            // it unlocks, even if the loop above just enabled them. Marks already done are left
            // untouched.
            foreach (HOMark mark in this.MarkList)
            {
                if (!IsEventDone(mark.MarkName))
                {
                    foreach (GameObject unlockObject in mark.UnlockObjects)
                    {
                        HOManager.SetInputGameObject(unlockObject, false);
                    }

                    // A mark takes input only when no other unfinished mark in MarkList locks it,
                    // as judged by HOManager.
                    if (!HOManager.IsMarkLockedByOtherMarks(mark, this.MarkList, this))
                    {
                        mark.UpdateInput(true);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the scene from saved done flags without playing animations. Found objects are
        /// hidden, or their light is shown, and their extra hide effects are loaded; fully found
        /// tasks load their completion effects, and done marks disable their click zone or drop
        /// item and load its action steps. The base method runs last.
        /// </summary>
        public override void CompletePreviousTasks(bool isWithChangesInPanel)
        {
            foreach (HOTask task in TaskList)
            {
                foreach (GameObject taskGameObject in task.ListTaskGameObjects)
                {
                    if (IsEventDone(taskGameObject.name))
                    {
                        if (this.TaskFoundDisappearMode == TASKFOUNDDISAPPEARMODE.HIDEWITHFX
                            || this.TaskFoundDisappearMode == TASKFOUNDDISAPPEARMODE.FLIGHTTOPANEL)
                        {
                            HOManager.SetVisibleGameObject(taskGameObject, false);
                        }
                        else if (this.TaskFoundDisappearMode == TASKFOUNDDISAPPEARMODE.SHOWLIGHT)
                        {
                            HOManager.SetVisibleGameObjectByName(taskGameObject.name + "Light", true);
                        }

                        OnHOSpriteFoundClickEvent clckObj = taskGameObject.GetComponent<OnHOSpriteFoundClickEvent>();
                        if (clckObj != null)
                        {
                            clckObj.LoadAdditionalHideEffects();
                        }

                        // Passing false leaves the panel untouched. Otherwise CompleteTask is
                        // called once for each found object, so a task with three found objects is
                        // completed on the panel three times.
                        if (isWithChangesInPanel)
                        {
                            HOManager.Instance.TaskPanel.CompleteTask(task.TaskName);
                        }
                    }
                }

                // IsTaskCompleted is also true for a task with no objects, so such a task loads
                // its effects too.
                if (IsTaskCompleted(task))
                {
                    task.LoadCompleteEffects();
                }
            }

            foreach (HOMark mark in MarkList)
            {
                if (IsEventDone(mark.MarkName))
                {
                    if (mark.MarkType == HOMARKTYPE.CLICK)
                    {
                        // GameObject.Find only returns active objects, so a done mark whose zone
                        // or item is inactive or missing is skipped without error.
                        GameObject clickZone = GameObject.Find(mark.MarkName + "ClickZone");
                        if (clickZone)
                        {
                            HOManager.SetInputGameObject(clickZone, false);
                            Executor.Load(clickZone.GetComponent<OnClickEvent>().ActionSteps);
                        }
                    }
                    else if (mark.MarkType == HOMARKTYPE.DRAGDROP)
                    {
                        GameObject dropItem = GameObject.Find(mark.MarkName + "DropItem");
                        if (dropItem)
                        {
                            HOManager.SetInputGameObject(dropItem, false);
                            Executor.Load(dropItem.GetComponent<HOMarkActionSteps>().ActionSteps);
                        }
                    }
                }
            }

            base.CompletePreviousTasks(isWithChangesInPanel);
        }

        public override void TaskFound(GameObject taskGameObject, System.Action functionEnd)
        {
            HOTask task = HOManager.GetTaskByTaskGameObject(TaskList, taskGameObject);
            this.SetEventDone(taskGameObject.name);
            this.OnTaskComplete();

            // Computed after SetEventDone so that the object just found counts. Example: a task
            // with 2 objects, one found earlier, becomes complete here, and ShowCompleteEffects
            // then runs before functionEnd.
            bool isTaskCompleted = this.IsTaskCompleted(task);

            // Handed to whichever disappear animation runs below. It completes the task on the
            // panel through OnTaskFoundAnimationComplete, then either shows the task completion
            // effects, which receive functionEnd, or calls functionEnd directly.
            System.Action showCompleteEffects = delegate
            {
                this.OnTaskFoundAnimationComplete(
                    taskGameObject,
                    task.TaskName,
                    () =>
                        {
                            if (isTaskCompleted)
                            {
                                task.ShowCompleteEffects(_hOController, functionEnd);
                            }
                            else
                            {
                                functionEnd.Invoke();
                            }
                        });
            };

            if (TaskFoundDisappearMode == TASKFOUNDDISAPPEARMODE.HIDEWITHFX)
            {
                AudioSystem.Instance.PlayEffectSound(CommonSounds.hide_sfx);
                HOManager.HideSpriteWithFx(taskGameObject, showCompleteEffects);
                // The object is hidden and loses input as soon as the animation call returns,
                // rather than when the animation ends.
                HOManager.SetVisibleGameObject(taskGameObject, false);
                HOManager.SetInputGameObject(taskGameObject, false);
            }
            else if (TaskFoundDisappearMode == TASKFOUNDDISAPPEARMODE.SHOWLIGHT)
            {
                AudioSystem.Instance.PlayEffectSound(CommonSounds.hide_sfx);
                GameObject lightObj = GameObject.Find(taskGameObject.name + "Light");
                // Without a light object the callback runs at once, so functionEnd still fires; in
                // this mode the found object itself stays visible and only loses input.
                if(lightObj != null)
                {
                    HOManager.SetVisibleGameObject(lightObj, true);
                    // Fades the light sprite's alpha with arguments 0.0, 1.0 and 0.2 and passes
                    // showCompleteEffects as its callback, so the panel update waits for this
                    // animation.
                    ProgramAnimationsManager.AnimateSpriteAlpha(
                        lightObj.GetComponent<SpriteRenderer>(),
                        0.0f,
                        1.0f,
                        0.2f,
                        showCompleteEffects);
                }
                else
                {
                    showCompleteEffects();
                }
                HOManager.SetInputGameObject(taskGameObject, false);
            }
            else if (TaskFoundDisappearMode == TASKFOUNDDISAPPEARMODE.FLIGHTTOPANEL)
            {
                AudioSystem.Instance.PlayEffectSound(CommonSounds.hide_sfx);
                Vector3 positionForLabelFly = HOManager.Instance.TaskPanel.GetTaskLabelPosition(task.TaskName);
                HOManager.HideFlightToPanel(taskGameObject, positionForLabelFly, showCompleteEffects);
                HOManager.SetVisibleGameObject(taskGameObject, false);
                HOManager.SetInputGameObject(taskGameObject, false);
            }

            // Runs in every disappear mode, independent of the animation callbacks above.
            if (this.IsFoundTaskTextAppearance)
            {
                HOManager.ShowTaskTextWithHide(taskGameObject, 
                    LocalizationController.GetLocalizedString("level_ho_tasks", "tsk_" + _hOController.HOName + "_" + task.TaskName));
            }
        }

        /// <summary>
        /// The base version completes the task on the panel and refreshes locks. An override must
        /// still invoke functionEnd, or the callback given to TaskFound never runs.
        /// </summary>
        protected virtual void OnTaskFoundAnimationComplete(GameObject taskObj, string taskName, System.Action functionEnd)
        {
            HOManager.Instance.TaskPanel.CompleteTask(taskName);
            this.UpdateLockedTaskIndication();

            functionEnd.Invoke();
        }

        public override void MarkExecute(string markName)
        {
            // An unknown mark name matches nothing and the method does nothing.
            HOMark mark = MarkList.Find(x => x.MarkName == markName);

            if( mark != null )
            {
                foreach (GameObject unlockObj in mark.UnlockObjects)
                {
                    string objectName = HOManager.GetTaskByTaskGameObject(TaskList, unlockObj).TaskName;
                    HOManager.SetInputGameObject(unlockObj, true);
                }

                this.SetEventDone(markName);
                // UpdateInputs re-evaluates input afterwards, so an unlocked object that is
                // already found, or whose task is not available on the panel, loses input again.
                this.UpdateInputs();
                this.UpdateLockedTaskIndication();
            }
        }

        /// <summary>
        /// Works in three passes, where each later pass overrides the earlier ones. First, every
        /// task with an unfinished object is locked. Next, tasks with an unfinished active object
        /// are unlocked, limited to a zone when one applies. Last, tasks holding objects of
        /// unfinished marks are locked again. Tasks whose objects are all found are skipped by the
        /// first two passes, so they keep the panel state CompleteTask gave them.
        /// </summary>
        public override void UpdateLockedTaskIndication()
        {
            foreach (HOTask task in TaskList)
            {
                foreach (GameObject taskGameObject in task.ListTaskGameObjects)
                {
                    if (!IsEventDone(taskGameObject.name))
                    {
                        HOManager.Instance.TaskPanel.SetTaskLock(task.TaskName);
                        break;
                    }
                }
            }

            // An open note's zone takes priority; otherwise the gate zone of an active
            // ZZController is used. Example: with a note open, a task whose only unfinished object
            // lies outside the note's zone stays locked.
            HOZoneComponent noteZoneComponent = null;
            if (HOManager.CurrentOpenedNote != null)
            {
                noteZoneComponent = HOManager.CurrentOpenedNote.GetComponent<HOZoneComponent>();
            }
            else if(PlayerInfo.Instance.ActiveZone != null
                && PlayerInfo.Instance.ActiveZone is ZZController)
            {
                noteZoneComponent = ((ZZController)PlayerInfo.Instance.ActiveZone).Gate.GetComponent<HOZoneComponent>();
            }

            if (noteZoneComponent != null)
            {
                foreach (HOTask task in TaskList)
                {
                    foreach (GameObject taskGameObject in task.ListTaskGameObjects)
                    {
                        if (!IsEventDone(taskGameObject.name)
                            && taskGameObject.activeInHierarchy
                            && noteZoneComponent.IsGameObjectsInThisZone(new List<GameObject>() { taskGameObject }))
                        {
                            HOManager.Instance.TaskPanel.SetTaskUnlock(task.TaskName);
                        }
                    }
                }
            }
            else
            {
                foreach (HOTask task in TaskList)
                {
                    foreach (GameObject taskGameObject in task.ListTaskGameObjects)
                    {
                        if (!IsEventDone(taskGameObject.name)
                            && taskGameObject.activeInHierarchy)
                        {
                            HOManager.Instance.TaskPanel.SetTaskUnlock(task.TaskName);
                        }
                    }
                }
            }

            foreach (HOMark mark in MarkList)
            {
                if (!IsEventDone(mark.MarkName))
                {
                    foreach (GameObject unlockObj in mark.UnlockObjects)
                    {
                        string taskName = HOManager.GetTaskByTaskGameObject(TaskList, unlockObj).TaskName;
                        HOManager.Instance.TaskPanel.SetTaskLock(taskName);
                    }
                }
            }
        }

        public override bool IsWin()
        {
            bool isWin = true;

            foreach (HOTask task in TaskList)
            {
                foreach (GameObject taskGameObject in task.ListTaskGameObjects)
                {
                    if (!IsEventDone(taskGameObject.name))
                    {
                        isWin = false;
                        break;
                    }
                }
            }

            return isWin;
        }

        public override void WinStage(System.Action functionEnd)
        {
            base.WinStage(functionEnd);
        }

        /// <summary>
        /// Gathers candidate actions: each unfinished object of an available task that no mark
        /// locks, and each unfinished mark that no other mark locks. HOManager turns these into
        /// hint variants, and one variant is returned.
        /// </summary>
        public override List<GameObject> GetHintInfo()
        {
            List<List<GameObject>> variants = new List<List<GameObject>>();
            List<HOHintAction> possibleActions = new List<HOHintAction>();

            List<string> taskListAvailable = HOManager.Instance.TaskPanel.GetAvailableTaskList();
            foreach (HOTask task in this.TaskList)
            {
                if (taskListAvailable.Find(x => x == task.TaskName) != null)
                {
                    foreach (GameObject taskGameObject in task.ListTaskGameObjects)
                    {
                        if (!IsEventDone(taskGameObject.name)
                            && !HOManager.IsGameObjectLockedByMarks(taskGameObject, this.MarkList, this))
                        {
                            HOHintAction hOHintAction = new HOHintAction();
                            hOHintAction.ObjectsForCheckIsAvailable.Add(taskGameObject);
                            hOHintAction.ObjectsForShowHintPoint.Add(taskGameObject);
                            possibleActions.Add(hOHintAction);
                        }
                    }
                }
            }

            foreach (HOMark mark in MarkList)
            {
                if (!IsEventDone(mark.MarkName)
                    && !HOManager.IsMarkLockedByOtherMarks(mark, this.MarkList, this))
                {
                    HOHintAction hOHintAction = new HOHintAction();
                    hOHintAction.ObjectsForCheckIsAvailable.AddRange(mark.GetHintGameobjects());
                    hOHintAction.ObjectsForShowHintPoint.AddRange(mark.GetHintGameobjects());
                    possibleActions.Add(hOHintAction);
                }
            }

            variants.AddRange(HOManager.GetListHintGameObjectsForAvailableActionList(possibleActions, _hOController));

            // The page fallback ignores mark locks: it hints each unfinished object of an
            // available task, or the top zone holding it, and asks PageComponent for positions.
            if (variants.Count == 0
                && this.PageComponent != null)
            {
                List<GameObject> possibleHints = new List<GameObject>();

                foreach (HOTask task in TaskList)
                {
                    bool isTaskAvailable = taskListAvailable.Find(x => x == task.TaskName) != null;
                    foreach (GameObject taskGameObject in task.ListTaskGameObjects)
                    {
                        if (!IsEventDone(taskGameObject.name)
                        && isTaskAvailable)
                        {
                            HOZoneComponent topZone = _hOController.GetTopZoneForGameObject(new List<GameObject> { taskGameObject });

                            if (topZone == null)
                            {
                                possibleHints.Add(taskGameObject);
                            }
                            else
                            {
                                possibleHints.Add(topZone.gameObject);
                            }
                        }
                    }
                }

                variants.AddRange(this.PageComponent.GetHintPositionsForObjects(possibleHints));
            }

            // Takes the first variant as it is rather than picking one at random, when at least
            // one variant exists.
            if (_isWithoutRandomHint && variants.Count > 0)
            {
                // Copies the chosen variant so that the caller gets a list separate from the one
                // inside variants.
                var hintList = new List<GameObject>();
                foreach (GameObject obj in variants[0])
                {
                    hintList.Add(obj);
                }

                return hintList;
            }

            return HOManager.GetOneHintVariant(variants);
        }

        /// <summary>
        /// Builds IDs as StageName + "_" + name, for example "S1_cup" for object "cup" in stage
        /// "S1". Objects come first in TaskList order and marks follow, so reordering either list
        /// changes the order of the returned IDs.
        /// </summary>
        public override List<string> GetIDListForSaveInBit()
        {
            List<string> saveList = new List<string>();

            foreach (HOTask task in this.TaskList)
            {
                foreach (GameObject taskGameObject in task.ListTaskGameObjects)
                {
                    saveList.Add(this.StageName + "_" + taskGameObject.name);
                }
            }

            foreach (HOMark mark in MarkList)
            {
                saveList.Add(this.StageName + "_" + mark.MarkName);
            }

            return saveList;
        }

        /// <summary>
        /// Returns true only if every object of the task is done; a task with no objects gives
        /// true.
        /// </summary>
        public bool IsTaskCompleted(HOTask task)
        {
            bool result = true;

            for (int i = 0; i < task.ListTaskGameObjects.Count; ++i)
            {
                if (!IsEventDone(task.ListTaskGameObjects[i].name))
                {
                    result = false;
                    break;
                }
            }

            return result;
        }
    }
}
