/*
 * Plays a hide effect in which a copy of a UI object grows, flies to the entry for `_taskName` in
 * whichever task panel is visible, shrinks to nothing and is destroyed. The original is made
 * non-interactive and hidden before it is cloned. `endFunction` runs at once, or after `ANIM_TIME`
 * when `_isWithLock` is set. `fullyEndFunction` always waits `ANIM_TIME`. Under a
 * `UniversalHOController`, the current stage's `LockingGoToNextStageProcesses` counter is raised
 * for that time and lowered again when it ends.
 */
using System;
using DG.Tweening;
using UnityEngine;
using Utilities;

namespace HOSystem
{
    public class AdditionalHideEffectFlightToPanel : AdditionalHideEffectBase
    {
        #region Fields

        [SerializeField]
        private bool _isWithLock;

        [SerializeField]
        private CanvasGroup _flyingObject;

        [SerializeField]
        private string _taskName;

        private const float ANIM_TIME = 1f;

        #endregion Fields

        #region Public Methods

        public AdditionalHideEffectFlightToPanel() { }

        public AdditionalHideEffectFlightToPanel(bool isWithLock, CanvasGroup flyingObject, string taskName)
        {
            _isWithLock = isWithLock;
            _flyingObject = flyingObject;
            _taskName = taskName;
        }
        
        #endregion Public Methods

        #region AdditionalHideEffectBase

        public override void ShowEffect(Action endFunction, Action fullyEndFunction)
        {
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(CommonSounds.hide_sfx);

            // If no panel is shown, the copy flies to the world origin.
            var targetPosition = Vector3.zero;

            // Get target position
            if (HOManager.Instance.TaskPanel.IsShown)
            {
                targetPosition = HOManager.Instance.TaskPanel.GetTaskLabelPosition(_taskName);
            }
            else if (HOManager.Instance.ItemPanel.IsShown)
            {
                targetPosition = HOManager.Instance.ItemPanel.GetTaskPositionInPanel(_taskName);
            }
            else if (HOManager.Instance.MiniTaskPanel.IsShown)
            {
                targetPosition = HOManager.Instance.MiniTaskPanel.GetTaskPositionInPanel(_taskName);
            }

            _flyingObject.interactable = false;
            _flyingObject.blocksRaycasts = false;
            _flyingObject.gameObject.SetActive(false);
            var flyingObjectCopy = UnityEngine.Object.Instantiate(_flyingObject.gameObject, _flyingObject.transform.parent);
            // SetParent keeps the world position by default, so the copy starts exactly over the
            // original.
            flyingObjectCopy.transform.SetParent(HOManager.Instance.ItemPanel.transform.parent);
            flyingObjectCopy.SetActive(true);

            // All three scales pin z at 0.01. For example, a 2×2 object grows to 2.4×2.4 and then
            // shrinks to 0×0.
            Vector3 scaleCurrent = new Vector3(flyingObjectCopy.transform.localScale.x, flyingObjectCopy.transform.localScale.y, 0.01f);
            Vector3 scaleIncrease = new Vector3(scaleCurrent.x * 1.2f, scaleCurrent.y * 1.2f, 0.01f);
            Vector3 scaleStartFinish = new Vector3(0, 0, 0.01f);

            // The chain is 0.2 s grow, then 0.6 s move, then 0.2 s shrink, which is 1.0 s in
            // total. This equals `ANIM_TIME`, so the timers below finish with the tween.
            flyingObjectCopy.transform.DOScale(scaleIncrease, 0.2f).OnComplete(()=>
            {
                flyingObjectCopy.transform.DOMove(targetPosition, 0.6f).OnComplete(() =>
                {
                    flyingObjectCopy.transform.DOScale(scaleStartFinish, 0.2f).OnComplete(() =>
                    {
                        UnityEngine.Object.Destroy(flyingObjectCopy);
                    });
                });
            });

            if (_isWithLock)
            {
                ProgramAnimationsManager.StartTimer(ANIM_TIME, endFunction);
            }
            else
            {
                endFunction?.Invoke();
            }

            if (HOManager.CurrentHO is UniversalHOController universalHOController)
            {
                AUniversalHOStageBase stage = universalHOController.GetCurrentStage();
                // Each increment here is matched by exactly one decrement in the timer callback.
                stage.LockingGoToNextStageProcesses++;
                ProgramAnimationsManager.StartTimer(ANIM_TIME, () =>
                {
                    // When the stage is null, neither the decrement nor `fullyEndFunction` runs.
                    if (stage != null)
                    {
                        stage.LockingGoToNextStageProcesses--;
                        fullyEndFunction?.Invoke();
                    }
                });
            }
            else
            {
                ProgramAnimationsManager.StartTimer(ANIM_TIME, () => fullyEndFunction?.Invoke());
            }
        }

        /// <summary>
        /// Restoring state skips the flight and only leaves the original hidden.
        /// </summary>
        public override void SetLastState()
        {
            _flyingObject.gameObject.SetActive(false);
        }

        #endregion AdditionalHideEffectBase
    }
}
