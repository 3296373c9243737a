using System;
using System.Collections.Generic;
using UnityEngine;

namespace HOSystem
{
    /// <summary>
    /// Serializable so stages and their win actions can be set in the inspector on the owning
    /// controller.
    /// </summary>
    [Serializable]
    public abstract class HOStageBase
    {
        public string StageName;

        /// <summary>
        /// Empty by default; passed to the task panel as the key for a renamed panel title.
        /// </summary>
        [SerializeField] 
        protected string _renamedPanelTitleKey = "";

        protected HOController _hOController;

        /// <summary>
        /// Экшны на победу, при выполнении задания(показ презентации или наказание)
        /// </summary>
        public List<ActionStep> WinActionList;

        /// <summary>
        /// When set, winning leaves an open note and an active ZZ zone open.
        /// </summary>
        public bool IsDontCloseNotesAndZZOnWin;

        [SerializeField] protected bool _isTaskCounterVisible; 
        #region Methods

        public virtual void Init(HOController hOController)
        {
            _hOController = hOController;
        }
        
        /// <summary>Инициализация необходимых объектов на текущей стадии ХО.</summary>
        public virtual void LoadStage()
        {
            // The shared counter setting on the controller overrides this stage's own
            // _isTaskCounterVisible.
            if (_hOController.IsCounterCommonForAllStages)
            {
                HOPanelTaskCounterManager.InitCounter(HOPanelTaskCounterMode.ALLSTAGES);
            }
            else
            {
                if (_isTaskCounterVisible)
                    HOPanelTaskCounterManager.InitCounter(HOPanelTaskCounterMode.ONESTAGE);
                else
                    HOPanelTaskCounterManager.InitCounter(HOPanelTaskCounterMode.OFF);
            }
        }
        
        /// <summary>
        /// Завершение предыдущих(найденных) заданий, устанавливает все необходимые параметры под каждое найденное задание.
        /// </summary>
        /// <param name="isWithChangesInPanel">показывает нужно ли производить действие с UI (DEBUG_MODE)</param>
        public virtual void CompletePreviousTasks(bool isWithChangesInPanel)
        {
            // Handles a stage that was already won in a saved session by loading its win actions
            // without replaying the win.
            if (IsWin())
            {
                Executor.Load(WinActionList, null);
            }
        }

        #region Inputs

        public virtual void UpdateInputs()
        {
            
        }
        #endregion

        /// <summary>
        /// Нужно вызывать при выполнении каждого подзадания.
        /// </summary>
        public void OnTaskComplete()
        {
            // Subclasses that also call this check before OnTaskComplete, as HOStage13Task does,
            // run it twice.
            _hOController.CheckFastItemFoundHOAchievements();
            HOPanelTaskCounterManager.UpdateCounter();
        }
        
        /// <summary>
        /// Выполняет действия связанные с маркерами на стадиях
        /// </summary>
        public virtual void MarkExecute(string markName)
        {
            Debug.LogWarning("For this HOStage MarkExecute not realized");
        }

        /// <summary>
        /// Функция обновляет индикацию доступности данного АО. Нужен для случаев, когда до блокированного задания
        /// нужно сделать натяжку свойства, которое определяет, является ли задание АО доступным для поиска.
        /// </summary>
        public virtual void UpdateLockedTaskIndication()
        {
            
        }
        /// <summary>
        /// Выполнение объекта WinActionList
        /// Нужно обязательно унаследоваться и переопределить. Чтобы не выполнять метод и делать еще что-то
        /// </summary>
        public virtual void WinStage(Action functionEnd)
        {
            Action ExucuteWinActionList = () =>
            {
                // An empty WinActionList still calls functionEnd, so the caller's completion
                // always runs.
                if (WinActionList.Count > 0)
                {
                    Executor.Execute(WinActionList, _hOController.gameObject, functionEnd);
                }
                else
                {
                    functionEnd();
                }
            };
                
            // The win actions wait until the open note has finished closing, so they never run
            // over it.
            if(!IsDontCloseNotesAndZZOnWin && HOManager.CurrentOpenedNote != null)
                HOManager.CurrentOpenedNote.BigNote.GetComponentInChildren<HOBigNoteController>().CloseNote(() =>
                {
                    ExucuteWinActionList();
                }
                , true);
            else
                ExucuteWinActionList();

            // The zone closes right away, even while the win actions are still waiting for the
            // note to close.
            if (!IsDontCloseNotesAndZZOnWin && PlayerInfo.Instance.ActiveZone != null && PlayerInfo.Instance.ActiveZone is ZZController)
                ((ZZController) PlayerInfo.Instance.ActiveZone).CloseZone();
        }

        public virtual bool IsEventDone(string eventName)
        {
            // Event keys carry the stage name as a prefix so identical object names in different
            // stages stay separate.
            return _hOController.IsEventDone(StageName + "_" + eventName);
        }

        public virtual void SetEventDone(string eventName)
        {
            _hOController.SetEventDone(StageName + "_" + eventName);
        }

        public virtual void SetEventUndone(string eventName)
        {
            _hOController.SetEventUndone(StageName + "_" + eventName);
        }

        /// <summary>
        /// Метод вызывается перед стартом видео переключения на следующий ХО и предназначен для вызова предварительных
        /// действий перед закрытием текущего ХО.
        /// </summary>
        public virtual void OnHOClose()
        {
            
        }
        
        #region AbstractMethods

        /// <summary>Позволяет получить целевое значение для счетчика заданий/подзаданий</summary>
        public abstract int GetTotalValueForCounter();

        /// <summary>Позволяет получить текущее значение для счетчика заданий/подзаданий</summary>
        public abstract int GetCurrentValueForCounter();

        /// <summary>Позволяет получить суммарновое количество кликов до завершения ХО </summary>
        public abstract int GetTotalCorrectClicksCount();

        /// <summary>Позволяет получить количество выполненных предыдущих кликов</summary>
        public abstract int GetCurrentCorrectClicksCount();
        
        /// <summary>
        /// Метод выполнил задачу
        /// </summary>
        public abstract void TaskFound(GameObject spriteName, Action functionEnd);
        
        /// <summary>
        /// Проверяет на победу(выполнение всех заданий)
        /// </summary>
        public abstract bool IsWin();

        /// <summary>
        /// Метод ищет подсказки в HO
        /// </summary>
        public abstract List<GameObject> GetHintInfo();

        public abstract List<string> GetIDListForSaveInBit();
        
        #endregion
        #endregion
    }
}
