/*
 * Defines the shared lifecycle of one stage in a UniversalHOController scene, with the
 * stage-specific work left to subclasses. The controller calls InitStageBase first, which stores
 * the controller that StartStageBase, OnEventComplete and WinStageBase all depend on.
 * StartStageBase sets up the panel task counter before handing over to the subclass. Winning is a
 * chain of callbacks: the subclass finishes WinStage, the base waits for any lock holders, closes
 * the open note and zone when required, plays the configured win effects, and only then calls the
 * caller's callback.
 */
using System.Collections;
using UnityEngine;

namespace HOSystem
{
    public abstract class AUniversalHOStageBase : MonoBehaviour
    {
        [SerializeField]
        protected string _stageName;
        [SerializeField]
        bool _isCloseNotesAndZZOnWin = true;
        [SerializeField]
        AdditionalHideEffectsList _winEffectsList;
        [SerializeField]
        protected bool _isTaskCounterVisible;
        [SerializeField]//кастомное название панели заданий
        protected string _renamedPanelTitleKey = "";

        /// <summary>
        /// Null until InitStageBase runs, so calling StartStageBase, OnEventComplete or
        /// WinStageBase earlier dereferences null.
        /// </summary>
        protected UniversalHOController _hOController;
        /// <summary>
        /// A plain counter with no bounds check; the setter takes any value, and since the checks
        /// use greater-than-zero, a negative value counts as unlocked.
        /// </summary>
        int _lockingGoToNextStageProcesses;

        public string StageName
        {
            get
            {
                return _stageName;
            }

            set
            {
                _stageName = value;
            }
        }

        /// <summary>
        /// Callers hold the win by adding 1 and release it by subtracting 1; for example, two
        /// holders give 2 and the win waits until both release it.
        /// </summary>
        public int LockingGoToNextStageProcesses
        {
            get
            {
                return _lockingGoToNextStageProcesses;
            }
            set
            {
                _lockingGoToNextStageProcesses = value;
            }
        }

        /// <summary>
        /// Runs InitStage before IsWin so that loaded state decides whether win effects are
        /// restored without animation.
        /// </summary>
        public virtual void InitStageBase(UniversalHOController hOController)
        {
            _hOController = hOController;
            InitStage();
            if (IsWin())
            {
                LoadWinEffects();
            }
        }

        protected abstract void InitStage();

        public virtual void StartStageBase()
        {
            // A counter shared across stages overrides this stage's own counter flag.
            if (_hOController.IsCounterCommonForAllStages) { HOPanelTaskCounterManager.InitCounter(HOPanelTaskCounterMode.ALLSTAGES); }
            else if (_isTaskCounterVisible) { HOPanelTaskCounterManager.InitCounter(HOPanelTaskCounterMode.ONESTAGE); }
            else { HOPanelTaskCounterManager.InitCounter(HOPanelTaskCounterMode.OFF); }
            StartStage();
        }

        protected abstract void StartStage();

        public abstract void Close();

        /// <summary>
        /// By default correct clicks equal the counter values; a subclass overrides these when the
        /// two must differ.
        /// </summary>
        public virtual int GetTotalCorrectClicksCount()
        {
            return GetTotalValueForCounter();
        }

        public virtual int GetCurrentCorrectClicksCount()
        {
            return GetCurrentValueForCounter();
        }


        public abstract int GetTotalValueForCounter();

        public abstract int GetCurrentValueForCounter();

        /// <summary>
        /// Called after each completed task event, so achievement checks and the counter refresh
        /// follow every find rather than only the final one.
        /// </summary>
        public void OnEventComplete()
        {
            _hOController.CheckFastItemFoundHOAchievements();
            HOPanelTaskCounterManager.UpdateCounter();
        }

        public abstract void UpdateLockedTaskIndication();

        public abstract bool IsWin();

        public virtual void WinStageBase(System.Action functionEnd)
        {
            System.Action WinEffect = () => ShowWinEffects(functionEnd);
            System.Action CloseNotesAndZZ = () =>
            {
                // The last stage always closes the note and the zone, even when the flag is off.
                if (_isCloseNotesAndZZOnWin || _hOController.Stages[_hOController.Stages.Count - 1] == this)
                {
                    if (HOManager.CurrentOpenedNote != null)
                    {
                        // The win effects start only inside the close callback, so the effects
                        // play after the note has finished closing.
                        HOManager.CurrentOpenedNote.BigNote.GetComponentInChildren<HOBigNoteController>().CloseNote(() =>
                        {
                            WinEffect();
                        }, true);
                    }
                    else
                    {
                        WinEffect();
                    }

                    // Only closes the zone when the flag is on, even for the last stage.
                    if (_hOController.GetHOType == UniversalHOController.HOType.HO && _isCloseNotesAndZZOnWin && PlayerInfo.Instance.ActiveZone != null && PlayerInfo.Instance.ActiveZone is ZZController)
                    {
                        (PlayerInfo.Instance.ActiveZone as ZZController).CloseZone();
                    }
                }
                else
                {
                    WinEffect();
                }
            };
            // Order: WinStage, then waiting for lock holders, then closing the note, then the win
            // effects, then functionEnd.
            System.Action ShowWinEffect = () =>
            {
                // Any process can hold the stage by raising LockingGoToNextStageProcesses and must
                // lower it to 0 again, or the win never finishes.
                if (_lockingGoToNextStageProcesses > 0) { this.StartCoroutine(WaitToUnlockGoToNextStage(CloseNotesAndZZ)); }
                else { CloseNotesAndZZ(); }

            };
            WinStage(ShowWinEffect);
        }

        /// <summary>
        /// WaitWhile checks the counter once per frame; the coroutine runs on this component, so
        /// deactivating its GameObject stops the wait and the callback never runs.
        /// </summary>
        IEnumerator WaitToUnlockGoToNextStage(System.Action functionEnd)
        {
            yield return new WaitWhile(() => _lockingGoToNextStageProcesses > 0); 
            functionEnd?.Invoke();
        }

        protected abstract void WinStage(System.Action functionEnd);

        void ShowWinEffects(System.Action functionEnd)
        {
            _winEffectsList.Show(this, null, true, functionEnd);
        }

        void LoadWinEffects()
        {
            _winEffectsList.Load();
        }

        public abstract UniversalHOHintAction GetHintAction();

        /// <summary>
        /// SetSerializedState restores loaded progress, which lets InitStageBase's IsWin check see
        /// a finished stage; the two state getters give the starting snapshot and the current one.
        /// </summary>
        public abstract void SetSerializedState(string serializedState);
        public abstract IHoStageState GetDefaultState();
        public abstract IHoStageState GetCurrentState();
    }
}
