/*
 * Moves a handle along a polyline given by CurvePositions, with Value as the fraction of the
 * polyline's length covered, from 0 at the first point to 1 at the last. Init must run first: it
 * precomputes each segment's vector and length and each point's cumulative fraction. During a
 * drag, OnDraging projects the pointer onto the current segment, moves to a neighbouring segment
 * when the result leaves its range, clamps it, and pins the handle to a corner when the pointer
 * lies outside that corner. SetValue goes the other way: it finds the segment for a value and
 * tweens the handle to the matching point.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Serialization;

namespace MG.Tracker
{
    public class MgTrackerDragableWithCurve : MgTrackerDragable
    {
        /// <summary>
        /// Total polyline length in local units; every value is a distance divided by this.
        /// </summary>
        private float _fullDistance;
        private float[] _distances;
        /// <summary>
        /// Segment vectors in local space: _axis[i] runs from point i to point i+1.
        /// </summary>
        private Vector2[] _axis;
        /// <summary>
        /// Slope dy/dx of each segment.
        /// </summary>
        private float[] _ks;

        /// <summary>
        /// Index of the segment the handle is on, between points _currentPoints and _currentPoints
        /// + 1.
        /// </summary>
        private int _currentPoints;
        /// <summary>
        /// One entry per point: the fraction of the total length before that point.
        /// </summary>
        private float[] _borderValues;

        public override void Init(DragableProperties properties)
        {
            _properties = properties;
            _fullDistance = 0;

            Transform[] points = _properties.CurvePositions;
            // Arrays have one entry per segment, so at least two points are needed.
            _distances = new float[points.Length - 1];
            _ks = new float[points.Length - 1];
            _axis = new Vector2[points.Length - 1];

            for (int i = 0; i < points.Length - 1; i++)
            {
                Vector2 current = points[i].localPosition;
                Vector2 next = points[i + 1].localPosition;
                _axis[i] = next - current;
                _ks[i] = _axis[i][1] / _axis[i][0];

                _distances[i] = Vector2.Distance(current, next);
                _fullDistance += Vector2.Distance(current, next);
            }

            float currentDistance = 0;
            _borderValues = new float[points.Length];
            for (int i = 0; i < points.Length; i++)
            {
                // Example: segment lengths 3 and 1 give border values 0, 0.75 and 1.
                _borderValues[i] = currentDistance / _fullDistance;
                if (i < points.Length - 1)
                {
                    currentDistance += _distances[i];
                }
            }
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            base.OnPointerDown(eventData);
        }

        public override void OnDraging(DRAGTYPE type)
        {
            // Calls that arrive after the drag ended leave position and value unchanged.
            if (!_isDragging)
            {
                return;
            }

            Vector2 origin = _properties.CurvePositions[_currentPoints].position;
            // The second line passes through the pointer along the segment's perpendicular, so the
            // intersection is the pointer's projection onto the segment's line.
            bool success =
                LineLineIntersection(
                    out Vector3 point,
                    origin,
                    _axis[_currentPoints],
                    DragDropHelpMethods.GetPointerPosition(),
                    Vector2.Perpendicular(_axis[_currentPoints]) * 1000
                );

            float value = GetValue(point);

            // Moves at most one segment back and one forward per call. The length check keeps
            // _currentPoints + 1 a valid point index.
            if (value < _borderValues[_currentPoints] && _currentPoints != 0)
            {
                _currentPoints--;
            }
            if (_borderValues.Length > _currentPoints + 2 && value > _borderValues[_currentPoints + 1])
            {
                _currentPoints++;
            }

            if (success)
            {
                // Clamps the projection to the ends of the current segment, using their stored
                // fractions and positions.
                if (value > _borderValues[_currentPoints + 1])
                {
                    value = _borderValues[_currentPoints + 1];
                    point = _properties.CurvePositions[_currentPoints + 1].position;
                }

                if (value <= _borderValues[_currentPoints])
                {
                    value = _borderValues[_currentPoints];
                    point = _properties.CurvePositions[_currentPoints].position;
                }

                // Checks the two ends of the current segment, skipping the first and last points
                // of the polyline, where no corner exists.
                for (int i = _currentPoints; i < _currentPoints + 2; i++)
                {
                    if (i <= 0 || i >= _borderValues.Length - 1)
                    {
                        continue;
                    }

                    // Pointer offset from the corner. A zero offset gives NaN components, which
                    // fail the comparison below, so no snap happens.
                    Vector2 mousePos = DragDropHelpMethods.GetPointerPosition() - (Vector2)_properties.CurvePositions[i].position;
                    Vector2 directionUp = Vector2.Perpendicular(_axis[i - 1]);
                    Vector2 directionDown = Vector2.Perpendicular(_axis[i]);

                    // When the direction of travel reverses in x or y at this corner, both normals
                    // are flipped.
                    if ((_axis[i - 1].x >= 0 && _axis[i].x < 0) || (_axis[i - 1].y <= 0 && _axis[i].y > 0))
                    {
                        directionUp = -directionUp;
                        directionDown = -directionDown;
                    }

                    // Unit vectors, so their y and x act as sine and cosine of each direction's
                    // angle.
                    float[] ys = new float[] {
                        directionUp.y / directionUp.magnitude,
                        directionDown.y / directionDown.magnitude,
                        mousePos.y / mousePos.magnitude
                    };
                    float[] xs = new float[] {
                        directionUp.x / directionUp.magnitude,
                        directionDown.x / directionDown.magnitude,
                        mousePos.x / mousePos.magnitude
                    };
                    float[] answers = new float[3];

                    // Turns each unit vector into an angle in [0, 2π). Example: x = -0.6, y = 0.8
                    // gives asin 0.927, then π - 0.927 = 2.214. x = 0.6, y = -0.8 gives acos
                    // 0.927, then 2π - 0.927 = 5.356.
                    for (int q = 0; q < 3; q++)
                    {
                        float y = ys[q];
                        float x = xs[q];

                        double AnswerX = Math.Asin(y);
                        double AnswerY = Math.Acos(x);
                        answers[q] = AnswerX >= 0 ? (float)AnswerX : (float)AnswerY;

                        if (x == 0)
                        {
                            answers[q] = (float)Math.Abs(AnswerX);
                        }

                        if (y >= 0 && x < 0)
                        {
                            answers[q] = Mathf.PI - answers[q];
                        }
                        else if (y < 0)
                        {
                            answers[q] = Mathf.PI * 2 - answers[q];
                        }
                    }

                    float min = Math.Min(answers[0], answers[1]);
                    float max = Math.Max(answers[0], answers[1]);

                    // A pointer direction strictly between the two normals' angles is outside the
                    // corner, so the handle is pinned to that point.
                    if (min < answers[2] && answers[2] < max)
                    {
                        value = _borderValues[i];
                        point = _properties.CurvePositions[i].position;
                    }
                }

                transform.position = point;
                _properties.Value = value;
            }

            // Raises OnDrag even when no intersection was found.
            base.OnDraging(type);
        }

        /// <summary>
        /// Example: segment lengths 3 and 1 with value 0.5. Segment 0 already reaches 0.75 ≥ 0.5,
        /// so currentDistance resets to 0. Remaining length is 4 × 0.5 = 2, so the target is point
        /// 0 plus 2/3 of _axis[0].
        /// </summary>
        public override void SetValue(float value, float duration = 0, Action OnComplete = null)
        {
            Transform[] points = _properties.CurvePositions;
            // Stores Value before the position is computed. Also sets _currentPoints, so a later
            // drag starts from this segment.
            base.SetValue(value, duration, OnComplete);

            float currentDistance = 0;
            for (int i = 0; i < _distances.Length; i++)
            {
                currentDistance += _distances[i];
                if (currentDistance / _fullDistance >= value)
                {
                    currentDistance -= _distances[i];
                    _currentPoints = i;
                    break;
                }
            }

            float remainingDistance = _fullDistance * value - currentDistance;
            float multiplier = remainingDistance / _distances[_currentPoints];
            Vector2 newPosition = (Vector2)points[_currentPoints].localPosition + _axis[_currentPoints] * multiplier;

            transform.DOLocalMove(newPosition, duration).OnComplete(() =>
            {
                OnComplete?.Invoke();
            });
        }

        /// <summary>
        /// Turns a point on the current segment's line into a fraction. The offset from the
        /// segment's start is converted into the parent's local space to match _fullDistance. Its
        /// length is added to the start's fraction, or subtracted when the offset points against
        /// the segment. Example: border 0.75, total 4, offset 0.5 along the segment gives 0.875;
        /// against it gives 0.625.
        /// </summary>
        private float GetValue(Vector2 currentPosition)
        {
            Vector2 origin = _properties.CurvePositions[_currentPoints].position;
            Transform parent = _properties.CurvePositions[_currentPoints].parent;
            Vector2 currentDirection = currentPosition - origin;
            if (parent != null)
            {
                currentDirection = parent.InverseTransformVector(currentDirection);
            }
            float distance = currentDirection.magnitude;
            float fillFactor = _borderValues[_currentPoints] + (distance / _fullDistance);

            // A sign mismatch on either axis counts as pointing against the segment.
            if ((_axis[_currentPoints].x < 0 && currentDirection.x > 0) ||
                (_axis[_currentPoints].x > 0 && currentDirection.x < 0) ||
                (_axis[_currentPoints].y < 0 && currentDirection.y > 0) ||
                (_axis[_currentPoints].y > 0 && currentDirection.y < 0))
            {
                fillFactor = _borderValues[_currentPoints] - (distance / _fullDistance);
            }

            return fillFactor;
        }

        /// <summary>
        /// Intersects two infinite lines given as point plus direction and writes the point on the
        /// first line. Returns false with Vector3.zero when the lines are not coplanar or are close
        /// to parallel.
        /// </summary>
        public static bool LineLineIntersection(out Vector3 intersection, Vector3 linePoint1,
           Vector3 lineVec1, Vector3 linePoint2, Vector3 lineVec2)
        {
            Vector3 lineVec3 = linePoint2 - linePoint1;
            Vector3 crossVec1and2 = Vector3.Cross(lineVec1, lineVec2);
            Vector3 crossVec3and2 = Vector3.Cross(lineVec3, lineVec2);

            // The first test checks the lines share a plane; the second rejects near-parallel
            // directions, whose cross product is close to zero.
            if (Mathf.Abs(Vector3.Dot(lineVec3, crossVec1and2)) < 0.0001f && crossVec1and2.sqrMagnitude > 0.0001f)
            {
                float s = Vector3.Dot(crossVec3and2, crossVec1and2) / crossVec1and2.sqrMagnitude;
                intersection = linePoint1 + (lineVec1 * s);
                return true;
            }
            else
            {
                intersection = Vector3.zero;
                return false;
            }
        }
    }
}
