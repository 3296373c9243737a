/*
 * A tracker handle that turns in place to face the pointer instead of moving, and reads its value
 * from where its rotation lies between two limit rotations. Each limit is the rotation that turns
 * the direction towards the top or bottom marker onto +y. Dragging and SetValue both compare only
 * the z parts of these quaternions.
 */
using System;
using DG.Tweening;
using UnityEngine.EventSystems;
using UnityEngine;
using UnityEngine.UIElements;

namespace MG.Tracker
{
    public class MgTrackerDragableWithRotation : MgTrackerDragable
    {
        private Quaternion _minrotation;
        private Quaternion _maxrotation;

        /// <summary>
        /// The limits are recomputed on every press and on SetValue, from the current target
        /// positions relative to the handle.
        /// </summary>
        public override void OnPointerDown(PointerEventData eventData)
        {
            UpdateLimits();
            
            base.OnPointerDown(eventData);
        }

        private void UpdateLimits()
        {
            // For a pure z rotation by an angle θ, the quaternion's z is sin(θ/2), so z grows with
            // the angle within a half turn; for example, 90° gives about 0.707.
            _maxrotation = Quaternion.FromToRotation(_properties.TopPosition.position - transform.position, new Vector3(0,1));
            _minrotation = Quaternion.FromToRotation(_properties.BottomPosition.position - transform.position, new Vector3(0,1));
        }

        public override void OnDraging(DRAGTYPE type)
        {
            if (!_isDragging)
                return;
            Quaternion quaternion = Quaternion.FromToRotation(DragDropHelpMethods.GetPointerPosition() - (Vector2)transform.position, new Vector3(0,1));
            // A pointer beyond either limit is clamped to that limit's rotation.
            if (quaternion.z > _maxrotation.z)
            {
                quaternion = _maxrotation;
            }
            else if (quaternion.z < _minrotation.z)
            {
                quaternion = _minrotation;
            }
            
            // The value is where z lies between the two limits; for example, limits of -0.5 and
            // 0.5 with z at 0 give 0.5.
            _properties.Value = Math.Abs(quaternion.z - _minrotation.z)/Math.Abs(_maxrotation.z - _minrotation.z);
            
            // For a pure z rotation, negating z gives the inverse rotation, which turns +y onto
            // the pointer direction, so the handle's up axis faces the pointer.
            quaternion.z = -quaternion.z;
            transform.rotation = quaternion;
            
            base.OnDraging(type);
        }

        public override void SetValue(float value, float duration = 0f, Action OnComplete = null)
        {
            // The base SetValue runs first, and then the limits are recomputed from the current
            // marker positions.
            base.SetValue(value, duration, OnComplete);
            UpdateLimits();
            // This undoes z = sin(θ/2) through θ = 2·asin(z); the clamp keeps asin inside its
            // domain. For example, z = 0.5 gives 60°, which is applied as -60 to match the sign
            // flip in OnDraging.
            float angele = 2f * Mathf.Asin(Mathf.Clamp(_minrotation.z+(_maxrotation.z-_minrotation.z)*value, -1f, 1f)) * Mathf.Rad2Deg;
            angele = -angele;
            transform.DOLocalRotate(new Vector3(0,0,angele), duration);
        }
    }
}
