/*
 * Holds one puzzle item and tracks whether it is the slot's target item at the target rotation.
 * Assigning ItemInSlot recomputes that state. A solved slot also disables its selection
 * controller, and SetSelected drives that same controller's visuals. Clicks reach the UI through
 * the event system and are passed on through OnMouseClick.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace MG.SecretInformation
{
    public class MgSecretInformationSlot : MonoBehaviour, IPointerClickHandler
    {
        /// <summary>
        /// Rotations within 0.01 degrees of the target count as matching.
        /// </summary>
        private const float TARGET_ROTATION_TOLERANCE = 0.01f;

        [SerializeField]
        private SelectionController _selectionController;
        [SerializeField]
        private MgSecretInformationItem _targetItem;
        [SerializeField]
        private float _targetRotation;

        private MgSecretInformationItem _itemInSlot;
        private bool _isCorrect;

        public event Action<MgSecretInformationSlot> OnMouseClick;

        public MgSecretInformationItem TargetItem => _targetItem;
        public float TargetRotation => _targetRotation;
        public MgSecretInformationItem ItemInSlot 
        {
            get => _itemInSlot;
            // Assigning any value, including null when the slot empties, re-evaluates correctness
            // at once.
            set
            {
                _itemInSlot = value;
                UpdateCorrectState();
            }
        }

        public bool IsCorrectState => _isCorrect;

        public bool IsRotatedCorrectly(MgSecretInformationItem item)
        {
            // Second test catches the wrap case, e.g. target 350 and rotation -10 give -10 + 10 =
            // 0.
            return Math.Abs(item.Rotation - _targetRotation) < TARGET_ROTATION_TOLERANCE ||
                   // 350 ~ -10 etc
                   Math.Abs(item.Rotation + (360 - _targetRotation)) < TARGET_ROTATION_TOLERANCE ||
                   Math.Abs(Mathf.DeltaAngle(item.Rotation, _targetRotation)) < TARGET_ROTATION_TOLERANCE;
        }

        public void UpdateCorrectState()
        {
            // Short-circuit means the rotation is checked only when the target item is in the
            // slot.
            _isCorrect = _itemInSlot == _targetItem && IsRotatedCorrectly(_itemInSlot);
            // A correctly filled slot stops accepting selection.
            _selectionController.enabled = !_isCorrect;
        }

        public void SetSelected(bool isSelected, bool useAnim = true)
        {
            _selectionController.SetSelected(isSelected, useAnim);
        }

        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
            OnMouseClick?.Invoke(this);
        }
    }
}
