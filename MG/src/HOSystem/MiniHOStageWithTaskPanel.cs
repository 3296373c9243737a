/*
 * Runs one mini hidden-object stage whose targets are grouped into named tasks shown on the shared
 * mini task panel, plus marks that gate other objects until they are executed. Progress is kept as
 * per-name "event done" flags: object names for found items and mark names for executed marks, and
 * every method derives input, lock state, win state and hints from those flags. The controller
 * calls Init first, then LoadStage, which fills the panel and only then reads it back through
 * GetAvailableTaskList. TaskFound and MarkExecute set flags and refresh locks and inputs,
 * CompletePreviousTasks replays already-done flags onto the scene, and WinStage or Close hide the
 * panel.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System;
using DG.Tweening;
using SerializeField = UnityEngine.SerializeField;

namespace HOSystem
{
    public class MiniHOStageWithTaskPanel : MiniHOStageBase
    {
    	/// <summary>
    	/// Picks whether LoadStage fills the panel as a task list or an item panel; every other
    	/// branch on this field makes the same panel call either way.
    	/// </summary>
    	public HOPANELTYPE PanelType = HOPANELTYPE.MINITASKPANEL;
        /// <summary>
        /// Written into the panel's CellsCount only when PanelType is MINIITEMPANEL, and before
        /// LoadItemPanel runs.
        /// </summary>
        public int MiniItemPanelCellsCount = 3;
        /// <summary>
        /// When true, TaskFound also shows the localized task text over the found object.
        /// </summary>
        public bool IsFoundTaskTextAppearance = false;
        /// <summary>
        /// Used only in GetHintInfo as the fallback source of hint positions when no regular hint
        /// is available; may be left null.
        /// </summary>
        public HOPagesBase PageComponent;
        /// <summary>
        /// The default holds six tasks named task_1 to task_6; these names are matched against the
        /// panel's available list and used to build scene object names and localization keys.
        /// </summary>
        [SerializeField]
        public List<HOTask> TaskList = new List<HOTask>
        {
            new HOTask("task_1"),
            new HOTask("task_2"),
            new HOTask("task_3"),
            new HOTask("task_4"),
            new HOTask("task_5"),
            new HOTask("task_6")
        };
        /// <summary>
        /// Marks are tracked by MarkName in the same done-flag store as task objects, so a mark
        /// name must not equal any task object name.
        /// </summary>
        public List<HOMark> MarkList;

        public override void Init(MiniHOController miniHOController)
        {
            base.Init(miniHOController);

            //блокируем ввод для всех кликабельных объектов
            foreach (HOTask task in TaskList)
            {
                // Input is blocked for every task object here; UpdateInputs, called from
                // LoadStage, later enables only the ones that are clickable.
                foreach (GameObject taskGameObject in task.ListTaskGameObjects)
                {
                    HOManager.SetInputGameObject(taskGameObject, false);
                }
            }

            foreach (HOMark mark in MarkList)
            {
                mark.UpdateInput(false);
            }

            //отключаем все скрытые объекты
            for (int taskIndex = 0; taskIndex < TaskList.Count; taskIndex++)
            {
                // Looks up the scene object by naming convention, so task "task_1" maps to
                // "task_1ItemPanelObject"; tasks without such an object are skipped.
                GameObject itemPanelObject = GameObject.Find(TaskList[taskIndex].TaskName + "ItemPanelObject");
                if (itemPanelObject != null)
                {
                    HOManager.SetVisibleGameObject(itemPanelObject, false);
                }
            }
        }

        public override void LoadStage()
        {
            // LoadStage must run before UpdateInputs and GetHintInfo, because both read the
            // available task list that this panel load sets up.
            if (PanelType == HOPANELTYPE.MINITASKPANEL)
            {
                HOManager.Instance.MiniTaskPanel.Show();
                HOManager.Instance.MiniTaskPanel.LoadTaskPanel(_miniHOController.HOName, TaskList, true);
            }
            else if (PanelType == HOPANELTYPE.MINIITEMPANEL)
            {
                HOManager.Instance.MiniTaskPanel.Show();
                // The cell count is set before LoadItemPanel so the panel is built with it.
                HOManager.Instance.MiniTaskPanel.CellsCount = MiniItemPanelCellsCount;
                HOManager.Instance.MiniTaskPanel.LoadItemPanel(_miniHOController.HOName, TaskList, true);
            }
            // Lock indication runs before inputs, and both run after the panel is loaded, since
            // they address tasks that the panel now holds.
            UpdateLockedTaskIndication();
            UpdateInputs();
        }

        public override void UpdateInputs()
        {
            List<string> taskNameList = null;

            // A task counts as clickable only if the panel currently lists its name, so tasks not
            // shown on the panel stay blocked even when unfound.
            taskNameList = HOManager.Instance.MiniTaskPanel.GetAvailableTaskList();

            foreach (HOTask task in TaskList)
            {
                bool isTaskInPanel = taskNameList.Find(x => x == task.TaskName) != null;

                foreach (GameObject taskGameObject in task.ListTaskGameObjects)
                {
                    // An object gets input only when it is still unfound and its task is on the
                    // panel; found objects are switched off here as well.
                    if (!IsEventDone(taskGameObject.name) && isTaskInPanel)
                    {
                        HOManager.SetInputImage(taskGameObject, true);
                    }
                    else
                    {
                        HOManager.SetInputImage(taskGameObject, false);
                    }
                }
            }
            
            foreach (HOMark mark in MarkList)
            {
                // For each unexecuted mark, the objects it gates lose input, and the mark itself
                // is enabled only when no other mark locks it. Executed marks are left as they
                // are, and this loop only enables mark input, never disables it.
                if (!IsEventDone(mark.MarkName))
                {
                    foreach (var unlockObject in mark.UnlockObjects)
                    {
                        HOManager.SetInputImage(unlockObject, false);
                    }
                    
                    if (!HOManager.IsMarkLockedByOtherMarks(mark, MarkList, this))
                    {
                        mark.UpdateInput(true);
                    }
                }
            }
        }

        /// <summary>
        /// Restores the scene from saved flags without replaying the find flow: found objects are
        /// hidden at once and, if asked, crossed off the panel with false where TaskFound passes
        /// true.
        /// </summary>
        public override void CompletePreviousTasks(bool isWithChangesInPanel)
        {
            base.CompletePreviousTasks(isWithChangesInPanel);

            foreach (HOTask task in TaskList)
            {
                foreach (GameObject taskGameObject in task.ListTaskGameObjects)
                {
                    if (IsEventDone(taskGameObject.name))
                    {
                        HOManager.SetVisibleGameObject(taskGameObject, false);
                        
                        // The panel is touched only when the caller requests it, so the scene can
                        // be restored while the panel is handled some other way.
                        if (isWithChangesInPanel)
                        {
                            if (PanelType == HOPANELTYPE.MINITASKPANEL)
                            {
                                HOManager.Instance.MiniTaskPanel.CompleteTask(task.TaskName, false);
                            }
                            else if (PanelType == HOPANELTYPE.MINIITEMPANEL)
                            {
                                HOManager.Instance.MiniTaskPanel.CompleteTask(task.TaskName, false);
                            }
                        }
                        
                        OnHOSpriteFoundClickEvent spriteClickEvent = taskGameObject.GetComponent<OnHOSpriteFoundClickEvent>();
                        if (spriteClickEvent != null)
                        {
                            spriteClickEvent.LoadAdditionalHideEffects();
                        }
                    }
                }
                
                // Runs whether or not any object of the task was done on this pass, so a fully
                // found task always gets its complete effects loaded.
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
                        // Executed click marks find their zone by the name MarkName + "ClickZone",
                        // block its input and replay its OnClickEvent steps through Executor.Load
                        // so the scene ends in the post-click state.
                        GameObject markClickZone = GameObject.Find(mark.MarkName + "ClickZone");
                        if (markClickZone)
                        {
                            HOManager.SetInputGameObject(markClickZone, false);
                            Executor.Load(markClickZone.GetComponent<OnClickEvent>().ActionSteps, markClickZone);
                        }
                    }
                    else if (mark.MarkType == HOMARKTYPE.DRAGDROP)
                    {
                        // Drag-drop marks use MarkName + "DropZone" and MarkName + "DropItem"; the
                        // item's HOMarkActionSteps are replayed so the drop result shows again.
                        if (GameObject.Find(mark.MarkName + "DropZone"))
                        {
                            HOManager.SetInputGameObjectByName(mark.MarkName + "DropZone", false);
                        }

                        GameObject dropItem = GameObject.Find(mark.MarkName + "DropItem");
                        if (dropItem)
                        {
                            HOManager.SetInputGameObject(dropItem, false);
                            Executor.Load(dropItem.GetComponent<HOMarkActionSteps>().ActionSteps, dropItem);
                        }
                    }
                }
            }
        }
        
        public override void TaskFound(GameObject taskGameObject, Action functionEnd)
        {
            // The flag is set before IsTaskCompleted runs, so the object just found counts. For a
            // task with two objects where the other is already done, the result is true.
            SetEventDone(taskGameObject.name);

            HOTask task = HOManager.GetTaskByTaskGameObject(TaskList, taskGameObject);
            bool isTaskCompleted = IsTaskCompleted(task);
                
            // Deferred until the hide effect ends: the panel crossing-off, the lock refresh and
            // then either the task's complete effects or functionEnd. In every case functionEnd is
            // reached, directly or through ShowCompleteEffects.
            Action actionForHide = () =>
            {
                if (PanelType == HOPANELTYPE.MINITASKPANEL)
                {
                    HOManager.Instance.MiniTaskPanel.CompleteTask(task.TaskName, true);
                }
                else if (PanelType == HOPANELTYPE.MINIITEMPANEL)
                {
                    HOManager.Instance.MiniTaskPanel.CompleteTask(task.TaskName, true);
                }

                UpdateLockedTaskIndication();

                if (isTaskCompleted)
                {
                    task.ShowCompleteEffects(_miniHOController, functionEnd);
                }
                else
                {
                    functionEnd();
                }
            };

            StaticInstance<AudioSystem>.Instance.PlayEffectSound(CommonSounds.hide_sfx);
            HOManager.HideSpriteWithFx(taskGameObject, actionForHide);
            // Visibility and input are cleared right after the hide effect starts, so the object
            // cannot be clicked again during the effect.
            HOManager.SetVisibleGameObject(taskGameObject, false);
            HOManager.SetInputImage(taskGameObject, false);

            if (IsFoundTaskTextAppearance)
            {
                // The key is built from the controller's HOName and the task name, so HO "kitchen"
                // with task "task_2" reads "tsk_kitchen_task_2" from table "level_ho_tasks".
                HOManager.ShowTaskTextWithHide(taskGameObject, LocalizationController.GetLocalizedString("level_ho_tasks", "tsk_" + _miniHOController.HOName + "_" + task.TaskName));
            }
        }
        
        public override void MarkExecute(string markName)
        {
            // Names that match no mark are ignored, so no flag is set and nothing is refreshed.
            if (MarkList.Find(x => x.MarkName == markName) != null)
            {
                SetEventDone(markName);
                UpdateLockedTaskIndication();
                UpdateInputs();
            }
        }

        public override void UpdateLockedTaskIndication()
        {
            // First pass: every task that still has an unfound object is locked. The later passes
            // unlock some of them and then lock some again, so the order of the three passes
            // decides the final state.
            foreach (HOTask task in TaskList)
            {
                foreach (GameObject taskGameObject in task.ListTaskGameObjects)
                {
                    if (!IsEventDone(taskGameObject.name))
                    {
                        SetTaskLock(task.TaskName);
                        break;
                    }
                }
            }

            HOZoneComponent openedNoteZoneComponent = null;
            if (HOManager.CurrentOpenedNote != null)
            {
                openedNoteZoneComponent = HOManager.CurrentOpenedNote.GetComponent<HOZoneComponent>();
            }

            // With a note open, only tasks that have an unfound, active object inside that note's
            // zone are unlocked; without one, any unfound active object unlocks its task.
            if (openedNoteZoneComponent != null)
            {
                foreach (HOTask task in TaskList)
                {
                    foreach (GameObject taskGameObject in task.ListTaskGameObjects)
                    {
                        if (!IsEventDone(taskGameObject.name) && taskGameObject.activeInHierarchy)
                        {
                            if (openedNoteZoneComponent.IsGameObjectsInThisZone(new List<GameObject> { taskGameObject }))
                            {
                                SetTaskUnlock(task.TaskName);
                            }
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
                        if (!IsEventDone(taskGameObject.name) && taskGameObject.activeInHierarchy)
                        {
                            SetTaskUnlock(task.TaskName);
                        }
                    }
                }
            }

            // Last pass: objects gated by an unexecuted mark lock their own task again, even if
            // the pass above unlocked it.
            foreach (HOMark mark in MarkList)
            {
                if (!IsEventDone(mark.MarkName))
                {
                    foreach (GameObject unlockObject in mark.UnlockObjects)
                    {
                        string taskName = HOManager.GetTaskByTaskGameObject(TaskList, unlockObject).TaskName;
                        SetTaskLock(taskName);
                    }
                }
            }
        }

        public override bool IsWin()
        {
            // True only when every object of every task is flagged done; marks play no part in
            // winning.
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

        public override void WinStage(Action functionEnd)
        {
            if (PanelType == HOPANELTYPE.MINITASKPANEL)
            {
                // The panel is hidden before the base win flow runs.
                HOManager.Instance.MiniTaskPanel.Hide();
            }
            else if (PanelType == HOPANELTYPE.MINIITEMPANEL)
            {
                HOManager.Instance.MiniTaskPanel.Hide();
            }

            base.WinStage(functionEnd);
        }

        public override void Close()
        {
            if (PanelType == HOPANELTYPE.MINITASKPANEL)
            {
                HOManager.Instance.MiniTaskPanel.Hide();
            }
            else if (PanelType == HOPANELTYPE.MINIITEMPANEL)
            {
                HOManager.Instance.MiniTaskPanel.Hide();
            }
        }

        public override List<GameObject> GetHintInfo()
        {
            // Collects hint candidates as actions: one per unfound, unlocked object of a task on
            // the panel, and one per unexecuted mark that no other mark locks. HOManager then
            // keeps the actions that are currently available.
            List<List<GameObject>> foundObjectsForHint = new List<List<GameObject>>();

            List<HOHintAction> hintActionList = new List<HOHintAction>();

            List<string> availableTaskList = null;

            availableTaskList = HOManager.Instance.MiniTaskPanel.GetAvailableTaskList();

            foreach (HOTask task in TaskList)
            {
                if (availableTaskList.Find(x => x == task.TaskName) != null)
                {
                    foreach (GameObject taskGameObject in task.ListTaskGameObjects)
                    {
                        if (!IsEventDone(taskGameObject.name) && !HOManager.IsGameObjectLockedByMarks(taskGameObject, MarkList, this))
                        {
                            HOHintAction hintAction = new HOHintAction();

                            hintAction.ObjectsForCheckIsAvailable.Add(taskGameObject);
                            hintAction.ObjectsForShowHintPoint.Add(taskGameObject);

                            hintActionList.Add(hintAction);
                        }
                    }
                }
            }

            foreach (HOMark mark in MarkList)
            {
                if (!IsEventDone(mark.MarkName) && !HOManager.IsMarkLockedByOtherMarks(mark, MarkList, this))
                {
                    HOHintAction hintAction = new HOHintAction();

                    hintAction.ObjectsForCheckIsAvailable.AddRange(mark.GetHintGameobjects());
                    hintAction.ObjectsForShowHintPoint.AddRange(mark.GetHintGameobjects());

                    hintActionList.Add(hintAction);
                }
            }

            foundObjectsForHint.AddRange(HOManager.GetListHintGameObjectsForAvailableActionList(hintActionList, _miniHOController));

            // Fallback when no action is available and a page component exists: for each unfound
            // object of a listed task, its top zone is used, or the object itself if it has none,
            // and the page component turns these into hint positions.
            if (foundObjectsForHint.Count == 0 && PageComponent != null)
            {
                List<GameObject> objectsForHintForLongTask = new List<GameObject>();

                foreach (HOTask task in TaskList)
                {
                    bool isTaskInPanel = availableTaskList.Find(x => x == task.TaskName) != null;

                    foreach (GameObject taskGameObject in task.ListTaskGameObjects)
                    {
                        if (!IsEventDone(taskGameObject.name) && isTaskInPanel)
                        {
                            HOZoneComponent topZoneForHintObject = _miniHOController.GetTopZoneForGameObject(new List<GameObject> { taskGameObject });
                            if (topZoneForHintObject == null)
                            {
                                objectsForHintForLongTask.Add(taskGameObject);
                            }
                            else
                            {
                                objectsForHintForLongTask.Add(topZoneForHintObject.gameObject);
                            }
                        }
                    }
                }

                foundObjectsForHint.AddRange(PageComponent.GetHintPositionsForObjects(objectsForHintForLongTask));
            }

            // HOManager picks one hint variant out of all the collected lists.
            return HOManager.GetOneHintVariant(foundObjectsForHint);
        }
        
        /// <summary>
        /// Builds save IDs as StageName plus "_" plus each name, task objects first in list order
        /// and then marks. Stage "s1" with object "key" gives "s1_key".
        /// </summary>
        public override List<string> GetIDListForSaveInBit()
        {
            List<string> IDList = new List<string>();

            foreach (HOTask task in TaskList)
            {
                foreach (GameObject taskGameObject in task.ListTaskGameObjects)
                {
                    IDList.Add(StageName + "_" + taskGameObject.name);
                }
            }

            foreach (HOMark mark in MarkList)
            {
                IDList.Add(StageName + "_" + mark.MarkName);
            }

            return IDList;
        }
        
        /// <summary>
        /// Both branches make the same panel call; a PanelType outside the two handled values makes
        /// this a no-op.
        /// </summary>
        private void SetTaskLock(string taskName)
        {
            if (PanelType == HOPANELTYPE.MINITASKPANEL)
            {
                HOManager.Instance.MiniTaskPanel.SetTaskLock(taskName);
            }
            else if (PanelType == HOPANELTYPE.MINIITEMPANEL)
            {
                HOManager.Instance.MiniTaskPanel.SetTaskLock(taskName);
            }
        }

        private void SetTaskUnlock(string taskName)
        {
            if (PanelType == HOPANELTYPE.MINITASKPANEL)
            {
                HOManager.Instance.MiniTaskPanel.SetTaskUnlock(taskName);
            }
            else if (PanelType == HOPANELTYPE.MINIITEMPANEL)
            {
                HOManager.Instance.MiniTaskPanel.SetTaskUnlock(taskName);
            }
        }

        /// <summary>
        /// Returns true for a task with no objects, since the loop never runs.
        /// </summary>
        public bool IsTaskCompleted(HOTask task)
        {
            bool isTaskCompleted = true;
            for (int taskObjectIndex = 0; taskObjectIndex < task.ListTaskGameObjects.Count; taskObjectIndex++)
            {
                if (!IsEventDone(task.ListTaskGameObjects[taskObjectIndex].name))
                {
                    isTaskCompleted = false;
                    break;
                }
            }

            return isTaskCompleted;
        }
    }
}
