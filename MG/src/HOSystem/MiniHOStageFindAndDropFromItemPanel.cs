/*
 * Runs a two-step hidden-object stage. For each task the player first finds a scene object, which
 * flies into the mini task panel, and then completes that task's zone object. Progress is stored
 * only as named events: the find object's name, the task zone object's name and each mark's name.
 * The same names, prefixed with StageName, form the save IDs. LoadStage fills the panel from
 * TaskList, and CompletePreviousTasks replays saved events onto the scene. After every found
 * object or executed mark, UpdateLockedTaskIndication recomputes object input and panel locks, and
 * unfinished marks keep the objects they gate locked. The stage is won once every task zone event
 * is done.
 */
using System;
using System.Collections.Generic;
using HOSystem;
using UnityEngine;
using Random = UnityEngine.Random;

namespace HOSystem
{
    /// <summary>
    /// Этап, на котором нужно находить предметы и перетаскивать их в панель. На панель предметов можно будет перетащить только в том случае, если вторая часть квеста подсветилась
    /// </summary>
    public class MiniHOStageFindAndDropFromItemPanel : MiniHOStageBase
    {

        /// <summary>
        /// One task entry. FindGameObjects and TaskZoneGameObjects are used by name as event and
        /// save keys, so two objects with the same name share one event.
        /// </summary>
        [Serializable]
        public class HOTaskFindAndDropFromItemPanel
        {
            public string TaskName;
            public GameObject FindGameObjects;
            /// <summary>
            /// Made visible once the find step is done, either after the flight animation in
            /// TaskFound or when replaying saved events.
            /// </summary>
            public GameObject LightAfterFindGameObject;
            public GameObject TaskZoneGameObjects;
            /// <summary>
            /// Target of the second step; completing it shows CompletedGameObjects and marks the
            /// task complete in the panel.
            /// </summary>
            public GameObject ItemPanelGameObjects;
            /// <summary>
            /// Given to the panel as the task's item object; its input is enabled only while the
            /// task sits between its two steps and is unlocked.
            /// </summary>
            public GameObject CompletedGameObjects;

            public HOTaskFindAndDropFromItemPanel(string name)
            {
                TaskName = name;
            }
        }

        /// <summary>
        /// Copied into the panel's CellsCount in LoadStage.
        /// </summary>
        public int MiniItemPanelCellsCount;

        [SerializeField]
        public List<HOTaskFindAndDropFromItemPanel> TaskList;
        /// <summary>
        /// Marks whose unfinished state locks their UnlockObjects; each MarkName is an event and
        /// save key.
        /// </summary>
        public List<HOMark> MarkList;

        /// <summary>
        /// Defaults: six tasks named findanddrop1 to findanddrop6, with no objects assigned, and
        /// three panel cells.
        /// </summary>
        public MiniHOStageFindAndDropFromItemPanel()
        {
            MiniItemPanelCellsCount = 3;
            List<HOTaskFindAndDropFromItemPanel> HOTaskFindAndDropFromItemPanelList = new List<HOTaskFindAndDropFromItemPanel>();
            HOTaskFindAndDropFromItemPanelList.Add(new HOTaskFindAndDropFromItemPanel("findanddrop1"));
            HOTaskFindAndDropFromItemPanelList.Add(new HOTaskFindAndDropFromItemPanel("findanddrop2"));
            HOTaskFindAndDropFromItemPanelList.Add(new HOTaskFindAndDropFromItemPanel("findanddrop3"));
            HOTaskFindAndDropFromItemPanelList.Add(new HOTaskFindAndDropFromItemPanel("findanddrop4"));
            HOTaskFindAndDropFromItemPanelList.Add(new HOTaskFindAndDropFromItemPanel("findanddrop5"));
            HOTaskFindAndDropFromItemPanelList.Add(new HOTaskFindAndDropFromItemPanel("findanddrop6"));
            TaskList = HOTaskFindAndDropFromItemPanelList;
        }

        /// <summary>
        /// Every task starts without input; tasks without CompletedGameObjects keep the
        /// visibility the scene gives them.
        /// </summary>
        public override void Init(MiniHOController miniHOController)
        {
            base.Init(miniHOController);
            foreach (var task in TaskList)
            {
                HOManager.SetInputGameObject(task.FindGameObjects, false);
                HOManager.SetInputGameObject(task.TaskZoneGameObjects, false);
                if (task.CompletedGameObjects != null)
                {
                    // The light is also hidden only inside this check, so a task without completed
                    // objects keeps the scene visibility of its light as well.
                    HOManager.SetVisibleGameObject(task.LightAfterFindGameObject, false);
                    HOManager.SetVisibleGameObject(task.CompletedGameObjects, false);
                }
            }
            // Every mark starts without input; UpdateLockedTaskIndication enables the ones that
            // are not locked by other marks.
            foreach (var g in MarkList)
            {
                g.UpdateInput(false);
            }
        }

        public override void LoadStage()
        {
            HOManager.Instance.MiniTaskPanel.Show();
            HOManager.Instance.MiniTaskPanel.CellsCount = MiniItemPanelCellsCount;
            List<ItemPanelController.ItemPanelElementInfo> itemPanelElementInfos = new List<ItemPanelController.ItemPanelElementInfo>();
            foreach (var task in TaskList)
            {
                ItemPanelController.ItemPanelElementInfo itemPanelElementInfo = new ItemPanelController.ItemPanelElementInfo();
                itemPanelElementInfo.TaskName            = task.TaskName;
                // Each task counts as a single object on the panel.
                itemPanelElementInfo.TaskGameObjectsCount = 1;
                itemPanelElementInfo.TaskItemPanelObject = task.ItemPanelGameObjects;
                itemPanelElementInfos.Add(itemPanelElementInfo);
            }
            HOManager.Instance.MiniTaskPanel.LoadItemPanelWithoutCopy(_miniHOController.HOName, itemPanelElementInfos, _miniHOController.transform);

            // Runs after the panel is loaded because UpdateLockedTaskIndication reads the panel's
            // available task list and sets its locks.
            UpdateLockedTaskIndication();
            UpdateInputs();
        }

        /// <summary>
        /// Left empty; input state is set by UpdateLockedTaskIndication, which every caller here
        /// runs right after this.
        /// </summary>
        public override void UpdateInputs()
        {

        }

        /// <summary>
        /// Rebuilds scene state from saved events: found objects are hidden with their light shown,
        /// finished zones show their completed objects, and executed marks replay their action
        /// steps.
        /// </summary>
        public override void CompletePreviousTasks(bool isWithChangesInPanel)
        {
            foreach (var task in TaskList)
            {
                if (IsEventDone(task.FindGameObjects.name))
                {
                    HOManager.SetVisibleGameObject(task.FindGameObjects, false);
                    HOManager.SetVisibleGameObject(task.LightAfterFindGameObject, true);
                    OnHOSpriteFoundClickEvent onHOSpriteFoundClickEvent = task.FindGameObjects.GetComponent<OnHOSpriteFoundClickEvent>();
                    if (onHOSpriteFoundClickEvent != null)
                    {
                        onHOSpriteFoundClickEvent.LoadAdditionalHideEffects();
                    } 
                }
                // This branch depends only on the zone event, so an unfinished task always shows
                // its zone and hides its completed objects, whether or not it has been found.
                if (IsEventDone(task.TaskZoneGameObjects.name))
                {
                    HOManager.SetVisibleGameObject(task.CompletedGameObjects, true);
                    HOManager.SetVisibleGameObject(task.TaskZoneGameObjects, false);
                    HOManager.SetInputGameObject(task.TaskZoneGameObjects, false);
                    // Panel completion is applied only when requested, so a replay can leave the
                    // panel untouched.
                    if (isWithChangesInPanel)
                        HOManager.Instance.MiniTaskPanel.CompleteTask(task.TaskName, false);
                }
                else
                {
                    HOManager.SetVisibleGameObject(task.TaskZoneGameObjects, true);
                    HOManager.SetVisibleGameObject(task.CompletedGameObjects, false);
                }
            }
            foreach (var m in MarkList)
            {
                if (IsEventDone(m.MarkName))
                {
                    if (m.MarkType == HOMARKTYPE.DEFAULT)
                    {
                        // The mark's object is looked up by name plus a fixed suffix that depends
                        // on the mark type; if no object is found, the mark's steps are not
                        // replayed.
                        var markGo = GameObject.Find(m.MarkName + "ClickZone");
                        if (markGo)
                        {
                            HOManager.SetInputGameObject(markGo, false);
                            Executor.Load(markGo.GetComponent<OnClickEvent>().ActionSteps);
                        }
                    }
                    else if (m.MarkType == HOMARKTYPE.DRAGDROP)
                    {
                        var markGo = GameObject.Find(m.MarkName + "DropItem");
                        if (markGo)
                        {
                            HOManager.SetInputGameObject(markGo, false);
                            Executor.Load(markGo.GetComponent<HOMarkActionSteps>().ActionSteps);
                        }
                    }
                }
            }
            // Base replay runs after this stage's own objects are restored.
            base.CompletePreviousTasks(isWithChangesInPanel);
        }

        /// <summary>
        /// Works out which role taskGameObject plays, either a find object or a task zone, and runs
        /// that step; any other object only logs a warning and functionEnd is never called.
        /// </summary>
        public override void TaskFound(GameObject taskGameObject, Action functionEnd)
        {
            HOTaskFindAndDropFromItemPanel FindTask = TaskList.Find(s => s.FindGameObjects == taskGameObject);
            if (FindTask != null)
            {
                // The event is set before the animation starts, so saves, hints and IsWin already
                // count the object as found while it is still flying.
                SetEventDone(taskGameObject.name);
                // The light, lock refresh and caller callback run only after the flight to the
                // panel has finished.
                Action functionAnimationEnd = () =>
                {
                    HOManager.SetVisibleGameObject(FindTask.LightAfterFindGameObject, true);
                    UpdateInputs();
                    UpdateLockedTaskIndication();
                    functionEnd();
                };

                StaticInstance<AudioSystem>.Instance.PlayEffectSound(CommonSounds.hide_sfx);

                // The panel slot position is read by task name and used as the flight target.
                Vector3 taskPosition = HOManager.Instance.MiniTaskPanel.GetTaskPositionInPanel(FindTask.TaskName);
                HOManager.HideFlightToPanel(taskGameObject, taskPosition, () => { functionAnimationEnd(); });
                // The object is hidden and its input disabled right after the flight starts, so it
                // cannot be clicked again during the animation.
                HOManager.SetVisibleGameObject(taskGameObject, false);
                HOManager.SetInputGameObject(taskGameObject, false);
                return;
            }

            HOTaskFindAndDropFromItemPanel TaskZoneTask = TaskList.Find(s => s.TaskZoneGameObjects == taskGameObject);
            if (TaskZoneTask != null)
            {
                SetEventDone(taskGameObject.name);

                HOManager.SetVisibleGameObject(TaskZoneTask.CompletedGameObjects, true);
                HOManager.SetInputGameObject(taskGameObject, false);
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(CommonSounds.hide_sfx);
                // Here functionEnd follows the hide effect, while the lock refresh below runs at
                // once instead of waiting for the effect.
                HOManager.HideSpriteWithFx(taskGameObject, functionEnd);
                HOManager.SetVisibleGameObject(taskGameObject, false);
                HOManager.Instance.MiniTaskPanel.CompleteTask(TaskZoneTask.TaskName, true);

                UpdateInputs();
                UpdateLockedTaskIndication();
                return;
            }

            Debug.LogWarning("Task not found for GameObject \"" + taskGameObject.name + "\"");
        }

        /// <summary>
        /// Mark names that are not in MarkList are ignored, so no event is set.
        /// </summary>
        public override void MarkExecute(string markName)
        {
            if (MarkList.Find(x => x.MarkName == markName) != null)
            {
                SetEventDone(markName);
                UpdateInputs();
                UpdateLockedTaskIndication();
            }
        }

        /// <summary>
        /// Recomputes locks in passes where later passes override earlier ones: per-task input,
        /// then mark gating, then lock all unfinished tasks, then unlock them by zone or
        /// visibility, then relock those gated by marks.
        /// </summary>
        public override void UpdateLockedTaskIndication()
        {
            List<string> availableTasksList = HOManager.Instance.MiniTaskPanel.GetAvailableTaskList();

            foreach (var task in TaskList)
            {
                // A task is available when the panel lists its name; tasks missing from the panel
                // get no find or zone input.
                bool isTaskAvailable = availableTasksList.Find(x => x == task.TaskName) != null;

                if (!IsEventDone(task.FindGameObjects.name) && isTaskAvailable)
                    HOManager.SetInputGameObject(task.FindGameObjects, true);
                else
                    HOManager.SetInputGameObject(task.FindGameObjects, false);


                // Zone input is on only between the two steps: found, not completed, and
                // available.
                if (IsEventDone(task.FindGameObjects.name) && !IsEventDone(task.TaskZoneGameObjects.name) && isTaskAvailable)
                    HOManager.SetInputGameObject(task.TaskZoneGameObjects, true);
                else
                    HOManager.SetInputGameObject(task.TaskZoneGameObjects, false);
            }
            // An unfinished mark disables input on every object it gates, overriding input that
            // was enabled above, and gets its own input only if no other mark locks it.
            foreach (var m in MarkList)
            {
                if (!IsEventDone(m.MarkName))
                {
                    foreach (var go in m.UnlockObjects)
                    {
                        HOManager.SetInputGameObject(go, false);
                    }
                    if (!HOManager.IsMarkLockedByOtherMarks(m, MarkList, this))
                    {
                        m.UpdateInput(true);
                    }
                }
            }

            // Every task with a step left is locked with its item object disabled; the passes
            // below unlock only the tasks that qualify.
            foreach (var task in TaskList)
            {
                if (!IsEventDone(task.FindGameObjects.name) || !IsEventDone(task.TaskZoneGameObjects.name))
                {
                    HOManager.Instance.MiniTaskPanel.SetTaskLock(task.TaskName);
                    HOManager.SetInputGameObject(task.ItemPanelGameObjects, false);
                }
            }

            // When the open note carries a zone component, only tasks whose current-step object
            // lies inside that zone are unlocked; otherwise every active current-step object
            // qualifies.
            HOZoneComponent mapZone = null;

            if(HOManager.CurrentOpenedNote != null)
            {
                mapZone = HOManager.CurrentOpenedNote.GetComponent<HOZoneComponent>();
            }

            if (mapZone != null)
            {
                foreach (var task in TaskList)
                {
                    if (!IsEventDone(task.FindGameObjects.name) && task.FindGameObjects.activeInHierarchy)
                    {
                        if (mapZone.IsGameObjectsInThisZone(new List<GameObject>() { task.FindGameObjects }))
                        {
                            HOManager.Instance.MiniTaskPanel.SetTaskUnlock(task.TaskName);
                        }
                    }

                    // Second step: the item panel object becomes usable only when the zone object
                    // is active and, if a zone is open, lies inside it.
                    if (!IsEventDone(task.TaskZoneGameObjects.name) && IsEventDone(task.FindGameObjects.name) && task.TaskZoneGameObjects.activeInHierarchy)
                    {
                        if (mapZone.IsGameObjectsInThisZone(new List<GameObject>() { task.TaskZoneGameObjects }))
                        {
                            HOManager.Instance.MiniTaskPanel.SetTaskUnlock(task.TaskName);
                            HOManager.SetInputGameObject(task.ItemPanelGameObjects, true);
                        }
                    }
                }
            }
            else
            {
                foreach (var task in TaskList)
                {
                    if (!IsEventDone(task.FindGameObjects.name) && task.FindGameObjects.activeInHierarchy)
                    {
                        HOManager.Instance.MiniTaskPanel.SetTaskUnlock(task.TaskName);
                    }

                    if (!IsEventDone(task.TaskZoneGameObjects.name) && IsEventDone(task.FindGameObjects.name) && task.TaskZoneGameObjects.activeInHierarchy)
                    {
                        HOManager.Instance.MiniTaskPanel.SetTaskUnlock(task.TaskName);
                        HOManager.SetInputGameObject(task.ItemPanelGameObjects, true);
                    }
                }
            }

            // Final pass: objects gated by unfinished marks relock their task. A gated zone
            // relocks only after its find step is done, so a task that is still in its find step
            // keeps its state.
            foreach (var m in MarkList)
            {
                if (!IsEventDone(m.MarkName))
                {
                    foreach (var go in m.UnlockObjects)
                    {
                        var includedtask = GetTaskByFindGameObject(go);
                        if (includedtask != null)
                        {
                            HOManager.Instance.MiniTaskPanel.SetTaskLock(includedtask.TaskName);
                            HOManager.SetInputGameObject(includedtask.ItemPanelGameObjects, false);
                        }

                        var includedtaskzonetask = GetTaskByTaskZoneGameObjects(go);
                        if (includedtaskzonetask != null)
                        {
                            if (IsEventDone(includedtaskzonetask.FindGameObjects.name)) { 
                                HOManager.Instance.MiniTaskPanel.SetTaskLock(includedtaskzonetask.TaskName);
                                HOManager.SetInputGameObject(includedtaskzonetask.ItemPanelGameObjects, false);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only zone events are checked, because TaskFound sets a zone event only for zone objects;
        /// an empty TaskList counts as won.
        /// </summary>
        public override bool IsWin()
        {
            bool result = true;
            foreach (var task in TaskList)
            {
                if (!IsEventDone(task.TaskZoneGameObjects.name))
                {
                    result = false;
                    break;
                }
            }

            return result;
        }

        public override void WinStage(Action functionEnd)
        {
            // The panel is hidden before the base win handling runs.
            HOManager.Instance.MiniTaskPanel.Hide();
            
            base.WinStage(functionEnd);
        }
        
        /// <summary>
        /// Hides the panel only; the base Close is not called.
        /// </summary>
        public override void Close()
        {
            HOManager.Instance.MiniTaskPanel.Hide();
        }

        /// <summary>
        /// Builds one hint action for each next step that is available and not locked by marks. The
        /// find step points at the object itself, and the zone step points at both the item panel
        /// object and the zone. Unfinished, unlocked marks are added as well, and the helpers then
        /// narrow the list to one variant.
        /// </summary>
        public override List<GameObject> GetHintInfo()
        {
            List<List<GameObject>> result = new List<List<GameObject>>();
            List<HOHintAction> availableActionList = new List<HOHintAction>();
            List<string> availableTasksList = HOManager.Instance.MiniTaskPanel.GetAvailableTaskList();
            foreach (HOTaskFindAndDropFromItemPanel task in TaskList)
            {
                bool taskAvailableInBasket = availableTasksList.Find(x => x == task.TaskName) != null;

                if (taskAvailableInBasket)
                {
                    if (!IsEventDone(task.FindGameObjects.name) && !HOManager.IsGameObjectLockedByMarks(task.FindGameObjects, MarkList, this))
                    {
                        HOHintAction temp = new HOHintAction();
                        temp.ObjectsForCheckIsAvailable.Add(task.FindGameObjects);
                        temp.ObjectsForShowHintPoint.Add(task.FindGameObjects);
                        availableActionList.Add(temp);
                    }
                    if (IsEventDone(task.FindGameObjects.name) && !IsEventDone(task.TaskZoneGameObjects.name) && !HOManager.IsGameObjectLockedByMarks(task.TaskZoneGameObjects, MarkList, this))
                    {
                        HOHintAction temp = new HOHintAction();
                        temp.ObjectsForCheckIsAvailable.Add(task.TaskZoneGameObjects);
                        temp.ObjectsForShowHintPoint.Add(task.ItemPanelGameObjects);
                        temp.ObjectsForShowHintPoint.Add(task.TaskZoneGameObjects);
                        availableActionList.Add(temp);
                    }
                }
            }
            foreach (var g in MarkList)
            {
                if (!IsEventDone(g.MarkName) && !HOManager.IsMarkLockedByOtherMarks(g, MarkList, this))
                {
                    HOHintAction temp = new HOHintAction();
                    temp.ObjectsForCheckIsAvailable.AddRange(g.GetHintGameobjects());
                    temp.ObjectsForShowHintPoint.AddRange(g.GetHintGameobjects());
                    availableActionList.Add(temp);
                }
            }

            result.AddRange(HOManager.GetListHintGameObjectsForAvailableActionList(availableActionList, _miniHOController));

            return HOManager.GetOneHintVariant(result, true);
        }

        /// <summary>
        /// The order is each task's find ID then its zone ID, followed by the marks; for example,
        /// stage S1 with find object Key, zone Door and mark M gives S1_Key, S1_Door, S1_M.
        /// </summary>
        public override List<string> GetIDListForSaveInBit()
        {
            List<string> resultString = new List<string>();
            
            
            foreach (var taskItem in TaskList)
            {
                resultString.Add(StageName + "_" + taskItem.FindGameObjects.name);
                resultString.Add(StageName + "_" + taskItem.TaskZoneGameObjects.name);
            }
            foreach (var markItem in MarkList)
            {
                resultString.Add(StageName + "_" + markItem.MarkName);
            }
            
            return resultString;
        }

        /// <summary>
        /// Linear search that returns the first task whose object matches, or null when none
        /// matches.
        /// </summary>
        private HOTaskFindAndDropFromItemPanel GetTaskByFindGameObject(GameObject taskObject)
        {
            for (int i = 0; i < TaskList.Count; i++)
            {
                if (TaskList[i].FindGameObjects == taskObject)
                    return TaskList[i];
            }
            return null;
        }

        private HOTaskFindAndDropFromItemPanel GetTaskByTaskZoneGameObjects(GameObject taskObject)
        {
            for (int i = 0; i < TaskList.Count; i++)
            {
                if (TaskList[i].TaskZoneGameObjects == taskObject)
                    return TaskList[i];
            }
            return null;
        }
    }
}
