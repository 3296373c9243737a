/*
 * Runs a hidden-object stage whose task panel is split into slots, each needing two steps: first
 * every scene object of each of its subtasks is found, then the slot's panel item is dropped onto
 * its drop zone. Progress is kept as events named after the GameObjects (and marks) through
 * IsEventDone/SetEventDone. Input, visibility, hints, the win check and the saved ID list are all
 * derived from those events. Init locks everything, LoadStage shows the panel and enables inputs,
 * and TaskFound or MarkExecute record progress and refresh inputs. CompletePreviousTasks rebuilds
 * the visual state from events that are already done.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Sirenix.OdinInspector;
using UnityEngine.Localization.Settings;

namespace HOSystem
{
    public class HOStageSlotsInPanel2: HOStageBase
    {
        [SerializeField] private GameObject _customPanelObject;
        /// <summary>
        /// Slots of the stage, in panel order; this order also fixes the order of the IDs returned
        /// by GetIDListForSaveInBit.
        /// </summary>
        [SerializeField] public List <HOTaskSlotsInPanel2> TaskList;
        /// <summary>
        /// Optional marks that can lock objects or other marks until they are executed; a mark's
        /// own event name is MarkName.
        /// </summary>
        public List <HOMark> MarkList;

        /// <summary>
        /// Vertical offset, in local units, by which a slot's panel part is shifted down once that
        /// part is finished; used both animated and instantly on restore.
        /// </summary>
        private const float MOVE_DOWN_DISTANCE = 125f;
        private const float MOVE_DOWN_TIME = 0.5f;
        private const float PANEL_WIDTH = 600f;
        private const float SLOT_WIDTH = 100f;

        public HOStageSlotsInPanel2()
        {
            // Default layout of four slots with three named subtasks each; for a serialized Unity
            // component, values saved in the scene or prefab replace these lists.
            TaskList = new List <HOTaskSlotsInPanel2>
            {
                new HOTaskSlotsInPanel2("slot1", new List<HOSubtask>{ new HOSubtask("slot1_task1"), new HOSubtask("slot1_task2"), new HOSubtask("slot1_task3") }),
                new HOTaskSlotsInPanel2("slot2", new List<HOSubtask>{ new HOSubtask("slot2_task1"), new HOSubtask("slot2_task2"), new HOSubtask("slot2_task3") }),
                new HOTaskSlotsInPanel2("slot3", new List<HOSubtask>{ new HOSubtask("slot3_task1"), new HOSubtask("slot3_task2"), new HOSubtask("slot3_task3") }),
                new HOTaskSlotsInPanel2("slot4", new List<HOSubtask>{ new HOSubtask("slot4_task1"), new HOSubtask("slot4_task2"), new HOSubtask("slot4_task3") })
            };
        }

        /// <summary>
        /// One subtask: a group of scene objects that must all be found, plus the panel icon that
        /// is hidden once the whole group is found.
        /// </summary>
        [Serializable]
        public class HOSubtask
        {
            public string SubtaskName;
            public List <GameObject> ListTaskGameObjects = new List<GameObject>(){null};
            public GameObject IconInPanelGameObjects;

            public HOSubtask(string name)
            {
                SubtaskName = name;
            }

            /// <summary>
            /// Returns true only when every object in the group has its event done, stopping at the
            /// first one not done; an empty group counts as found.
            /// </summary>
            public bool IsAllTaskGameObjectsFound(HOStageSlotsInPanel2 hOStageSlotsInPanel2)
            {
                bool isAllTaskObjectFound = true;

                foreach (GameObject taskGameObject in ListTaskGameObjects)
                {
                    if (!hOStageSlotsInPanel2.IsEventDone(taskGameObject.name))
                    {
                        isAllTaskObjectFound = false;

                        break;
                    }
                }

                return isAllTaskObjectFound;
            }
        }

        /// <summary>
        /// One panel slot: PanelSlot1 moves down when all its subtasks are found, and PanelSlot2
        /// moves down when its item has been dropped on the drop zone.
        /// </summary>
        [Serializable]
        public class HOTaskSlotsInPanel2
        {
            public string TaskName;
            [Header("Substage 1")]
            public GameObject PanelSlot1;
            [Header("Substage 2")]
            public GameObject PanelSlot2;
            public GameObject ItemInPanelGameObjects;
            public GameObject DropZoneForItemInPanelGameObjects;
            public GameObject CompletedForItemInPanelGameObjects;
            public List <HOSubtask> SubtaskList = new List<HOSubtask>();

            public HOTaskSlotsInPanel2(string name, List <HOSubtask> taskList)
            {
                TaskName = name;
                SubtaskList = taskList;
            }
        }

        /// <summary>
        /// Puts the stage in a fully locked state: the custom panel is hidden and no object, panel
        /// item, drop zone or mark accepts input until UpdateInputs runs.
        /// </summary>
        public override void Init(HOController hOController)
        {
            base.Init(hOController);

            _customPanelObject.SetActive(false);

            foreach (var taskSlot in TaskList)
            {
                foreach (var subtask in taskSlot.SubtaskList)
                {
                    foreach(GameObject gameObject in subtask.ListTaskGameObjects)
                    {
                        HOManager.SetInputGameObject(gameObject, false);
                    }
                }

                HOManager.SetInputGameObject(taskSlot.ItemInPanelGameObjects, false);
                HOManager.SetInputGameObject(taskSlot.DropZoneForItemInPanelGameObjects, false);

                // The completion indicator stays hidden here and is shown only when the drop zone
                // event is set, either in TaskFound or on restore.
                HOManager.SetVisibleGameObject(taskSlot.CompletedForItemInPanelGameObjects, false);
            }

            foreach (var mark in MarkList)
            {
                mark.UpdateInput(false);
            }
        }

        /// <summary>
        /// The panel has to be shown and the custom panel activated before LoadCustomPanel receives
        /// it; inputs are enabled only after that.
        /// </summary>
        public override void LoadStage()
        {
            base.LoadStage();

            InterfaceController.Instance.ShowPanelRequest("hoTaskPanel", null);
            _customPanelObject.SetActive(true);

            // Passed empty, so the custom panel is loaded with no label entries.
            var labelsInCustomPanel = new List <TaskPanelController.LabelsInCustomPanelInfo>();

            HOManager.Instance.TaskPanel.LoadCustomPanel(_hOController.HOName, _customPanelObject, labelsInCustomPanel, _renamedPanelTitleKey);

            UpdateInputs();
            UpdateLockedTaskIndication();
        }

        /// <summary>
        /// Each slot adds two steps, finding its subtasks and the drop, so four slots give a total
        /// of 8.
        /// </summary>
        public override int GetTotalValueForCounter()
        {
            return TaskList.Count * 2;
        }

        public override int GetCurrentValueForCounter()
        {
            return 0;
        }

        public override int GetTotalCorrectClicksCount()
        {
            return (GetTotalValueForCounter());
        }

        public override int GetCurrentCorrectClicksCount()
        {
            return (GetCurrentValueForCounter());
        }

        /// <summary>
        /// Derives input state from the events alone, so it can be called again after any change;
        /// found objects lose input and unfound ones get it.
        /// </summary>
        public override void UpdateInputs()
        {
            HOManager.Instance.ItemPanel.GetAvailableTaskList();

            foreach (var taskSlot in TaskList)
            {
                foreach (var subtask in taskSlot.SubtaskList)
                {
                    foreach(GameObject gameObject in subtask.ListTaskGameObjects)
                    {
                        if (!IsEventDone(gameObject.name))
                        {
                            HOManager.SetInputGameObject(gameObject, true);
                        }
                        else
                        {
                            HOManager.SetInputGameObject(gameObject, false);
                        }
                    }
                }

                // The panel item and its drop zone take input only while the drop is still pending
                // and every subtask object of that slot has been found; for example, with two of
                // three subtasks found both stay locked.
                var isRelatedTaskAccepted = !IsEventDone(taskSlot.DropZoneForItemInPanelGameObjects.name)
                                            && IsAllSubtasksAreCompleted(taskSlot);

                HOManager.SetInputGameObject(taskSlot.ItemInPanelGameObjects, isRelatedTaskAccepted);
                HOManager.SetInputGameObject(taskSlot.DropZoneForItemInPanelGameObjects, isRelatedTaskAccepted);
            }

            // Only marks still pending are touched: their unlock objects are locked, and the mark
            // itself is enabled unless another mark still locks it.
            foreach (var mark in MarkList)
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

        /// <summary>
        /// Restores the scene for events already done, such as after loading progress, with no
        /// animation; panel shifts are added to the current position, so the slots are expected to
        /// start at their initial positions.
        /// </summary>
        public override void CompletePreviousTasks(bool isWithChangesInPanel)
        {
            foreach (var taskSlot in TaskList)
            {
                foreach (var subtask in taskSlot.SubtaskList)
                {
                    foreach(GameObject gameObject in subtask.ListTaskGameObjects)
                    {
                        if (IsEventDone(gameObject.name))
                        {
                            HOManager.SetVisibleGameObject(gameObject, false);

                            // Found objects may carry extra hide effects that are replayed here so
                            // the scene matches the state after the original find.
                            var hOSpriteFoundClickEvent = gameObject.GetComponent <OnHOSpriteFoundClickEvent>();

                            if (hOSpriteFoundClickEvent != null)
                            {
                                hOSpriteFoundClickEvent.LoadAdditionalHideEffects();
                            }
                        }
                    }

                    if (subtask.IsAllTaskGameObjectsFound(this))
                    {
                        HOManager.SetVisibleGameObject(subtask.IconInPanelGameObjects, false);
                    }
                }

                if (IsAllSubtasksAreCompleted(taskSlot))
                {
                    // Same offset that TaskFound animates, applied at once.
                    taskSlot.PanelSlot1.transform.localPosition  += new Vector3(0, -MOVE_DOWN_DISTANCE, 0);
                }

                if (IsEventDone(taskSlot.DropZoneForItemInPanelGameObjects.name))
                {
                    HOManager.SetVisibleGameObject(taskSlot.ItemInPanelGameObjects, false);
                    HOManager.SetVisibleGameObject(taskSlot.CompletedForItemInPanelGameObjects, true);

                    taskSlot.PanelSlot2.transform.localPosition  += new Vector3(0, -MOVE_DOWN_DISTANCE, 0);

                    var hOSpriteFoundClickEvent = taskSlot.DropZoneForItemInPanelGameObjects.GetComponent <OnHOSpriteFoundClickEvent>();

                    if (hOSpriteFoundClickEvent != null)
                    {
                        hOSpriteFoundClickEvent.LoadAdditionalHideEffects();
                    }
                }
            }

            // Done marks are replayed by looking up scene objects by naming convention: MarkName +
            // "ClickZone" for tap marks and MarkName + "DropItem" for drag marks; if no object
            // with that name is found, the mark is skipped.
            foreach (var mark in MarkList)
            {
                if (IsEventDone(mark.MarkName))
                {
                    if (mark.MarkType == HOMARKTYPE.TAPONLY)
                    {
                        var gameObjectClickZone = GameObject.Find(mark.MarkName + "ClickZone");

                        if (gameObjectClickZone)
                        {
                            HOManager.SetInputGameObject(gameObjectClickZone, false);

                            Executor.Load(gameObjectClickZone.GetComponent <OnClickEvent>().ActionSteps, null);
                        }
                    }
                    else if (mark.MarkType == HOMARKTYPE.DRAGDROP)
                    {
                        var itemForDragAndDrop = GameObject.Find(mark.MarkName + "DropItem");

                        if (itemForDragAndDrop)
                        {
                            HOManager.SetInputGameObject(itemForDragAndDrop, false);

                            Executor.Load(itemForDragAndDrop.GetComponent <HOMarkActionSteps>().ActionSteps, null);
                        }
                    }
                }
            }

            base.CompletePreviousTasks(isWithChangesInPanel);
        }

        /// <summary>
        /// Handles a clicked subtask object first; if the object belongs to no subtask it is tried
        /// as a drop zone, and otherwise only a warning is logged and functionEnd is not called.
        /// </summary>
        public override void TaskFound(GameObject taskGameObject, Action functionEnd)
        {
            var FindTask = GetTaskBySubtaskGameObject(taskGameObject);

            if (FindTask != null)
            {
                // The event is set before the callbacks are built, so the later completion checks
                // already count this object as found.
                SetEventDone(taskGameObject.name);

                OnTaskComplete();

                // Final step of every successful subtask path: refreshes inputs for the new state
                // and then hands control back through functionEnd.
                Action OnTaskAnimationComplete = () =>
                {
                    UpdateInputs();
                    UpdateLockedTaskIndication();

                    functionEnd();
                };

                // Runs after the hide effect; when this find completed the slot's last subtask,
                // PanelSlot1 slides down by 125 units over 0.5 seconds before the final step, and
                // otherwise the final step runs at once.
                Action OnHideComplete = () =>
                {
                    if (IsAllSubtasksAreCompleted(FindTask))
                    {
                        ProgramAnimationsManager.AnimateLocalPosition(
                            FindTask.PanelSlot1.transform,
                            FindTask.PanelSlot1.transform.localPosition,  
                            FindTask.PanelSlot1.transform.localPosition + new Vector3(0, -MOVE_DOWN_DISTANCE, 0),
                            MOVE_DOWN_TIME,
                            OnTaskAnimationComplete);
                    }
                    else
                    {
                        OnTaskAnimationComplete();
                    }
                };

                #region Hide element in panel
                {
                    StaticInstance<AudioSystem>.Instance.PlayEffectSound(CommonSounds.hide_sfx);

                    // Locates the subtask holding this object so its panel icon can be hidden when
                    // the whole group is found; found by reference, so the first subtask
                    // containing it wins.
                    var task = FindTask.SubtaskList.Find(s => s.ListTaskGameObjects.Contains(taskGameObject));

                    // The hide effect starts with the completion callback before the object is
                    // made invisible and loses input.
                    HOManager.HideSpriteWithFx(taskGameObject, OnHideComplete);

                    HOManager.SetVisibleGameObject(taskGameObject, false);
                    HOManager.SetInputGameObject(taskGameObject, false);

                    if (task.IsAllTaskGameObjectsFound(this))
                    {
                        HOManager.SetVisibleGameObject(task.IconInPanelGameObjects, false);
                    }
                }
                #endregion
            }
            else
            {
                // Drop path: the object is matched by reference against each slot's drop zone.
                var dropZone = TaskList.Find(s => s.DropZoneForItemInPanelGameObjects == taskGameObject);

                if (dropZone != null)
                {
                    SetEventDone(taskGameObject.name);

                    OnTaskComplete();
                    HOManager.SetVisibleGameObject(dropZone.CompletedForItemInPanelGameObjects, true);

                    HOManager.SetInputGameObject(taskGameObject, false);
                    HOManager.SetVisibleGameObject(taskGameObject, false);

                    // Inputs are refreshed right away, so the drop zone and item are locked before
                    // the PanelSlot2 animation starts; functionEnd is called only when that
                    // animation completes.
                    UpdateInputs();
                    UpdateLockedTaskIndication();
                    ProgramAnimationsManager.AnimateLocalPosition(
                            dropZone.PanelSlot2.transform,
                            dropZone.PanelSlot2.transform.localPosition,  
                            dropZone.PanelSlot2.transform.localPosition + new Vector3(0, -MOVE_DOWN_DISTANCE, 0),
                            MOVE_DOWN_TIME,
                            functionEnd);
                }
                else
                {
                    Debug.LogWarning("Task not found for GameObject \"" + taskGameObject.name + "\"");
                } 
            }
        }

        /// <summary>
        /// Names not in MarkList are ignored and set no event.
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

        public override void UpdateLockedTaskIndication()
        {
        }

        /// <summary>
        /// The stage is won only when every slot's drop zone event is done; marks are not checked,
        /// and an empty TaskList counts as won.
        /// </summary>
        public override bool IsWin()
        {
            bool isWin = true;

            foreach (var taskSlot in TaskList)
            {
                if (!IsEventDone(taskSlot.DropZoneForItemInPanelGameObjects.name))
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
        /// Collects every action the player could take now as hint candidates, then lets HOManager
        /// filter them and choose one variant.
        /// </summary>
        public override List<GameObject> GetHintInfo()
        {
            List <List <GameObject>> listHintGameObjectsForAvailableActionList = new List <List <GameObject>>();
            List <HOHintAction> listOfAvailableActions = new List <HOHintAction>();

            foreach (var taskSlot in TaskList)
            {
                foreach (var subtask in taskSlot.SubtaskList)
                {
                    foreach(GameObject gameObject in subtask.ListTaskGameObjects)
                    {
                        // Each unfound object that no mark locks is its own candidate, shown at
                        // the object itself.
                        if (!IsEventDone(gameObject.name) && !HOManager.IsGameObjectLockedByMarks(gameObject, MarkList, this))
                        {
                            HOHintAction availableAction = new HOHintAction();

                            availableAction.ObjectsForCheckIsAvailable.Add(gameObject);
                            availableAction.ObjectsForShowHintPoint.Add(gameObject);

                            listOfAvailableActions.Add(availableAction);
                        }
                    }
                }

                // A slot whose subtasks are all found but whose drop is pending gives one
                // candidate that uses both the panel item and the drop zone, to check availability
                // and to show the hint points.
                if (IsAllSubtasksAreCompleted(taskSlot) 
                    && !IsEventDone(taskSlot.DropZoneForItemInPanelGameObjects.name) 
                    && !HOManager.IsGameObjectLockedByMarks(taskSlot.DropZoneForItemInPanelGameObjects, MarkList, this))
                {
                    HOHintAction availableAction = new HOHintAction();

                    availableAction.ObjectsForCheckIsAvailable.Add(taskSlot.ItemInPanelGameObjects);
                    availableAction.ObjectsForCheckIsAvailable.Add(taskSlot.DropZoneForItemInPanelGameObjects);
                    availableAction.ObjectsForShowHintPoint.Add(taskSlot.ItemInPanelGameObjects);
                    availableAction.ObjectsForShowHintPoint.Add(taskSlot.DropZoneForItemInPanelGameObjects);

                    listOfAvailableActions.Add(availableAction);
                }
            }

            // Pending marks that no other mark locks are offered through their own hint objects.
            foreach (var mark in MarkList)
            {
                if (!IsEventDone(mark.MarkName) && !HOManager.IsMarkLockedByOtherMarks(mark, MarkList, this))
                {
                    HOHintAction availableAction = new HOHintAction();

                    availableAction.ObjectsForCheckIsAvailable.AddRange(mark.GetHintGameobjects());
                    availableAction.ObjectsForShowHintPoint.AddRange(mark.GetHintGameobjects());

                    listOfAvailableActions.Add(availableAction);
                }
            }

            listHintGameObjectsForAvailableActionList.AddRange(HOManager.GetListHintGameObjectsForAvailableActionList(listOfAvailableActions, _hOController));

            return HOManager.GetOneHintVariant(listHintGameObjectsForAvailableActionList, true);
        }

        /// <summary>
        /// IDs are the stage name joined by "_" to each event name: per slot its subtask objects
        /// and then its drop zone, followed by all marks; GameObjects with the same name share one
        /// event and one ID.
        /// </summary>
        public override List<string> GetIDListForSaveInBit()
        {
            var iDList = new List <string>();

            foreach (var taskSlot in TaskList)
            {
                foreach (var subtask in taskSlot.SubtaskList)
                {
                    foreach(GameObject gameObject in subtask.ListTaskGameObjects)
                    {
                        iDList.Add(StageName + "_" + gameObject.name);
                    }
                }

                iDList.Add(StageName + "_" + taskSlot.DropZoneForItemInPanelGameObjects.name);
            }

            foreach (var mark in MarkList)
            {
                iDList.Add(StageName + "_" + mark.MarkName);
            }

            return iDList;
        }

        /// <summary>
        /// Returns the first slot owning the object by reference, or null, which TaskFound takes as
        /// a sign to try the drop zone path.
        /// </summary>
        private HOTaskSlotsInPanel2 GetTaskBySubtaskGameObject(GameObject taskObject)
        {
            foreach (var taskSlot in TaskList)
            {
                foreach (var subtask in taskSlot.SubtaskList)
                {
                    foreach(GameObject gameObject in subtask.ListTaskGameObjects)
                    {
                        if (gameObject == taskObject)
                        {
                            return taskSlot;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// True only when every object of every subtask in the slot is found; the inner break only
        /// leaves one subtask, so the outer check stops the rest. A slot with no subtasks counts as
        /// completed.
        /// </summary>
        private bool IsAllSubtasksAreCompleted(HOTaskSlotsInPanel2 task)
        {
            bool isAllSubtasksCompleted = true;

            foreach (var subtask in task.SubtaskList)
            {
                foreach(GameObject gameObject in subtask.ListTaskGameObjects)
                {
                    if (!IsEventDone(gameObject.name))
                    {
                        isAllSubtasksCompleted = false;

                        break;
                    }
                }

                if (!isAllSubtasksCompleted)
                {
                    break;
                }
            }

            return isAllSubtasksCompleted;
        }
    }
}
