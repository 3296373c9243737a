/*
 * Base for one stage of a mini HO. Subclasses load the stage, handle found tasks, report a win,
 * close, supply hint targets and list their save IDs. The base stores the controller, runs win
 * actions and prefixes event names with StageName for the controller's bit storage.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace HOSystem
{
    [Serializable]
    public abstract class MiniHOStageBase
    {
        public string StageName;
        protected MiniHOController _miniHOController;

        public List<ActionStep> WinActionList;

        /// <summary>
        /// Fixed to false.
        /// </summary>
        public bool IsCourutineRunning => false;

        public abstract void LoadStage();

        public abstract void TaskFound(GameObject spriteName, Action functionEnd);
        
        public abstract bool IsWin();

        public abstract void Close();

        public virtual void Init(MiniHOController miniHOController)
        {
            _miniHOController = miniHOController;
        }

        /// <summary>
        /// Ignores the flag and, for a won stage, only loads its win actions onto the controller's
        /// object.
        /// </summary>
        public virtual void CompletePreviousTasks(bool isWithChangesInPanel)
        {
            if (IsWin())
            {
                Executor.Load(WinActionList, _miniHOController.gameObject);
            }
        }

        public virtual void UpdateInputs()
        {

        }

        public virtual void MarkExecute(string markName)
        {
            Debug.LogWarning("For this MiniHOStage MarkExecute not realized");
        }

        public virtual void UpdateLockedTaskIndication()
        { }

        public abstract List<GameObject> GetHintInfo();

        /// <summary>
        /// An open big note is closed first, and the win actions run from its callback. With an
        /// empty action list, functionEnd is called directly.
        /// </summary>
        public virtual void WinStage(Action functionEnd)
        {
            Action ExucuteWinActionList = () =>
            {
                if (WinActionList.Count > 0)
                {
                    Executor.Execute(WinActionList, _miniHOController.gameObject, functionEnd);
                }
                else
                {
                    functionEnd();
                }
            };

            if (HOManager.CurrentOpenedNote != null)
            {
                HOManager.CurrentOpenedNote.BigNote.GetComponentInChildren<HOBigNoteController>().CloseNote( () =>
                {
                    ExucuteWinActionList();
                }, true);
            }
            else
            {
                ExucuteWinActionList();
            }
        }

        /// <summary>
        /// Keys take the form "&lt;StageName&gt;_&lt;eventName&gt;". The controller's bit map comes
        /// from GetIDListForSaveInBit, so that list must hold this prefixed form of every event the
        /// stage reads or sets.
        /// </summary>
        public virtual bool IsEventDone(string eventName)
        {
            return _miniHOController.IsEventDone(StageName + "_" + eventName);
        }

        public virtual void SetEventDone(string eventName)
        {
            _miniHOController.SetEventDone(StageName + "_" + eventName);
        }

        public abstract List<string> GetIDListForSaveInBit();
    }
}
