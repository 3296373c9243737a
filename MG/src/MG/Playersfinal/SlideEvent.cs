/*
 * Lets the player drag a handle along the segment from _start to _end and keeps an Animator clip
 * in step with it. Colculations projects the pointer's coordinate on the segment's longer axis
 * onto the segment and leaves the progress in _percent. That percent is snapped to 0 near the
 * start and 0.99 near the end, and it becomes both the clip's normalized time and the value.
 * Reaching either end fires OnChangeValue and runs the matching step list once per arrival. Init
 * must run first, as it picks the axis and caches the collider.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using System;

namespace MG.Playersfinal
{
    public class SlideEvent : MonoBehaviour, IEventBase, IPointerDownHandler, IPointerUpHandler, IPointerMoveHandler
    {
        private float _value;
        public float Value { get { return _value; } set { _value = value; } }

        [SerializeField]
        private Vector2 _start, _end;
        [SerializeField]
        private Animator _animator;

        [SerializeField]
        private List<ActionStep> _onSlideToEnd = new();
        [SerializeField]
        private List<ActionStep> _onSlideToStart = new();
        [SerializeField]
        private List<GameObject> _dependences = new();

        private Collider2D _collider;
        private Vector2 _currentPosition;
        private bool _isSliding;
        private bool _isHorizontal;
        private float _percent;
        private bool _snapFired;

        public event Action<IEventBase> OnChangeValue;

        public void Init()
        {
            _isHorizontal = Math.Abs(_start.x - _end.x) > Math.Abs(_start.y - _end.y);
            _currentPosition = transform.position;
            _collider = GetComponent<Collider2D>();
        }

        public void SetValue(float newValue, Action onComplete= null, bool isLoading = false)
        {
            _value = newValue;
            float distance = Vector2.Distance(_start, _end);
            // MoveTowards stops at _end, so a value above 1 puts the handle at the end, and 0.5
            // lands halfway.
            Vector2 pos = Vector2.MoveTowards(_start, _end, distance * _value);
            transform.position = Colculations(_isHorizontal ? pos.x : pos.y);
            // Colculations has just updated _percent: below 15 the clip time becomes 0 and above
            // 85 it becomes 0.99, so 50 gives 0.5 and 90 gives 0.99. _value keeps the number
            // passed in.
            var nrmValue = (_percent / 100f);
            nrmValue = nrmValue < .15f ? 0 : nrmValue;
            nrmValue = nrmValue > .85f ? .99f : nrmValue;

            var inactiveObjects = new List<bool>();
            var objectPlayAnimation = gameObject;
            // Activates this object and then each parent in turn until the object is active in the
            // hierarchy, recording every previous activeSelf, so the Animator is active when Play
            // is called; the loop after Play restores those objects in the same order.
            while(!gameObject.activeInHierarchy)
            {
                inactiveObjects.Add(objectPlayAnimation.activeSelf);
                objectPlayAnimation.SetActive(true);
                objectPlayAnimation = objectPlayAnimation.transform.parent.gameObject;
            }
            _animator.Play("slide", 0, nrmValue);
            objectPlayAnimation = gameObject;
            for(var i = 0; i < inactiveObjects.Count; i++)
            {
                objectPlayAnimation.SetActive(inactiveObjects[i]);
                objectPlayAnimation = objectPlayAnimation.transform.parent.gameObject;
            }
            OnValueChange(onComplete);
        }

        public float GetValue()
        {
            return _value;
        }

        public void SetInput(bool state)
        {
            _collider.enabled = state;
        }

        public List<GameObject> GetDependencies()
        {
            return _dependences;
        }

        #region Event Handlers Regions

        public void OnPointerDown(PointerEventData pointerEventData)
        {
            _isSliding = true;
            _snapFired = false;
        }

        public void OnPointerUp(PointerEventData pointerEventData)
        {
            _isSliding = false;
            if (!_snapFired)
            {
                // Runs when this drag has not just fired at an end, for example on a release in
                // the middle; for a middle value OnValueChange runs no steps.
                OnChangeValue?.Invoke(this);
                OnValueChange();
            }
            _snapFired = false;
        }

        public void OnPointerMove(PointerEventData pointerEventData)
        {
            if (_isSliding)
            {
                var mousePos = DragDropHelpMethods.GetPointerPosition();
                transform.position = Colculations(_isHorizontal ? mousePos.x : mousePos.y);

                var nrmValue = (_percent / 100f);
                nrmValue = nrmValue < .15f ? 0 : nrmValue;
                nrmValue = nrmValue > .85f ? .99f : nrmValue;
                _animator.Play("slide", 0, nrmValue);
                var previous = _value;
                _value = nrmValue;
                // Only the snapped values 0 and 0.99 count as ends, which is why exact float
                // comparison works here.
                if (_value == 0 || _value == 0.99f)
                {
                    // Staying at the same end fires once; jumping straight to the other end
                    // changes the value and fires again.
                    if (!_snapFired || _value != previous)
                    {
                        _snapFired = true;
                        OnChangeValue?.Invoke(this);
                        OnValueChange();
                    }
                }
                else
                {
                    // Leaving the end zone rearms the snap, so a later return fires again and a
                    // release reports the middle value.
                    _snapFired = false;
                }
            }
        }

        #endregion

        private void OnValueChange(Action onComplete = null)
        {
            // The 0.10 and 0.90 thresholds sit inside the snap zones, so a dragged value is 0,
            // 0.99 or between 0.15 and 0.85; values given to SetValue can fall anywhere.
            if (_value < 0.10f)
            {
                Executor.Execute(_onSlideToStart, null, onComplete);
            }
            else if (_value > 0.90f)
            {
                Executor.Execute(_onSlideToEnd, null, onComplete);
            }
            else
            {
                onComplete?.Invoke();
            }
        }

        /// <summary>
        /// Measures the coordinate from _start, treating anything beyond _start as 0, and moves the
        /// minor axis proportionally. The returned point is clamped to the segment, but _percent is
        /// not and can exceed 100. Example: start (0,0) and end (200,100) with coordinate 50 give
        /// percent 25 and point (50,25), while coordinate 250 gives percent 125 and point
        /// (200,100).
        /// </summary>
        private Vector2 Colculations(float coordinate)
        {
            float newX, newY, deltaX, deltaY, XDifference, YDifference;
            float invert = _start.x > _end.x ? -1 : 1;
            float invertY = _start.y > _end.y ? -1 : 1;
            if (_isHorizontal)
            {
                deltaX = Math.Abs(_start.x - coordinate);
                if (invert > 0 && coordinate < _start.x || invert < 0 && coordinate > _start.x)
                {
                    deltaX = 0;
                }
                XDifference = Math.Abs(_start.x - _end.x);
                YDifference = Math.Abs(_start.y - _end.y);
                _percent = deltaX / (XDifference / 100);
                deltaY = (YDifference / 100) * _percent;
                newX = coordinate;
                newY = _start.y + (deltaY * invertY);
                if (_end.x > _start.x)
                {
                    if (newX > _end.x)
                    {
                        newX = _end.x;
                        newY = _end.y;
                    }
                    else if (newX < _start.x)
                    {
                        newX = _start.x;
                        newY = _start.y;
                    }
                }
                else
                {
                    if (newX > _start.x)
                    {
                        newX = _start.x;
                        newY = _start.y;
                    }
                    else if (newX < _end.x)
                    {
                        newX = _end.x;
                        newY = _end.y;
                    }
                }
            }
            else
            {
                deltaY = Math.Abs(_start.y - coordinate);
                if (invertY > 0 && coordinate < _start.y || invertY < 0 && coordinate > _start.y)
                {
                    deltaY = 0;
                }
                XDifference = Math.Abs(_start.x - _end.x);
                YDifference = Math.Abs(_start.y - _end.y);
                _percent = deltaY / (YDifference / 100);
                deltaX = (XDifference / 100) * _percent;
                newY = coordinate;
                newX = _start.x + (deltaX * invert);

                if (_end.y > _start.y)
                {
                    if (newY > _end.y)
                    {
                        newX = _end.x;
                        newY = _end.y;
                    }
                    else if (newY < _start.y)
                    {
                        newX = _start.x;
                        newY = _start.y;
                    }

                }
                else
                {
                    if (newY > _start.y)
                    {
                        newX = _start.x;
                        newY = _start.y;
                    }
                    else if (newY < _end.y)
                    {
                        newX = _end.x;
                        newY = _end.y;
                    }
                }
            }
            return new Vector2(newX, newY);
        }
    }
}
