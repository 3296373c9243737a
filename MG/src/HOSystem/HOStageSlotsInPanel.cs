/*
 * Runs a hidden-object stage in which each panel slot can pass through up to three substages:
 * dragging a scene item onto its scene drop zone, finding every object of the slot's subtasks, and
 * dragging a panel item onto its panel drop zone. Progress is kept only as done events keyed by
 * GameObject names and mark names, so every check here rereads IsEventDone instead of holding its
 * own state. Player actions arrive through DropEvent, TaskFound and MarkExecute, which record the
 * event, play any move-down animation and then call UpdateInputs and UpdateLockedTaskIndication to
 * open what the new state allows. Init closes all inputs and hooks the drag callbacks, LoadStage
 * fills the task panel, and CompletePreviousTasks replays saved events without animation.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace HOSystem
{
    /// <summary>
    /// Each enabled substage of a slot gates the next one: substage 2 opens only after the slot's
    /// scene drop is done when substage 1 is on, and substage 3 needs that plus all of the slot's
    /// subtasks. The three substage flags apply to every slot in TaskList alike.
    /// </summary>
    public class HOStageSlotsInPanel : HOStageBase
    {
        /// <summary>
        /// One panel slot with the objects for all three substages. Fields of a disabled substage
        /// are not read, but those of an enabled one are dereferenced without null checks, so they
        /// must be assigned in the inspector.
        /// </summary>
        [Serializable]
        public class HOTaskSlotsInPanel
        {
            public string TaskName;
            
            [Header("Substage 1")]
            public GameObject PanelSlot1;
            /// <summary>
            /// The draggable item. Init reads its DraggableObjectForStageCorrelate component, and
            /// its name keys the event that DropEvent sets when it lands on a drop zone.
            /// </summary>
            public GameObject ItemInSceneGameObjects;
            /// <summary>
            /// Drop target whose name keys the event that ends substage 1 for this slot; substages
            /// 2 and 3 of the slot wait on that event.
            /// </summary>
            public GameObject DropZoneForItemInSceneGameObjects;
            /// <summary>
            /// Hidden in Init and shown once the scene drop is done, both when played in TaskFound
            /// and when restored.
            /// </summary>
            public GameObject CompletedForItemInSceneGameObjects;

            [Header("Substage 2")]
            public GameObject PanelSlot2;
            /// <summary>
            /// Every object in each subtask's ListTaskGameObjects must be found; each object's name
            /// is its own done event, and the HOTask's TaskName is the label that the task panel
            /// completes, locks and unlocks.
            /// </summary>
            public List<HOTask> SubtaskList = new List<HOTask>();
            
            [Header("Substage 3")]
            public GameObject PanelSlot3;
            /// <summary>
            /// Only its input and visibility change here; no event is set under its name, so
            /// GetIDListForSaveInBit gives it no ID.
            /// </summary>
            public GameObject ItemInPanelGameObjects;
            /// <summary>
            /// Its done event closes substage 3 for the slot; its input also requires that no note
            /// is open.
            /// </summary>
            public GameObject DropZoneForItemInPanelGameObjects;
            public GameObject CompletedForItemInPanelGameObjects;

            /// <summary>
            /// Builds a slot with only a name and subtasks; all GameObject fields stay unassigned
            /// until set in the inspector.
            /// </summary>
            public HOTaskSlotsInPanel(string name, List<HOTask> taskList)
            {
                TaskName = name;
                SubtaskList = taskList;
            }
        }

        /// <summary>
        /// DifferentItems ties each scene item to its own slot's drop zone; IdenticalItems lets any
        /// item fill any slot whose drop is not yet done. DropEvent and GetHintInfo both follow
        /// this choice.
        /// </summary>
        public enum Substage1Type
        {
            DifferentItems,
            IdenticalItems
        }
        
        /// <summary>
        /// Hidden in Init and shown in LoadStage, where it is passed to the task panel as the
        /// layout for the subtask labels.
        /// </summary>
        [SerializeField] private GameObject       _customPanelObject;
        [SerializeField] private Substage1Type    _substage1Type;
        /// <summary>
        /// Each flag turns one substage on for all slots. A disabled substage is skipped in input,
        /// restore, win, hint and save logic, and the later substages treat it as already done.
        /// </summary>
        [SerializeField] private bool             _isSubstage1Enabled;
        [SerializeField] private bool             _isSubstage2Enabled;
        [SerializeField] private bool             _isSubstage3Enabled;
        
        /// <summary>
        /// Order matters: IdenticalItems drops fill the first free drop zone in this order, and
        /// save IDs are listed in it.
        /// </summary>
        [SerializeField] public List<HOTaskSlotsInPanel> TaskList;

        /// <summary>
        /// While a mark's event is not done, UpdateInputs closes its UnlockObjects and
        /// UpdateLockedTaskIndication locks the subtasks those objects belong to.
        /// </summary>
        public List<HOMark> MarkList;

        /// <summary>
        /// Optional; when set, GetHintInfo asks it for hint positions once HOManager finds no
        /// available hint action.
        /// </summary>
        public HOPagesBase PageComponent;

        /// <summary>
        /// Each completed substage slides its panel slot down by this many local units: over
        /// MOVE_DOWN_TIME seconds when played, and at once when restored.
        /// </summary>
        private const float MOVE_DOWN_DISTANCE = 125f;
        private const float MOVE_DOWN_TIME = 0.5f;

        private const float PANEL_WIDTH = 600;

        /// <summary>
        /// Default layout of four slots with three named subtasks each, all substages on; in Unity,
        /// serialized values saved with the component replace these when it loads.
        /// </summary>
        public HOStageSlotsInPanel()
        {
            _isSubstage1Enabled = true;
            _isSubstage2Enabled = true;
            _isSubstage3Enabled = true;
            TaskList = new List<HOTaskSlotsInPanel>()
            {
                new HOTaskSlotsInPanel("slot1", new List<HOTask>()
                {
                    new HOTask("slot1_task1"),
                    new HOTask("slot1_task2"),
                    new HOTask("slot1_task3")
                }),
                new HOTaskSlotsInPanel("slot2", new List<HOTask>()
                {
                    new HOTask("slot2_task1"),
                    new HOTask("slot2_task2"),
                    new HOTask("slot2_task3")
                }),
                new HOTaskSlotsInPanel("slot3", new List<HOTask>()
                {
                    new HOTask("slot3_task1"),
                    new HOTask("slot3_task2"),
                    new HOTask("slot3_task3")
                }),
                new HOTaskSlotsInPanel("slot4", new List<HOTask>()
                {
                    new HOTask("slot4_task1"),
                    new HOTask("slot4_task2"),
                    new HOTask("slot4_task3")
                })
            };
        }

        /// <summary>
        /// Puts every enabled substage into a closed state, with inputs off and completion visuals
        /// hidden, so that UpdateInputs later opens only what the done events allow. Marks also
        /// start with input off.
        /// </summary>
        public override void Init(HOController hOController)
        {
            base.Init(hOController);

            _customPanelObject.SetActive(false);

            foreach (var task in TaskList)
            {
                if (_isSubstage1Enabled)
                {
                    HOManager.SetInputGameObject(task.ItemInSceneGameObjects, false);
                    HOManager.SetInputGameObject(task.DropZoneForItemInSceneGameObjects, false);
                    HOManager.SetVisibleGameObject(task.CompletedForItemInSceneGameObjects, false);
                    
                    // Substage 1 items must carry this component. Its callbacks are assigned, not
                    // added, so a drop on these items is handled by this stage's DropEvent.
                    var draggableController = task.ItemInSceneGameObjects.GetComponent<DraggableObjectForStageCorrelate>();
                    draggableController.StartDragEvent = StartDragEvent;
                    draggableController.DropEvent = DropEvent;
                }
                
                if (_isSubstage2Enabled)
                {
                    foreach (var subtask in task.SubtaskList)
                    {
                        foreach (var taskGameObject in subtask.ListTaskGameObjects)
                        {
                            HOManager.SetInputGameObject(taskGameObject, false);
                        }
                    }
                }
                
                if (_isSubstage3Enabled)
                {
                    HOManager.SetInputGameObject(task.ItemInPanelGameObjects, false);
                    HOManager.SetInputGameObject(task.DropZoneForItemInPanelGameObjects, false);
                    HOManager.SetVisibleGameObject(task.CompletedForItemInPanelGameObjects, false);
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
            // The task panel is opened before the custom panel content is loaded into it.
            InterfaceController.Instance.ShowPanelRequest("hoTaskPanel", null);

            _customPanelObject.SetActive(true);
            // Labels are built only for substage 2, one entry per slot, tying its subtask list to
            // PanelSlot2; with substage 2 off the panel gets an empty list.
            List<TaskPanelController.LabelsInCustomPanelInfo> panelInfos = new List<TaskPanelController.LabelsInCustomPanelInfo>();
            if (_isSubstage2Enabled)
            {
                foreach (var task in TaskList)
                {
                    panelInfos.Add(new TaskPanelController.LabelsInCustomPanelInfo()
                    {
                        TaskList = task.SubtaskList,
                        SlotGameObject = task.PanelSlot2
                    });
                }
            }
            HOManager.Instance.TaskPanel.LoadCustomPanel(_hOController.HOName, _customPanelObject, panelInfos, _renamedPanelTitleKey);

            // Runs after LoadCustomPanel, so the panel already holds the subtask labels that
            // SetTaskLock and SetTaskUnlock address by TaskName.
            UpdateInputs();
            UpdateLockedTaskIndication();
        }

        /// <summary>
        /// Two counted steps per slot whatever substages are enabled; the four default slots give
        /// 8.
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
            return GetTotalValueForCounter();
        }
        
        public override int GetCurrentCorrectClicksCount()
        {
            return GetCurrentValueForCounter();
        }

        /// <summary>
        /// Recomputes every input of the stage from the done events alone, so it can be called
        /// after any change without tracking what changed before.
        /// </summary>
        public override void UpdateInputs()
        {
            HOManager.Instance.ItemPanel.GetAvailableTaskList();

            foreach (var task in TaskList)
            {
                if (_isSubstage1Enabled)
                {
                    // The item and its drop zone each stay open until their own event is done: the
                    // item's event comes from DropEvent, the drop zone's from TaskFound.
                    HOManager.SetInputGameObject(task.ItemInSceneGameObjects, !IsEventDone(task.ItemInSceneGameObjects.name));
                    HOManager.SetInputGameObject(task.DropZoneForItemInSceneGameObjects, !IsEventDone(task.DropZoneForItemInSceneGameObjects.name));
                }

                if (_isSubstage2Enabled)
                {
                    foreach (var subtask in task.SubtaskList)
                    {
                        foreach (var taskGameObject in subtask.ListTaskGameObjects)
                        {
                            // An object opens only when its slot's scene drop is done, or substage
                            // 1 is off, and the object is not yet found; every other case falls
                            // through to closing it.
                            if (!_isSubstage1Enabled
                                || IsEventDone(task.DropZoneForItemInSceneGameObjects.name))
                            {
                                if (!IsEventDone(taskGameObject.name))
                                {
                                    HOManager.SetInputGameObject(taskGameObject, true);
                                    continue;
                                }
                            }
                            HOManager.SetInputGameObject(taskGameObject, false);
                        }
                    }
                }

                if (_isSubstage3Enabled)
                {
                    // Example: substages 1 and 2 on, scene drop done, two of three subtasks found;
                    // the first two terms are true but the third is false, so both panel objects
                    // stay closed until the last subtask is found.
                    bool value = !IsEventDone(task.DropZoneForItemInPanelGameObjects.name)
                                 && (!_isSubstage1Enabled || IsEventDone(task.DropZoneForItemInSceneGameObjects.name))
                                 && (_isSubstage2Enabled ? IsAllSubtasksAreCompleted(task) : true);
                    HOManager.SetInputGameObject(task.ItemInPanelGameObjects, value);
                    // The panel drop zone also needs no note to be open, while the panel item
                    // ignores notes.
                    HOManager.SetInputGameObject(task.DropZoneForItemInPanelGameObjects, value && HOManager.CurrentOpenedNote == null);
                }
            }

            // Runs after the slot loops, so closing a pending mark's UnlockObjects overrides any
            // input the subtask loop just opened on them. A pending mark opens itself only if no
            // other mark in MarkList locks it; done marks are left as they are.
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
        /// Replays saved events to rebuild the scene without animation: hides found objects, shows
        /// completion visuals and moves each finished slot down at once. Slot positions are shifted
        /// with +=, so this has to run once per stage load, or the slots would move down twice.
        /// </summary>
        public override void CompletePreviousTasks(bool isWithChangesInPanel)
        {
            foreach (var task in TaskList)
            {
                if (_isSubstage1Enabled)
                {
                    // A dropped item is only hidden here; its slot's completion is handled by the
                    // drop zone check that follows.
                    if (IsEventDone(task.ItemInSceneGameObjects.name))
                    {
                        HOManager.SetVisibleGameObject(task.ItemInSceneGameObjects, false);
                    }

                    if (IsEventDone(task.DropZoneForItemInSceneGameObjects.name))
                    {
                        HOManager.SetVisibleGameObject(task.CompletedForItemInSceneGameObjects, true);
                        // Same offset that TaskFound animates over MOVE_DOWN_TIME when the drop is
                        // played.
                        task.PanelSlot1.transform.localPosition += new Vector3(0, -MOVE_DOWN_DISTANCE, 0);
                        
                        var hoSpriteFoundClickEvent = task.DropZoneForItemInSceneGameObjects
                            .GetComponent<OnHOSpriteFoundClickEvent>();
                        if (hoSpriteFoundClickEvent != null)
                        {
                            hoSpriteFoundClickEvent.LoadAdditionalHideEffects();
                        }
                    }
                }
                
                if (_isSubstage2Enabled)
                {
                    foreach (var subtask in task.SubtaskList)
                    {
                        foreach (var taskGameObject in subtask.ListTaskGameObjects)
                        {
                            if (IsEventDone(taskGameObject.name))
                            {
                                HOManager.SetVisibleGameObject(taskGameObject, false);
                                // Panel labels are completed only when the caller asks for panel
                                // changes; the scene objects are hidden either way.
                                if (isWithChangesInPanel)
                                {
                                    HOManager.Instance.TaskPanel.CompleteTask(subtask.TaskName);
                                }
                                
                                var hoSpriteFoundClickEvent = taskGameObject.GetComponent<OnHOSpriteFoundClickEvent>();
                                if (hoSpriteFoundClickEvent != null)
                                {
                                    hoSpriteFoundClickEvent.LoadAdditionalHideEffects();
                                }
                            }
                        }

                        // Subtask effects load once every object of the subtask is found, matching
                        // the ShowCompleteEffects step that TaskFound plays live.
                        if (IsTaskCompleted(subtask))
                        {
                            subtask.LoadCompleteEffects();
                        }
                    }
                    
                    // PanelSlot2 moves down only when every subtask of this slot is done.
                    if (IsAllSubtasksAreCompleted(task))
                    {
                        task.PanelSlot2.transform.localPosition += new Vector3(0, -MOVE_DOWN_DISTANCE, 0);
                    }
                }
                
                if (_isSubstage3Enabled)
                {
                    if (IsEventDone(task.DropZoneForItemInPanelGameObjects.name))
                    {
                        HOManager.SetVisibleGameObject(task.ItemInPanelGameObjects, false);
                        HOManager.SetVisibleGameObject(task.CompletedForItemInPanelGameObjects, true);
                        task.PanelSlot3.transform.localPosition += new Vector3(0, -MOVE_DOWN_DISTANCE, 0);
                        
                        var hoSpriteFoundClickEvent = task.DropZoneForItemInPanelGameObjects
                            .GetComponent<OnHOSpriteFoundClickEvent>();
                        if (hoSpriteFoundClickEvent != null)
                        {
                            hoSpriteFoundClickEvent.LoadAdditionalHideEffects();
                        }
                    }
                }
            }

            // Done marks are closed and their ActionSteps passed to Executor.Load. The object is
            // looked up by mark name plus a suffix chosen by mark type; GameObject.Find returns
            // only active objects, so a missing or inactive one is skipped, as are other mark
            // types.
            foreach (var mark in MarkList)
            {
                if (IsEventDone(mark.MarkName))
                {
                    if (mark.MarkType == HOMARKTYPE.CLICKZONE)
                    {
                        var go = GameObject.Find(mark.MarkName + "ClickZone");
                        if (go)
                        {
                            HOManager.SetInputGameObject(go, false);
                            Executor.Load(go.GetComponent<OnClickEvent>().ActionSteps);
                        }
                    }
                    else if (mark.MarkType == HOMARKTYPE.DRAGDROP)
                    {
                        var go = GameObject.Find(mark.MarkName + "DropItem");
                        if (go)
                        {
                            HOManager.SetInputGameObject(go, false);
                            Executor.Load(go.GetComponent<HOMarkActionSteps>().ActionSteps);
                        }
                    }
                }
            }
            // Base completion runs last, after this stage's own objects are restored.
            base.CompletePreviousTasks(isWithChangesInPanel);
        }

        /// <summary>
        /// Works out which substage the object belongs to by trying, in order, the scene drop
        /// zones, the subtask objects and the panel drop zones; a disabled substage is not
        /// searched. An object matching none only logs a warning, and functionEnd is not called in
        /// that case.
        /// </summary>
        public override void TaskFound(GameObject taskGameObject, Action functionEnd)
        {
            HOTaskSlotsInPanel findTask = null;
            if (_isSubstage1Enabled)
            {
                findTask = TaskList.Find(s => s.DropZoneForItemInSceneGameObjects == taskGameObject);
            }

            if (findTask != null)
            {
                // The drop zone's name is recorded here; the dragged item's own event is set
                // separately in DropEvent.
                SetEventDone(taskGameObject.name);
                OnTaskComplete();
                HOManager.SetVisibleGameObject(findTask.CompletedForItemInSceneGameObjects, true);
                HOManager.SetInputGameObject(taskGameObject, false);
                
                // Inputs update before the slot animation starts, so the slot's subtasks open at
                // once; functionEnd runs when the move-down ends.
                UpdateInputs();
                UpdateLockedTaskIndication();
                
                ProgramAnimationsManager.AnimateLocalPosition(findTask.PanelSlot1.transform,
                    findTask.PanelSlot1.transform.localPosition,
                    findTask.PanelSlot1.transform.localPosition + new Vector3(0, -MOVE_DOWN_DISTANCE, 0),
                    MOVE_DOWN_TIME,
                    functionEnd);
            }
            else
            {
                HOTask task = null;
                HOTaskSlotsInPanel findTaskInSubtask = null;
                if (_isSubstage2Enabled)
                {
                    findTaskInSubtask = GetTaskBySubtaskGameObject(taskGameObject);
                }
                if (findTaskInSubtask != null)
                {
                    task = GetHOTaskBySubtaskGameObject(taskGameObject);
                    SetEventDone(taskGameObject.name);
                    OnTaskComplete();
                    // Read right after this object's event is set, so it is true only when this
                    // object was the subtask's last missing one.
                    var isTaskCompleted = IsTaskCompleted(task);
                    // The three callbacks run in the reverse order of their declaration: after the
                    // hide effect come the subtask complete effects if any, then the PanelSlot2
                    // move-down if all subtasks are done, then the input refresh and functionEnd.
                    // Each is declared before the one that captures it.
                    Action functionAnimationEnd2 = () =>
                    {
                        UpdateInputs();
                        UpdateLockedTaskIndication();
                        functionEnd();
                    };
                    Action functionAnimationEnd1 = () =>
                    {
                        // Checked when the effects end, so it sees every event set up to that
                        // moment.
                        if (IsAllSubtasksAreCompleted(findTaskInSubtask))
                        {
                            ProgramAnimationsManager.AnimateLocalPosition(findTaskInSubtask.PanelSlot2.transform,
                                findTaskInSubtask.PanelSlot2.transform.localPosition,
                                findTaskInSubtask.PanelSlot2.transform.localPosition + new Vector3(0, -MOVE_DOWN_DISTANCE, 0),
                                MOVE_DOWN_TIME,
                                functionAnimationEnd2);
                        }
                        else
                        {
                            functionAnimationEnd2();
                        }
                    };
                    Action functionAnimationEnd = () =>
                    {
                        if (isTaskCompleted)
                        {
                            task.ShowCompleteEffects(_hOController, functionAnimationEnd1);
                        }
                        else
                        {
                            functionAnimationEnd1();
                        }
                    };
                    
                    StaticInstance<AudioSystem>.Instance.PlayEffectSound(CommonSounds.hide_sfx);
                    // The panel label is completed at once, before the hide effect ends; the label
                    // is the TaskName of the subtask that lists this object.
                    HOManager.Instance.TaskPanel.CompleteTask(findTaskInSubtask.SubtaskList.Find(s => s.ListTaskGameObjects.Contains(taskGameObject)).TaskName);
                    // The hide effect starts the callback chain; the object's visibility and input
                    // are turned off straight after, so it takes no further input while the effect
                    // plays.
                    HOManager.HideSpriteWithFx(taskGameObject, functionAnimationEnd);
                    HOManager.SetVisibleGameObject(taskGameObject, false);
                    HOManager.SetInputGameObject(taskGameObject, false);
                }
                else
                {
                    HOTaskSlotsInPanel findTaskInSlot = null;
                    if (_isSubstage3Enabled)
                    {
                        findTaskInSlot = TaskList.Find(s => s.DropZoneForItemInPanelGameObjects == taskGameObject);
                    }
                    if (findTaskInSlot != null)
                    {
                        // Ends substage 3: the panel drop zone is closed and hidden and the
                        // completion visual shown, then inputs refresh before PanelSlot3 moves
                        // down.
                        SetEventDone(taskGameObject.name);
                        OnTaskComplete();
                        HOManager.SetVisibleGameObject(findTaskInSlot.CompletedForItemInPanelGameObjects, true);
                        HOManager.SetInputGameObject(taskGameObject, false);
                        HOManager.SetVisibleGameObject(taskGameObject, false);

                        UpdateInputs();
                        UpdateLockedTaskIndication();
                        
                        ProgramAnimationsManager.AnimateLocalPosition(findTaskInSlot.PanelSlot3.transform,
                                                                      findTaskInSlot.PanelSlot3.transform.localPosition,
                                                                      findTaskInSlot.PanelSlot3.transform.localPosition + new Vector3(0, -MOVE_DOWN_DISTANCE, 0),
                                                                      MOVE_DOWN_TIME,
                                                                      functionEnd);
                    }
                    else
                    {
                        Debug.LogWarning("Task not found for GameObject \"" + taskGameObject.name + "\"");
                    }
                }
            }
        }

        /// <summary>
        /// Names not in MarkList are ignored. A known mark is recorded as done, which stops
        /// UpdateInputs from closing its UnlockObjects and stops UpdateLockedTaskIndication from
        /// locking their subtasks.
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
        /// Works in three passes whose order matters: lock each subtask with any object still
        /// missing, unlock those with a missing object that is active and, when a zone applies,
        /// inside it, then lock again the subtasks whose objects are UnlockObjects of pending
        /// marks. Nothing changes when substage 2 is off.
        /// </summary>
        public override void UpdateLockedTaskIndication()
        {
            if (_isSubstage2Enabled)
            {
                foreach (var task in TaskList)
                {
                    foreach (var subtask in task.SubtaskList)
                    {
                        foreach (var taskGameObject in subtask.ListTaskGameObjects)
                        {
                            if (!IsEventDone(taskGameObject.name))
                            {
                                HOManager.Instance.TaskPanel.SetTaskLock(subtask.TaskName);
                                // Leaves only this subtask's object loop; one missing object is
                                // enough to lock its label.
                                break;
                            }
                        }
                    }
                }

                // The zone comes from the open note if there is one, otherwise from the gate of
                // the active zone when that is a ZZController; with neither, the unlock pass
                // applies no zone filter.
                HOZoneComponent zone = null;
                if (HOManager.CurrentOpenedNote != null)
                {
                    zone = HOManager.CurrentOpenedNote.GetComponent<HOZoneComponent>();
                }
                else if (PlayerInfo.Instance.ActiveZone != null
                         && PlayerInfo.Instance.ActiveZone is ZZController)
                {
                    zone = ((ZZController) PlayerInfo.Instance.ActiveZone).Gate.GetComponent<HOZoneComponent>();
                }
                if (zone != null)
                {
                    foreach (var task in TaskList)
                    {
                        foreach (var subtask in task.SubtaskList)
                        {
                            foreach (var taskGameObject in subtask.ListTaskGameObjects)
                            {
                                // Example: a subtask with two missing objects, one inactive and
                                // one active inside the zone, is unlocked because of the second.
                                if (!IsEventDone(taskGameObject.name)
                                    && taskGameObject.activeInHierarchy 
                                    && zone.IsGameObjectsInThisZone(new List<GameObject>(){taskGameObject}))
                                {
                                    HOManager.Instance.TaskPanel.SetTaskUnlock(subtask.TaskName);
                                }
                            }
                        }
                    }
                }
                else
                {
                    foreach (var task in TaskList)
                    {
                        foreach (var subtask in task.SubtaskList)
                        {
                            foreach (var taskGameObject in subtask.ListTaskGameObjects)
                            {
                                if (!IsEventDone(taskGameObject.name)
                                    && taskGameObject.activeInHierarchy)
                                {
                                    HOManager.Instance.TaskPanel.SetTaskUnlock(subtask.TaskName);
                                }
                            }
                        }
                    }
                }
                
                // Runs last so these locks override any unlock from the passes above.
                foreach (var mark in MarkList)
                {
                    if (!IsEventDone(mark.MarkName))
                    {
                        foreach (var unlockObject in mark.UnlockObjects)
                        {
                            // Only UnlockObjects that belong to a subtask affect labels; for
                            // others the lookup returns null and they are skipped.
                            var findTask = GetTaskBySubtaskGameObject(unlockObject);
                            if (findTask != null)
                            {
                                HOManager.Instance.TaskPanel.SetTaskLock(findTask.SubtaskList.Find(s => s.ListTaskGameObjects.Contains(unlockObject))
                                    .TaskName);
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// A slot passes only when every enabled substage is done, and the first failing slot stops
        /// the loop. An empty TaskList, or all substages off, counts as a win.
        /// </summary>
        public override bool IsWin()
        {
            bool isWin = true;
            
            foreach (var task in TaskList)
            {
                if (_isSubstage1Enabled && !IsEventDone(task.DropZoneForItemInSceneGameObjects.name))
                {
                    isWin = false;
                    break;
                }

                if (_isSubstage2Enabled && !IsAllSubtasksAreCompleted(task))
                {
                    isWin = false;
                    break;
                }
                
                if (_isSubstage3Enabled && !IsEventDone(task.DropZoneForItemInPanelGameObjects.name))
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
        /// Builds one hint action per open step, lets HOManager keep the available ones, and falls
        /// back to PageComponent positions when none is; HOManager.GetOneHintVariant then picks the
        /// returned hint from listHints.
        /// </summary>
        public override List<GameObject> GetHintInfo()
        {
            List<List<GameObject>> listHints = new List<List<GameObject>>();
            List<HOHintAction> hintActionList = new List<HOHintAction>();

            foreach (var task in TaskList)
            {
                if (_isSubstage1Enabled)
                {
                    if (_substage1Type == Substage1Type.DifferentItems)
                    {
                        // The slot is hinted while its drop is not done, pairing its own item with
                        // its own drop zone, unless marks lock the item.
                        if (!IsEventDone(task.DropZoneForItemInSceneGameObjects.name)
                            && !HOManager.IsGameObjectLockedByMarks(task.ItemInSceneGameObjects, MarkList, this))
                        {
                            var hoHintAction = new HOHintAction();
                            hoHintAction.ObjectsForCheckIsAvailable.Add(task.ItemInSceneGameObjects);
                            hoHintAction.ObjectsForCheckIsAvailable.Add(task.DropZoneForItemInSceneGameObjects);
                            hoHintAction.ObjectsForShowHintPoint.Add(task.ItemInSceneGameObjects);
                            hoHintAction.ObjectsForShowHintPoint.Add(task.DropZoneForItemInSceneGameObjects);
                            hintActionList.Add(hoHintAction);
                        }
                    }
                    else if (_substage1Type == Substage1Type.IdenticalItems)
                    {
                        // Any slot whose drop is not done is hinted with the first free, unlocked
                        // item from the whole list, since any item fits any zone; when no item
                        // qualifies, the action holds only the drop zone.
                        if (!IsEventDone(task.DropZoneForItemInSceneGameObjects.name))
                        {
                            var hoHintAction = new HOHintAction();
                            foreach (var task2 in TaskList)
                            {
                                if (!IsEventDone(task2.ItemInSceneGameObjects.name)
                                    && !HOManager.IsGameObjectLockedByMarks(task2.ItemInSceneGameObjects, MarkList, this))
                                {
                                    hoHintAction.ObjectsForCheckIsAvailable.Add(task2.ItemInSceneGameObjects);
                                    hoHintAction.ObjectsForShowHintPoint.Add(task2.ItemInSceneGameObjects);
                                    break;
                                }
                            }

                            hoHintAction.ObjectsForCheckIsAvailable.Add(task.DropZoneForItemInSceneGameObjects);
                            hoHintAction.ObjectsForShowHintPoint.Add(task.DropZoneForItemInSceneGameObjects);
                            hintActionList.Add(hoHintAction);
                        }
                    }
                }

                // Each missing, unlocked subtask object gets its own action, but only once the
                // slot's scene drop is done or substage 1 is off.
                if (_isSubstage2Enabled)
                {
                    if (!_isSubstage1Enabled || IsEventDone(task.DropZoneForItemInSceneGameObjects.name))
                    {
                        foreach (var subtask in task.SubtaskList)
                        {
                            foreach (var taskGameObject in subtask.ListTaskGameObjects)
                            {
                                if (!IsEventDone(taskGameObject.name)
                                    && !HOManager.IsGameObjectLockedByMarks(taskGameObject, MarkList, this))
                                {
                                    var hoHintAction = new HOHintAction();
                                    hoHintAction.ObjectsForCheckIsAvailable.Add(taskGameObject);
                                    hoHintAction.ObjectsForShowHintPoint.Add(taskGameObject);
                                    hintActionList.Add(hoHintAction);
                                }
                            }
                        }
                    }
                }

                if (_isSubstage3Enabled)
                {
                    // Same gating as UpdateInputs uses for substage 3; the mark lock is checked on
                    // the drop zone, and the panel item and drop zone are hinted together.
                    if ((!_isSubstage1Enabled || IsEventDone(task.DropZoneForItemInSceneGameObjects.name))
                        && (!_isSubstage2Enabled || IsAllSubtasksAreCompleted(task))
                        && (!IsEventDone(task.DropZoneForItemInPanelGameObjects.name)
                            && !HOManager.IsGameObjectLockedByMarks(task.DropZoneForItemInPanelGameObjects, MarkList, this)))
                    {
                        var hoHintAction = new HOHintAction();
                        hoHintAction.ObjectsForCheckIsAvailable.Add(task.ItemInPanelGameObjects);
                        hoHintAction.ObjectsForCheckIsAvailable.Add(task.DropZoneForItemInPanelGameObjects);
                        hoHintAction.ObjectsForShowHintPoint.Add(task.ItemInPanelGameObjects);
                        hoHintAction.ObjectsForShowHintPoint.Add(task.DropZoneForItemInPanelGameObjects);
                        hintActionList.Add(hoHintAction);
                    }
                }
            }
            
            // Pending marks that no other mark locks are hinted with the objects the mark itself
            // reports.
            foreach (var mark in MarkList)
            {
                if (!IsEventDone(mark.MarkName)
                    && !HOManager.IsMarkLockedByOtherMarks(mark, MarkList, this))
                {
                    var hoHintAction = new HOHintAction();
                    hoHintAction.ObjectsForCheckIsAvailable.AddRange(mark.GetHintGameobjects());
                    hoHintAction.ObjectsForShowHintPoint.AddRange(mark.GetHintGameobjects());
                    hintActionList.Add(hoHintAction);
                }
            }
            
            listHints.AddRange(HOManager.GetListHintGameObjectsForAvailableActionList(hintActionList, _hOController));

            // Fallback when no action is available and a page component exists: the same
            // candidates go to PageComponent as a flat object list. It keeps only the item for
            // substage 1 and only the drop zone for substage 3, and it adds no marks.
            if (listHints.Count == 0 && PageComponent != null) 
            {
                List<GameObject> extraHints = new List<GameObject>();

                foreach (var task in TaskList)
                {
                    if (_isSubstage1Enabled)
                    {
                        if (_substage1Type == Substage1Type.DifferentItems)
                        {
                            if (!IsEventDone(task.DropZoneForItemInSceneGameObjects.name)
                                && !HOManager.IsGameObjectLockedByMarks(task.ItemInSceneGameObjects, MarkList, this))
                            {
                                extraHints.Add(task.ItemInSceneGameObjects);
                            }
                        }
                        else if (_substage1Type == Substage1Type.IdenticalItems)
                        {
                            if (!IsEventDone(task.DropZoneForItemInSceneGameObjects.name))
                            {
                                foreach (var task2 in TaskList)
                                {
                                    if (!IsEventDone(task2.ItemInSceneGameObjects.name)
                                        && !HOManager.IsGameObjectLockedByMarks(task2.ItemInSceneGameObjects, MarkList, this))
                                    {
                                        extraHints.Add(task2.ItemInSceneGameObjects);
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    if (_isSubstage2Enabled)
                    {
                        if (!_isSubstage1Enabled || IsEventDone(task.DropZoneForItemInSceneGameObjects.name))
                        {
                            foreach (var subtask in task.SubtaskList)
                            {
                                foreach (var taskGameObject in subtask.ListTaskGameObjects)
                                {
                                    if (!IsEventDone(taskGameObject.name)
                                        && !HOManager.IsGameObjectLockedByMarks(taskGameObject, MarkList, this))
                                    {
                                        extraHints.Add(taskGameObject);
                                    }
                                }
                            }
                        }
                    }

                    if (_isSubstage3Enabled)
                    {
                        if ((!_isSubstage1Enabled || IsEventDone(task.DropZoneForItemInSceneGameObjects.name))
                            && (!_isSubstage2Enabled || IsAllSubtasksAreCompleted(task))
                            && (!IsEventDone(task.DropZoneForItemInPanelGameObjects.name)
                                && !HOManager.IsGameObjectLockedByMarks(task.DropZoneForItemInPanelGameObjects, MarkList, this)))
                        {
                            extraHints.Add(task.DropZoneForItemInPanelGameObjects);
                        }
                    }
                }
                listHints.AddRange(PageComponent.GetHintPositionsForObjects(extraHints));
            }
            
            return HOManager.GetOneHintVariant(listHints, true);
        }

        /// <summary>
        /// Lists one ID per stored event, each formed as StageName, an underscore and the object or
        /// mark name, in TaskList order and then MarkList order; a stage named HO1 with a drop zone
        /// named zone1 gives HO1_zone1. Objects sharing a name would share one event and one ID.
        /// </summary>
        public override List<string> GetIDListForSaveInBit()
        {
            List<string> listIDObjects = new List<string>();
            foreach (var task in TaskList)
            {
                if (_isSubstage1Enabled)
                {
                    listIDObjects.Add(StageName + "_" + task.ItemInSceneGameObjects.name);
                    listIDObjects.Add(StageName + "_" + task.DropZoneForItemInSceneGameObjects.name);
                }

                if (_isSubstage2Enabled)
                {
                    foreach (var subtask in task.SubtaskList)
                    {
                        foreach (var taskGameObject in subtask.ListTaskGameObjects)
                        {
                            listIDObjects.Add(StageName + "_" + taskGameObject.name);
                        }
                    }
                }

                if (_isSubstage3Enabled)
                {
                    listIDObjects.Add(StageName + "_" + task.DropZoneForItemInPanelGameObjects.name);
                }
            }

            foreach (var mark in MarkList)
            {
                listIDObjects.Add(StageName + "_" + mark.MarkName);
            }
            
            return listIDObjects;
        }

        /// <summary>
        /// Returns the slot that owns the given subtask object, or null when no subtask lists it;
        /// the first match in list order wins.
        /// </summary>
        private HOTaskSlotsInPanel GetTaskBySubtaskGameObject(GameObject taskObject)
        {
            foreach (var task in TaskList)
            {
                foreach (var subtask in task.SubtaskList)
                {
                    foreach (var taskGameObject in subtask.ListTaskGameObjects)
                    {
                        if (taskGameObject == taskObject)
                        {
                            return task;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// True when every object of every subtask of the slot is done; a slot without subtasks, or
        /// whose subtasks list no objects, counts as complete.
        /// </summary>
        private bool IsAllSubtasksAreCompleted(HOTaskSlotsInPanel task)
        {
            var isReady = true;
            foreach (var subtask in task.SubtaskList)
            {
                foreach (var taskGameObject in subtask.ListTaskGameObjects)
                {
                    if (!IsEventDone(taskGameObject.name))
                    {
                        isReady = false;
                        break;
                    }
                }
                // Both loops stop at the first missing object.
                if (!isReady)
                {
                    break;
                }
            }

            return isReady;
        }
        private void StartDragEvent(DraggableObjectForStageCorrelate draggableObject)
        {
        }
        
        /// <summary>
        /// Handles a released substage 1 item: a valid drop hides and closes the item, records its
        /// event and hands the matching drop zone to HOManager.TaskFound; any other drop sends the
        /// item back.
        /// </summary>
        private void DropEvent(DraggableObjectForStageCorrelate draggableObject)
        {
            if (_substage1Type == Substage1Type.DifferentItems)
            {
                // DifferentItems accepts only the drop zone of the slot that owns this item, and
                // only if the two overlap; a zone already done is not rejected here.
                var findTask = TaskList.Find(s => s.ItemInSceneGameObjects == draggableObject.gameObject);
                if (findTask != null
                    && DraggableObjectsController.IsGameObjectsIntersects(draggableObject.gameObject, findTask.DropZoneForItemInSceneGameObjects))
                {
                    HOManager.SetVisibleGameObject(draggableObject.gameObject, false);
                    HOManager.SetInputGameObject(draggableObject.gameObject, false);
                    SetEventDone(draggableObject.name);
                    HOManager.TaskFound(findTask.DropZoneForItemInSceneGameObjects);
                    return;
                }
            }
            else if (_substage1Type == Substage1Type.IdenticalItems)
            {
                // The first drop zone the item overlaps is taken, skipping any slot whose drop is
                // already done.
                for (int i = 0; i < TaskList.Count; i++)
                {
                    if (!IsEventDone(TaskList[i].DropZoneForItemInSceneGameObjects.name)
                        && DraggableObjectsController.IsGameObjectsIntersects(draggableObject.gameObject, TaskList[i].DropZoneForItemInSceneGameObjects))
                    {
                        HOManager.SetVisibleGameObject(draggableObject.gameObject, false);
                        HOManager.SetInputGameObject(draggableObject.gameObject, false);
                        SetEventDone(draggableObject.name);
                        HOManager.TaskFound(TaskList[i].DropZoneForItemInSceneGameObjects);
                        return;
                    }
                }
            }

            // Reached on any missed drop, including an item that no slot lists.
            draggableObject.EndDragAndMoveToPosition(null, null);
        }
        
        /// <summary>
        /// Same search as GetTaskBySubtaskGameObject, but returns the HOTask holding the object
        /// rather than its slot; null when none lists it.
        /// </summary>
        public HOTask GetHOTaskBySubtaskGameObject(GameObject taskObject)
        {
            foreach (var task in TaskList)
            {
                foreach (var subtask in task.SubtaskList)
                {
                    foreach (var taskGameObject in subtask.ListTaskGameObjects)
                    {
                        if (taskGameObject == taskObject)
                        {
                            return subtask;
                        }
                    }
                }
            }

            return null;
        }
        
        /// <summary>
        /// True when all of the subtask's objects are done; a subtask with an empty object list
        /// counts as completed.
        /// </summary>
        public bool IsTaskCompleted(HOTask task)
        {
            var isReady = true;
            for (int j = 0; j < task.ListTaskGameObjects.Count; j++)
            {
                if (!IsEventDone(task.ListTaskGameObjects[j].name))
                {
                    isReady = false;
                    break;
                }
            }

            return isReady;
        }
    }
}
