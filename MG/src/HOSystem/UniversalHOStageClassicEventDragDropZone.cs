/*
 * Works as the target zone for one or more drag-drop events and follows their completion state.
 * Each event registers through Init. The zone takes input only while it is unlocked and has
 * unfinished events, and it plays its completion effects, live or from a saved load, once all of
 * them are complete.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace HOSystem
{
    public class UniversalHOStageClassicEventDragDropZone : AUniversalHOLockedObject
    {
        [SerializeField] protected AdditionalHideEffectsList _completeEffectsList = new AdditionalHideEffectsList();

        /// <summary>
        /// Filled by Init, one entry per call; the zone counts as complete only when every entry is
        /// complete.
        /// </summary>
        private List<UniversalHOStageClassicEventDragDrop> _universalHOStageClassicEventDragDrops = new List<UniversalHOStageClassicEventDragDrop>();

        private CanvasGroup _canvasGroup;
        private Collider2D[] _colliders;

        public void Init(UniversalHOStageClassicEventDragDrop universalHOStageClassicEventDragDrop)
        {
            _universalHOStageClassicEventDragDrops.Add(universalHOStageClassicEventDragDrop);

            _canvasGroup = GetComponent<CanvasGroup>();
            _colliders = GetComponentsInChildren<Collider2D>(true);
        }

        /// <summary>
        /// Returns true when the list is empty, so a zone that no event has registered counts as
        /// complete.
        /// </summary>
        public bool IsCompleted()
        {
            bool isCompleted = true;

            foreach (var item in _universalHOStageClassicEventDragDrops)
            {
                if (!item.IsCompleted) {
                    isCompleted = false;
                    break;
                }
            }

            return isCompleted;
        }

        /// <summary>
        /// The callback always runs, either after the effects or at once, which keeps the caller's
        /// flow going when the zone is not yet complete.
        /// </summary>
        public void TryCompleteInRuntime(MonoBehaviour monoBehaviour, Action functionEnd)
        {
            if (IsCompleted()) {
                ShowCompleteEffects(monoBehaviour, functionEnd);
            }
            else {
                functionEnd?.Invoke();
            }
        }

        public void TryCompleteInLoad()
        {
            if (IsCompleted()) {
                LoadCompleteEffects();
            }
        }

        public override void UpdateInput()
        {
            bool isActiveCanvas = false;

            // As an example, with two registered events of which one is unfinished, the zone stays
            // clickable until both are done or it is locked.
            if (!IsLocked) {
                foreach (var item in _universalHOStageClassicEventDragDrops)
                {
                    if (!item.IsCompleted) {
                        isActiveCanvas = true;
                    }
                }
            }
            _canvasGroup.blocksRaycasts = isActiveCanvas;

            for (int i = 0; i < _colliders.Length; i++)
            {
                _colliders[i].enabled = isActiveCanvas;
            }
        }

        public void ShowCompleteEffects(MonoBehaviour monoBehaviour, Action functionEnd)
        {
            _completeEffectsList.Show(monoBehaviour, null, true, functionEnd);
        }

        public void LoadCompleteEffects()
        {
            _completeEffectsList.Load();
        }
    }
}
