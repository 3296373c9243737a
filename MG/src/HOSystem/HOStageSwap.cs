/*
 * Runs a swap puzzle stage: each task object sits in a numbered slot, and the player clicks two
 * objects to exchange their slots. A task's current 1-based slot ID is kept as six done/undone
 * events named after the task; GetTaskPositionID reads it back and SetTaskPositionID writes it. A
 * task counts as placed when its slot ID equals its list index plus one. Init records each slot's
 * scene location, later found for slot n through TaskList[n - 1]. TaskGameObjectsClick drives
 * selection and swapping, while the counters, hints, win check and restore all read the stored
 * slot IDs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


namespace HOSystem
{
    public class HOStageSwap : HOStageBase
    {
        /// <summary>
        /// One swappable piece. Its SelectGameObject and WrongGameObject act as markers for the
        /// slot at its list index, while CorrectGameObject is shown when this piece itself is in
        /// place.
        /// </summary>
        [Serializable]
        public class HOTaskSwap
        {
            public string TaskName;
            public GameObject TaskGameObject;
            public GameObject SelectGameObject;
            public GameObject CorrectGameObject;
            public GameObject WrongGameObject;
            /// <summary>
            /// Empty object created in Init at the piece's starting location; it marks the slot
            /// whose ID is this piece's list index plus one.
            /// </summary>
            [NonSerialized] public GameObject DefaultPositionObject;
            /// <summary>
            /// 1-based slot ID used while none of the task's six bit events are done.
            /// </summary>
            public int      DefaultPositionID = -1;

            public HOTaskSwap(string name, int defaultPositionID)
            {
                TaskName          = name;
                DefaultPositionID = defaultPositionID;
            }
        }



        [SerializeField] public  List<HOTaskSwap> TaskList;
        [SerializeField]        private float                   _animationTime;
        /// <summary>
        /// Task picked by the first click, or null when nothing is picked; it stays set through a
        /// swap animation until the timer callback clears it.
        /// </summary>
        private HOTaskSwap selectedTaskGameObjects;
        /// <summary>
        /// Six bits per task let slot IDs 1 to 63 be stored; an all-zero pattern means nothing is
        /// stored yet.
        /// </summary>
        private const int SAVE_BIT_PER_TASK_COUNT = 6;


        /// <summary>
        /// Default setup of six tasks starting in swapped pairs (1 and 2, 3 and 4, 5 and 6), so
        /// none starts in place; for example, task_1 at index 0 starts in slot 2.
        /// </summary>
        public HOStageSwap()
        {
            List<HOTaskSwap> taskList = new List<HOTaskSwap>();
            taskList.Add(new HOTaskSwap("task_1", 2));
            taskList.Add(new HOTaskSwap("task_2", 1));
            taskList.Add(new HOTaskSwap("task_3", 4));
            taskList.Add(new HOTaskSwap("task_4", 3));
            taskList.Add(new HOTaskSwap("task_5", 6));
            taskList.Add(new HOTaskSwap("task_6", 5));

            TaskList       = taskList;
            _animationTime = 0.3f;
        }



        #region HOStageBase

        /// <summary>
        /// Hides all markers, blocks input until UpdateInputs runs, records slot locations and
        /// hooks each piece's click.
        /// </summary>
        public override void Init(HOController hOController)
        {
            base.Init(hOController);

            foreach (var task in TaskList)
            {
                if (task.SelectGameObject != null)
                {
                    HOManager.SetVisibleGameObject(task.SelectGameObject, false);
                }

                if (task.CorrectGameObject != null)
                {
                    HOManager.SetVisibleGameObject(task.CorrectGameObject, false);
                }

                if (task.WrongGameObject != null)
                {
                    HOManager.SetVisibleGameObject(task.WrongGameObject, false);
                }

                HOManager.SetInputGameObject(task.TaskGameObject, false);

                // The slot marker must be taken before any piece moves, since every later move and
                // hint targets these recorded locations.
                task.DefaultPositionObject = new GameObject();
                task.DefaultPositionObject.transform.SetParent(_hOController.transform);
                task.DefaultPositionObject.transform.position = task.TaskGameObject.transform.position;

                // The foreach variable is a fresh variable on each pass, so each listener passes
                // its own task.
                task.TaskGameObject.GetComponent<OnClickExecuteUnityEvent>().ExecutedUnityEvent.AddListener(() => TaskGameObjectsClick(task));
            }
        }


        /// <summary>
        /// Shows the task panel and title, then enables clicks only on misplaced pieces.
        /// </summary>
        public override void LoadStage()
        {
            base.LoadStage();

            InterfaceController.Instance.ShowPanelRequest("hoTaskPanel", null);

            UpdateBigText();
            UpdateLockedTaskIndication();
            UpdateInputs();
        }


        public override int GetTotalValueForCounter()
        {
            return TaskList.Count;
        }


        /// <summary>
        /// Counts the pieces already in their own slot, so progress runs from 0 up to
        /// TaskList.Count.
        /// </summary>
        public override int GetCurrentValueForCounter()
        {
            int totalTask = 0;

            foreach (var task in TaskList)
            {
                if (IsTaskCorrectPosition(task))
                {
                    totalTask++;
                }
            }

            return totalTask;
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
        /// Placed pieces lose input, so only misplaced pieces can be selected or swapped.
        /// </summary>
        public override void UpdateInputs()
        {
            foreach (var task in TaskList)
            {
                HOManager.SetInputGameObject(task.TaskGameObject, !IsTaskCorrectPosition(task));
            }
        }


        /// <summary>
        /// Rebuilds the board from the stored slot IDs. Each piece is moved to its slot's marker,
        /// its correct marker is shown if placed, and otherwise the wrong marker of the slot it
        /// occupies is shown.
        /// </summary>
        public override void CompletePreviousTasks(bool isWithChangesInPanel)
        {
            foreach (var task in TaskList)
            {
                int positionId = GetTaskPositionID(task);
                // For example, a stored ID of 4 puts the piece at TaskList[3]'s recorded location.
                task.TaskGameObject.transform.position = TaskList[positionId - 1].DefaultPositionObject.transform.position;
                
                if (task.CorrectGameObject != null)
                {
                    HOManager.SetVisibleGameObject(task.CorrectGameObject, (IsTaskCorrectPosition(task)));
                }

                var dontTaskWrongObject = TaskList[positionId - 1].WrongGameObject;

                if (!IsTaskCorrectPosition(task) && dontTaskWrongObject != null)
                {       
                    HOManager.SetVisibleGameObject(dontTaskWrongObject, true);
                }
                else if (IsTaskCorrectPosition(task))
                {
                    HOManager.SetInputGameObject(task.TaskGameObject, false);
                }
            }

            base.CompletePreviousTasks(isWithChangesInPanel);
        }


        /// <summary>
        /// Calls functionEnd at once; the swap stage does its found handling in the click callback.
        /// </summary>
        public override void TaskFound(GameObject taskGameObject, Action functionEnd)
        {
            functionEnd();
        }


        public override void UpdateLockedTaskIndication()
        {
        }


        /// <summary>
        /// True only if every piece is in place; an empty list counts as won.
        /// </summary>
        public override bool IsWin()
        {
            bool isWin = true;

            foreach (var task in TaskList)
            {
                if (!IsTaskCorrectPosition(task))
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
        /// Without a selection, each misplaced piece gives a candidate pairing the piece with its
        /// target slot marker. With a selection, the single candidate is the target slot of the
        /// selected piece. The candidates go to HOManager.GetOneHintVariant.
        /// </summary>
        public override List<GameObject> GetHintInfo()
        {
            List<List<GameObject>> wrongTasks = new List<List<GameObject>>();

            if (selectedTaskGameObjects == null)
            {
                foreach (var task in TaskList)
                {
                    if (!IsTaskCorrectPosition(task))
                    {
                        var gameObjects = new List<GameObject>();
                        gameObjects.Add(task.TaskGameObject);
                        gameObjects.Add(task.DefaultPositionObject);

                        wrongTasks.Add(gameObjects);
                    }
                }
            }
            else
            {
                var gameObjects = new List<GameObject>();
                gameObjects.Add(selectedTaskGameObjects.DefaultPositionObject);
                wrongTasks.Add(gameObjects);
            }

            return HOManager.GetOneHintVariant<List<GameObject>>(wrongTasks, true);
        }


        /// <summary>
        /// Lists six IDs per task, stage-prefixed and numbered 0 to 5, matching the event names
        /// used for slot bits; six tasks give 36 IDs.
        /// </summary>
        public override List<String> GetIDListForSaveInBit()
        {
            List<string> eventList = new List<string>();

            foreach (var task in TaskList)
            {
                for (int i = 0; i < SAVE_BIT_PER_TASK_COUNT; i++)
                {
                    eventList.Add(StageName + "_" + task.TaskName + i);
                }
            }

            return eventList;
        }

        #endregion



        private void UpdateBigText()
        {
            var text = LocalizationController.GetLocalizedString("level_ho_tasks", "tsk_" + _hOController.HOName + "_" + StageName);
            HOManager.Instance.TaskPanel.ShowBigText(text, _renamedPanelTitleKey);
        }


        /// <summary>
        /// Compares against the list index found by reference; for example, task_2 at index 1 is
        /// placed when its slot ID is 2.
        /// </summary>
        private bool IsTaskCorrectPosition(HOTaskSwap task)
        {
            return (GetTaskPositionID(task) - 1 == TaskList.IndexOf(task));
        }


        /// <summary>
        /// Sums 2^i over each done bit event i. For example, bits 0 and 2 done give 1 + 4 = 5. If
        /// no bit is done, the default slot ID is returned instead.
        /// </summary>
        private int GetTaskPositionID(HOTaskSwap task)
        {
            int     id                         = 0;
            int     multiplier                 = 1;
            for (int i                         = 0; i < SAVE_BIT_PER_TASK_COUNT; i++)
            {
                if (IsEventDone(task.TaskName + i))
                {
                    id += multiplier;
                }

                multiplier *= 2;
            }

            if (id != 0)
            {
                return id;
            }
            else
            {
                return task.DefaultPositionID;
            }
        }


        /// <summary>
        /// Writes every one of the six bits, setting or clearing each, so no bit from an earlier ID
        /// is left behind. For example, 3 marks bits 0 and 1 done and bits 2 to 5 undone.
        /// </summary>
        private void SetTaskPositionID(HOTaskSwap task, int positionID)
        {
            if (positionID > Math.Pow(2, SAVE_BIT_PER_TASK_COUNT))
            {
                Debug.LogWarning("ID is too big for save in " + SAVE_BIT_PER_TASK_COUNT + " bit!");
            }

            for (int i = 0; i < SAVE_BIT_PER_TASK_COUNT; i++)
            {
                if (BitOperations.Contains(positionID, Bits.GetBit(i)))
                {
                    SetEventDone(task.TaskName + i);
                }
                else
                {
                    SetEventUndone(task.TaskName + i);
                }
            }
        }


        /// <summary>
        /// Handles three cases. The first click selects a piece and highlights its slot. Clicking
        /// the same piece again deselects it. Clicking another piece swaps the two pieces' slot IDs
        /// and animates them.
        /// </summary>
        private void TaskGameObjectsClick(HOTaskSwap task)
        {
            if (selectedTaskGameObjects == null)
            {
                selectedTaskGameObjects = task;

                // The highlight belongs to the slot the piece occupies, not to the piece, so it is
                // looked up by the stored slot ID.
                var selectGameObject = TaskList[GetTaskPositionID(selectedTaskGameObjects) - 1].SelectGameObject;

                if (selectGameObject != null)
                {
                    HOManager.SetVisibleGameObject(selectGameObject, true);
                }

            }
            else if (selectedTaskGameObjects == task)
            {
                var selectGameObject = TaskList[GetTaskPositionID(selectedTaskGameObjects) - 1].SelectGameObject;

                if (selectGameObject != null)
                {
                    HOManager.SetVisibleGameObject(selectGameObject, false);
                }

                selectedTaskGameObjects = null;
            }
            else
            {
                var selectGameObject = TaskList[GetTaskPositionID(selectedTaskGameObjects) - 1].SelectGameObject;

                if (selectGameObject != null)
                {
                    HOManager.SetVisibleGameObject(selectGameObject, false);
                }

                // Both IDs must be read before either write, since the first SetTaskPositionID
                // changes what GetTaskPositionID returns for the selected piece.
                int selectedTaskGameObjectsPositionID = GetTaskPositionID(selectedTaskGameObjects);
                int taskGameObjectPositionID          = GetTaskPositionID(task);

                SetTaskPositionID(selectedTaskGameObjects, taskGameObjectPositionID);
                SetTaskPositionID(task, selectedTaskGameObjectsPositionID);


                Vector3 selectedTaskPositionBegin = selectedTaskGameObjects.TaskGameObject.transform.position;
                Vector3 selectedTaskPositionEnd = TaskList[taskGameObjectPositionID - 1].DefaultPositionObject.transform.position;
                Vector3 taskPositionBegin = task.TaskGameObject.transform.position;
                Vector3 taskPositionEnd = TaskList[selectedTaskGameObjectsPositionID - 1].DefaultPositionObject.transform.position;

                // Hides the wrong markers of both slots involved, since their occupants are about
                // to change.
                var wrongGameObject = TaskList[selectedTaskGameObjectsPositionID - 1].WrongGameObject;

                if (wrongGameObject != null)
                {
                    HOManager.SetVisibleGameObject(wrongGameObject, false);
                }

                wrongGameObject = TaskList[taskGameObjectPositionID - 1].WrongGameObject;

                if (wrongGameObject != null)
                {
                    HOManager.SetVisibleGameObject(wrongGameObject, false);
                }

                // The lock is held until the timer below fires, so it spans the whole animation.
                LockController.Instance.Lock(this);

                // Moving both pieces to the end of the sibling order draws them above their
                // neighbours while they move.
                selectedTaskGameObjects.TaskGameObject.transform.SetAsLastSibling();
                ProgramAnimationsManager.AnimatePosition(selectedTaskGameObjects.TaskGameObject.transform, selectedTaskPositionBegin, selectedTaskPositionEnd, _animationTime, null);

                task.TaskGameObject.transform.SetAsLastSibling();
                ProgramAnimationsManager.AnimatePosition(task.TaskGameObject.transform, taskPositionBegin, taskPositionEnd, _animationTime, null);

                // Runs when the animation time has passed, once both pieces have reached their new
                // slots.
                ProgramAnimationsManager.StartTimer(_animationTime, () =>
                {
                    LockController.Instance.UnLock(this);

                    bool needTaskFound = false;

                    if (IsTaskCorrectPosition(selectedTaskGameObjects))
                    {
                        if (selectedTaskGameObjects.CorrectGameObject != null)
                        {
                            HOManager.SetVisibleGameObject(selectedTaskGameObjects.CorrectGameObject, true);
                        }

                        HOManager.SetInputGameObject(selectedTaskGameObjects.TaskGameObject, false);

                        OnTaskComplete();

                        StaticInstance<AudioSystem>.Instance.PlayEffectSound(CommonSounds.hide_sfx);

                        needTaskFound = true;
                    }
                    else
                    {
                        // The selected piece now sits in the slot the other piece left, so that
                        // slot's wrong marker is shown.
                        var selectedWrongGameObject = TaskList[taskGameObjectPositionID - 1].WrongGameObject;
                        if (selectedWrongGameObject != null)
                        {
                            HOManager.SetVisibleGameObject(selectedWrongGameObject, true);
                        }
                    }

                    if (IsTaskCorrectPosition(task))
                    {
                        if (task.CorrectGameObject != null)
                        {
                            HOManager.SetVisibleGameObject(task.CorrectGameObject, true);
                        }

                        HOManager.SetInputGameObject(task.TaskGameObject, false);

                        OnTaskComplete();

                        StaticInstance<AudioSystem>.Instance.PlayEffectSound(CommonSounds.hide_sfx);

                        needTaskFound = true;
                    }
                    else
                    {
                        var taskWrongGameObject = TaskList[selectedTaskGameObjectsPositionID - 1].WrongGameObject;
                        if (taskWrongGameObject != null)
                        {
                            HOManager.SetVisibleGameObject(taskWrongGameObject, true);
                        }
                    }

                    // HOManager.TaskFound runs once per swap, even when both pieces become placed,
                    // and always receives the selected piece's object.
                    if (needTaskFound)
                    {
                        HOManager.TaskFound(selectedTaskGameObjects.TaskGameObject);
                    }

                    selectedTaskGameObjects = null;
                });
            }
        }
    }
}
