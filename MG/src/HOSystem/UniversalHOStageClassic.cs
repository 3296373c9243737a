/*
 * Runs one classic hidden-object stage. The stage has a set of tasks, each finished by completing
 * its required events, plus optional extra events, and a task, item or big-text panel shows
 * progress. InitStage merges every event into one list whose positions match the saved
 * State.Bools. It restores finished events from those bits and hooks completion callbacks that
 * save state, refresh the panel, play task complete-effects and check for a win. StartStage
 * unlocks the events, builds the panel for the chosen PanelMode and pushes counters and locks.
 * Hints and lock display depend on the open note, the active zone or the page component.
 */
using Sirenix.OdinInspector;
using System.Collections.Generic;
using UnityEngine;

namespace HOSystem
{
    public class UniversalHOStageClassic : AUniversalHOStage<UniversalHOStageClassic.State>
    {
        /// <summary>
        /// TASK makes the stage counter count whole tasks, SUBTASK counts individual required
        /// events, and any other value makes both counter methods return 0.
        /// </summary>
        [SerializeField] private HOStageCounterMode _counterMode = HOStageCounterMode.TASK;
        /// <summary>
        /// Passed to HOManager.GetOneHintVariant so it can choose among the collected hint actions.
        /// </summary>
        [SerializeField] private bool _isHintRandom = true;
        [SerializeField] private UniversalHOVoiceExtension _voiceExtension = new UniversalHOVoiceExtension();
        /// <summary>
        /// Only read in ItemPanel mode; the mini item panel is loaded without these settings.
        /// </summary>
        [SerializeField] private ItemPanelController.ItemPanelSettings _itemPanelParameters = new ItemPanelController.ItemPanelSettings();
        /// <summary>
        /// Pushed to the mini panel as CellsCount, and only in MiniItemPanel mode.
        /// </summary>
        [SerializeField] private int _miniItemPanelCellsCount = 3;
        /// <summary>
        /// Chooses the localization table for the big-text template: the "Voiceovers" table when
        /// true, "level_ho_tasks" otherwise.
        /// </summary>
        [SerializeField] private bool _isTasksInVoiceovers = true;
        [SerializeField] private bool _isTaskCountIndicatorsVisibleInPanel = true;
        [SerializeField] private bool _isTaskLockIndicatorsVisibleInPanel = true;


        /// <summary>
        /// Holds only the editor-assigned extra events until InitStage. From then on it holds the
        /// merged list of extra and task events, and its index order is the index order of
        /// State.Bools.
        /// </summary>
        [SerializeField] private AUniversalHOStageClassicEvent[] _additionalEvents = new AUniversalHOStageClassicEvent[0];
        [SerializeField] private UniversalHOStageClassicTask[] _tasks = new UniversalHOStageClassicTask[0];
        /// <summary>
        /// May be rewritten by InitStage to its mini counterpart, so read it only after init.
        /// </summary>
        [SerializeField] private PanelMode _panelMode;
        [SerializeField] private MiniTaskPanelSettings _miniPanelParameters;
        /// <summary>
        /// Optional; when null, page-based hint fallback and page-based hiding of locked objects
        /// are skipped.
        /// </summary>
        [SerializeField] private HOPagesBase _pageComponent;

        /// <summary>
        /// Exposes the serialized array itself, so writes through it change the stage's tasks.
        /// </summary>
        public UniversalHOStageClassicTask[] Tasks => _tasks;

        /// <summary>
        /// Must run before StartStage and before any completion callback fires. It builds the
        /// merged event list, applies saved bits and attaches the handlers that keep State.Bools,
        /// the panel and task effects in step.
        /// </summary>
        protected override void InitStage()
        {
            // Replaces the array with extra events followed by each task's events not already
            // present. Later loops, IsWin and the hint code all walk this merged list.
            _additionalEvents = GetAllEventsList().ToArray();

            // Every event is initialised before the next loop locks any of them or reads saved
            // state.
            for (int i = 0; i < _additionalEvents.Length; i++)
                _additionalEvents[i].Init();

            for (int i = 0; i < _additionalEvents.Length; i++)
            {
                // Copies the loop index so each lambda keeps its own bit. A C# for-loop shares one
                // variable across iterations, so capturing i directly would make every handler
                // write the bit past the end of the array.
                int eventBitNumber = i;
                // Events are locked here and only unlocked in StartStage, so nothing can be
                // completed between init and start.
                _additionalEvents[i].LockLockedEvents();
                _additionalEvents[i].Lock(_hOController);
                // A saved true bit restores the event as finished and attaches no handler. Only
                // events still open can later set their bit.
                if (_state.Bools[eventBitNumber])
                    _additionalEvents[i].SetCompletedInLoad();
                else
                    _additionalEvents[i].OnFullyComplete += () =>
                    {
                        // Completions arriving while another stage is current only log a warning.
                        // They neither set the bit nor save.
                        if (_hOController.GetCurrentStage() == this)
                        {
                            // The bit is set before SaveCurrentStage so the saved state already
                            // contains this event.
                            _state.Bools[eventBitNumber] = true;
                            OnEventComplete();
                            _hOController.SaveCurrentStage();
                            OnStateUpdate();
                        }
                        else
                        {
                            Debug.LogWarning("OnSubtaskClick for not current stage!");
                        }
                    };
            }

            for (int i = 0; i < _tasks.Length; i++)
            {
                // Captured copy of the index for the same reason as eventBitNumber above.
                int taskNumber = i;
                // Tasks loaded as completed get no handlers, only their finished effects restored
                // by LoadCompleteEffects.
                if (!_tasks[taskNumber].IsCompleted())
                {
                    for (int k = 0; k < _tasks[taskNumber].RequiredEvents.Length; k++)
                    {
                        // A task's handlers are attached once per required event, so a task with
                        // three events reacts to each of the three completions.
                        _tasks[taskNumber].RequiredEvents[k].OnComplete += () =>
                        {
                            if (_hOController.GetCurrentStage() == this)
                            {
                                // && binds tighter than ||, so this reads as "this task is done
                                // and has complete effects" or "every task is done". The task
                                // object is the key used later by UnLock.
                                if (_tasks[taskNumber].IsCompleted() && !_tasks[taskNumber].IsCompleteEffectsListEmpty() || IsAllTasksCompleted())
                                    LockController.Instance.Lock(_tasks[taskNumber]);
                            }
                            else
                            {
                                Debug.LogWarning("OnSubtaskClick for not current stage!");
                            }
                        };

                        // Runs after an event has fully completed. Effects play only once the task
                        // reports every required event's effects as shown.
                        _tasks[taskNumber].RequiredEvents[k].OnFullyComplete += () =>
                        {
                            if (_hOController.GetCurrentStage() == this)
                            {
                                if (_tasks[taskNumber].IsCompleteEffectsOfRequiredEventsShown())
                                {
                                    // Releases the lock taken in the OnComplete handler above
                                    // before the task's own effects start.
                                    LockController.Instance.UnLock(_tasks[taskNumber]);
                                    _tasks[taskNumber].ShowCompleteEffects(this, () =>
                                    {
                                        // The win check runs only after the task's effects finish,
                                        // through this callback.
                                        _hOController.CheckIsCurrentStageWin();
                                    });
                                }
                            }
                            else
                            {
                                Debug.LogWarning("OnSubtaskClick for not current stage!");
                            }
                        };
                    }
                }
                else
                {
                    _tasks[taskNumber].LoadCompleteEffects(); 
                }


                // Item-panel objects start hidden. PanelInit reactivates them only in ItemPanel
                // and MiniItemPanel modes.
                if (_tasks[taskNumber].ItemPanelGameObject != null)
                    _tasks[taskNumber].ItemPanelGameObject.gameObject.SetActive(false);
            }

            if (_pageComponent != null)
            {
                _pageComponent.Init();
            }

            // In a MiniHO each full-size mode maps to its mini variant. A mode already set to a
            // mini variant is left unchanged.
            if (_hOController.GetHOType == UniversalHOController.HOType.MiniHO)
            {
                if (_panelMode == PanelMode.TaskPanel)
                    _panelMode = PanelMode.MiniTaskPanel;
                else if (_panelMode == PanelMode.ItemPanel)
                    _panelMode = PanelMode.MiniItemPanel;
                else if (_panelMode == PanelMode.BigTextInPanel)
                    _panelMode = PanelMode.BigTextInMiniPanel;
            }
        }

        /// <summary>
        /// Counters go first, then event locks, hidden states and panel lock marks, which end in
        /// PanelLocksUpdate.
        /// </summary>
        private void OnStateUpdate()
        {
            PanelCountersUpdate();
            UpdateLockedTaskIndication();
        }
        /// <summary>
        /// Called from StartStage, before the first OnStateUpdate. It loads the panel that the
        /// later SetTaskCount, SetTaskLock and ShowBigText calls expect to exist.
        /// </summary>
        private void PanelInit()
        {
            if (_panelMode == PanelMode.TaskPanel)
            {
                InterfaceController.Instance.ShowPanelRequest("hoTaskPanel", null);
                List<HOTask> tasks = new List<HOTask>();

                for (int i = 0; i < _tasks.Length; i++)
                {
                    // Each HOTask gets a list of null GameObjects sized to its required event
                    // count, one slot per event. Its name comes from the key "tsk_" + controller
                    // Name + "_" + stage name + "_" + task name; stage "S" and task "T" on
                    // controller "A" give "tsk_A_S_T".
                    HOTask task = new HOTask(_tasks[i].TaskName);
                    task.ListTaskGameObjects = new List<GameObject>(new GameObject[_tasks[i].RequiredEvents.Length]);
                    task.TaskNameLocalizedString = LocalizationController.GetLocalizedString("level_ho_tasks", "tsk_" + _hOController.Name + "_" + _stageName + "_" + _tasks[i].TaskName);
                    tasks.Add(task);
                }

                HOManager.Instance.TaskPanel.LoadTaskPanel(_hOController.HOName, tasks, _renamedPanelTitleKey, _isTaskCountIndicatorsVisibleInPanel, _isTaskLockIndicatorsVisibleInPanel);
            }
            else if (_panelMode == PanelMode.ItemPanel)
            {
                InterfaceController.Instance.ShowPanelRequest("hoItemPanel", null);

                List<ItemPanelController.ItemPanelElementInfo> itemPanelElementInfos = new List<ItemPanelController.ItemPanelElementInfo>();
                // Every task must have an ItemPanelGameObject in this mode; its counter, fill and
                // removal settings are copied into the panel entry.
                foreach (UniversalHOStageClassicTask ta in _tasks)
                {
                    ItemPanelController.ItemPanelElementInfo info = new ItemPanelController.ItemPanelElementInfo();
                    info.TaskName = ta.TaskName;
                    info.TaskGameObjectsCount = ta.RequiredEvents.Length;
                    info.TaskItemPanelObject = ta.ItemPanelGameObject.gameObject;
                    info.TaskItemPanelObject.SetActive(true);
                    info.CounterMode = ta.ItemPanelGameObject.CounterMode;
                    info.FillImage = ta.ItemPanelGameObject.FillImage;
                    info.FillMode = ta.ItemPanelGameObject.FillMode;
                    info.IsRemoveFromPanelAfterFullFill = ta.ItemPanelGameObject.IsRemoveFromPanelAfterFullFill;
                    itemPanelElementInfos.Add(info);
                }
                HOManager.Instance.ItemPanel.LoadItemPanelWithoutCopy(_hOController.HOName, _itemPanelParameters, itemPanelElementInfos, _renamedPanelTitleKey, _isTaskCountIndicatorsVisibleInPanel, _isTaskLockIndicatorsVisibleInPanel);
            }
            else if (_panelMode == PanelMode.BigTextInPanel)
            {
                // Big-text mode only opens the panel here. Its text is written later by
                // PanelLocksUpdate through GetBigText.
                InterfaceController.Instance.ShowPanelRequest("hoTaskPanel", null);
            }
            else if (_panelMode == PanelMode.MiniTaskPanel)
            {
                HOManager.Instance.MiniTaskPanel.Show(_miniPanelParameters);

                List<HOTask> tasks = new List<HOTask>();

                for (int i = 0; i < _tasks.Length; i++)
                {
                    HOTask task = new HOTask(_tasks[i].TaskName);
                    task.ListTaskGameObjects = new List<GameObject>(new GameObject[_tasks[i].RequiredEvents.Length]);
                    task.TaskNameLocalizedString = LocalizationController.GetLocalizedString("level_ho_tasks", "tsk_" + _hOController.Name + "_" + _stageName + "_" + _tasks[i].TaskName);
                    tasks.Add(task);
                }

                HOManager.Instance.MiniTaskPanel.LoadTaskPanel(_hOController.HOName, tasks, _isTaskCountIndicatorsVisibleInPanel, _isTaskLockIndicatorsVisibleInPanel);
            }
            else if (_panelMode == PanelMode.MiniItemPanel)
            {
                HOManager.Instance.MiniTaskPanel.Show(_miniPanelParameters);

                List<ItemPanelController.ItemPanelElementInfo> itemPanelElementInfos = new List<ItemPanelController.ItemPanelElementInfo>();
                foreach (UniversalHOStageClassicTask ta in _tasks)
                {
                    ItemPanelController.ItemPanelElementInfo info = new ItemPanelController.ItemPanelElementInfo();
                    info.TaskName = ta.TaskName;
                    info.TaskGameObjectsCount = ta.RequiredEvents.Length;
                    info.TaskItemPanelObject = ta.ItemPanelGameObject.gameObject;
                    info.TaskItemPanelObject.SetActive(true);
                    info.CounterMode = ta.ItemPanelGameObject.CounterMode;
                    info.FillImage = ta.ItemPanelGameObject.FillImage;
                    info.FillMode = ta.ItemPanelGameObject.FillMode;
                    info.IsRemoveFromPanelAfterFullFill = ta.ItemPanelGameObject.IsRemoveFromPanelAfterFullFill;
                    itemPanelElementInfos.Add(info);
                }
                // The mini item panel takes the controller's transform instead of the
                // ItemPanelSettings used by the full item panel.
                HOManager.Instance.MiniTaskPanel.LoadItemPanelWithoutCopy(_hOController.HOName, itemPanelElementInfos, _hOController.transform, _isTaskCountIndicatorsVisibleInPanel, _isTaskLockIndicatorsVisibleInPanel);
                // Applied after loading the items.
                HOManager.Instance.MiniTaskPanel.CellsCount = _miniItemPanelCellsCount;
            }
            else if (_panelMode == PanelMode.BigTextInMiniPanel)
            {
                HOManager.Instance.MiniTaskPanel.Show(_miniPanelParameters);
            }
        }

        /// <summary>
        /// Each task's count is its GetUnshownCompletedEffectsRequiredEventsCount. Big-text modes
        /// have no branch here because their numbers are baked into the text.
        /// </summary>
        private void PanelCountersUpdate()
        {
            if (_panelMode == PanelMode.TaskPanel)
            {
                for (int i = 0; i < _tasks.Length; i++)
                    HOManager.Instance.TaskPanel.SetTaskCount(_tasks[i].TaskName, _tasks[i].GetUnshownCompletedEffectsRequiredEventsCount());
            }
            else if (_panelMode == PanelMode.ItemPanel)
            {
                for (int i = 0; i < _tasks.Length; i++)
                    HOManager.Instance.ItemPanel.SetTaskCount(_tasks[i].TaskName, _tasks[i].GetUnshownCompletedEffectsRequiredEventsCount());
                // Item panels also refresh their cells once all counts are set.
                HOManager.Instance.ItemPanel.UpdateCells(true);
            }
            else if (_panelMode == PanelMode.MiniTaskPanel)
            {
                for (int i = 0; i < _tasks.Length; i++)
                    HOManager.Instance.MiniTaskPanel.SetTaskCount(_tasks[i].TaskName, _tasks[i].GetUnshownCompletedEffectsRequiredEventsCount());
            }
            else if (_panelMode == PanelMode.MiniItemPanel)
            {
                for (int i = 0; i < _tasks.Length; i++)
                    HOManager.Instance.MiniTaskPanel.SetTaskCount(_tasks[i].TaskName, _tasks[i].GetUnshownCompletedEffectsRequiredEventsCount());
                HOManager.Instance.MiniTaskPanel.UpdateCells(true);
            }
        }
        /// <summary>
        /// Completed tasks are skipped, so their last lock mark stays as it was. Every other task
        /// gets a lock or unlock mark from IsAvailable, and big-text modes get a freshly built text
        /// instead.
        /// </summary>
        private void PanelLocksUpdate()
        {
            if (_panelMode == PanelMode.TaskPanel)
            {
                for (int i = 0; i < _tasks.Length; i++)
                {
                    if (!_tasks[i].IsCompleted())
                    {
                        if (!_tasks[i].IsAvailable())
                            HOManager.Instance.TaskPanel.SetTaskLock(_tasks[i].TaskName);
                        else
                            HOManager.Instance.TaskPanel.SetTaskUnlock(_tasks[i].TaskName);
                    }
                }
            }
            else if (_panelMode == PanelMode.ItemPanel)
            {
                for (int i = 0; i < _tasks.Length; i++)
                {
                    if (!_tasks[i].IsCompleted())
                    {
                        if (!_tasks[i].IsAvailable())
                            HOManager.Instance.ItemPanel.SetTaskLock(_tasks[i].TaskName);
                        else
                            HOManager.Instance.ItemPanel.SetTaskUnlock(_tasks[i].TaskName);
                    }
                }
            }
            else if (_panelMode == PanelMode.BigTextInPanel)
            {
                HOManager.Instance.TaskPanel.ShowBigText(GetBigText(), _renamedPanelTitleKey);
            }
            else if (_panelMode == PanelMode.MiniTaskPanel)
            {
                for (int i = 0; i < _tasks.Length; i++)
                {
                    if (!_tasks[i].IsCompleted())
                    {
                        if (!_tasks[i].IsAvailable())
                            HOManager.Instance.MiniTaskPanel.SetTaskLock(_tasks[i].TaskName);
                        else
                            HOManager.Instance.MiniTaskPanel.SetTaskUnlock(_tasks[i].TaskName);
                    }
                }
            }
            else if (_panelMode == PanelMode.MiniItemPanel)
            {
                for (int i = 0; i < _tasks.Length; i++)
                {
                    if (!_tasks[i].IsCompleted())
                    {
                        if (!_tasks[i].IsAvailable())
                            HOManager.Instance.MiniTaskPanel.SetTaskLock(_tasks[i].TaskName);
                        else
                            HOManager.Instance.MiniTaskPanel.SetTaskUnlock(_tasks[i].TaskName);
                    }
                }
            }
            else if (_panelMode == PanelMode.BigTextInMiniPanel)
            {
                HOManager.Instance.MiniTaskPanel.ShowBigText(GetBigText());
            }
        }
        /// <summary>
        /// Big-text-in-panel clears the task panel it opened. All three mini modes hide the single
        /// mini panel.
        /// </summary>
        private void PanelHide()
        {
            if (_panelMode == PanelMode.TaskPanel)
            {
                HOManager.Instance.TaskPanel.ClearTaskPanel();
            }
            else if (_panelMode == PanelMode.ItemPanel)
            {
                HOManager.Instance.ItemPanel.ClearItemPanel();
            }
            else if (_panelMode == PanelMode.BigTextInPanel)
            {
                HOManager.Instance.TaskPanel.ClearTaskPanel();
            }
            else if (_panelMode == PanelMode.MiniTaskPanel)
            {
                HOManager.Instance.MiniTaskPanel.Hide();
            }
            else if (_panelMode == PanelMode.MiniItemPanel)
            {
                HOManager.Instance.MiniTaskPanel.Hide();
            }
            else if (_panelMode == PanelMode.BigTextInMiniPanel)
            {
                HOManager.Instance.MiniTaskPanel.Hide();
            }
        }

        /// <summary>
        /// Builds the big-text string from a localized template. Each task's
        /// &lt;Name&gt;...&lt;/Name&gt; span becomes &lt;type=...&gt;...&lt;/type&gt;, and the
        /// placeholders &lt;count1&gt; to &lt;count6&gt; are replaced with task and event totals.
        /// </summary>
        private string GetBigText()
        {
            // Uses HOName here, while PanelInit builds task keys from Name; the stage's key is
            // "tsk_" + HOName + "_" + stage name.
            string bigText = "tsk_" + _hOController.HOName + "_" + _stageName;
            if (_isTasksInVoiceovers)
                bigText = LocalizationController.GetLocalizedString("Voiceovers", bigText);
            else
                bigText = LocalizationController.GetLocalizedString("level_ho_tasks", bigText);

            foreach (UniversalHOStageClassicTask task in _tasks)
            {
                int value = task.GetUnshownCompletedEffectsRequiredEventsCount();

                string valueText = "";

                // A suffix appears only for values of 2 or more: 3 gives " (x3)", and 1 gives
                // none.
                if (value > 1 && _isTaskCountIndicatorsVisibleInPanel)
                    valueText = " (x" + value + ")";

                // A value of 0 means "complete". A positive value means "active", or "lock" when
                // the task is unavailable and lock indicators are on.
                string type = "complete";
                if (value > 0)
                {
                    type = "active";
                    if (!task.IsAvailable() && _isTaskLockIndicatorsVisibleInPanel)
                        type = "lock";
                }

                // For task "Keys" with value 2 and available, "<Keys>keys</Keys>" becomes
                // "<type=active>keys (x2)</type>". A template without that task's tags is left
                // unchanged.
                bigText = bigText.Replace("<" + task.TaskName + ">", "<type=" + type + ">");
                bigText = bigText.Replace("</" + task.TaskName + ">", valueText + "</type>");
            }

            // count1 is all tasks, count2 completed tasks and count3 those still open.
            int count1 = _tasks.Length;

            int count2 = 0;
            foreach (UniversalHOStageClassicTask task in _tasks)
                if (task.IsCompleted())
                    count2++;

            int count3 = count1 - count2;

            // count4 sums required events per task without removing duplicates, so an event shared
            // by two tasks counts twice. count5 counts the completed ones and count6 the rest.
            int count4 = 0;
            foreach (UniversalHOStageClassicTask task in _tasks)
                count4 += task.RequiredEvents.Length;


            int count5 = 0;
            foreach (UniversalHOStageClassicTask task in _tasks)
                foreach (AUniversalHOStageClassicEvent a in task.RequiredEvents)
                    if (a.IsCompleted)
                        count5++;

            int count6 = count4 - count5;

            // With 3 tasks, 1 completed, tasks having 2, 3 and 1 events and 4 of those completed,
            // the counts are 3, 1, 2, 6, 4 and 2.
            bigText = bigText.Replace("<count1>", count1.ToString());
            bigText = bigText.Replace("<count2>", count2.ToString());
            bigText = bigText.Replace("<count3>", count3.ToString());
            bigText = bigText.Replace("<count4>", count4.ToString());
            bigText = bigText.Replace("<count5>", count5.ToString());
            bigText = bigText.Replace("<count6>", count6.ToString());
            return bigText;
        }

        protected override void StartStage()
        {
            // An empty task list only logs an error; the stage still starts.
            if (_tasks == null || _tasks.Length == 0)
                Debug.LogError("_tasks is empty!");

            // Unlocks every event of the merged list, undoing the lock set in InitStage.
            // UpdateLockedTaskIndication, called from OnStateUpdate below, then relocks events of
            // tasks the panel reports as unavailable.
            for (int i = 0; i < _additionalEvents.Length; i++)
                _additionalEvents[i].Unlock(_hOController);

            // The panel must exist before OnStateUpdate writes counters and locks into it.
            PanelInit();

            OnStateUpdate();

            _voiceExtension.StartVoiceWithLipsync(_hOController);
        }

        /// <summary>
        /// Sizes Bools to the merged event count, all false. It must stay equal to that count, or
        /// the index i in InitStage and IsWin would not match an event.
        /// </summary>
        public override IHoStageState GetDefaultState()
        {
            State state = new UniversalHOStageClassic.State();
            // The result is the same before and after InitStage, because the merged array
            // re-merges to itself when duplicates are skipped.
            int eventCount = GetAllEventsList().Count;
            state.Bools = new bool[eventCount];

            return state;
        }

        protected override void WinStage(System.Action functionEnd)
        {
            _voiceExtension.StopVoiceWithLipsync();
            // Relocks every event so none can be completed after the stage is won.
            for (int i = 0; i < _additionalEvents.Length; i++)
                _additionalEvents[i].Lock(this);
            // Callers may pass null; the continuation is then skipped.
            functionEnd?.Invoke();
        }

        public override void Close()
        {
            PanelHide();
            _voiceExtension.StopVoiceWithLipsync();
        }

        /// <summary>
        /// Collects candidate hint actions in fallback rounds, each tried only when the previous
        /// rounds found nothing. The rounds are reachable events, then objects inside an open note,
        /// then closing the note or zone and retrying, then the page component. One candidate is
        /// returned through GetOneHintVariant.
        /// </summary>
        public override UniversalHOHintAction GetHintAction()
        {
            List<UniversalHOHintAction> fourDActions = new List<UniversalHOHintAction>();

            // The reference zone is the open note's zone if a note is open, otherwise the gate
            // zone of an active ZZController, otherwise null.
            HOZoneComponent parentZone = null;
            if (HOManager.CurrentOpenedNote != null)
                parentZone = HOManager.CurrentOpenedNote.GetComponent<HOZoneComponent>();
            else if (PlayerInfo.Instance.ActiveZone != null && PlayerInfo.Instance.ActiveZone is ZZController)
                parentZone = ((ZZController)PlayerInfo.Instance.ActiveZone).Gate.GetComponent<HOZoneComponent>();


            foreach (AUniversalHOStageClassicEvent a in _additionalEvents)
            {
                if (a.IsAvailableForHint)
                {
                    // A visible event qualifies only if every object it reports for checking is
                    // active in the hierarchy. One inactive object drops it.
                    if (!a.IsHidden)
                    {
                        bool isHintActionOK = true;
                        foreach (GameObject gameObjectForHintChecking in a.GetHintGameObjectsForChecking())
                        {
                            if (!gameObjectForHintChecking.activeInHierarchy)
                            {
                                isHintActionOK = false;
                                break;
                            }
                        }
                        if (isHintActionOK)
                            fourDActions.Add(a.GetHintAction());
                    }
                    else
                    {
                        // For a hidden event the hint points at the enclosing child zone instead.
                        // Children of the reference zone are searched, or the scene's top child
                        // zones when there is none.
                        HOZoneComponent[] activeZones;

                        if (parentZone != null)
                            activeZones = parentZone.ChildHOZoneComponents;
                        else
                            activeZones = _hOController.ChildZonesOfScene.ToArray();

                        foreach (HOZoneComponent childZone in activeZones)
                        {
                            // Every active child zone holding the objects adds its own action, so
                            // one hidden event can add several candidates.
                            if (childZone.gameObject.activeInHierarchy && childZone.IsGameObjectsInThisZoneAndChildZones(a.GetHintGameObjectsForChecking()))
                            {
                                UniversalHOHintAction universalHOHintAction = new UniversalHOHintAction()
                                {
                                    GameObjectsForHint = new List<GameObject> { childZone.gameObject },
                                    IsResetHint = false
                                };
                                fourDActions.Add(universalHOHintAction);
                            }
                        }
                    }
                }
            }

            // Second round, open note only: gathers the objects of hint-available events that lie
            // in the note's zone and asks the note's big-note controller for actions on them.
            if (fourDActions.Count == 0 && HOManager.CurrentOpenedNote != null)
            {
                //надо собрать все восстановленные, чтобы не повторяться с подсказкой
                List<GameObject> r = new List<GameObject>();
                foreach (AUniversalHOStageClassicEvent a in _additionalEvents)
                {
                    if (a.IsAvailableForHint && parentZone.IsGameObjectsInThisZone(a.GetHintGameObjectsForChecking()))
                    {
                        r.AddRange(a.GetHintGameObjectsForChecking());
                    }
                }

                if (r.Count > 0)
                    fourDActions.AddRange(HOManager.CurrentOpenedNote.BigNote.GetComponentInChildren<HOBigNoteController>().GetHintActionsForObjects(r));
            }

            // Third round: closes the open note and, for a Small HO inside a ZZController zone,
            // closes that zone. It rebuilds hints only if something was closed.
            if (fourDActions.Count == 0)
            {
                bool backIsDone = false;
                if (HOManager.CurrentOpenedNote != null)
                {
                    HOManager.CurrentOpenedNote.BigNote.GetComponentInChildren<HOBigNoteController>().CloseNote(null, true);
                    backIsDone = true;
                }
                if (_hOController.GetHOType == UniversalHOController.HOType.Small &&
                    PlayerInfo.Instance.ActiveZone != null &&
                    PlayerInfo.Instance.ActiveZone is ZZController)
                {
                    ((ZZController)PlayerInfo.Instance.ActiveZone).CloseZone();
                    backIsDone = true;
                }
                if (backIsDone)
                {
                    // Lock and hidden states are refreshed first, because closing the note or zone
                    // changes which zone is the reference.
                    UpdateLockedTaskIndication();

                    foreach (AUniversalHOStageClassicEvent a in _additionalEvents)
                    {
                        if (a.IsAvailableForHint)
                        {
                            if (!a.IsHidden)
                            {
                                // Unlike the first round, visible events are added here without
                                // checking that their objects are active.
                                fourDActions.Add(a.GetHintAction());
                            }
                            else
                            {
                                // With the note or zone closed, hidden events are searched only in
                                // the scene's top child zones.
                                HOZoneComponent[] activeZones = _hOController.ChildZonesOfScene.ToArray();

                                foreach (HOZoneComponent childZone in activeZones)
                                {
                                    if (childZone.gameObject.activeInHierarchy && childZone.IsGameObjectsInThisZoneAndChildZones(a.GetHintGameObjectsForChecking()))
                                    {
                                        UniversalHOHintAction universalHOHintAction = new UniversalHOHintAction()
                                        {
                                            GameObjectsForHint = new List<GameObject> { childZone.gameObject },
                                            IsResetHint = false
                                        };
                                        fourDActions.Add(universalHOHintAction);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Last round, page component only: each hint-available event contributes its top
            // zone's object, or its own objects when no zone contains them, and the pages turn
            // these into actions.
            if (fourDActions.Count == 0 && _pageComponent != null)
            {
                //надо собрать все восстановленные, чтобы не повторяться с подсказкой
                List<GameObject> r = new List<GameObject>();
                foreach (AUniversalHOStageClassicEvent a in _additionalEvents)
                {
                    if (a.IsAvailableForHint)
                    {
                        HOZoneComponent hOZoneComponent = _hOController.GetTopZoneForGameObject(a.GetHintGameObjectsForChecking());

                        if (hOZoneComponent == null)
                            r.AddRange(a.GetHintGameObjectsForChecking());
                        else
                            r.Add(hOZoneComponent.gameObject);
                    }
                }

                fourDActions.AddRange(_pageComponent.GetHintActionsForObjects(r));
            }

            // The list may still be empty here; what is returned then depends on
            // GetOneHintVariant.
            return HOManager.GetOneHintVariant(fourDActions, _isHintRandom);
        }

        /// <summary>
        /// TASK gives the number of tasks; SUBTASK gives the sum of required-event counts, so tasks
        /// with 2 and 3 events give 5.
        /// </summary>
        public override int GetTotalValueForCounter()
        {
            int value = 0;
            if (_counterMode == HOStageCounterMode.TASK)
            {
                value = _tasks.Length;
            }
            else if (_counterMode == HOStageCounterMode.SUBTASK)
            {
                foreach (UniversalHOStageClassicTask task in _tasks)
                    value += task.RequiredEvents.Length;
            }
            return value;
        }

        /// <summary>
        /// Counts the same units as GetTotalValueForCounter; in SUBTASK mode an event shared by two
        /// tasks is counted once per task.
        /// </summary>
        public override int GetCurrentValueForCounter()
        {
            int value = 0;
            if (_counterMode == HOStageCounterMode.TASK)
            {
                foreach (UniversalHOStageClassicTask task in _tasks)
                    if (task.IsCompleted())
                        value++;
            }
            else if (_counterMode == HOStageCounterMode.SUBTASK)
            {
                foreach (UniversalHOStageClassicTask task in _tasks)
                    foreach (AUniversalHOStageClassicEvent a in task.RequiredEvents)
                        if (a.IsCompleted)
                            value++;
            }
            return value;
        }

        /// <summary>
        /// The win is decided by the saved bits of every merged event, extra events included, not
        /// by task completion. An empty Bools array counts as a win.
        /// </summary>
        public override bool IsWin()
        {
            bool isWin = true;
            for (int i = 0; i < _state.Bools.Length; i++)
                if (!_state.Bools[i])
                {
                    isWin = false;
                    break;
                }

            return isWin;
        }

        /// <summary>
        /// True for an empty task list. Used by the OnComplete handler to take the lock once the
        /// final task is done.
        /// </summary>
        public bool IsAllTasksCompleted()
        {
            bool isCompleted = true;
            for (int i = 0; i < _tasks.Length; i++)
                if (!_tasks[i].IsCompleted())
                {
                    isCompleted = false;
                    break;
                }

            return isCompleted;
        }

        /// <summary>
        /// Syncs event locks with the panel's available-task list, then sets the hidden state of
        /// locked objects by where the player currently is, and finally refreshes panel lock marks.
        /// </summary>
        public override void UpdateLockedTaskIndication()
        {
            // Big-text modes leave the list null, so their events keep their current lock state.
            List<string> availTasksList = null;
            if (_panelMode == PanelMode.TaskPanel)
                availTasksList = HOManager.Instance.TaskPanel.GetAvailableTaskList();
            else if (_panelMode == PanelMode.ItemPanel)
                availTasksList = HOManager.Instance.ItemPanel.GetAvailableTaskList();
            else if (_panelMode == PanelMode.MiniTaskPanel)
                availTasksList = HOManager.Instance.MiniTaskPanel.GetAvailableTaskList();
            else if (_panelMode == PanelMode.MiniItemPanel)
                availTasksList = HOManager.Instance.MiniTaskPanel.GetAvailableTaskList();

            if (availTasksList != null)
            {
                foreach (UniversalHOStageClassicTask task in _tasks)
                {
                    if (!task.IsCompleted())
                    {
                        // List<string>.Find returns null when no element matches, so this tests
                        // whether the panel lists the task as available.
                        bool taskInList = availTasksList.Find(x => x == task.TaskName)
   != null;

                        foreach (AUniversalHOStageClassicEvent a in task.RequiredEvents)
                        {
                            // Every required event of an open task follows its task's
                            // availability, including events shared with another task; whichever
                            // task is handled last decides.
                            if (taskInList)
                                a.Unlock(_hOController);
                            else
                                a.Lock(_hOController);
                        }
                    }
                }
            }

            HOZoneComponent parentZone = null;
            if (HOManager.CurrentOpenedNote != null)
                parentZone = HOManager.CurrentOpenedNote.GetComponent<HOZoneComponent>();
            else if (PlayerInfo.Instance.ActiveZone != null && PlayerInfo.Instance.ActiveZone is ZZController)
                parentZone = ((ZZController)PlayerInfo.Instance.ActiveZone).Gate.GetComponent<HOZoneComponent>();


            // Inside a note or zone, every locked object is hidden first and then revealed if it
            // lies in that zone. The two passes leave an object revealed whenever any event lists
            // it and it is in the zone.
            if (parentZone != null)
            {
                foreach (AUniversalHOStageClassicEvent optionalEvent in _additionalEvents)
                {
                    foreach (AUniversalHOLockedObject lockedObject in optionalEvent.GetUniversalHOLockedObjectsForChecking())
                    {
                        lockedObject.SetHiddenState(true);
                    }
                }
                foreach (AUniversalHOStageClassicEvent optionalEvent in _additionalEvents)
                {
                    foreach (AUniversalHOLockedObject lockedObject in optionalEvent.GetUniversalHOLockedObjectsForChecking())
                    {
                        if (parentZone.IsGameObjectsInThisZone(new List<GameObject>() { lockedObject.gameObject }))
                        {
                            lockedObject.SetHiddenState(false);
                        }
                    }
                }
            }
            else
            {
                // At scene level, every locked object is revealed first and then hidden again if
                // it sits inside any child zone of the scene.
                foreach (AUniversalHOStageClassicEvent optionalEvent in _additionalEvents)
                {
                    foreach (AUniversalHOLockedObject lockedObject in optionalEvent.GetUniversalHOLockedObjectsForChecking())
                    {
                        lockedObject.SetHiddenState(false);
                    }
                }
                foreach (HOZoneComponent childZone in _hOController.ChildZonesOfScene)
                {
                    foreach (AUniversalHOStageClassicEvent optionalEvent in _additionalEvents)
                    {
                        foreach (AUniversalHOLockedObject lockedObject in optionalEvent.GetUniversalHOLockedObjectsForChecking())
                        {
                            if (childZone.IsGameObjectsInThisZoneAndChildZones(new List<GameObject>() { lockedObject.gameObject }))
                            {
                                lockedObject.SetHiddenState(true);
                            }
                        }
                    }
                }

                // With pages, an object found on some page but not on the current page is hidden
                // as well.
                if (_pageComponent != null)
                {
                    foreach (AUniversalHOStageClassicEvent optionalEvent in _additionalEvents)
                    {
                        foreach (AUniversalHOLockedObject lockedObject in optionalEvent.GetUniversalHOLockedObjectsForChecking())
                        {
                            if (_pageComponent.IsAnyPageHasAnyOfObject(new List<GameObject>() { lockedObject.gameObject }))
                            {
                                if (!_pageComponent.IsCurrentPageHasAnyOfObject(new List<GameObject>() { lockedObject.gameObject }))
                                {
                                    lockedObject.SetHiddenState(true);
                                }
                            }
                        }
                    }
                }
            }

            // Runs last so panel lock marks and big text reflect the lock states set above.
            PanelLocksUpdate();
        }

        /// <summary>
        /// Returns extra events first, then each task's events in task order, skipping null tasks,
        /// null event arrays and events already in the list. The resulting order is the bit order
        /// of State.Bools.
        /// </summary>
        public List<AUniversalHOStageClassicEvent> GetAllEventsList()
        {
            List<AUniversalHOStageClassicEvent> eventList = new List<AUniversalHOStageClassicEvent>(_additionalEvents);

            for (int i = 0; i < _tasks.Length; i++)
            {
                if (_tasks[i] != null && _tasks[i].RequiredEvents != null)
                {
                    for (int k = 0; k < _tasks[i].RequiredEvents.Length; k++)
                    {
                        AUniversalHOStageClassicEvent a = _tasks[i].RequiredEvents[k];
                        // Contains makes the merge quadratic in the event count and removes
                        // duplicates by reference, so an event shared by several tasks gets one
                        // bit.
                        if (!eventList.Contains(a))
                            eventList.Add(a);
                    }
                }
            }
            return eventList;
        }

        /// <summary>
        /// The three Mini values are reached either directly from the inspector or through the
        /// MiniHO remapping in InitStage.
        /// </summary>
        private enum PanelMode
        {
            TaskPanel, ItemPanel, BigTextInPanel, MiniTaskPanel, MiniItemPanel, BigTextInMiniPanel
        }

        /// <summary>
        /// Saved progress of the stage: one flag per merged event, true once that event has fully
        /// completed while this stage was current.
        /// </summary>
        public class State : IHoStageState
        {
            public bool[] Bools;
        }
    }
}
