/*
 * Abstract base for a hidden-object controller. It holds the win reward setup, the save-bit state
 * and the current stage index, and implements the shared win flow. Win plays a sound, then either
 * locks input and shows the win dialog after 0.5 seconds or calls PressWinOkButton straight away,
 * which activates WinObject. Subclasses supply stage routing, saving and the counters.
 */
using UnityEngine;
using System.Collections.Generic;

namespace HOSystem
{
    public abstract class HOControllerBase : MonoBehaviour, IDebuggable
    {
        public HOWINTYPE WinType;
        public Sprite WinItemIcon;
        public GameObject WinItemPrefab;
        public GameObject WinObject;

        protected string _winObjectName;

        protected string _hOName;
        public string HOName => _hOName;

        protected Dictionary<string, int> _saveIDBitNumbers;
        protected int[] _saveInt;

        /// <summary>
        /// -1 means no stage is selected; callers range-check it before indexing.
        /// </summary>
        protected int _currentStage = -1;


        public virtual void PreWin()
        {

        }

        public virtual void Win()
        {
            AudioSystem.Instance.PlayEffectSound(CommonSounds.win_ho);

            if (WinType == HOWINTYPE.WithDialogWindow)
            {
                // The dialog gets this controller first so its OK button can call back into it.
                // Input stays locked until ShowHOWin runs through Invoke and unlocks it. Any other
                // WinType only plays the sound.
                HOManager.Instance.DialogWin.CurrentHOController = this;
                LockController.Instance.Lock(this);
                Invoke(nameof(ShowHOWin), 0.5f);
            }
            else if(WinType == HOWINTYPE.WithoutDialogWindow)
            {
                PressWinOkButton();
            }
        }

        public virtual void PressWinOkButton()
        {
            WinObject.SetActive(true);
        }

        protected void ShowHOWin()
        {
            LockController.Instance.UnLock(this);
            InterfaceController.Instance.ShowHOWinRequest();
        }

        public abstract void UpdateInputs();

        public abstract void TaskFound(GameObject spriteName);

        public abstract void MarkExecute(string markName);

        public abstract void UpdateLockedTaskIndication();

        public abstract List<GameObject> GetHintInfo();

        protected abstract void StateInit();

        protected abstract void StateLoad();

        protected abstract void StateSave();

        public abstract bool IsEventDone(string eventName);

        public abstract void SetEventDone(string eventName);

        public abstract void SetEventUndone(string eventName);

        public abstract int GetTotalValueForCounter(bool isForOnlyCurrentStage);

        public abstract int GetCurrentValueForCounter(bool isForOnlyCurrentStage);

        public abstract int GetTotalCorrectClicksCount();

        public abstract int GetCurrentCorrectClicksCount();
    }
}
