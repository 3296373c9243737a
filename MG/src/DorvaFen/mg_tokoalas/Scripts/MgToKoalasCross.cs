/*
 * A maze crossing that turns a quarter turn when the character passes far enough through it. The
 * character's trigger callbacks call SetEnterPosition on entry and Rotate on exit. Rotate tweens
 * the z rotation by 90 degrees, stores the new angle in the shared CrossAngle and raises
 * OnRotation so a stage can save it. SetRotation restores a saved angle instantly, with no tween
 * or event.
 */
using System;
using DG.Tweening;
using UnityEngine;

namespace DorvaFen.mg_tokoalas.Scripts
{
    [Serializable]
    public class CrossAngle
    {
        [SerializeField] private int _startAngle;
        public int CurrentAngle;

        public int GetStartAngle => _startAngle;
    }

    public class MgToKoalasCross: MonoBehaviour
    {
        [SerializeField] private CrossAngle _crossAngle;
        [SerializeField] private BoxCollider2D _collider;
        
        private const float TWEEN_TIME = 0.2f;
        private const int ROTATION_ANGLE = 90;
        
        private Vector2 _enterPosition;

        public event Action OnRotation;

        public CrossAngle GetCrossAngle => _crossAngle;

        public void SetRotation(int angle)
        {
            _crossAngle.CurrentAngle = angle;
            var eulerAngle = transform.eulerAngles;
            eulerAngle.z = _crossAngle.CurrentAngle;
            transform.eulerAngles = eulerAngle;
        }

        
        public void SetEnterPosition(Vector2 position) =>
            _enterPosition = position;

        public void Rotate(Vector2 exitPosition)
        {
            // Vector2.zero means no entry was recorded, so an exit without a matching entry is
            // ignored.
            if (_enterPosition == Vector2.zero) return;
            // For example, with a collider 2 units wide the exit point must be at least 1 unit
            // from the entry point.
            if (Vector2.Distance(exitPosition, _enterPosition) >= _collider.size.x/2)
            {
                // The angle is read from the transform, which reports 0 to 360, so a z of 270
                // gives 360 and a z of 0 gives 90.
                var angle = Mathf.RoundToInt(transform.eulerAngles.z) + ROTATION_ANGLE;
                transform.DORotate(new Vector3(0, 0, angle), TWEEN_TIME);
                _crossAngle.CurrentAngle = angle;
                OnRotation?.Invoke();
            }

            // Cleared after every exit, so the next rotation needs a fresh entry.
            _enterPosition = Vector2.zero;
        }
        
    }
}
