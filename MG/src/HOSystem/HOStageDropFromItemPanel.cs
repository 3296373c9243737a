/*
 * Runs a hidden-object stage in which each task pairs a scene zone object with an item-panel
 * object, and a task is finished when TaskFound receives its zone object. Progress lives in
 * event-done flags keyed by the zone object's name, or by MarkName for marks. Those flags drive
 * the counters, the win check, the restoring of earlier progress in CompletePreviousTasks and the
 * save IDs. LoadStage fills the shared item panel with one entry per task. After any change,
 * UpdateInputs and UpdateLockedTaskIndication recompute which zones take input and which panel
 * items are locked, based on the open note, the active zone and unfinished marks. GetHintInfo
 * picks one hint among the available tasks and marks, and falls back to highlighting the page.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

using static HOSystem.ItemPanelController;

namespace HOSystem
{
    public class HOStageDropFromItemPanel : HOStageBase
    {
        /// <summary>
        /// Delay handed to ProgramAnimationsManager.StartTimer in TaskFound before the hide step
        /// runs; the stage stays locked through LockController for that whole time.
        /// </summary>
        public float delayAfterDropTime;

        // Идентификатор страницы, на которой лежат искомые объекты. На эту страницу будет перемещено фокус, если не будут выполнены другие условия
        public HOPagesBase PageComponent;

        /// <summary>
        /// Passed unchanged to ItemPanel.LoadItemPanelWithoutCopy in LoadStage.
        /// </summary>
        [SerializeField]
        private ItemPanelSettings _itemPanelCustomParameters = new ItemPanelSettings();
        
        /// <summary>
        /// One task entry. The zone's GameObject name is the event key, so two tasks whose zones
        /// share a name would share completion state; nearly every method reads
        /// TaskZoneGameObjects.name without a null check.
        /// </summary>
        [Serializable]
        public class HOTaskDropFromItemPanel
        {
            // Имя задания 
            public string TaskName;
            
            // Игровой объект для выполнения задания
            public GameObject TaskZoneGameObjects;

            // Игровой объект из панели, который привязан к текущей задачи
            public GameObject ItemPanelGameObjects;

            // Игровой объект, который нужно показать, если задачи уже выполнена
            public GameObject CompletedGameObjects;

            /// <summary>
            /// Only the name is set here; the three object references stay null until assigned.
            /// </summary>
            public HOTaskDropFromItemPanel(string name)
            {
                TaskName = name;
            }

        }

        // Список игровых объектов для одного этапа
        [SerializeField]
        public List<HOTaskDropFromItemPanel> TaskList = new List<HOTaskDropFromItemPanel>()
        {
            new HOTaskDropFromItemPanel("task_1"),
            new HOTaskDropFromItemPanel("task_2"),
            new HOTaskDropFromItemPanel("task_3"),
            new HOTaskDropFromItemPanel("task_4"),
            new HOTaskDropFromItemPanel("task_5"),
            new HOTaskDropFromItemPanel("task_6"),
            new HOTaskDropFromItemPanel("task_7"),
            new HOTaskDropFromItemPanel("task_8"),
            new HOTaskDropFromItemPanel("task_9"),
            new HOTaskDropFromItemPanel("task_10"),
            new HOTaskDropFromItemPanel("task_11"),
            new HOTaskDropFromItemPanel("task_12"),
        };

        /// <summary>
        /// Marks use MarkName as their event key, and while unfinished they block the panel items
        /// and inputs of their UnlockObjects.
        /// </summary>
        public List<HOMark> MarkList;


        /// <summary>
        /// Only tasks that have a completed-state object get their zone input turned off and that
        /// object hidden; all marks start without input until UpdateInputs enables them.
        /// </summary>
        public override void Init(HOController hOController)
        {
            base.Init(hOController);
            foreach (var task in TaskList)
            {
                if (task.CompletedGameObjects != null)
                {
                    HOManager.SetInputGameObject(task.TaskZoneGameObjects, false);
                    HOManager.SetVisibleGameObject(task.CompletedGameObjects, false);
                }
            }

            foreach (var mark in MarkList)
            {
                mark.UpdateInput(false);
            }
        }

        public override void LoadStage()
        {
            base.LoadStage();
            // The panel is shown before it is loaded with the task entries below.
            InterfaceController.Instance.ShowPanelRequest("hoItemPanel", null);

            var taskList = new List<ItemPanelElementInfo>();
            foreach (var task in TaskList)
            {
                ItemPanelElementInfo taskInfo = new ItemPanelElementInfo();
                taskInfo.TaskName = task.TaskName;
                // Each task counts as exactly one object on the panel.
                taskInfo.TaskGameObjectsCount = 1;
                taskInfo.TaskItemPanelObject = task.ItemPanelGameObjects;
                taskList.Add(taskInfo);
            }
            HOManager.Instance.ItemPanel.LoadItemPanelWithoutCopy(_hOController.HOName, _itemPanelCustomParameters, taskList, _renamedPanelTitleKey, true, true);

            // Every zone is enabled first and UpdateInputs then narrows the set, so this order
            // must stay.
            foreach (var task in TaskList)
            {
                HOManager.SetInputGameObject(task.TaskZoneGameObjects, true);
            }
            UpdateInputs();
            UpdateLockedTaskIndication();
        }

        /// <summary>
        /// Only tasks count toward the total; marks are not included.
        /// </summary>
        public override int GetTotalValueForCounter()
        {
            return TaskList.Count;
        }

        /// <summary>
        /// Counts tasks whose zone event is done, e.g. 12 tasks with 5 zones done returns 5.
        /// </summary>
        public override int GetCurrentValueForCounter()
        {
            int currentFoundCount = 0;
            foreach (var task in TaskList)
            {
                if (IsEventDone(task.TaskZoneGameObjects.name))
                {
                    currentFoundCount++;
                }
            }
            return currentFoundCount;
        }

        /// <summary>
        /// Correct clicks mirror the found counter one-to-one.
        /// </summary>
        public override int GetTotalCorrectClicksCount()
        {
            return GetTotalValueForCounter();
        }

        public override int GetCurrentCorrectClicksCount()
        {
            return GetCurrentValueForCounter();
        }

        /// <summary>
        /// A zone takes input only if its event is not done and the panel still lists its task name
        /// as available. For example, a task missing from GetAvailableTaskList stays disabled even
        /// if it is unfinished.
        /// </summary>
        public override void UpdateInputs()
        {
            var taskListFromItemPanel = HOManager.Instance.ItemPanel.GetAvailableTaskList();
            foreach (var task in TaskList)
            {
                // List<string>.Find returns null when no element matches, so the comparison with
                // null tests membership.
                bool taskNameListFromPanelContainsThisTask = taskListFromItemPanel.Find(x => x == task.TaskName) != null;
                if (!IsEventDone(task.TaskZoneGameObjects.name) && taskNameListFromPanelContainsThisTask)
                {
                    HOManager.SetInputGameObject(task.TaskZoneGameObjects, true);
                }
                else
                {
                    HOManager.SetInputGameObject(task.TaskZoneGameObjects, false);
                }
            }

            // Обновление доступности объекта для HOMark, если она есть на сцене.
            foreach (var mark in MarkList)
            {
                // Finished marks are skipped entirely. For an unfinished mark, the objects it
                // guards lose input, and the mark itself becomes clickable only when no other mark
                // locks it.
                if (!IsEventDone(mark.MarkName))
                {
                    foreach (var markUnlockObject in mark.UnlockObjects)
                    {
                        HOManager.SetInputGameObject(markUnlockObject, false);
                    }

                    if (!HOManager.IsMarkLockedByOtherMarks(mark, MarkList, this))
                    {
                        mark.UpdateInput(true);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the scene from saved flags: finished tasks show their completed object and hide
        /// their zone, and unfinished ones show the zone and hide the completed object.
        /// </summary>
        public override void CompletePreviousTasks(bool isWithChangesInPanel)
        {
            foreach (var task in TaskList)
            {
                if (IsEventDone(task.TaskZoneGameObjects.name))
                {
                    if (task.CompletedGameObjects != null)
                    {
                        HOManager.SetVisibleGameObject(task.CompletedGameObjects, true);
                    }
                    HOManager.SetVisibleGameObject(task.TaskZoneGameObjects, false);
                    HOManager.SetInputGameObject(task.TaskZoneGameObjects, false);

                    // The zone may carry extra hide effects that must also be replayed when
                    // restoring.
                    OnHOSpriteFoundClickEvent hOSpriteFoundClick = task.TaskZoneGameObjects.GetComponent<OnHOSpriteFoundClickEvent>();
                    if (hOSpriteFoundClick != null)
                    {
                        hOSpriteFoundClick.LoadAdditionalHideEffects();
                    }

                    // The panel entry is completed only on request, passing false where TaskFound
                    // passes true.
                    if (isWithChangesInPanel)
                    {
                        HOManager.Instance.ItemPanel.CompleteTask(task.TaskName, false);
                    }
                }
                else
                {
                    HOManager.SetVisibleGameObject(task.TaskZoneGameObjects, true);
                    if (task.CompletedGameObjects != null)
                    {
                        HOManager.SetVisibleGameObject(task.CompletedGameObjects, false);
                    }
                }
            }

            // Выполнение для HOMark
            foreach (var mark in MarkList)
            {
                if (IsEventDone(mark.MarkName))
                {
                    if (mark.MarkType == HOMARKTYPE.CLICK)
                    {
                        // The click zone is found by the name MarkName + "ClickZone", and its
                        // OnClickEvent steps are replayed with no callback; the object must carry
                        // that component.
                        var markGameObject = GameObject.Find(mark.MarkName + "ClickZone");
                        if (markGameObject)
                        {
                            HOManager.SetInputGameObject(markGameObject, false);
                            var markActionSteps = markGameObject.GetComponent<OnClickEvent>();
                            Executor.Load(markActionSteps.ActionSteps, null);
                        }
                    }
                    else if (mark.MarkType == HOMARKTYPE.DRAGDROP)
                    {
                        // Drag-drop marks follow the same convention with the suffix "DropItem"
                        // and an HOMarkActionSteps component.
                        var markGameObject = GameObject.Find(mark.MarkName + "DropItem");
                        if (markGameObject)
                        {
                            HOManager.SetInputGameObject(markGameObject, false);
                            var markActionSteps = markGameObject.GetComponent<HOMarkActionSteps>();
                            Executor.Load(markActionSteps.ActionSteps, null);
                        }
                    }
                }
            }
            // The base restore runs last, after all tasks and marks are laid out.
            base.CompletePreviousTasks(isWithChangesInPanel);
        }

        /// <summary>
        /// Records the task as done at once, then finishes the visuals after delayAfterDropTime.
        /// </summary>
        public override void TaskFound(GameObject taskGameObject, Action functionEnd)
        {
            SetEventDone(taskGameObject.name);
            OnTaskComplete();

            // Lookup is by reference, so taskGameObject must be one of the TaskList zone objects,
            // or taskInfo is null.
            var taskInfo = TaskList.Find(s => s.TaskZoneGameObjects == taskGameObject);
            var taskName = taskInfo.TaskName;
            // Deferred step: it releases the lock, plays the hide sound, hides the zone with
            // effects (functionEnd goes to HideSpriteWithFx), and marks the panel entry complete.
            Action hiddenAction = () =>
            {
                LockController.Instance.UnLock(this);
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(CommonSounds.hide_sfx);
                HOManager.HideSpriteWithFx(taskGameObject, functionEnd);
                HOManager.SetVisibleGameObject(taskGameObject, false); 
                HOManager.Instance.ItemPanel.CompleteTask(taskName, true);
            };

            if (taskInfo.CompletedGameObjects != null)
            {
                HOManager.SetVisibleGameObject(taskInfo.CompletedGameObjects, true);
            }
            // Input is cut immediately, so the zone cannot trigger again during the delay.
            HOManager.SetInputGameObject(taskGameObject, false);
            UpdateLockedTaskIndication();
            // The lock is taken before the timer starts and released only inside hiddenAction.
            LockController.Instance.Lock(this);
            ProgramAnimationsManager.StartTimer(delayAfterDropTime, hiddenAction);
        }

        /// <summary>
        /// Names that are not in MarkList are ignored; a valid mark updates inputs and then locks.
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
        /// Works in three passes: lock every unfinished task, unlock those allowed by the note, the
        /// zone or neither, then re-lock tasks guarded by unfinished marks.
        /// </summary>
        public override void UpdateLockedTaskIndication()
        {
            // Проверка, есть ли открытая запись.
            // Если есть, то делаем доступными только те задания, которые находятся в текущей записи.
            // Если записи нет: проверяем, открыта ли зона и текущую зону. Если текущая зона открыта, то делаем доступными объекты из текущей зоны.

            // Делаем все задания заблокированными.
            foreach (var task in TaskList)
            {
                // Finished tasks are left untouched, so their panel state is not reset.
                if (!IsEventDone(task.TaskZoneGameObjects.name))
                {
                    HOManager.Instance.ItemPanel.SetTaskLock(task.TaskName);
                    HOManager.SetInputGameObject(task.ItemPanelGameObjects, false);
                }
            }

            // Получаем модуль зона, если в данный момент открыта какая-либо запись.
            HOZoneComponent zoneComponent = null;
            // An open note takes precedence; the active zone is consulted only when no note is
            // open and the zone is a ZZController.
            if (HOManager.CurrentOpenedNote != null)
            {
                zoneComponent = HOManager.CurrentOpenedNote.GetComponent<HOZoneComponent>();
            }
            // Если записи нет, то пробуем получить текущую зону. Только ДЗ
            else if (PlayerInfo.Instance.ActiveZone != null && PlayerInfo.Instance.ActiveZone is ZZController)
            {
                // Получаем модуль зоны и проверяем, открыта ли данная зона.
                zoneComponent = ((ZZController)PlayerInfo.Instance.ActiveZone).Gate.GetComponent<HOZoneComponent>();
            }

            // Разблокируем те объекты, которые находятся в зоне
            if (zoneComponent != null)
            {
                foreach (var task in TaskList)
                {
                    // Inside a zone, a task unlocks only if it is unfinished, active in the
                    // hierarchy and contained in that zone.
                    if (!IsEventDone(task.TaskZoneGameObjects.name) && task.TaskZoneGameObjects.activeInHierarchy && zoneComponent.IsGameObjectsInThisZone(new List<GameObject>() { task.TaskZoneGameObjects }))
                    {
                        HOManager.Instance.ItemPanel.SetTaskUnlock(task.TaskName);
                        HOManager.SetInputGameObject(task.ItemPanelGameObjects, true);
                    }
                }
            }
            // Если записи нет, то разблокируем все объекты.
            else
            {
                // With no zone component, every unfinished task that is active in the hierarchy
                // unlocks.
                foreach (var task in TaskList)
                {
                    if (!IsEventDone(task.TaskZoneGameObjects.name) && task.TaskZoneGameObjects.activeInHierarchy)
                    {
                        HOManager.Instance.ItemPanel.SetTaskUnlock(task.TaskName);
                        HOManager.SetInputGameObject(task.ItemPanelGameObjects, true);
                    }
                }

            }

            // Выполняем обработку блокировки для мар, которые реализованы через HOMark и для каждой из марок заблокируем объекты из items panel
            foreach (var mark in MarkList)
            {
                // This pass runs last, so mark locks override the unlocks above.
                if (!IsEventDone(mark.MarkName))
                {
                    foreach (var markUnlockObject in mark.UnlockObjects)
                    {
                        // Unlock objects that are not task zones return null and are skipped.
                        var taskForMark = GetTaskByTaskGameObject(markUnlockObject);
                        if (taskForMark != null)
                        {
                            HOManager.Instance.ItemPanel.SetTaskLock(taskForMark.TaskName);
                            HOManager.SetInputGameObject(taskForMark.ItemPanelGameObjects, false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only tasks decide the win; marks are not required, and an empty TaskList counts as a
        /// win.
        /// </summary>
        public override bool IsWin()
        {
            bool isWin = true;
            foreach (var task in TaskList)
            {
                if (!IsEventDone(task.TaskZoneGameObjects.name))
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


        /// <summary>
        /// Builds hint candidates, filters them through HOManager and returns a single variant.
        /// </summary>
        public override List<GameObject> GetHintInfo()
        {
            List<List<GameObject>> hintGameObjects = new List<List<GameObject>>();
            List<HOHintAction> hintActions = new List<HOHintAction>();
            var availableTaskNameList = HOManager.Instance.ItemPanel.GetAvailableTaskList();
            foreach (var task in TaskList)
            {

                bool taskNameListFromPanelContainsThisTask = availableTaskNameList.Find(x => x == task.TaskName) != null;

                // A task qualifies when the panel lists it, it is not done and no mark locks its
                // zone.
                if (taskNameListFromPanelContainsThisTask && !IsEventDone(task.TaskZoneGameObjects.name) && !HOManager.IsGameObjectLockedByMarks(task.TaskZoneGameObjects,MarkList,this))
                {
                    HOHintAction hintAction = new HOHintAction();
                    hintAction.ObjectsForCheckIsAvailable.Add(task.TaskZoneGameObjects);
                    // The hint points at both the panel item and the scene zone.
                    hintAction.ObjectsForShowHintPoint.Add(task.ItemPanelGameObjects);
                    hintAction.ObjectsForShowHintPoint.Add(task.TaskZoneGameObjects);
                    hintActions.Add(hintAction);
                }
            }

            foreach (var mark in MarkList)
            {
                // Unfinished marks that no other mark locks add their own hint objects both as the
                // availability check and as the hint points.
                if (!IsEventDone(mark.MarkName) && !HOManager.IsMarkLockedByOtherMarks(mark, MarkList, this))
                {
                    HOHintAction hintAction = new HOHintAction();
                    hintAction.ObjectsForCheckIsAvailable.AddRange(mark.GetHintGameobjects());
                    hintAction.ObjectsForShowHintPoint.AddRange(mark.GetHintGameobjects());
                    hintActions.Add(hintAction);
                }
            }

            // Only candidates that HOManager accepts for this controller remain.
            hintGameObjects.AddRange(HOManager.GetListHintGameObjectsForAvailableActionList(hintActions, _hOController));

            // Подсветка страницы, если в странице нет доступных предметов
            if (hintGameObjects.Count == 0 && PageComponent != null)
            {
                List<GameObject> taskInPageObjects = new List<GameObject>();
                foreach (var task in TaskList)
                {
                    bool taskNameListFromPanelContainsThisTask = availableTaskNameList.Find(x => x == task.TaskName) != null;

                    if (!IsEventDone(task.TaskZoneGameObjects.name) && taskNameListFromPanelContainsThisTask)
                    {
                        // Points at the topmost zone holding the task, or at the zone object
                        // itself when there is none.
                        var targetZone = _hOController.GetTopZoneForGameObject(new List<GameObject>() { task.TaskZoneGameObjects });
                        if (targetZone == null)
                        {
                            taskInPageObjects.Add(task.TaskZoneGameObjects);
                        }
                        else
                        {
                            taskInPageObjects.Add(targetZone.gameObject);
                        }
                    }
                }
                hintGameObjects.AddRange(PageComponent.GetHintPositionsForObjects(taskInPageObjects));
            }

            // Several candidate groups are reduced to one hint by HOManager.
            return HOManager.GetOneHintVariant(hintGameObjects);
        }

        /// <summary>
        /// IDs take the form StageName + "_" + key, e.g. stage "s2" and zone "cup" give "s2_cup".
        /// Task IDs come first, followed by mark IDs.
        /// </summary>
        public override List<string> GetIDListForSaveInBit()
        {
            List<string> idList = new List<string>();
            foreach (var task in TaskList)
            {
                idList.Add(StageName + "_" + task.TaskZoneGameObjects.name);
            }

            foreach (var mark in MarkList)
            {
                idList.Add(StageName + "_" + mark.MarkName);
            }

            return idList;
        }

        /// <summary>
        /// Linear search by reference; returns null when no task uses that zone object.
        /// </summary>
        private HOTaskDropFromItemPanel GetTaskByTaskGameObject(GameObject taskObject)
        {
            for (int i = 0; i < TaskList.Count; i++)
            {
                if (TaskList[i].TaskZoneGameObjects == taskObject)
                {
                    return TaskList[i];
                }
            }
            return null;
        }
    }
}
