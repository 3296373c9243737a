/*
 * Implements a draggable card that moves toward the pointer while its stage runs a drag. It also
 * keeps a count of the zone triggers it currently overlaps. A press records the offset between
 * pointer and card and hands the card to the stage, which then calls UpdateObjectPosition on every
 * drag step. Each step closes part of the gap to the pointer and returns the gap's length, and the
 * stage compares that length with its own limit.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

namespace MG.Gettingaccesscard
{
    public class MmgGettingaccesscardItem : MonoBehaviour, IPointerDownHandler
    {
        /// <summary>
        /// Zones raise and lower this count as the card's collider enters and leaves them. It is
        /// not serialized, so the stage resets it to zero in its Init.
        /// </summary>
        [NonSerialized] public int InsideZoneCounter;
        
        public bool IsInsideZone => InsideZoneCounter > 0;
        public DRAGTYPE DragType;

        [SerializeField] private float _moveSpeed = 50f;

        private Vector3 _startDeltaCursorPosition;
        private Vector3 PointerPosition => DragDropHelpMethods.GetPointerPosition();

        private MmgGettingaccesscardStage mmgGettingaccesscardStage;

        [SerializeField] private AudioClip _startDragSound;

        public void Init(MmgGettingaccesscardStage mmgGettingaccesscardStage)
        {
            this.mmgGettingaccesscardStage = mmgGettingaccesscardStage;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // Keeping the press offset stops the card's pivot from jumping under the cursor when
            // the drag starts.
            _startDeltaCursorPosition = PointerPosition - transform.position;
            if (_startDragSound != null)
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(_startDragSound);
            mmgGettingaccesscardStage.StartDrag(this);
        }

        public void OnStopDrag(DRAGTYPE dragType)
        {
        }

        public float UpdateObjectPosition(DRAGTYPE dragType)
        {
            // The gap is measured before the move, so the returned length is the lag at the start
            // of this step. Example: deltaTime 0.02 and speed 50 give a factor of 1 and close the
            // whole gap, while at about 0.0167 the card covers roughly 83% of it.
            Vector3 deltaPosition = PointerPosition - transform.position - _startDeltaCursorPosition;
            Vector3 positionOffset = deltaPosition * Time.deltaTime * _moveSpeed;
            transform.position += positionOffset;
            return deltaPosition.magnitude;
        }
    }
}
