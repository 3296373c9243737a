/*
 * Implements a draggable puzzle piece. It follows the pointer while dragged and rotates 90 degrees
 * on a left click that involves no drag. When a drag ends, the piece tries each drop zone it
 * overlaps. A zone that accepts it raises OnPuzzlePieceComplete and turns off the piece's raycasts
 * and collider. Leaving the optional area bounded by the two corner transforms stops drag movement
 * until the next press. A random click sound plays on press and at the end of a drag.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using Sirenix.OdinInspector;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Linq;
using Utilities;

namespace MG.SnatchyNote
{
    public class DragObjectPuzzleMG : DragObjectPuzzle, IDragHandler, IEndDragHandler, IPointerUpHandler
    {
        [SerializeField] private List<AudioClip> clickSounds;
        [SerializeField] protected float startRotation = 0;
        [SerializeField] private Transform _bottomRightCorner;
        [SerializeField] private Transform _topLeftCorner;
        
        internal event Action<DragObjectPuzzleMG, DropZonePuzzleMG> OnPuzzlePieceComplete;
        
        private bool _isDragging;
        private bool _pointerDowned;
        
        public override void CheckBehavior()
        {
            // The first overlapped zone whose CheckObject accepts this piece wins. Each overlapped
            // object must carry a DropZonePuzzleMG.
            foreach (var item in _intersections)
            {
                var dropZone = item.GetComponent<DropZonePuzzleMG>();

                if (dropZone.CheckObject(this))
                {
                    RaiseOnPuzzlePieceComplete(dropZone);
                    GetComponent<Image>().raycastTarget = false;
                    GetComponent<BoxCollider2D>().enabled = false;
                    return;
                } 
            }

            // With no accepting zone, the piece goes back under its current layer. SetParent keeps
            // its world position.
            if (_currentLayer)
            {
                this.transform.SetParent(_currentLayer);
            }
        }

        public void RaiseOnPuzzlePieceComplete(DropZonePuzzleMG current)
        {
            OnPuzzlePieceComplete?.Invoke(this, current);
        }
        
        public void Rotate()
        {
            this.transform.Rotate(Vector3.forward, 90);
        }

        public virtual void ResetPosition()
        {
            if (_currentLayer)
            {
                this.transform.SetParent(_currentLayer);
            }
            // Restores the start position and rotation, and re-enables the input that
            // CheckBehavior turned off.
            transform.localPosition = _startCoordinates;
            transform.localEulerAngles = new Vector3(0, 0, startRotation);
            GetComponent<Image>().raycastTarget = true;
            GetComponent<BoxCollider2D>().enabled = true;
            enabled = true;
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            _pointerDowned = true;
            PlayRandomSound();
        }

        private void PlayRandomSound()
        {
            if (!clickSounds.Any())
            {
                return;
            }

            clickSounds.Shuffle();
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(clickSounds.First(), false, 1f, 1f);
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            // This flag is set before the press check. OnPointerUp runs before OnEndDrag clears
            // it, so any drag blocks the rotate-on-click.
            _isDragging = true;

            // Once the pointer has left the bounds, drag events are ignored until the next pointer
            // down.
            if (!_pointerDowned)
            {
                return;
            }
            
            if (_dragLayer)
            {
                this.transform.SetParent(_dragLayer);
            }

            var pointerPosition = DragDropHelpMethods.GetPointerPosition();
            transform.position = pointerPosition;

            if (_bottomRightCorner != null && _topLeftCorner != null)
            {
                var topLeft = (Vector2)_topLeftCorner.position;
                var botRight = (Vector2)_bottomRightCorner.position;
                // The piece has already moved to this position, so leaving the bounds blocks only
                // later drag events. For example, with corners at (0,10) and (10,0), a pointer at
                // (5,5) is inside and a pointer at (12,5) ends drag movement.
                if (!(pointerPosition.x > topLeft.x && pointerPosition.x < botRight.x &&
                      pointerPosition.y < topLeft.y && pointerPosition.y > botRight.y))
                {
                    _pointerDowned = false;
                }
            }
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            // Rotation happens only on a left click with no drag in progress.
            if (eventData.button == PointerEventData.InputButton.Left && !_isDragging)
                Rotate();
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            PlayRandomSound();
            
            _isDragging = false;

            CheckBehavior();
        }
    }   
}
