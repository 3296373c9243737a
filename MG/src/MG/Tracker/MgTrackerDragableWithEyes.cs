/*
 * A tracker handle that moves along an arc around a center point, turns its angle into a value
 * from 0 to 1, and moves a pupil transform to match. Init measures the radius from the handle's
 * start position, converts the top and bottom marker positions into angles from 0 to 360 measured
 * from +x, and orders them so the minimum is the smaller one. Dragging turns the pointer into the
 * same kind of angle and ignores it outside that range; otherwise it sets the value, the pupil and
 * the position, then calls the base drag handling. SetValue runs the same mapping backwards and
 * tweens the handle there.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
namespace MG.Tracker
{

    public class MgTrackerDragableWithEyes : MgTrackerDragable
    {
        [SerializeField] private Transform _center;
        [SerializeField] private Transform _pupil;
        /// <summary>
        /// Two pupil settings: a value of 0 maps to the second entry and a value of 1 maps to the
        /// first.
        /// </summary>
        [SerializeField] private float[]   _minMax = new float[2];

        private float _distanceFromCenter;
        private float _minAngle;
        private float _maxAngle;

        public override void Init(DragableProperties properties)
        {
            base.Init(properties);
            // The radius is fixed here, so the handle stays on this circle while it is dragged.
            _distanceFromCenter = Vector3.Distance(_center.position, transform.position);
            
            _maxAngle = Vector3.Angle(_properties.TopPosition.position - _center.position, Vector3.right);
            _minAngle = Vector3.Angle(_properties.BottomPosition.position - _center.position, Vector3.right);

            // Vector3.Angle only returns 0 to 180, so a point below the center is mirrored into
            // 180 to 360; for example, a marker straight below gives 90, which becomes 270.
            if (_properties.TopPosition.position.y - _center.position.y < 0)
            {
                _maxAngle = 360 - _maxAngle;
            }
            
            if (_properties.BottomPosition.position.y - _center.position.y < 0)
            {
                _minAngle = 360 - _minAngle;
            }

            // After the swap the minimum is never larger than the maximum, which the range check
            // and the value formula both rely on.
            if (_minAngle > _maxAngle)
            {
                float temp = _minAngle;
                _minAngle = _maxAngle;
                _maxAngle = temp;
            }
        }

        public override void OnDraging(DRAGTYPE type)
        {
            if (!_isDragging)
                return;
            
            float angle = Vector2.Angle(DragDropHelpMethods.GetPointerPosition()-(Vector2)_center.position, Vector2.right);
            if (DragDropHelpMethods.GetPointerPosition().y - _center.position.y < 0)
            {
                angle = 360 - angle;
            }
            
            // A pointer outside the arc leaves the handle where it is and also skips the base drag
            // handling.
            if (angle > _maxAngle || angle < _minAngle)
                return;
            
            // For example, with a minimum of 30, a maximum of 150 and the pointer at 60, the value
            // is 30/120 = 0.25.
            _properties.Value = Math.Abs(angle - _minAngle)/Math.Abs(_maxAngle - _minAngle);
            SetPupil(_properties.Value);
            transform.position = GetPositionByAngle(angle);
            
            base.OnDraging(type);
        }

        public override void SetValue(float value, float duration = 0f, Action OnComplete = null)
        {
            _properties.Value = value;
            float angle = _minAngle+(_maxAngle-_minAngle)*value;
            transform.DOMove(GetPositionByAngle(angle), duration).OnComplete(() =>
            {
                OnComplete?.Invoke();
            });
            SetPupil(value);
        }

        private void SetPupil(float value)
        {
            // The value is inverted; for example, settings of -2 and 2 with a value of 0.25 give
            // -2 + 4 × 0.75 = 1.
            float correctValue = _minMax[0] + (_minMax[1]-_minMax[0])*(1-value);
            switch (_properties.Type)
            {
                case DRAGABLETYPE.X:
                    _pupil.localPosition = new Vector3(correctValue, _pupil.localPosition.y, 0);
                    break;
                case DRAGABLETYPE.Y:
                    _pupil.localPosition = new Vector3(_pupil.localPosition.x, correctValue, 0);
                    break;
                case DRAGABLETYPE.Scale:
                    // Scale mode changes only the x scale of the pupil.
                    _pupil.localScale = new Vector3(correctValue, _pupil.localScale.y,0);
                    break;
                default:
                    break;
            }
        }

        private Vector2 GetPositionByAngle(float angele)
        {
            // Converts polar to Cartesian: the point at the fixed radius, at this angle in
            // degrees, around the center.
            return new Vector2(
                (float)Math.Cos(angele*Math.PI/180f),
                (float)Math.Sin(angele*Math.PI/180f))*
                _distanceFromCenter + (Vector2)_center.position;
        }
    }
}
