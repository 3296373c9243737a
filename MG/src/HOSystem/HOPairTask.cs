/*
 * Serializable data for a task that pairs two objects, each with a highlight object and lists of
 * open and close steps. It also holds effects that play in sequence when the task is completed.
 * ShowCompletedTask plays them one after another on a coroutine hosted by
 * LocationController.Current and calls functionEnd after the last one. LoadCompletedTask jumps
 * straight to the final states instead of playing them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace HOSystem
{
    [Serializable]
    public class HOPairTask
    {
        public string Name;

        public GameObject Object1;
        public GameObject Light1;
        public List<ActionStep> OpenActionSteps1;
        public List<ActionStep> CloseActionSteps1;

        public GameObject Object2;
        public GameObject Light2;
        public List<ActionStep> OpenActionSteps2;
        public List<ActionStep> CloseActionSteps2;

        /// <summary>
        /// SerializeReference lets the array hold instances of different AdditionalHideEffectBase
        /// subclasses.
        /// </summary>
        [SerializeReference]
        [SerializeReferenceButton]
        public AdditionalHideEffectBase[] CompletedTaskEffects = new AdditionalHideEffectBase[0];

        public HOPairTask(string name)
        {
            Name = name;
        }

        public void ShowCompletedTask(Action functionEnd = null)
        {
            if (CompletedTaskEffects != null && CompletedTaskEffects.Length > 0)
            {
                // This plain class cannot start a coroutine itself, so it starts one on the
                // current LocationController.
                LocationController.Current.StartCoroutine(ShowCompletedTaskCoroutine(functionEnd));
            }
            else
            {
                // With no effects, the callback runs immediately in the same call.
                if(functionEnd != null)
                {
                    functionEnd();
                }
            }
        }

        private IEnumerator ShowCompletedTaskCoroutine(Action functionEnd)
        {
            bool isWait = false;
            for (int i = 0; i < CompletedTaskEffects.Length; i++)
            {
                // The flag is set before ShowEffect, so an effect that finishes synchronously
                // clears it and the wait ends at once. Each effect waits for the previous one to
                // finish.
                isWait = true;
                CompletedTaskEffects[i].ShowEffect(null, ()=> { isWait = false; });
                yield return new WaitWhile(() => { return isWait; });
            }

            if (functionEnd != null)
            {
                functionEnd();
            }
        }

        public void LoadCompletedTask()
        {
            if (CompletedTaskEffects != null && CompletedTaskEffects.Length > 0)
            {
                for (int i = 0; i < CompletedTaskEffects.Length; i++)
                {
                    // SetLastState applies each effect's end state without playing it.
                    CompletedTaskEffects[i].SetLastState();
                }
            }

            // Each paired object's OnHOSpriteFoundClickEvent, when present, also restores its hide
            // effects.
            var ss = Object1.GetComponent<OnHOSpriteFoundClickEvent>();
            if (ss != null)
            {
                ss.LoadAdditionalHideEffects();
            }

            var ss1 = Object2.GetComponent<OnHOSpriteFoundClickEvent>();
            if (ss1 != null)
            {
                ss1.LoadAdditionalHideEffects();
            }
        }
    }
}
