/*
 * Runs a hidden-object mini stage in which each task is a group of scene objects to find and marks
 * are extra actions that can keep task objects locked. Found state is kept in the base class's
 * event flags, keyed by object or mark name, and each flag is set once. LoadStage shows the shared
 * mini task panel in task or item mode and rebuilds a per-task lock map. Found-object and mark
 * events set their flag and then refresh lock states, input and the highlighted "big text". Hints,
 * save IDs, the win check and the restore of saved progress all walk the same task objects and
 * marks.
 */
using System;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;

namespace HOSystem
{
    public class MiniHOStageHighlightedWords : MiniHOStageBase
    {
        [TitleGroup("Params")]
        public HOPANELTYPE PanelType;
        [TitleGroup("Params")]
        public bool IsFoundTaskTextAppearance = false;
        [TitleGroup("Params")]
        public int MiniItemPanelCellsCount = 3;
        
        [TitleGroup("List Info")] 
        [SerializeField]
        public List<HOTask> TaskList;
        [TitleGroup("List Info")] 
        public List<HOMark> MarkList;

        /// <summary>
        /// Maps each task name to whether its words are drawn in the "lock" style; LoadStage
        /// rebuilds it, and the lock setters only change keys already present.
        /// </summary>
        private Dictionary<String, bool> _taskLockState;

        [TitleGroup("Params")]
        [SerializeField]
        private MiniTaskPanelSettings _taskPanelSettings;

        [TitleGroup("Page Component")]
        public HOPagesBase PageComponent;
        
        /// <summary>
        /// Defaults give three placeholder tasks and the task-panel mode; MarkList is not created
        /// here.
        /// </summary>
        public MiniHOStageHighlightedWords()
        {
            PanelType = HOPANELTYPE.MINITASKPANEL;
            MiniItemPanelCellsCount = 3;
            TaskList = new List<HOTask>(){new HOTask("task_1"), new HOTask("task_2"), new HOTask("task_3")};
            _taskLockState = new Dictionary<string, bool>();
        }
        
        /// <summary>
        /// Turns off input on every task object and every mark before the stage is loaded;
        /// LoadStage later turns input back on through UpdateInputs.
        /// </summary>
        public override void Init(MiniHOController miniHOController)
        {
            base.Init(miniHOController);

            foreach (var task in TaskList)
            {
                foreach (var go in task.ListTaskGameObjects)
                {
                    HOManager.SetInputGameObject(go, false);
                }
            }

            foreach (var mark in MarkList)
            {
                mark.UpdateInput(false);
            }
        }

        public override void LoadStage()
        {
            if (PanelType == HOPANELTYPE.MINITASKPANEL)
            {
                // Settings that report themselves as default are passed as null, so the panel
                // keeps its own setup.
                HOManager.Instance.MiniTaskPanel.Show(_taskPanelSettings.IsDefault() ? null : _taskPanelSettings);
                HOManager.Instance.MiniTaskPanel.LoadTaskPanel(_miniHOController.HOName, TaskList, true, true);
            }
            else if (PanelType == HOPANELTYPE.MINIITEMPANEL)
            {
                HOManager.Instance.MiniTaskPanel.Show(null);
                // The cell count is set after Show and before LoadItemPanel, so the item panel is
                // built with this stage's count.
                HOManager.Instance.MiniTaskPanel.CellsCount = MiniItemPanelCellsCount;
                HOManager.Instance.MiniTaskPanel.LoadItemPanel(_miniHOController.HOName, TaskList, true, true);
            }
            
            // Rebuilt on each load with every task unlocked; task names must be unique, because
            // Dictionary.Add throws on a duplicate key.
            _taskLockState = new Dictionary<string, bool>();
            foreach (var task in TaskList)
            {
                _taskLockState.Add(task.TaskName, false);
            }

            // Lock states are worked out before inputs are set; this call also redraws the big
            // text.
            UpdateLockedTaskIndication();
            UpdateInputs();
        }

        /// <summary>
        /// Replays saved progress without the find animation: found objects are hidden and their
        /// extra hide effects loaded. With isWithChangesInPanel set, CompleteTask is called once
        /// per found object with false, unlike the true passed in TaskFound.
        /// </summary>
        public override void CompletePreviousTasks(bool isWithChangesInPanel)
        {
            base.CompletePreviousTasks(isWithChangesInPanel);
            
            foreach (var task in TaskList)
            {
                foreach (var go in task.ListTaskGameObjects)
                {
                    if (IsEventDone(go.name))
                    {
                        HOManager.SetVisibleGameObject(go, false);
                        if (isWithChangesInPanel)
                        {
                            HOManager.Instance.MiniTaskPanel.CompleteTask(task.TaskName, false);
                        }

                        OnHOSpriteFoundClickEvent onHOSpriteFoundClickEvent =
                            go.GetComponent<OnHOSpriteFoundClickEvent>();
                        if (onHOSpriteFoundClickEvent != null)
                        {
                            onHOSpriteFoundClickEvent.LoadAdditionalHideEffects();
                        }
                    }
                }

                // Completion effects are loaded only when every object of the task is already
                // flagged.
                if (IsTaskCompleted(task))
                {
                    task.LoadCompleteEffects();
                }
            }

            // For each finished mark, the scene object named after the mark plus a suffix has its
            // input turned off and its action steps replayed. The suffix is "ClickZone" for click
            // marks and "DropItem" for drag-drop marks.
            foreach (var mark in MarkList)
            {
                if (IsEventDone(mark.MarkName))
                {
                    if (mark.MarkType == HOMARKTYPE.CLICK)
                    {
                        GameObject found = GameObject.Find(mark.MarkName + "ClickZone");
                        // Unity's bool conversion also treats a destroyed object as missing, so
                        // such marks are skipped.
                        if (found)
                        {
                            HOManager.SetInputGameObject(found, false);
                            Executor.Load(found.GetComponent<OnClickEvent>().ActionSteps, found);
                        }
                    }else if (mark.MarkType == HOMARKTYPE.DRAGDROP)
                    {
                        GameObject found = GameObject.Find(mark.MarkName + "DropItem");
                        if (found)
                        {
                            HOManager.SetInputGameObject(found, false);
                            Executor.Load(found.GetComponent<HOMarkActionSteps>().ActionSteps, found);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Both panel types hide the same mini task panel; any other panel type leaves it as it is.
        /// </summary>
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

        /// <summary>
        /// The flag is set before IsTaskCompleted, so the object just found counts toward
        /// completion. The result is captured now, before the hide animation, for the callback
        /// below to use.
        /// </summary>
        public override void TaskFound(GameObject taskGameObject, Action functionEnd)
        {
            SetEventDone(taskGameObject.name);
            HOTask task = HOManager.GetTaskByTaskGameObject(TaskList, taskGameObject);
            bool isTaskCompleted = IsTaskCompleted(task);
            
            // Run as the callback of HideSpriteWithFx. It marks the task in the panel and
            // refreshes locks, inputs and big text. functionEnd is then reached either through the
            // task's completion effects or directly.
            Action action = () =>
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
                UpdateInputs();
                UpdateBigText();

                if (isTaskCompleted)
                {
                    task.ShowCompleteEffects(_miniHOController, functionEnd);
                }
                else
                {
                    functionEnd.Invoke();
                }
            };

            AudioSystem.Instance.PlayEffectSound(CommonSounds.hide_sfx);
            HOManager.HideSpriteWithFx(taskGameObject, action);
            // The object is hidden and loses input at once, so it cannot be clicked again while
            // the effect plays.
            HOManager.SetVisibleGameObject(taskGameObject, false);

            HOManager.SetInputImage(taskGameObject, false);

            if (IsFoundTaskTextAppearance)
            {
                // The key is built as "tsk_" + HOName + "_" + TaskName; for example, HOName
                // "kitchen" and task "task_1" give "tsk_kitchen_task_1".
                string text = LocalizationController.GetLocalizedString("level_ho_tasks", "tsk_" +
                    _miniHOController.HOName + "_" + task.TaskName);
                HOManager.ShowTaskTextWithHide(taskGameObject, text);
            }
        }

        /// <summary>
        /// Collects hint candidates: each unfound task object not locked by marks, and each
        /// unfinished mark not locked by other marks with its hint objects. HOManager filters these
        /// and finally picks one variant.
        /// </summary>
        public override List<GameObject> GetHintInfo()
        {
            List<List<GameObject>> result = new List<List<GameObject>>();

            //Task:
            List<HOHintAction> availableList = new List<HOHintAction>();
            foreach (var task in TaskList)
            {
                foreach (var go in task.ListTaskGameObjects)
                {
                    if (IsEventDone(go.name) || HOManager.IsGameObjectLockedByMarks(go, MarkList, this)) continue;
                    HOHintAction hintAction = new HOHintAction();
                    hintAction.ObjectsForCheckIsAvailable.Add(go);
                    hintAction.ObjectsForShowHintPoint.Add(go);
                    availableList.Add(hintAction);
                }
            }

            //Mark:
            foreach (var mark in MarkList)
            {
                if (IsEventDone(mark.MarkName) || HOManager.IsMarkLockedByOtherMarks(mark, MarkList, this)) continue;
                HOHintAction hintAction = new HOHintAction();
                hintAction.ObjectsForCheckIsAvailable.AddRange(mark.GetHintGameobjects());
                hintAction.ObjectsForShowHintPoint.AddRange(mark.GetHintGameobjects());
                availableList.Add(hintAction);
            }

            result.AddRange(HOManager.GetListHintGameObjectsForAvailableActionList(availableList, _miniHOController));
            // Fallback when nothing is available: every unfound object, locked or not, is replaced
            // by its top zone if it has one. The page component then turns these into hint
            // positions.
            if (result.Count == 0 && PageComponent != null)
            {
                List<GameObject> gameObjects = new List<GameObject>();
                foreach (var task in TaskList)
                {
                    foreach (var go in task.ListTaskGameObjects)
                    {
                        if (IsEventDone(go.name)) continue;
                        var zone = _miniHOController.GetTopZoneForGameObject(new List<GameObject>() { go });
                        if (zone == null)
                        {
                            gameObjects.Add(go);
                        }
                        else
                        {
                            gameObjects.Add(zone.gameObject);
                        }
                    }
                }
                result.AddRange(PageComponent.GetHintPositionsForObjects(gameObjects));
            }

            return HOManager.GetOneHintVariant(result, true);
        }

        /// <summary>
        /// Builds IDs as StageName + "_" + name, for example "st1_cup". All task objects come first
        /// in list order, then all marks.
        /// </summary>
        public override List<string> GetIDListForSaveInBit()
        {
            List<string> result = new List<string>();
            foreach (var task in TaskList)
            {
                foreach (var go in task.ListTaskGameObjects)
                {
                    result.Add(StageName + "_" + go.name);
                }
            }

            foreach (var mark in MarkList)
            {
                result.Add(StageName + "_" + mark.MarkName);
            }

            return result;
        }

        /// <summary>
        /// Only task objects decide the win; marks are not checked, and an empty TaskList counts as
        /// won. The break leaves just the inner loop, which does not change the result.
        /// </summary>
        public override bool IsWin()
        {
            bool isFindAll = true;
            foreach (var task in TaskList)
            {
                foreach (var go in task.ListTaskGameObjects)
                {
                    if (IsEventDone(go.name)) continue;
                    isFindAll = false;
                    break;
                }
            }

            return isFindAll;
        }

        /// <summary>
        /// Hides the panel before handing over to the base win flow, which receives functionEnd.
        /// </summary>
        public override void WinStage(Action functionEnd)
        {
            if (PanelType == HOPANELTYPE.MINITASKPANEL)
            {
                HOManager.Instance.MiniTaskPanel.Hide();
            } else if (PanelType == HOPANELTYPE.MINIITEMPANEL)
            {
                HOManager.Instance.MiniTaskPanel.Hide();
            }

            base.WinStage(functionEnd);
        }

        /// <summary>
        /// Fills the localized stage template keyed "tsk_" + HOName + "_" + StageName. Each task's
        /// &lt;TaskName&gt;...&lt;/TaskName&gt; pair becomes a &lt;type=style&gt;...&lt;/type&gt;
        /// span, with the remaining count appended when it is over one.
        /// </summary>
        private void UpdateBigText()
        {
            string bigText = LocalizationController.GetLocalizedString("level_ho_tasks", "tsk_" +
                _miniHOController.HOName + "_" + StageName);

            foreach (var task in TaskList)
            {
                int remainObjectsCount = 0;
                foreach (var taskGameObject in task.ListTaskGameObjects)
                {
                    if (IsEventDone(taskGameObject.name)) continue;
                    remainObjectsCount++;
                }

                // For example, two unfound objects in an unlocked task turn "<task_1>cup</task_1>"
                // into "<type=active>cup (x2)</type>"; with one left there is no suffix, and with
                // none the style is "complete".
                string remainCountText = "";
                if (remainObjectsCount > 1)
                {
                    remainCountText = " (x" + remainObjectsCount + ")";
                }

                string styleName = "complete";
                if (remainObjectsCount > 0)
                {
                    styleName = "active";
                    // The lock state is only checked while objects remain; a finished task always
                    // shows as "complete".
                    if (_taskLockState.ContainsKey(task.TaskName) && _taskLockState[task.TaskName])
                    {
                        styleName = "lock";
                    }
                }

                bigText = bigText.Replace("<" + task.TaskName + ">", "<type=" + styleName + ">");
                bigText = bigText.Replace("</" + task.TaskName + ">", remainCountText + "</type>");
            }

            HOManager.Instance.MiniTaskPanel.ShowBigText(bigText);
        }

        public override void UpdateInputs()
        {
            // In item mode only tasks the panel lists as available get input, and Find returns
            // null for a missing string. In task mode every unfound object gets input.
            if (PanelType == HOPANELTYPE.MINIITEMPANEL)
            {
                List<String> availableList = HOManager.Instance.MiniTaskPanel.GetAvailableTaskList();
                foreach (var task in TaskList)
                {
                    bool isAvailableItem = availableList.Find(x => x == task.TaskName) != null;
                    foreach (var go in task.ListTaskGameObjects)
                    {
                        if (!IsEventDone(go.name) && isAvailableItem)
                        {
                            HOManager.SetInputImage(go, true);
                        }
                        else
                        {
                            HOManager.SetInputImage(go, false);
                        }
                    }
                }
            }
            else
            {
                foreach (var task in TaskList)
                {
                    foreach (var go in task.ListTaskGameObjects)
                    {
                        if (!IsEventDone(go.name))
                        {
                            HOManager.SetInputImage(go, true);
                        }
                        else
                        {
                            HOManager.SetInputImage(go, false);
                        }
                    }
                }
            }

            // Runs after the task loops so that pending marks switch their unlock objects back
            // off, overriding the input set above. A mark gets input only when no other mark locks
            // it.
            foreach (var mark in MarkList)
            {
                if (!IsEventDone(mark.MarkName))
                {
                    foreach (var unlockGo in mark.UnlockObjects)
                    {
                        HOManager.SetInputImage(unlockGo, false);
                    }

                    if (!HOManager.IsMarkLockedByOtherMarks(mark, MarkList, this))
                    {
                        mark.UpdateInput(true);
                    }
                }
            }
        }

        /// <summary>
        /// Mark names not in MarkList are ignored, so another stage's mark leaves this stage's
        /// flags untouched.
        /// </summary>
        public override void MarkExecute(string markName)
        {
            if (MarkList.Find(x => x.MarkName == markName) != null)
            {
                SetEventDone(markName);
                UpdateLockedTaskIndication();
                UpdateInputs();
            }
        }

        /// <summary>
        /// Works in three passes whose order matters. First, every task with an unfound object is
        /// locked. Next, tasks with an unfound active object are unlocked: only objects inside the
        /// open note's zone count if that note has a zone component, otherwise any active object
        /// does. Last, each pending mark locks again the task owning each of its unlock objects.
        /// </summary>
        public override void UpdateLockedTaskIndication()
        {
            // Tasks with all objects found keep their previous lock value, which UpdateBigText
            // ignores for finished tasks.
            foreach (var task in TaskList)
            {
                foreach (var gameObject in task.ListTaskGameObjects)
                {
                    if (!IsEventDone(gameObject.name))
                    {
                        SetTaskLock(task.TaskName);
                        break;
                    }
                }
            }

            HOZoneComponent zoneCompononent = null;
            if (HOManager.CurrentOpenedNote != null)
            {
                zoneCompononent = HOManager.CurrentOpenedNote.GetComponent<HOZoneComponent>();
            }

            if (zoneCompononent != null)
            {
                foreach (var task in TaskList)
                {
                    foreach (var gameObject in task.ListTaskGameObjects)
                    {
                        if (!IsEventDone(gameObject.name) && gameObject.activeInHierarchy)
                        {
                            if (zoneCompononent.IsGameObjectsInThisZone(new List<GameObject>() { gameObject }))
                            {
                                SetTaskUnlock(task.TaskName);
                            }
                        }
                    }
                }
            }
            else
            {
                foreach (var task in TaskList)
                {
                    foreach (var gameObject in task.ListTaskGameObjects)
                    {
                        if (!IsEventDone(gameObject.name) && gameObject.activeInHierarchy)
                        {
                            SetTaskUnlock(task.TaskName);
                        }
                    }
                }
            }

            // Example: task_2 has its last object inside the open zone, so the earlier passes lock
            // and then unlock it. If a pending mark lists that object among its unlock objects,
            // task_2 ends locked and is drawn as "lock".
            foreach (var mark in MarkList)
            {
                if (!IsEventDone(mark.MarkName))
                {
                    foreach (var unlockGo in mark.UnlockObjects)
                    {
                        string taskName = HOManager.GetTaskByTaskGameObject(TaskList, unlockGo).TaskName;
                        SetTaskLock(taskName);
                    }
                }
            }

            UpdateBigText();
        }

        /// <summary>
        /// Only existing entries change; an unknown name just logs a warning, so no entry is added.
        /// </summary>
        private void SetTaskLock(string taskName)
        {
            if (_taskLockState.ContainsKey(taskName))
            {
                _taskLockState[taskName] = true;
            }
            else
            {
                Debug.LogWarning("Not found _taskLockCount for task '" + taskName + "'!");
            }
        }

        private void SetTaskUnlock(string taskName)
        {
            if (_taskLockState.ContainsKey(taskName))
            {
                _taskLockState[taskName] = false;
            }
            else
            {
                Debug.LogWarning("Not found _taskLockCount for task '" + taskName + "'!");
            }
        }

        /// <summary>
        /// True when every object of the task has its flag set; a task with no objects counts as
        /// completed.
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
    }
}
