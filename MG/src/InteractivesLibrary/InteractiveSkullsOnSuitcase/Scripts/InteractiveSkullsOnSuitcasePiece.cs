using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

namespace InteractivesLibrary.InteractiveSkullsOnSuitcase.Scripts
{
    /// <summary>
    /// Piece that reports a click through a settable callback, so its owner can also clear it, and
    /// turns itself 180 degrees around Z with a DOTween tween.
    /// </summary>
    public class InteractiveSkullsOnSuitcasePiece : PointerEventsHandler
    {
        [SerializeField] private Transform[] _transforms;
        
        private const int ROTATION_ANGLE = 180;

        public Action OnRotationStart { get; set; }
        public Transform[] GetTransforms => _transforms;
        
        public override void OnPointerClick(PointerEventData eventData)
        {
            OnRotationStart?.Invoke();
        }

        public void Rotate(float duration, Action onComplete = null)
        {
            // The target is relative to the current Z angle, so each call turns another 180
            // degrees, for example from 0 to -180 and then to -360.
            transform.DORotate(new Vector3(0, 0, transform.rotation.eulerAngles.z - ROTATION_ANGLE), duration)
                .OnComplete(() => { onComplete?.Invoke(); });
        }
    }
}
