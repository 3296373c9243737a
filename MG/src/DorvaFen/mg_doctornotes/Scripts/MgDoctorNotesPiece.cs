/*
 * A selectable note piece. A click shows its highlight with the select sprite, records the current
 * world position and raises OnDragStart with itself. Callers can later swap the highlight to the
 * wrong sprite and call ReturnToStartPosition. That method tweens back to the recorded position
 * and, once the tween completes, re-enables raycasts and hides the highlight.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DorvaFen.mg_doctornotes.Scripts
{
    public class MgDoctorNotesPiece : PointerEventsHandler
    {
        [SerializeField] private Image _image;
        [SerializeField] private Image _highlight;
        [SerializeField] private Sprite _selectLight;
        [SerializeField] private Sprite _wrongLight;
        
        private Vector2 _startPosition;
        
        public Action<MgDoctorNotesPiece> OnDragStart;

        public void SetRaycastTargetState(bool state)
        {
            _image.raycastTarget = state;
        }

        public override void OnPointerClick(PointerEventData eventData)
        {
            base.OnPointerClick(eventData);
            
            if (_highlight != null)
            {
                _highlight.gameObject.SetActive(true);
                _highlight.sprite = _selectLight;
            }
            
            // Captured on every click, so ReturnToStartPosition goes back to where the piece was
            // at its latest click.
            _startPosition = transform.position;
            OnDragStart?.Invoke(this);
        }

        public void SetHighlightState(bool state)
        {
            if (_highlight != null)
            {
                _highlight.gameObject.SetActive(state);
            }
        }
        
        public void PlayWrongAnimation()
        {
            if (_highlight == null || _wrongLight == null)
            {
                return;
            }
            
            // Only the sprite changes here; the highlight keeps whatever active state it already
            // had.
            _highlight.sprite = _wrongLight;
        }

        public void ReturnToStartPosition(float tweenTime, Action onComplete = null)
        {
            transform.DOMove(_startPosition, tweenTime).OnComplete(() =>
            {
                _image.raycastTarget = true;
                SetHighlightState(false);

                onComplete?.Invoke();
            });
        }
    }
}
