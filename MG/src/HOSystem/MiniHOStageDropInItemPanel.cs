/*
 * Runs a mini hidden-object stage in which each task pairs a draggable scene item with an
 * item-panel entry whose object serves as the drop zone, with progress kept as named events. Init
 * starts everything non-interactive, and LoadStage fills the shared mini task panel from TaskList,
 * then calls UpdateLockedTaskIndication and UpdateInputs to decide what can be used. Marks gate
 * tasks: while a mark's event is not done, any task whose drag item or drop zone is listed in that
 * mark's UnlockObjects stays locked. TaskFound records the event, locks the controller and
 * finishes the panel entry after a 0.3 second timer, and saved progress uses ids of the form
 * StageName_eventName.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace HOSystem
{
    public class MiniHOStageDropInItemPanel : MiniHOStageBase
    {
        /// <summary>
        /// One task: TaskName must match the name the mini task panel reports, while the drop-zone
        /// object's name is the event key used by IsEventDone, SetEventDone, TaskFound and the save
        /// ids.
        /// </summary>
        [Serializable]
        public class HOTaskDropInItemPanel
        {
            public string TaskName;
            public GameObject DragItemGameObject;
            public GameObject ItemPanelWithDropZoneGameObject;
            public GameObject CompletedGameObject;

            public HOTaskDropInItemPanel(string name)
            {
                TaskName = name;
            }
        }

        /// <summary>
        /// Copied into the mini task panel's CellsCount in LoadStage; the constructor default is 3.
        /// </summary>
        public int MiniItemPanelCellsCount;
        public HOPagesBase PageComponent;
        [SerializeField] public List<HOTaskDropInItemPanel> TaskList;
        /// <summary>
        /// Marks that keep their UnlockObjects' tasks locked until the mark's own event, keyed by
        /// MarkName, is done.
        /// </summary>
        public List<HOMark> MarkList;

        /// <summary>
        /// Defaults give three panel cells and six tasks named item1 to item6 with no game objects
        /// assigned.
        /// </summary>
        public MiniHOStageDropInItemPanel()
        {
            MiniItemPanelCellsCount = 3;
            TaskList = new List<HOTaskDropInItemPanel>()
            {
                new HOTaskDropInItemPanel("item1"),
                new HOTaskDropInItemPanel("item2"),
                new HOTaskDropInItemPanel("item3"),
                new HOTaskDropInItemPanel("item4"),
                new HOTaskDropInItemPanel("item5"),
                new HOTaskDropInItemPanel("item6"),
            };
        }

        /// <summary>
        /// Leaves all drag items, drop zones and marks without input; LoadStage is what turns them
        /// on.
        /// </summary>
        public override void Init(MiniHOController miniHOController)
        {
            base.Init(miniHOController);

            foreach (HOTaskDropInItemPanel taskDropInItemPanel in TaskList)
            {
                HOManager.SetInputGameObject(taskDropInItemPanel.DragItemGameObject, false);
                HOManager.SetInputGameObject(taskDropInItemPanel.ItemPanelWithDropZoneGameObject, false);

                // Only CompletedGameObject is null-checked here, so it is the one optional
                // reference in this loop.
                if (taskDropInItemPanel.CompletedGameObject != null)
                    HOManager.SetVisibleGameObject(taskDropInItemPanel.CompletedGameObject, false);
            }

            foreach (HOMark mark in MarkList)
            {
                mark.UpdateInput(false);
            }
        }

        /// <summary>
        /// The panel has to be shown and loaded before UpdateInputs runs, because UpdateInputs asks
        /// that panel which tasks are available.
        /// </summary>
        public override void LoadStage()
        {
            HOManager.Instance.MiniTaskPanel.Show(null);
            HOManager.Instance.MiniTaskPanel.CellsCount = MiniItemPanelCellsCount;

            var tasks = new List<ItemPanelController.ItemPanelElementInfo>();
            foreach (HOTaskDropInItemPanel taskDropInItemPanel in TaskList)
            {
                ItemPanelController.ItemPanelElementInfo taskInfo = new ItemPanelController.ItemPanelElementInfo();
                taskInfo.TaskName = taskDropInItemPanel.TaskName;
                // Each task is represented in the panel by exactly one object, its drop zone.
                taskInfo.TaskGameObjectsCount = 1;
                taskInfo.TaskItemPanelObject = taskDropInItemPanel.ItemPanelWithDropZoneGameObject;
                tasks.Add(taskInfo);
            }

            HOManager.Instance.MiniTaskPanel.LoadItemPanelWithoutCopy(_miniHOController.HOName, tasks, _miniHOController.transform,
                true, true);

            // Input is switched on for every task first, and the two calls below then narrow it
            // down by lock state and availability.
            foreach (HOTaskDropInItemPanel taskDropInItemPanel in TaskList)
            {
                HOManager.SetInputGameObject(taskDropInItemPanel.DragItemGameObject, true);
                HOManager.SetInputGameObject(taskDropInItemPanel.ItemPanelWithDropZoneGameObject, true);
            }

            UpdateLockedTaskIndication();

            UpdateInputs();
        }

        /// <summary>
        /// A task gets input only when its event is not done and its TaskName is in the panel's
        /// available list; for example, if the panel lists "item1" and "item2", the tasks item3 to
        /// item6 stay without input even if unfinished. Find on a string list returns null when the
        /// name is absent, which is what the null check relies on.
        /// </summary>
        public override void UpdateInputs()
        {
            List<string> availableInItemPanelTasks = HOManager.Instance.MiniTaskPanel.GetAvailableTaskList();
            foreach (HOTaskDropInItemPanel task in TaskList)
            {
                var isAvailableInItemPanelTask = availableInItemPanelTasks.Find(x => x == task.TaskName) != null;
                if (!IsEventDone(task.ItemPanelWithDropZoneGameObject.name) && isAvailableInItemPanelTask)
                {
                    HOManager.SetInputGameObject(task.DragItemGameObject, true);
                    HOManager.SetInputGameObject(task.ItemPanelWithDropZoneGameObject, true);
                }
                else
                {
                    HOManager.SetInputGameObject(task.DragItemGameObject, false);
                    HOManager.SetInputGameObject(task.ItemPanelWithDropZoneGameObject, false);
                }
            }

            // For each unfinished mark, its unlock objects lose input and the mark itself gets
            // input unless other marks lock it; finished marks are left as they are.
            foreach (HOMark mark in MarkList)
            {
                if (!IsEventDone(mark.MarkName))
                {
                    foreach (GameObject unlockObject in mark.UnlockObjects)
                    {
                        HOManager.SetInputGameObject(unlockObject, false);
                    }

                    if (!HOManager.IsMarkLockedByOtherMarks(mark, MarkList, this))
                    {
                        mark.UpdateInput(true);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the scene from stored events: finished tasks show CompletedGameObject and hide
        /// their drag item, and unfinished ones show the drag item. The panel entry is completed
        /// only when isWithChangesInPanel is true.
        /// </summary>
        public override void CompletePreviousTasks(bool isWithChangesInPanel)
        {
            base.CompletePreviousTasks(isWithChangesInPanel);

            foreach (HOTaskDropInItemPanel task in TaskList)
            {
                if (IsEventDone(task.ItemPanelWithDropZoneGameObject.name))
                {
                    HOManager.SetVisibleGameObject(task.CompletedGameObject, true);
                    HOManager.SetVisibleGameObject(task.DragItemGameObject, false);
                    HOManager.SetInputGameObject(task.DragItemGameObject, false);
                    if (isWithChangesInPanel)
                    {
                        HOManager.Instance.MiniTaskPanel.CompleteTask(task.TaskName, false);
                    }
                }
                else
                {
                    HOManager.SetVisibleGameObject(task.DragItemGameObject, true);
                    HOManager.SetVisibleGameObject(task.CompletedGameObject, false);
                }
            }

            // Finished marks replay their action steps on an object found by name. For a CLICK
            // mark named "door" the lookup is "doorClickZone", and for a DRAGDROP mark it is
            // "doorDropItem". GameObject.Find returns only active objects, and a missing one is
            // skipped.
            foreach (HOMark mark in MarkList)
            {
                if (IsEventDone(mark.MarkName))
                {
                    if (mark.MarkType == HOMARKTYPE.CLICK)
                    {
                        GameObject clickZoneGameObject = GameObject.Find(mark.MarkName + "ClickZone");
                        if (clickZoneGameObject)
                        {
                            HOManager.SetInputGameObject(clickZoneGameObject, false);
                            Executor.Load(clickZoneGameObject.GetComponent<OnClickEvent>().ActionSteps,
                                clickZoneGameObject);
                        }
                    }
                    else if (mark.MarkType == HOMARKTYPE.DRAGDROP)
                    {
                        GameObject dropItemGameObject = GameObject.Find(mark.MarkName + "DropItem");
                        if (dropItemGameObject)
                        {
                            HOManager.SetInputGameObject(dropItemGameObject, false);
                            Executor.Load(dropItemGameObject.GetComponent<HOMarkActionSteps>().ActionSteps,
                                dropItemGameObject);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The taskGameObject is matched against drop-zone objects, and its name becomes the done
        /// event. The event is set before UpdateLockedTaskIndication so that this task is skipped
        /// there, and the controller stays locked until the delayed completion unlocks it.
        /// </summary>
        public override void TaskFound(GameObject taskGameObject, Action functionEnd)
        {
            SetEventDone(taskGameObject.name);

            HOTaskDropInItemPanel task =
                TaskList.Find((HOTaskDropInItemPanel s) => s.ItemPanelWithDropZoneGameObject == taskGameObject);
            var taskName = task.TaskName;

            // Runs 0.3 seconds later: it unlocks, plays the hide sound, starts the hide effect
            // (which receives functionEnd), makes the object invisible and completes the panel
            // entry with true.
            Action completeTask = () =>
            {
                LockController.Instance.UnLock(this);

                AudioSystem.Instance.PlayEffectSound(CommonSounds.hide_sfx);

                HOManager.HideSpriteWithFx(taskGameObject, functionEnd);
                HOManager.SetVisibleGameObject(taskGameObject, false);

                HOManager.Instance.MiniTaskPanel.CompleteTask(taskName, true);
            };

            HOManager.SetVisibleGameObject(task.CompletedGameObject, true);
            HOManager.SetInputGameObject(taskGameObject, false);
            UpdateLockedTaskIndication();
            LockController.Instance.Lock(this);

            ProgramAnimationsManager.StartTimer(0.3f, completeTask);
        }

        /// <summary>
        /// Names that are not in MarkList are ignored. A matching mark is marked done, and inputs
        /// and lock indication are then refreshed so that tasks it was holding can open.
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
        /// Works in three passes, and the last one wins. First every unfinished task is locked.
        /// Next, unfinished tasks whose drag item is active in the hierarchy are unlocked, but
        /// while a note is open only if that item lies in the note's zone. Finally tasks referenced
        /// by any unfinished mark are locked again. For example, a visible item listed in the
        /// UnlockObjects of an undone mark ends up locked.
        /// </summary>
        public override void UpdateLockedTaskIndication()
        {
            foreach (HOTaskDropInItemPanel task in TaskList)
            {
                if (!IsEventDone(task.ItemPanelWithDropZoneGameObject.name))
                {
                    HOManager.Instance.MiniTaskPanel.SetTaskLock(task.TaskName);

                    HOManager.SetInputGameObject(task.ItemPanelWithDropZoneGameObject, false);
                }
            }

            HOZoneComponent noteComponent = null;
            if (HOManager.CurrentOpenedNote != null)
            {
                noteComponent = HOManager.CurrentOpenedNote.GetComponent<HOZoneComponent>();
            }

            if (noteComponent != null)
            {
                // unlock obj in note
                foreach (HOTaskDropInItemPanel task in TaskList)
                {
                    if (!IsEventDone(task.ItemPanelWithDropZoneGameObject.name) &&
                        task.DragItemGameObject.activeInHierarchy)
                    {
                        if (noteComponent.IsGameObjectsInThisZone(new List<GameObject> { task.DragItemGameObject }))
                        {
                            HOManager.Instance.MiniTaskPanel.SetTaskUnlock(task.TaskName);

                            HOManager.SetInputGameObject(task.ItemPanelWithDropZoneGameObject, true);
                        }
                    }
                }
            }
            else
            {
                // unlock obj in bg or objects
                foreach (HOTaskDropInItemPanel task in TaskList)
                {
                    if (!IsEventDone(task.ItemPanelWithDropZoneGameObject.name) &&
                        task.DragItemGameObject.activeInHierarchy)
                    {
                        HOManager.Instance.MiniTaskPanel.SetTaskUnlock(task.TaskName);

                        HOManager.SetInputGameObject(task.ItemPanelWithDropZoneGameObject, true);
                    }
                }
            }

            foreach (HOMark mark in MarkList)
            {
                if (!IsEventDone(mark.MarkName))
                {
                    foreach (GameObject unlockObject in mark.UnlockObjects)
                    {
                        var task = GetTaskByTaskGameObject(unlockObject);
                        if (task != null)
                        {
                            HOManager.Instance.MiniTaskPanel.SetTaskLock(task.TaskName);

                            HOManager.SetInputGameObject(task.ItemPanelWithDropZoneGameObject, false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Matches either the drag item or the drop zone and returns the first task in list order,
        /// or null when nothing matches, so unrelated unlock objects are skipped by the caller.
        /// </summary>
        private HOTaskDropInItemPanel GetTaskByTaskGameObject(GameObject taskObject)
        {
            for (int i = 0; i < TaskList.Count; i++)
            {
                if (TaskList[i].DragItemGameObject == taskObject)
                    return TaskList[i];
                if (TaskList[i].ItemPanelWithDropZoneGameObject == taskObject)
                    return TaskList[i];
            }

            return null;
        }

        /// <summary>
        /// True only when every task's drop-zone event is done; marks are not checked, and an empty
        /// TaskList counts as won.
        /// </summary>
        public override bool IsWin()
        {
            bool result = true;
            foreach (HOTaskDropInItemPanel task in TaskList)
            {
                if (!IsEventDone(task.ItemPanelWithDropZoneGameObject.name))
                {
                    result = false;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// The panel is hidden before the base win handling runs.
        /// </summary>
        public override void WinStage(Action functionEnd)
        {
            HOManager.Instance.MiniTaskPanel.Hide();
            base.WinStage(functionEnd);
        }

        public override void Close()
        {
            HOManager.Instance.MiniTaskPanel.Hide();
        }

        /// <summary>
        /// Candidate actions are built from tasks that are available in the panel, unfinished and
        /// not locked by marks, plus unfinished marks that other marks do not lock. HOManager
        /// filters these actions against the controller. If nothing is left and a page component
        /// exists, hint points fall back to each unfinished available task's topmost zone, or to
        /// the drag item itself when no zone contains it. One variant is then chosen from
        /// everything collected.
        /// </summary>
        public override List<GameObject> GetHintInfo()
        {
            var resultHintList = new List<List<GameObject>>();
            var hintActionList = new List<HOHintAction>();

            var availableInItemPanelTasks = HOManager.Instance.MiniTaskPanel.GetAvailableTaskList();
            foreach (HOTaskDropInItemPanel task in TaskList)
            {
                var isAvailableInItemPanelTask = availableInItemPanelTasks.Find(x => x == task.TaskName) != null;
                if (isAvailableInItemPanelTask && !IsEventDone(task.ItemPanelWithDropZoneGameObject.name) &&
                    !HOManager.IsGameObjectLockedByMarks(task.DragItemGameObject, MarkList, this))
                {
                    HOHintAction action = new HOHintAction();
                    action.ObjectsForCheckIsAvailable.Add(task.DragItemGameObject);
                    action.ObjectsForShowHintPoint.Add(task.ItemPanelWithDropZoneGameObject);
                    action.ObjectsForShowHintPoint.Add(task.DragItemGameObject);

                    hintActionList.Add(action);
                }
            }

            foreach (HOMark mark in MarkList)
            {
                if (!IsEventDone(mark.MarkName) && !HOManager.IsMarkLockedByOtherMarks(mark, MarkList, this))
                {
                    HOHintAction action = new HOHintAction();
                    action.ObjectsForCheckIsAvailable.AddRange(mark.GetHintGameobjects());
                    action.ObjectsForShowHintPoint.AddRange(mark.GetHintGameobjects());

                    hintActionList.Add(action);
                }
            }

            resultHintList.AddRange(
                HOManager.GetListHintGameObjectsForAvailableActionList(hintActionList, _miniHOController));

            if (resultHintList.Count == 0 && PageComponent != null)
            {
                var objectsForGetHintPoints = new List<GameObject>();
                foreach (HOTaskDropInItemPanel task in TaskList)
                {
                    var isAvailableInItemPanelTask = availableInItemPanelTasks.Find(x => x == task.TaskName) != null;
                    if (!IsEventDone(task.ItemPanelWithDropZoneGameObject.name) && isAvailableInItemPanelTask)
                    {
                        HOZoneComponent zoneGO = _miniHOController.GetTopZoneForGameObject(new List<GameObject>()
                            { task.DragItemGameObject });
                        if (zoneGO == null)
                        {
                            objectsForGetHintPoints.Add(task.DragItemGameObject);
                        }
                        else
                        {
                            objectsForGetHintPoints.Add(zoneGO.gameObject);
                        }
                    }
                }

                resultHintList.AddRange(PageComponent.GetHintPositionsForObjects(objectsForGetHintPoints));
            }

            return HOManager.GetOneHintVariant(resultHintList, true);
        }

        /// <summary>
        /// Task ids come first in TaskList order and mark ids follow in MarkList order; for
        /// example, stage "s1" with drop zone "key" gives "s1_key".
        /// </summary>
        public override List<string> GetIDListForSaveInBit()
        {
            List<string> idList = new List<string>();
            foreach (HOTaskDropInItemPanel task in TaskList)
            {
                idList.Add(StageName + "_" + task.ItemPanelWithDropZoneGameObject.name);
            }

            foreach (HOMark mark in MarkList)
            {
                idList.Add(StageName + "_" + mark.MarkName);
            }

            return idList;
        }
    }
}
