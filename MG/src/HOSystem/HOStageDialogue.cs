/*
 * Completes a stage when a named dialogue finishes, or at once when the dialogue was already done
 * or the stage is story-mode-only outside story mode. The finish handler defers the completion by
 * a short timer and ends in _hOController.TaskFound(null). TaskFound stores the SAVE_KEY event,
 * which IsWin and the counters read.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using DialogueSystem;

namespace HOSystem
{
    public class HOStageDialogue : HOStageBase
    {
        [SerializeField] private string _dialogueName;
        /// <summary>
        /// When true and the player is not in story mode, the dialogue is skipped and the stage
        /// completes on load.
        /// </summary>
        [SerializeField] private bool _isStoryModeOnly = true;

        private const string SAVE_KEY = "dialog_complete";

        public override void Init(HOController hOController)
        {
            base.Init(hOController);
        }

        public override void LoadStage()
        {
            base.LoadStage();

            // Subscribed before any early completion. OnDialogueFinish and OnHOClose both
            // unsubscribe, so the handler does not stay on the static event.
            DialogueManagerWrapper.OnDialogueFinish += OnDialogueFinish;

            if (_isStoryModeOnly && !PlayerInfo.Instance.IsStoryMode)
            {
                OnDialogueFinish();
                return;
            }

            // Avoids restarting a dialogue that is already running or done; one already complete
            // sends no finish event, so it completes the stage at once.
            if (!DialogueManagerWrapper.Instance.IsDialogueActiveOrComplete(_dialogueName))
            {
                DialogueManagerWrapper.Instance.StartDialogue(_dialogueName, false, -1);
            }
            else if (DialogueManagerWrapper.Instance.IsDialogueComplete(_dialogueName))
            {
                OnDialogueFinish();
            }
        }

        public override void OnHOClose()
        {
            DialogueManagerWrapper.OnDialogueFinish -= OnDialogueFinish;
        }

        public override int GetTotalValueForCounter()
        {
            return 1;
        }

        /// <summary>
        /// Gives 0 or 1, depending on whether the completion event has been saved.
        /// </summary>
        public override int GetCurrentValueForCounter()
        {
            int count = 0;

            if (IsEventDone(SAVE_KEY))
            {
                count++;
            }

            return count;
        }

        public override int GetTotalCorrectClicksCount()
        {
            return GetTotalValueForCounter();
        }

        public override int GetCurrentCorrectClicksCount()
        {
            return GetCurrentValueForCounter();
        }

        public override void CompletePreviousTasks(bool isWithChangesInPanel)
        {
            base.CompletePreviousTasks(isWithChangesInPanel);
        }

        /// <summary>
        /// Locks input for this stage until the 0.001-second timer has fired. The stage is then
        /// reported through the controller, with no game object, once the finish event handling has
        /// returned.
        /// </summary>
        private void OnDialogueFinish()
        {
            DialogueManagerWrapper.OnDialogueFinish -= OnDialogueFinish;
            LockController.Instance.Lock(this);

            ProgramAnimationsManager.StartTimer(0.001f, () =>
            {
                LockController.Instance.UnLock(this);
                _hOController.TaskFound(null);
            });
        }

        public override void TaskFound(GameObject spriteName, Action functionEnd)
        {
            SetEventDone(SAVE_KEY);

            OnTaskComplete();

            functionEnd.Invoke();
        }

        public override bool IsWin()
        {
            return IsEventDone(SAVE_KEY);
        }

        public override void WinStage(Action functionEnd)
        {
            base.WinStage(functionEnd);
        }

        public override List<GameObject> GetHintInfo()
        {
            return null;
        }

        /// <summary>
        /// The single key is the stage name joined to SAVE_KEY with an underscore.
        /// </summary>
        public override List<string> GetIDListForSaveInBit()
        {
            List<string> locs = new List<string>();
            locs.Add(StageName + "_" + SAVE_KEY);

            return locs;
        }
    }
}
