/*
 * Acts as one clickable item of a sequence event. Each pointer down is forwarded to the owning
 * sequence, which toggles the item's selection and calls back into the effect methods here. Init
 * must run before any click or input update, because it links the sequence, finds the canvas group
 * and puts the item into its deselected state. When the item is disabled, or hidden while its flag
 * is set, it is taken out of the shared selection.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace HOSystem
{
    public class UniversalHOStageClassicEventSequenceObject : AUniversalHOLockedObject, IPointerDownHandler
    {
        [SerializeField] private AdditionalHideEffectsList _selectionEffects = new AdditionalHideEffectsList();
        [SerializeField] private AdditionalHideEffectsList _deselectionEffects = new AdditionalHideEffectsList();
        [SerializeField] private bool _isDeselectAfterHide = true;

        private UniversalHOStageClassicEventSequence _universalHOStageClassicEventSequence;

        private CanvasGroup _canvasGroup;

        /// <summary>
        /// The deselection is done without animation so that a disabled object does not stay in the
        /// shared selection.
        /// </summary>
        private void OnDisable()
        {
            UniversalHOStageClassicEventSequence.DeselectInaciveSelectedObject(this, false);
        }

        public void Init(UniversalHOStageClassicEventSequence universalHOStageClassicEventSequence)
        {
            _universalHOStageClassicEventSequence = universalHOStageClassicEventSequence;
            _canvasGroup = GetComponent<CanvasGroup>();
            // The object starts in its deselected look, with no animation.
            LoadDeselectionEffects();
        }

        public override void UpdateInput()
        {
            // Clicks are blocked while the object is locked or hidden, or once its sequence is
            // complete.
            bool isActiveCanvas = !IsLocked && !IsHidden && !_universalHOStageClassicEventSequence.IsCompleted;
            _canvasGroup.blocksRaycasts = isActiveCanvas;
        }

        public override void SetHiddenState(bool isHidden)
        {
            base.SetHiddenState(isHidden);

            // Hiding an object with this flag set removes it from the selection and plays its
            // deselection effects.
            if (isHidden && _isDeselectAfterHide) {
                UniversalHOStageClassicEventSequence.DeselectInaciveSelectedObject(this, true);
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (_universalHOStageClassicEventSequence != null) {
                _universalHOStageClassicEventSequence.OnSelectObject(this);
            }
            else {
                Debug.LogWarning("Object with name \"" + name + "\" - _universalHOStageClassicEventSequence is null!", this);
            }
        }

        public void ShowSelectionEffects(Action functionEnd)
        {
            // The effects run with the owning sequence as their MonoBehaviour host.
            _selectionEffects.Show(_universalHOStageClassicEventSequence, null, true, functionEnd);
        }

        public void LoadSelectionEffects()
        {
            _selectionEffects.Load();
        }

        public void ShowDeselectionEffects(Action functionEnd)
        {
            _deselectionEffects.Show(_universalHOStageClassicEventSequence, null, true, functionEnd);
        }

        public void LoadDeselectionEffects()
        {
            _deselectionEffects.Load();
        }
    }
}
