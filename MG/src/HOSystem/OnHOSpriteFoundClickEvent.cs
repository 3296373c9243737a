/*
 * Turns a press on a hidden object into a found report to HOManager, optionally after playing hide
 * effects. A press is ignored while IsClickAvailable is false, but TaskFound itself does not check
 * the flag. The found path first hides the listed companion objects. It then either starts the
 * effects and reports at once, or reports only when the effects signal their end.
 * LoadAdditionalHideEffects jumps the same objects and effects to their final state without
 * playing anything or reporting.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace HOSystem
{
    public class OnHOSpriteFoundClickEvent : MonoBehaviour, IPointerDownHandler
    {
        /// <summary>
        /// Gates only pointer presses; a direct call to TaskFound still reports the find while this
        /// is false.
        /// </summary>
        [SerializeField]
        bool _isClickAvailable = true;
        public bool IsClickAvailable { get => _isClickAvailable; set => _isClickAvailable = value; }

        /// <summary>
        /// The default reports only after the hide effects finish; Standart starts them and reports
        /// within the same call.
        /// </summary>
        [SerializeField]
        FoundType foundType = FoundType.AdditionalHideEffectFirstlyThenTaskFound;

        public enum FoundType
        {
            Standart,
            AdditionalHideEffectFirstlyThenTaskFound
        }

        public List<GameObject> disableAfterFoundObjects;

        /// <summary>
        /// When set, this single effect is used and the AdditionalHideEffects array is ignored.
        /// </summary>
        [SerializeReferenceButton]
        [SerializeReference]
        public AdditionalHideEffectBase AdditionalHideEffect;

        [SerializeReferenceButton]
        [SerializeReference]
        public AdditionalHideEffectBase[] AdditionalHideEffects = new AdditionalHideEffectBase[0];

        public void OnPointerDown(PointerEventData eventData)
        {
            if (_isClickAvailable)
            {
                TaskFound();
            }
        }

        public void TaskFound()
        {
            // Companion objects are switched off before any effect starts, in both modes.
            DisableAfterFoundObjects();
            switch (foundType)
            {
                case FoundType.Standart:
                    ShowAdditionalHideEffects();
                    HOManager.TaskFound(gameObject);
                    break;
                case FoundType.AdditionalHideEffectFirstlyThenTaskFound:
                    // The find reaches HOManager only when the effect chain invokes this callback;
                    // with no effects, that happens immediately.
                    ShowAdditionalHideEffects(() => 
                    { 
                        HOManager.TaskFound(gameObject); 
                    });                    
                    break;
            }
        }

        void DisableAfterFoundObjects()
        {
            for (int i = 0; i < disableAfterFoundObjects.Count; ++i)
            {
                disableAfterFoundObjects[i].SetActive(false);
            }
        }

        private void ShowAdditionalHideEffects(System.Action functionEnd = null)
        {
            if(AdditionalHideEffect != null)
            {
                AdditionalHideEffect.ShowEffect(null, functionEnd);
            }
            else if(AdditionalHideEffects != null && AdditionalHideEffects.Length > 0)
            {
                StartCoroutine(ShowAdditionalHideEffectsCoroutine(functionEnd));
            }
            else
            {
                // With no effects the callback runs at once, so the delayed mode still reports
                // within the same TaskFound call.
                functionEnd?.Invoke();
            }
        }

        IEnumerator ShowAdditionalHideEffectsCoroutine(System.Action functionEnd = null)
        {
            bool isWait = false;
            for (int i = 0; i < AdditionalHideEffects.Length; ++i)
            {
                isWait = true;
                AdditionalHideEffects[i].ShowEffect(null, () => {isWait = false; });
                // Waits until the current effect calls its end callback. An effect that never
                // calls back holds up the following effects and the final report.
                yield return new WaitWhile(() => isWait);
            }

            functionEnd?.Invoke();
        }

        public void LoadAdditionalHideEffects()
        {
            DisableAfterFoundObjects();

            if(AdditionalHideEffect != null)
            {
                AdditionalHideEffect.SetLastState();
            }
            else if (AdditionalHideEffects != null && AdditionalHideEffects.Length > 0)
            {
                for (int i = 0; i < AdditionalHideEffects.Length; ++i)
                {
                    AdditionalHideEffects[i].SetLastState();
                }
            }
        }
    }
}
