/*
 * Runs a hidden-object stage where each task has two steps: find an object in the scene, which
 * flies to the item panel, then drop that panel item onto a task zone. Init turns off input and
 * hides the effect objects, and LoadStage fills the item panel from TaskList and then recomputes
 * which objects accept input. TaskFound picks the find or drop step by matching the clicked object
 * against each task's objects, records the event under the object's name and refreshes locks.
 * Progress lives in the base class's events, keyed by object names and mark names.
 * CompletePreviousTasks rebuilds the scene from those events, and GetIDListForSaveInBit lists the
 * same keys prefixed by StageName.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

namespace HOSystem
{
    public class HOStageFindAndDropFromItemPanel : HOStageBase
    {
        /// <summary>
        /// Panel settings handed unchanged to LoadItemPanelWithoutCopy in LoadStage.
        /// </summary>
        [SerializeField] private ItemPanelController.ItemPanelSettings _itemPanelCustomParameters = new ItemPanelController.ItemPanelSettings();

        /// <summary>
        /// Each TaskName is also the key the item panel uses for lookups, locking and completion,
        /// so names must stay unique within the list.
        /// </summary>
        [SerializeField] public List<HOTaskFindAndDropFromItemPanel> TaskList = new List<HOTaskFindAndDropFromItemPanel>
        {
            new HOTaskFindAndDropFromItemPanel("findanddrop1"),
            new HOTaskFindAndDropFromItemPanel("findanddrop2"),
            new HOTaskFindAndDropFromItemPanel("findanddrop3"),
            new HOTaskFindAndDropFromItemPanel("findanddrop4"),
            new HOTaskFindAndDropFromItemPanel("findanddrop5"),
            new HOTaskFindAndDropFromItemPanel("findanddrop6")
        };

        /// <summary>
        /// Marks are extra steps that gate other objects: while a mark's event is not done, its
        /// UnlockObjects are kept without input and their tasks stay locked in the panel.
        /// </summary>
        public List<HOMark> MarkList;

        [Serializable]
        public class HOTaskFindAndDropFromItemPanel
        {
            public string TaskName;
            /// <summary>
            /// The name of this object is the event key for the find step, so it must differ from
            /// every other task object name and mark name in the stage.
            /// </summary>
            public GameObject FindGameObjects;
            public GameObject LightAfterFindGameObject;
            /// <summary>
            /// The name of this object is the event key for the drop step, and IsWin checks only
            /// these keys.
            /// </summary>
            public GameObject TaskZoneGameObjects;
            /// <summary>
            /// Panel object used directly by the panel, not copied; its input is enabled only while
            /// the drop step is pending and unlocked.
            /// </summary>
            public GameObject ItemPanelGameObjects;
            public GameObject CompletedGameObjects;

            /// <summary>
            /// Only the name is set here; the object references are expected to be assigned in the
            /// inspector, and most methods dereference them without null checks.
            /// </summary>
            public HOTaskFindAndDropFromItemPanel(string name)
            {
                TaskName = name;
            }
        }

        public override void Init(HOController hOController)
        {
            base.Init(hOController);
            // Everything starts without input; UpdateLockedTaskIndication, called from LoadStage,
            // turns input back on where the current state allows it.
            foreach (var task in TaskList)
            {
                HOManager.SetInputGameObject(task.FindGameObjects, false);
                HOManager.SetInputGameObject(task.TaskZoneGameObjects, false);
                HOManager.SetVisibleGameObject(task.LightAfterFindGameObject, false);
                HOManager.SetVisibleGameObject(task.CompletedGameObjects, false);
            }

            foreach (var mark in MarkList)
            {
                // Marks start locked for the same reason and are unlocked in
                // UpdateLockedTaskIndication when no other pending mark blocks them.
                mark.UpdateInput(false);
            }
        }

        public override void LoadStage()
        {
            base.LoadStage();
            // The panel is requested before it is loaded with entries below.
            InterfaceController.Instance.ShowPanelRequest("hoItemPanel", null);

            List<ItemPanelController.ItemPanelElementInfo> itemPanelElementInfos = new List<ItemPanelController.ItemPanelElementInfo>();
            for (int i = 0; i < TaskList.Count; i++)
            {
                ItemPanelController.ItemPanelElementInfo elementInfo = new ItemPanelController.ItemPanelElementInfo();
                elementInfo.TaskName = TaskList[i].TaskName;
                // Each task contributes exactly one panel object, the one held in
                // ItemPanelGameObjects.
                elementInfo.TaskGameObjectsCount = 1;
                elementInfo.TaskItemPanelObject = TaskList[i].ItemPanelGameObjects;
                itemPanelElementInfos.Add(elementInfo);
            }

            // Load the item panel with the task objects
            HOManager.Instance.ItemPanel.LoadItemPanelWithoutCopy(_hOController.HOName, _itemPanelCustomParameters, itemPanelElementInfos, _renamedPanelTitleKey, true, true);

            // UpdateInputs has an empty body in this class, so the real input state comes from
            // UpdateLockedTaskIndication.
            UpdateInputs();
            UpdateLockedTaskIndication();
        }

        public override int GetTotalValueForCounter()
        {
            // Two steps per task, find and drop; the six default tasks give 12.
            return TaskList.Count * 2;
        }

        public override int GetCurrentValueForCounter()
        {
            // Counts finished steps; a task whose find is done but whose drop is pending adds 1, a
            // fully done task adds 2.
            int result = 0;
            foreach (var task in TaskList)
            {
                if (IsEventDone(task.FindGameObjects.name))
                {
                    result++;
                }

                if (IsEventDone(task.TaskZoneGameObjects.name))
                {
                    result++;
                }
            }

            return result;
        }

        public override int GetTotalCorrectClicksCount()
        {
            // Each counted step is treated as one correct click, so click totals equal counter
            // totals.
            return GetTotalValueForCounter();
        }

        public override int GetCurrentCorrectClicksCount()
        {
            return GetCurrentValueForCounter();
        }

        public override void UpdateInputs()
        {

        }

        /// <summary>
        /// Restores the scene from recorded events without flight animations or sounds.
        /// </summary>
        public override void CompletePreviousTasks(bool isWithChangesInPanel)
        {
            foreach (var task in TaskList)
            {
                if (IsEventDone(task.FindGameObjects.name))
                {
                    HOManager.SetVisibleGameObject(task.FindGameObjects, false);
                    HOManager.SetVisibleGameObject(task.LightAfterFindGameObject, true);

                    // The component is optional; when present, its extra hide effects are
                    // reapplied so the found object looks as it did after the live find.
                    OnHOSpriteFoundClickEvent foundClickEvent = task.FindGameObjects.GetComponent<OnHOSpriteFoundClickEvent>();
                    if (foundClickEvent != null)
                    {
                        foundClickEvent.LoadAdditionalHideEffects();
                    }
                }

                if (IsEventDone(task.TaskZoneGameObjects.name))
                {
                    HOManager.SetVisibleGameObject(task.CompletedGameObjects, true);
                    HOManager.SetVisibleGameObject(task.TaskZoneGameObjects, false);
                    HOManager.SetInputGameObject(task.TaskZoneGameObjects, false);

                    // The panel entry is marked complete only when the caller asks for panel
                    // changes.
                    if (isWithChangesInPanel)
                    {
                        HOManager.Instance.ItemPanel.CompleteTask(task.TaskName, false);
                    }
                }
                else
                {
                    // A pending drop leaves the zone visible and the completed objects hidden,
                    // even if the find step is also still pending.
                    HOManager.SetVisibleGameObject(task.TaskZoneGameObjects, true);
                    HOManager.SetVisibleGameObject(task.CompletedGameObjects, false);
                }
            }

            foreach (var mark in MarkList)
            {
                if (IsEventDone(mark.MarkName))
                {
                    if (mark.MarkType == HOMARKTYPE.CLICK)
                    {
                        // The click target is found by the naming convention MarkName +
                        // "ClickZone"; GameObject.Find returns only active objects, so a missing
                        // or inactive target is skipped silently.
                        GameObject oneMarkItem = GameObject.Find(mark.MarkName + "ClickZone");
                        if (oneMarkItem)
                        {
                            HOManager.SetInputGameObject(oneMarkItem, false);
                            // Replaying the mark's action steps puts the scene back into the state
                            // that the mark's action produced.
                            Executor.Load(oneMarkItem.GetComponent<OnClickEvent>().ActionSteps, null);
                        }
                    }
                    else if (mark.MarkType == HOMARKTYPE.DRAGDROP)
                    {
                        // Drag-and-drop marks use the convention MarkName + "DropItem" and replay
                        // the action steps stored on HOMarkActionSteps.
                        GameObject oneMarkItem = GameObject.Find(mark.MarkName + "DropItem");
                        if (oneMarkItem)
                        {
                            HOManager.SetInputGameObject(oneMarkItem, false);
                            Executor.Load(oneMarkItem.GetComponent<HOMarkActionSteps>().ActionSteps, null);
                        }
                    }
                }
            }
            // The base restore runs after this stage's own objects and marks have been set.
            base.CompletePreviousTasks(isWithChangesInPanel);
        }


        public override void TaskFound(GameObject taskGameObject, Action functionEnd)
        {
            // Both lookups run first, and the find match is tested first, so an object assigned as
            // both a find object and a task zone would take the find branch.
            HOTaskFindAndDropFromItemPanel FindTask = TaskList.Find(s => s.FindGameObjects == taskGameObject);
            HOTaskFindAndDropFromItemPanel DropTask = TaskList.Find(s => s.TaskZoneGameObjects == taskGameObject);
            if (FindTask != null)
            {
                // The event is recorded and counted before the animation starts, so the counter
                // updates at once.
                SetEventDone(taskGameObject.name);
                OnTaskComplete();

                // Define a function for animation end that will be called after the animation
                Action functionAnimationEnd = () => {
                    // Show the light effect after finding the task
                    HOManager.SetVisibleGameObject(FindTask.LightAfterFindGameObject, true);
                    // Locks are refreshed only when the flight ends, so the light and the
                    // drop-step input appear after the object reaches the panel; functionEnd runs
                    // last.
                    UpdateInputs();
                    UpdateLockedTaskIndication();
                    functionEnd();
                };

                // Play the object hide sound
                AudioSystem.Instance.PlayEffectSound(CommonSounds.hide_sfx);

                // Start the animation with the previously defined function
                Vector3 finalPos = HOManager.Instance.ItemPanel.GetTaskPositionInPanel(FindTask.TaskName);
                // The flight target is the task's current slot position in the panel.
                HOManager.HideFlightToPanel(taskGameObject, finalPos, () =>
                {
                    functionAnimationEnd();
                });
                // Hide and disable the task game object
                HOManager.SetVisibleGameObject(taskGameObject, false);
                // Input is removed right away so the object cannot be clicked again during the
                // flight.
                HOManager.SetInputGameObject(taskGameObject, false);
            }
            else if (DropTask != null)
            {
                SetEventDone(taskGameObject.name);
                OnTaskComplete();
                // Completed objects are shown before the zone fades out, so the finished state is
                // visible under the fade.
                HOManager.SetVisibleGameObject(DropTask.CompletedGameObjects, true);
                HOManager.SetInputGameObject(taskGameObject, false);

                // Play the object hide sound
                AudioSystem.Instance.PlayEffectSound(CommonSounds.hide_sfx);
                // functionEnd is passed to the hide effect, so the caller resumes when the fade
                // ends, while the panel and locks below update immediately.
                HOManager.HideSpriteWithFx(taskGameObject, functionEnd);

                // Hide the task game object
                HOManager.SetVisibleGameObject(taskGameObject, false);
                HOManager.Instance.ItemPanel.CompleteTask(DropTask.TaskName, true);
                UpdateInputs();
                UpdateLockedTaskIndication();
            }
            else
            {
                // For an unmatched object no event is recorded and functionEnd is never called.
                Debug.LogWarning("Task not found for GameObject \"" + taskGameObject.name + "\"");
            }
        }

        public override void MarkExecute(string markName)
        {
            // Mark names not in MarkList are ignored and change nothing.
            if (MarkList.Find(x => x.MarkName == markName) != null)
            {
                SetEventDone(markName);
                UpdateInputs();
                UpdateLockedTaskIndication();
            }
        }

        /// <summary>
        /// Recomputes input and panel locking in several passes, and later passes override earlier
        /// ones, so the order of the loops matters.
        /// </summary>
        public override void UpdateLockedTaskIndication()
        {
            List<string> availableFromObjectList = HOManager.Instance.ItemPanel.GetAvailableTaskList();

            foreach (var task in TaskList)
            {
                // A task counts as available only if the panel currently lists its name.
                bool isTaskAvailable = availableFromObjectList.Find(x => x == task.TaskName) != null;

                // Find input is on only while the find step is pending and the task is available.
                if (!IsEventDone(task.FindGameObjects.name) && isTaskAvailable)
                {
                    HOManager.SetInputGameObject(task.FindGameObjects, true);
                }
                else
                {
                    HOManager.SetInputGameObject(task.FindGameObjects, false);
                }

                // Zone input is on only between the two steps: find done, drop pending, task
                // available.
                if (IsEventDone(task.FindGameObjects.name) && !IsEventDone(task.TaskZoneGameObjects.name) && isTaskAvailable)
                {
                    HOManager.SetInputGameObject(task.TaskZoneGameObjects, true);
                }
                else
                {
                    HOManager.SetInputGameObject(task.TaskZoneGameObjects, false);
                }
            }

            foreach (var mark in MarkList)
            {
                // For each pending mark, its unlock objects lose any input set above, and the mark
                // itself gets input only when no other pending mark locks it; done marks are left
                // as they are.
                if (!IsEventDone(mark.MarkName))
                {
                    // Lock the objects unlocked by this mark
                    foreach (var go in mark.UnlockObjects)
                    {
                        HOManager.SetInputGameObject(go, false);
                    }
                    if (!HOManager.IsMarkLockedByOtherMarks(mark, MarkList, this))
                    {
                        mark.UpdateInput(true);
                    }
                }
            }

            foreach (var task in TaskList)
            {
                // Lock panel item for unfinished task
                if (!IsEventDone(task.FindGameObjects.name) || !IsEventDone(task.TaskZoneGameObjects.name))
                {
                    HOManager.Instance.ItemPanel.SetTaskLock(task.TaskName);
                    HOManager.SetInputGameObject(task.ItemPanelGameObjects, false);
                }
            }

            // Unlock tasks available in the currently opened note zone
            HOZoneComponent openedZone = null;
            // An open note that has a zone component limits unlocking to objects inside that zone.
            if (HOManager.CurrentOpenedNote != null)
            {
                openedZone = HOManager.CurrentOpenedNote.GetComponent<HOZoneComponent>();
            }
            if (openedZone != null)
            {
                foreach (var task in TaskList)
                {
                    // Inactive objects are skipped, so a task whose object is hidden stays locked
                    // in the panel.
                    if (!IsEventDone(task.FindGameObjects.name) && task.FindGameObjects.activeInHierarchy)
                    {
                        // Check if task is zoned in opened zone and unlock task
                        if (openedZone.IsGameObjectsInThisZone(new List<GameObject> { task.FindGameObjects }))
                        {
                            HOManager.Instance.ItemPanel.SetTaskUnlock(task.TaskName);
                        }
                    }

                    // Only the drop step enables the panel object's input, so after a find its
                    // item can be dragged to the zone.
                    if (!IsEventDone(task.TaskZoneGameObjects.name) && IsEventDone(task.FindGameObjects.name) && task.TaskZoneGameObjects.activeInHierarchy)
                    {
                        // Check if task is zoned in opened zone and unlock task
                        if (openedZone.IsGameObjectsInThisZone(new List<GameObject> { task.TaskZoneGameObjects }))
                        {
                            HOManager.Instance.ItemPanel.SetTaskUnlock(task.TaskName);
                            HOManager.SetInputGameObject(task.ItemPanelGameObjects, true);
                        }
                    }
                }
            }
            else
            {
                // With no open zone, every pending step whose object is active unlocks its task.
                foreach (var task in TaskList)
                {
                    if (!IsEventDone(task.FindGameObjects.name) && task.FindGameObjects.activeInHierarchy)
                    {
                        HOManager.Instance.ItemPanel.SetTaskUnlock(task.TaskName);
                    }

                    if (!IsEventDone(task.TaskZoneGameObjects.name) && IsEventDone(task.FindGameObjects.name) && task.TaskZoneGameObjects.activeInHierarchy)
                    {
                        HOManager.Instance.ItemPanel.SetTaskUnlock(task.TaskName);
                        HOManager.SetInputGameObject(task.ItemPanelGameObjects, true);
                    }
                }
            }

            // Lock tasks whose objects are still locked by unfinished marks
            foreach (var mark in MarkList)
            {
                if (!IsEventDone(mark.MarkName))
                {
                    foreach (var go in mark.UnlockObjects)
                    {
                        HOTaskFindAndDropFromItemPanel taskRelativeToFindObject = GetTaskByFindGameObject(go);
                        if (taskRelativeToFindObject != null)
                        {
                            HOManager.Instance.ItemPanel.SetTaskLock(taskRelativeToFindObject.TaskName);
                            HOManager.SetInputGameObject(taskRelativeToFindObject.ItemPanelGameObjects, false);
                        }

                        HOTaskFindAndDropFromItemPanel taskRelativeToTaskZone = GetTaskByTaskZoneGameObjects(go);
                        // A zone gated by a mark relocks its task only after the find step is
                        // done, because before that the find step decides the task's lock.
                        if (taskRelativeToTaskZone != null && IsEventDone(taskRelativeToTaskZone.FindGameObjects.name))
                        {
                            HOManager.Instance.ItemPanel.SetTaskLock(taskRelativeToTaskZone.TaskName);
                            HOManager.SetInputGameObject(taskRelativeToTaskZone.ItemPanelGameObjects, false);
                        }
                    }
                }
            }
        }

        public override bool IsWin()
        {
            // Only drop steps are checked; with an empty TaskList the stage counts as won at once.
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
            // No behaviour beyond the base class.
            base.WinStage(functionEnd);
        }

        #region HINT_AND_ONCLICK

        public override List<GameObject> GetHintInfo()
        {
            List<List<GameObject>> goList = new List<List<GameObject>>();
            List<HOHintAction> actionList = new List<HOHintAction>();
            List<string> availableFromObjectList = HOManager.Instance.ItemPanel.GetAvailableTaskList();

            foreach (var task in TaskList)
            {
                bool isTaskAvailable = availableFromObjectList.Find(x => x == task.TaskName) != null;
                if (isTaskAvailable)
                {
                    // Find hint: the step must be pending, listed by the panel and not gated by a
                    // pending mark.
                    if (!IsEventDone(task.FindGameObjects.name) && !HOManager.IsGameObjectLockedByMarks(task.FindGameObjects, MarkList, this))
                    {
                        HOHintAction hintAction = new HOHintAction();
                        hintAction.ObjectsForCheckIsAvailable.Add(task.FindGameObjects);
                        hintAction.ObjectsForShowHintPoint.Add(task.FindGameObjects);
                        actionList.Add(hintAction);
                    }

                    // Drop hint points at both the panel item and the zone, but only the zone is
                    // used to check availability.
                    if (IsEventDone(task.FindGameObjects.name) && !IsEventDone(task.TaskZoneGameObjects.name) && !HOManager.IsGameObjectLockedByMarks(task.TaskZoneGameObjects, MarkList, this))
                    {
                        HOHintAction hintAction = new HOHintAction();
                        hintAction.ObjectsForCheckIsAvailable.Add(task.TaskZoneGameObjects);
                        hintAction.ObjectsForShowHintPoint.Add(task.ItemPanelGameObjects);
                        hintAction.ObjectsForShowHintPoint.Add(task.TaskZoneGameObjects);
                        actionList.Add(hintAction);
                    }
                }
            }

            foreach (var mark in MarkList)
            {
                // Pending marks that no other pending mark locks add their own hint objects.
                if (!IsEventDone(mark.MarkName) && !HOManager.IsMarkLockedByOtherMarks(mark, MarkList, this))
                {
                    HOHintAction hintAction = new HOHintAction();
                    hintAction.ObjectsForCheckIsAvailable.AddRange(mark.GetHintGameobjects());
                    hintAction.ObjectsForShowHintPoint.AddRange(mark.GetHintGameobjects());
                    actionList.Add(hintAction);
                }
            }

            // HOManager filters the actions down to available ones, and one variant is chosen from
            // the resulting groups.
            goList.AddRange(HOManager.GetListHintGameObjectsForAvailableActionList(actionList, _hOController));
            return HOManager.GetOneHintVariant(goList, true);
        }
		
		public override List<string> GetIDListForSaveInBit()
        {
            List<string> result = new List<string>();

            foreach (var task in TaskList)
            {
                // Keys come two per task in list order, then one per mark; six tasks and two marks
                // give 14 IDs.
                result.Add(StageName + "_" + task.FindGameObjects.name);
                result.Add(StageName + "_" + task.TaskZoneGameObjects.name);
            }

            foreach (var mark in MarkList)
            {
                result.Add(StageName + "_" + mark.MarkName);
            }

            return result;
        }

        /// <summary>
        /// Linear search returning the first task whose find object matches, or null; the lock pass
        /// uses it to map a mark's unlock objects to tasks.
        /// </summary>
        private HOTaskFindAndDropFromItemPanel GetTaskByFindGameObject(GameObject taskObject)
        {
            for (int i = 0; i < TaskList.Count; i++)
            {
                if (TaskList[i].FindGameObjects == taskObject)
                {
                    return TaskList[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Same search against drop zones, used to relock the drop step of tasks whose zone a
        /// pending mark gates.
        /// </summary>
        private HOTaskFindAndDropFromItemPanel GetTaskByTaskZoneGameObjects(GameObject taskObject)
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

        #endregion //HINT_AND_ONCLICK

    }
}
