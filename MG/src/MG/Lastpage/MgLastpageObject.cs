/*
 * Makes a pairable object for the last-page matching stage. Each reaction (click, pair found,
 * wrong pair, reset) runs its own serialized ActionStep list through Executor. In loading mode the
 * steps are applied at once with Executor.Load and the callback fires synchronously. Otherwise
 * Executor.Execute plays them, and the callback fires when they finish.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MG.Lastpage
{
    public class MgLastpageObject : MonoBehaviour
    {
        /// <summary>
        /// The single object this one matches, checked by reference in IsCorrectPair.
        /// </summary>
        [SerializeField] private MgLastpageObject _pair;
        [SerializeField] private List<ActionStep> _clickSteps;
        [SerializeField] private List<ActionStep> _onPairFoundSteps;
        [SerializeField] private List<ActionStep> _onWrongPairFoundSteps;
        [SerializeField] private List<ActionStep> _resetSteps;

        private CanvasGroup _canvasGroup;

        public void Init()
        {
            _canvasGroup = GetComponent<CanvasGroup>();
        }

        public void OnClick(Action callback = null, bool isLoadingMode = false)
        {
            if (isLoadingMode)
            {
                Executor.Load(_clickSteps, default(GameObject));
                callback?.Invoke();
                return;
            }

            Executor.Execute(_clickSteps, null, () => callback?.Invoke());
        }

        public void OnWrongPairFound(Action callback = null)
        {
            Executor.Execute(_onWrongPairFoundSteps, null, () =>
            {
                // Raycasts are turned back on only after the wrong-pair steps finish, so the
                // object can't be clicked mid-animation.
                _canvasGroup.blocksRaycasts = true;
                callback?.Invoke();
            });
        }

        public void OnPairFound(Action callback = null, bool isLoadingMode = false)
        {
            // Raycasts are turned off before the steps play, in both modes, so a matched object
            // can never be clicked again.
            _canvasGroup.blocksRaycasts = false;

            if (isLoadingMode)
            {
                Executor.Load(_onPairFoundSteps, default(GameObject));
                callback?.Invoke();
                return;
            }

            Executor.Execute(_onPairFoundSteps, null, () => callback?.Invoke());
        }

        public void Reset(Action callback = null, bool isLoadingMode = false)
        {
            // Reset always makes the object clickable again, whatever state it was in.
            _canvasGroup.blocksRaycasts = true;

            if (isLoadingMode)
            {
                Executor.Load(_resetSteps, default(GameObject));
                callback?.Invoke();
                return;
            }

            Executor.Execute(_resetSteps, null, () => callback?.Invoke());
        }

        /// <summary>
        /// The match is checked only one way: the stage calls it on the first-opened object, so
        /// that object's _pair field decides.
        /// </summary>
        public bool IsCorrectPair(MgLastpageObject objToCheck) => _pair == objToCheck;
    }
}
