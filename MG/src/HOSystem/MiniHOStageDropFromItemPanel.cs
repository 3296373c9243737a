/*
 * Runs a mini hidden-object stage in which each task links an item in the shared mini task panel
 * to a drop zone in the scene, and the zone object's name is the event key that marks the task
 * done. LoadStage fills the panel from TaskList. UpdateLockedTaskIndication and UpdateInputs then
 * decide which panel items, zones and marks take input, based on done events, the panel's
 * available task names, the opened note's zone and unfinished marks. TaskFound records the event
 * at once and finishes the panel entry after a short locked delay. CompletePreviousTasks rebuilds
 * visuals from saved events, and GetHintInfo and GetIDListForSaveInBit read the same task and mark
 * lists.
 */
using System.Collections.Generic;
using UnityEngine;
using Utilities;
namespace HOSystem
{
    public class MiniHOStageDropFromItemPanel : MiniHOStageBase
    {
        /// <summary>
        /// Written to MiniTaskPanel.CellsCount in LoadStage before the panel is loaded.
        /// </summary>
        public int MiniItemPanelCellsCount = 3;
        /// <summary>
        /// Read only by GetHintInfo as a fallback hint source when no other hint is found; it may
        /// stay null.
        /// </summary>
        public HOPagesBase PageComponent;

        /// <summary>
        /// The defaults carry names only; the scene objects must be assigned, because most methods
        /// read TaskZoneGameObjects.name with no null check.
        /// </summary>
        [SerializeField]
        public List<HOTaskDropFromItemPanel> TaskList = new List<HOTaskDropFromItemPanel>
        {
            new HOTaskDropFromItemPanel("item1"),
            new HOTaskDropFromItemPanel("item2"),
            new HOTaskDropFromItemPanel("item3"),
            new HOTaskDropFromItemPanel("item4"),
            new HOTaskDropFromItemPanel("item5"),
            new HOTaskDropFromItemPanel("item6"),
        };

        /// <summary>
        /// Marks whose UnlockObjects keep matching tasks locked until the mark's event is done;
        /// Init and the update passes iterate it, so it must not be null.
        /// </summary>
        public List<HOMark> MarkList;

        [System.Serializable]
        public class HOTaskDropFromItemPanel
        {
            public string TaskName;
            /// <summary>
            /// Its name is the event id for the task, and TaskFound and GetTaskByTaskGameObject
            /// match tasks by this reference.
            /// </summary>
            public GameObject TaskZoneGameObjects;
            /// <summary>
            /// Passed to the panel as the task's item; UpdateLockedTaskIndication turns its input
            /// on and off.
            /// </summary>
            public GameObject ItemPanelGameObjects;
            public GameObject CompletedGameObjects;
            public HOTaskDropFromItemPanel(string name)
            {
                TaskName = name;
            }
        }

        public override void Init(MiniHOController miniHOController)
        {
            // Base setup runs first, before the stage's own objects are reset.
            base.Init(miniHOController);

            foreach(var task in TaskList)
            {
                // Only tasks that have a completed object get their zone input cleared and the
                // completed object hidden here; the others are left as they are.
                if(task.CompletedGameObjects != null)
                {
                    HOManager.SetInputGameObject(task.TaskZoneGameObjects, false);
                    HOManager.SetVisibleGameObject(task.CompletedGameObjects, false);
                }
            }

            foreach (var mark in MarkList)
            {

                // Marks start without input; UpdateInputs enables them later if nothing locks
                // them.
                mark.UpdateInput(false);

            }
        }

        public override void LoadStage()
        {
            HOManager.Instance.MiniTaskPanel.Show();

            // The cell count is set before the load call so the panel is built with it.
            HOManager.Instance.MiniTaskPanel.CellsCount = MiniItemPanelCellsCount;

            List<ItemPanelController.ItemPanelElementInfo> itemPanelElementInfoList = new List<ItemPanelController.ItemPanelElementInfo>();
            foreach(var task in TaskList)
            {
                ItemPanelController.ItemPanelElementInfo itemPanelElementInfo = new ItemPanelController.ItemPanelElementInfo();
                itemPanelElementInfo.TaskName = task.TaskName;
                // Each task stands for exactly one object in the panel entry.
                itemPanelElementInfo.TaskGameObjectsCount = 1;
                itemPanelElementInfo.TaskItemPanelObject = task.ItemPanelGameObjects;
                itemPanelElementInfoList.Add(itemPanelElementInfo);
            }
            // The task's own scene objects are handed over, together with the controller's
            // transform and the HO name.
            HOManager.Instance.MiniTaskPanel.LoadItemPanelWithoutCopy(_miniHOController.HOName, itemPanelElementInfoList,_miniHOController.transform);

            // Every zone is enabled here and then narrowed by UpdateInputs below, which turns off
            // zones that are done or not available.
            foreach (var task in TaskList)
            {                
                HOManager.SetInputGameObject(task.TaskZoneGameObjects, true);
            }

            // Lock indication runs before inputs, so both see the zone states set just above.
            UpdateLockedTaskIndication();
            UpdateInputs();
        }

        public override void UpdateInputs()
        {
            // Availability is a list of task names, so tasks are matched by TaskName and not by
            // object.
            var availableTasks = HOManager.Instance.MiniTaskPanel.GetAvailableTaskList();

            foreach(var task in TaskList)
            {
                // For a string list, Find returns null when there is no match, so a non-null
                // result means the name is present.
                bool isAvailableTask = availableTasks.Find(x => x == task.TaskName) != null;
                if (!IsEventDone(task.TaskZoneGameObjects.name) &&
                    isAvailableTask)
                {
                    HOManager.SetInputGameObject(task.TaskZoneGameObjects, true);
                }
                else
                {
                    HOManager.SetInputGameObject(task.TaskZoneGameObjects, false);
                }
            }

            // Marks whose event is done are left untouched. For each unfinished mark, its unlock
            // objects lose input, and the mark regains input only when no other mark in MarkList
            // locks it.
            foreach(var mark in MarkList)
            {
                if (!IsEventDone(mark.MarkName))
                {
                    foreach (var unlockObject in mark.UnlockObjects)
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

        public override void CompletePreviousTasks(bool isWithChangesInPanel)
        {
            base.CompletePreviousTasks(isWithChangesInPanel);

            // A done task shows its completed object and hides and disables its zone; an
            // unfinished task shows its zone and hides its completed object.
            foreach (var HOTaskDropFromItemPanel in TaskList)
            {
                if (IsEventDone(HOTaskDropFromItemPanel.TaskZoneGameObjects.name))
                {
                    HOManager.SetVisibleGameObject(HOTaskDropFromItemPanel.CompletedGameObjects, true);
                    HOManager.SetVisibleGameObject(HOTaskDropFromItemPanel.TaskZoneGameObjects, false);
                    HOManager.SetInputGameObject(HOTaskDropFromItemPanel.TaskZoneGameObjects, false);
                    // The panel entry is completed only on request, and with false as the second
                    // argument, while TaskFound passes true.
                    if(isWithChangesInPanel)
                    {
                        HOManager.Instance.MiniTaskPanel.CompleteTask(HOTaskDropFromItemPanel.TaskName, false);
                    }
                

                }
                else
                {
                    HOManager.SetVisibleGameObject(HOTaskDropFromItemPanel.TaskZoneGameObjects, true);
                    HOManager.SetVisibleGameObject(HOTaskDropFromItemPanel.CompletedGameObjects, false);
                }
            }

            // Each done mark replays its final state: an object found by the mark name plus a
            // suffix loses input and its action steps are loaded. For a mark named "Door" this is
            // "DoorClickZone" or "DoorDropItem". GameObject.Find skips inactive objects, so a
            // missing or inactive object leaves that mark as it is.
            foreach (HOMark hOMarkComonent in MarkList)
            {

                if (IsEventDone(hOMarkComonent.MarkName))
                {
                    if (hOMarkComonent.MarkType == HOMARKTYPE.CLICK)
                    {
                        GameObject clickZone =
                            GameObject.Find(hOMarkComonent.MarkName + "ClickZone");
                        if (clickZone)
                        {
                            HOManager.SetInputGameObject(clickZone, false);
                            Executor.Load(clickZone.GetComponent<OnClickEvent>().ActionSteps, clickZone);
                        }
                    }
                    else if (hOMarkComonent.MarkType == HOMARKTYPE.DRAGDROP)
                    {
                        GameObject dropItem =
                            GameObject.Find(hOMarkComonent.MarkName + "DropItem");
                        if (dropItem)
                        {
                            HOManager.SetInputGameObject(dropItem, false);
                            Executor.Load(dropItem.GetComponent<HOMarkActionSteps>().ActionSteps, dropItem);
                        }
                    }
                }
            }

        }

        public override void TaskFound(GameObject taskGameObject, System.Action functionEnd)
        {
            // The event is set first so that the UpdateLockedTaskIndication call below already
            // treats this task as done.
            SetEventDone(taskGameObject.name);
            // The task is looked up by reference to the zone object that was dropped on.
            HOTaskDropFromItemPanel itemTask = TaskList.Find(s => s.TaskZoneGameObjects == taskGameObject);
            string taskName = itemTask.TaskName;
            // Deferred work run by the timer: it releases the lock, plays the hide sound, hides
            // the zone with effects (handing on functionEnd) and completes the panel entry with
            // the true flag.
            System.Action func = () =>
            {
                // Releases the lock taken just before the timer starts.
                LockController.Instance.UnLock(this);

                StaticInstance<AudioSystem>.Instance.PlayEffectSound(CommonSounds.hide_sfx);
                HOManager.HideSpriteWithFx(taskGameObject, functionEnd);
                HOManager.SetVisibleGameObject(taskGameObject, false);
                HOManager.Instance.MiniTaskPanel.CompleteTask(taskName, true);
                
            };
            // The completed object appears at once, while the zone is hidden only when the timer
            // fires.
            HOManager.SetVisibleGameObject(itemTask.CompletedGameObjects, true);
            HOManager.SetInputGameObject(taskGameObject, false);
            UpdateLockedTaskIndication();

            // The lock is held for the whole 0.3-second delay and released at the start of func.
            LockController.Instance.Lock(this);
            ProgramAnimationsManager.StartTimer(0.3f, func);
        }

        /// <summary>
        /// Names that match no mark in this stage are ignored. A matching mark is set done, then
        /// inputs and lock indication are recomputed in that order.
        /// </summary>
        public override void MarkExecute(string markName)
        {
            //маркер с таким названием в этой стадии есть
            if (MarkList.Find(x => x.MarkName == markName) != null)
            {
                SetEventDone(markName);
                UpdateInputs();
                UpdateLockedTaskIndication();

            }
        }
        /// <summary>
        /// Three passes, where later ones override earlier ones. First every unfinished task is
        /// locked. Then unfinished tasks whose zone is active are unlocked, and only those inside
        /// the opened note's zone when a note is open. Last, tasks whose zone is an unlock object
        /// of an unfinished mark are locked again.
        /// </summary>
        public override void UpdateLockedTaskIndication()
        {
         
            foreach (var task in TaskList)
            {
                //если вещь ещё не была найдена
                if (!IsEventDone(task.TaskZoneGameObjects.name))
                {
                    HOManager.Instance.MiniTaskPanel.SetTaskLock(task.TaskName);
                    HOManager.SetInputGameObject(task.ItemPanelGameObjects, false);
                }
            }


            // Stays null when no note is open or the open note has no HOZoneComponent, and then
            // every active unfinished task is unlocked.
            HOZoneComponent topZone = null;

            if(HOManager.CurrentOpenedNote != null)
            {
                topZone = HOManager.CurrentOpenedNote.GetComponent<HOZoneComponent>();
            }

            if(topZone != null)
            {
                foreach (var task in TaskList)
                {
                    //если вещь ещё не была найдена
                    if (!IsEventDone(task.TaskZoneGameObjects.name) && task.TaskZoneGameObjects.activeInHierarchy)
                    {
                        // This uses IsGameObjectsInThisZone, while GetTopWorldZone uses the
                        // variant that also covers child zones.
                        if (topZone.IsGameObjectsInThisZone(new List<GameObject>() { task.TaskZoneGameObjects }))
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
                    if (!IsEventDone(task.TaskZoneGameObjects.name) && task.TaskZoneGameObjects.activeInHierarchy)
                    {
                        HOManager.Instance.MiniTaskPanel.SetTaskUnlock(task.TaskName);
                        HOManager.SetInputGameObject(task.ItemPanelGameObjects, true);
                    }
                }
            }

            foreach (var mark in MarkList)
            {
                if (!IsEventDone(mark.MarkName))
                {
                    foreach(var obj in mark.UnlockObjects)
                    {
                        // Unlock objects that are not task zones give null and are skipped.
                        var task = GetTaskByTaskGameObject(obj);
                        if(task != null)
                        {
                            HOManager.Instance.MiniTaskPanel.SetTaskLock(task.TaskName);
                            HOManager.SetInputGameObject(task.ItemPanelGameObjects, false);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Only tasks count toward the win; marks are ignored, and an empty TaskList wins at once.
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

        public override void WinStage(System.Action functionEnd)
        {
            // The panel is hidden before the base win logic runs.
            HOManager.Instance.MiniTaskPanel.Hide();
            base.WinStage(functionEnd);
        }
        /// <summary>
        /// Only hides the panel; it does not call the base Close.
        /// </summary>
        public override void Close()
        {
            HOManager.Instance.MiniTaskPanel.Hide();
        }
        public override List<GameObject> GetHintInfo()
        {
            // Collects hint candidates from tasks and marks, then picks one variant at the end.
            List<List<GameObject>> totalHintGameObjectsList = new List<List<GameObject>>();
            List<HOHintAction> listHintAction = new List<HOHintAction>();

            var availableTasks = HOManager.Instance.MiniTaskPanel.GetAvailableTaskList();

            //если есть вещи для поиска
            foreach (var task in TaskList)
            {
                bool isAvailableTask = availableTasks.Find(x => x == task.TaskName) != null;
                // With no note open, GetTopWorldZone returns null, so the task counts as unlocked
                // only when the controller also finds no top zone for it.
                bool isUnlockedTask =  _miniHOController.GetTopZoneForGameObject(task.TaskZoneGameObjects.ToListSafe()) == GetTopWorldZone(task.TaskZoneGameObjects.ToListSafe());
                if (isAvailableTask && isUnlockedTask && !IsEventDone(task.TaskZoneGameObjects.name) &&
                    !HOManager.IsGameObjectLockedByMarks(task.TaskZoneGameObjects, MarkList, this))
                {
                    // Availability is checked on the zone, and the hint points at both the panel
                    // item and the zone.
                    HOHintAction hintAction = new HOHintAction();
                    hintAction.ObjectsForCheckIsAvailable.Add(task.TaskZoneGameObjects);
                    hintAction.ObjectsForShowHintPoint.Add(task.ItemPanelGameObjects);
                    hintAction.ObjectsForShowHintPoint.Add(task.TaskZoneGameObjects);
                    listHintAction.Add(hintAction);

                }
            }

            //если есть марки
            foreach (var mark in MarkList)
            {
                // Marks use the same top-zone comparison as tasks, applied to the mark's own hint
                // objects.
                bool isUnlockedMark = _miniHOController.GetTopZoneForGameObject(mark.GetHintGameobjects()) ==
                                      GetTopWorldZone(mark.GetHintGameobjects());
                if (!IsEventDone(mark.MarkName) && isUnlockedMark && !HOManager.IsMarkLockedByOtherMarks(mark, MarkList, this))
                {
                    HOHintAction hintAction = new HOHintAction();
                    hintAction.ObjectsForCheckIsAvailable.AddRange(mark.GetHintGameobjects());
                    hintAction.ObjectsForShowHintPoint.AddRange(mark.GetHintGameobjects());
                    listHintAction.Add(hintAction);
                }
            }

            // The helper turns the actions into lists of hint objects, and the fallback below
            // depends on whether this comes back empty.
            totalHintGameObjectsList.AddRange(HOManager.GetListHintGameObjectsForAvailableActionList(listHintAction, _miniHOController));
 
            //если нет координат для указания и есть переворачивающиеся страницы, которые заблокировали интерфейс
            if (totalHintGameObjectsList.Count == 0 && PageComponent != null)
            {

                // The fallback ignores marks and zone locks and gathers every unfinished available
                // task for the page component.
                List<GameObject> hintGameObjects = new List<GameObject>();
                foreach (var task in TaskList)
                {
                    bool isAvailableTask = availableTasks.Find(x => x == task.TaskName) != null;
                    if (!IsEventDone(task.TaskZoneGameObjects.name) && isAvailableTask)
                    {
                        var unlockedWorldZone =  _miniHOController.GetTopZoneForGameObject(task.TaskZoneGameObjects.ToListSafe());
                        // With no top zone found, the hint aims at the task zone itself, otherwise
                        // at the object of the zone that holds it.
                        if (unlockedWorldZone == null)
                        {
                            hintGameObjects.Add(task.TaskZoneGameObjects);
                        }
                        else
                        {
                            hintGameObjects.Add(unlockedWorldZone.gameObject);
                        }
                    }
                }

                totalHintGameObjectsList.AddRange(PageComponent.GetHintPositionsForObjects(hintGameObjects));
            }

            
            // Whichever source filled the list, a single variant is returned.
            return HOManager.GetOneHintVariant(totalHintGameObjectsList);

        }

        /// <summary>
        /// The zone the player sees now: the opened note's zone when it holds the objects, else none.
        /// </summary>
        private HOZoneComponent GetTopWorldZone(List<GameObject> gameObjects)
        {
            // Null when no note is open, and callers rely on that null in their equality checks.
            var zone = HOManager.CurrentOpenedNote != null ? HOManager.CurrentOpenedNote.GetComponent<HOZoneComponent>() : null;
            return zone != null && zone.IsGameObjectsInThisZoneAndChildZones(gameObjects) ? zone : null;
        }
        /// <summary>
        /// Keys are the stage name plus "_" plus the zone or mark name, tasks first and then marks.
        /// Stage "Hall" with zone "Vase" gives "Hall_Vase", and the count equals tasks plus marks.
        /// </summary>
        public override List<string> GetIDListForSaveInBit()
        {
            List<string> eventsizList = new List<string>();
            foreach (var task in TaskList)
            {
                eventsizList.Add(StageName + "_" + task.TaskZoneGameObjects.name);
            }
            foreach (var mark in MarkList)
            {
                eventsizList.Add(StageName + "_" + mark.MarkName);
            }
            return eventsizList;
        }

        /// <summary>
        /// A linear scan by reference that returns the first matching task, or null when no task
        /// uses this object as its zone.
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
