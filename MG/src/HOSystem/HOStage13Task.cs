/*
 * Runs a stage built around one find task: the player clicks each object in
 * Task.ListTaskGameObjects, and progress is stored as events named StageName_objectName through
 * the base IsEventDone and SetEventDone. LoadStage opens the task panel and enables input on
 * unfound objects, while TaskFound records a click, refreshes the counter and hides the object.
 * Counter values, click totals, the win check, hints and save IDs all come from that list and
 * those events.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Sirenix.Utilities;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine.AddressableAssets;

namespace HOSystem
{
    /// <summary>Стадия работы с разными задачами.
    /// На данный момент реализованы:
    /// Задачи с типом HOTaskType - FIND </summary>
    public class HOStage13Task : HOStageBase
    {
        /// <summary>
        /// When true, TaskFound shows the localized text at the found object, using the key tsk_
        /// plus HOName, an underscore and TaskName from the level_ho_tasks table.
        /// </summary>
        public bool IsFoundTaskTextAppearance;
        
        /// <summary>
        /// Chooses how the counter counts: TASK treats the whole task as 0 or 1, and SUBTASK counts
        /// single objects.
        /// </summary>
        public HOStageCounterMode CounterMode = HOStageCounterMode.TASK;
        
        public HOTask Task = new HOTask("task13");

        #region VirtualMethods
        public override void Init(HOController hOController)
        {
            base.Init(hOController);
        }

        public override void LoadStage()
        {
            // The base call sets up the task counter before the panel and inputs are loaded.
            base.LoadStage();
            
            List<HOTask> hOTaskList = new List<HOTask>();
            hOTaskList.Add(Task);

            // The list holds only the one task, so no ordering is applied and sortedTasks is the
            // same list.
            List<HOTask> sortedTasks = hOTaskList;
            InterfaceController.Instance.ShowPanelRequest("hoTaskPanel", null);
            HOManager.Instance.TaskPanel.LoadTaskPanel(_hOController.HOName, sortedTasks, _renamedPanelTitleKey, true, true);

            foreach (GameObject gameObject in Task.ListTaskGameObjects)
            {
                // Objects already found are left untouched, so reloading the stage only enables
                // input on the remaining ones.
                if (!IsEventDone(gameObject.name))
                {
                    HOManager.SetInputGameObject(gameObject, true);
                }
            }
        }

        public override int GetTotalValueForCounter()
        {
            int counterTotalValue = 0;
            // With four task objects, TASK gives a total of 1 and SUBTASK gives 4; any other mode
            // gives 0.
            if (CounterMode == HOStageCounterMode.TASK)
            {
                counterTotalValue = 1;
            }
            else if (CounterMode == HOStageCounterMode.SUBTASK)
            {
                counterTotalValue = Task.ListTaskGameObjects.Count;
            }
            return counterTotalValue;
        }

        public override int GetCurrentValueForCounter()
        {
            int currentCount = 0;
            
            if (CounterMode == HOStageCounterMode.TASK)
            {
                // The task counts as 1 only when every object is done, so 3 of 4 found still shows
                // 0/1. An empty list counts as done.
                bool isAllTaskFound = true;
                foreach (GameObject gameObject in Task.ListTaskGameObjects)
                {
                    if (!IsEventDone(gameObject.name))
                    {
                        isAllTaskFound = false;
                        break;
                    }
                }
                if(isAllTaskFound)
                    currentCount++;
            }
            else if (CounterMode == HOStageCounterMode.SUBTASK)
            {
                // Here each found object counts, so 3 of 4 found shows 3/4.
                foreach (GameObject gameObject in Task.ListTaskGameObjects)
                {
                    if (IsEventDone(gameObject.name))
                    {
                        currentCount += 1;
                    }
                }
            }
            
            return currentCount;
        }
        
        /// <summary>
        /// Получаем количество необходимых корректных кликов для завершения стадии (начала презентации/наказания) 
        /// </summary>
        public override int GetTotalCorrectClicksCount()
        {
            return Task.ListTaskGameObjects.Count;
        }
        
        /// <summary>
        /// Получаем количество предыдущих корректных кликов
        /// </summary>
        public override int GetCurrentCorrectClicksCount()
        {
            int currentCorrectClicksCount = 0;
            
            foreach (GameObject gameObject in Task.ListTaskGameObjects)
            {
                if (IsEventDone(gameObject.name))
                {
                    currentCorrectClicksCount += 1;
                }
            }
            
            return currentCorrectClicksCount;
        }
        
        /// <summary>
        /// Завершение предыдущих(найденных) заданий, устанавливает все необходимые параметры под каждое найденное задание.
        /// </summary>
        public override void CompletePreviousTasks(bool isWithChangesInPanel)
        {
            // Used to restore a stage: each found object has its panel entry completed when
            // isWithChangesInPanel is true, its extra hide effects loaded if it has an
            // OnHOSpriteFoundClickEvent, and is then hidden. The base call afterwards runs
            // WinActionList if IsWin is true.
            foreach (GameObject gameObject in Task.ListTaskGameObjects)
            {
                if (IsEventDone(gameObject.name))
                {
                    if (isWithChangesInPanel)
                    {
                        HOManager.Instance.TaskPanel.CompleteTask(Task.TaskName);
                    }
                    
                    OnHOSpriteFoundClickEvent onHOSpriteClickEvent = gameObject.GetComponent<OnHOSpriteFoundClickEvent>();
                    if (onHOSpriteClickEvent != null)
                    {
                        onHOSpriteClickEvent.LoadAdditionalHideEffects();
                    }
                    
                    HOManager.SetVisibleGameObject(gameObject, false);
                }
            }

            base.CompletePreviousTasks(isWithChangesInPanel);
        }

        public override void TaskFound(GameObject spriteName, Action functionEnd)
        {
            // The event must be set before OnTaskComplete, because the counter update there reads
            // the events and would otherwise lag one object behind.
            SetEventDone(spriteName.name);
            
            _hOController.CheckFastItemFoundHOAchievements();

            OnTaskComplete();

            StaticInstance<AudioSystem>.Instance.PlayEffectSound(CommonSounds.hide_sfx);
            // functionEnd is handed to the hide effect. Visibility and input are then switched
            // off, mirroring LoadStage, which switches input on only for unfound objects.
            HOManager.HideSpriteWithFx(spriteName, functionEnd);
            HOManager.SetVisibleGameObject(spriteName, false);
            HOManager.SetInputGameObject(spriteName, false);

            string taskName = Task.TaskName;

            if (IsFoundTaskTextAppearance)
            {
                string taskTextTranslated = LocalizationController.GetLocalizedString("level_ho_tasks", "tsk_"+ _hOController.HOName+"_" + taskName);
                HOManager.ShowTaskTextWithHide(spriteName, taskTextTranslated);
            }

            HOManager.Instance.TaskPanel.CompleteTask(taskName);
        }

        /// <summary>Проверяет на победу( выполнение всех заданий)</summary>
        public override bool IsWin()
        {
            // This is the same check as the TASK counter; with no task objects the stage counts as
            // won.
            bool foundBool = true;
            foreach (GameObject gameObject in Task.ListTaskGameObjects)
            {
                if (!IsEventDone(gameObject.name))
                {
                    foundBool = false;
                    break;
                }
            }

            return foundBool;
        }

        public override void WinStage(Action functionEnd)
        {
            base.WinStage(functionEnd);
        }

        /// <summary>
        /// Метод определяет на текущей стадии - какую задачу найти
        /// </summary>
        public override List<GameObject> GetHintInfo()
        {
            List<List<GameObject>> listHintGameObjects = new List<List<GameObject>>();
            List<HOHintAction> hOHintActionList = new List<HOHintAction>();

            // One hint action is built per unfound object, each checking and pointing at that same
            // object. HOManager then keeps the available ones, and GetOneHintVariant returns a
            // single variant.
            foreach (GameObject gameObject in Task.ListTaskGameObjects)
            {
                if (!IsEventDone(gameObject.name))
                {
                    HOHintAction hOHintAction = new HOHintAction();
                    
                    hOHintAction.ObjectsForCheckIsAvailable.Add(gameObject);
                    hOHintAction.ObjectsForShowHintPoint.Add(gameObject);
                    
                    hOHintActionList.Add(hOHintAction);
                }
            }

            listHintGameObjects.AddRange(HOManager.GetListHintGameObjectsForAvailableActionList(hOHintActionList, _hOController));
            return HOManager.GetOneHintVariant(listHintGameObjects, true);
        }

        public override List<string> GetIDListForSaveInBit()
        {
            List<string> IDList = new List<string>();

            foreach (GameObject gameObject in Task.ListTaskGameObjects)
            {
                // IDs use the same StageName_objectName form as the events and cover every object,
                // found or not; for example, stage s1 with object cup gives s1_cup.
                IDList.Add(StageName + "_" + gameObject.name);
            }

            return IDList;
        }
        #endregion
    }
}
