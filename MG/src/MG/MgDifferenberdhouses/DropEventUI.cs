/*
 * Makes a draggable UI item that completes an event when it is dropped on its target drop zone.
 * Pointer down hides the shadow, moves the item to the drag layer and starts the drag. Trigger
 * contacts record the drop zones it touches, and CheckBehavior decides on release whether the
 * target was among them. On success the item hides itself and runs the completion steps, then sets
 * its value to 1 and raises OnChangeValue while holding the global lock. SetValue applies a value
 * from outside, running completion or reset steps without raising the event.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Utilities;

namespace MG.MgDifferenberdhouses
{
    [RequireComponent(typeof(Image))]
    [RequireComponent(typeof(UIRaycastHandlerCollider2D))]
    [RequireComponent(typeof(PointerEnterHandler))]
    [RequireComponent(typeof(PolygonCollider2D))]
    [RequireComponent(typeof(Rigidbody2D))]
    public class DropEventUI : DragObjectBase, IEventBase
    {
        [SerializeField] private DropZoneUI _target;
        [SerializeField] private GameObject _shadow;
        [SerializeField] private List<ActionStep> _onComplete;
        [SerializeField] private List<ActionStep> _resetSteps;
        
        public event Action<IEventBase> OnChangeValue;

        private float _value;
        private Image _image;
        private Collider2D _collider;
        private Rigidbody2D _body;

        public void Init()
        {
            _image = GetComponent<Image>();
            _collider = GetComponent<Collider2D>();
            _body = GetComponent<Rigidbody2D>();
            // A kinematic body moves only through its transform, and frozen rotation keeps the
            // item upright during the drag.
            _body.bodyType = RigidbodyType2D.Kinematic;
            _body.constraints = RigidbodyConstraints2D.FreezeRotation;
            _value = 0;
            // Home position that the item returns to after every drop and every SetValue.
            _startPosition = transform.localPosition;
            _target.Init();

            _collider.enabled = true;
        }

        public void SetValue(float newValue, Action onComplete = null, bool isLoading = false)
        {
            // Clears drop contacts and sends the item home even when the value is unchanged.
            _intersections.Clear();
            if (_currentLayer)
            {
                transform.SetParent(_currentLayer);
            }

            transform.localPosition = _startPosition;
            
            if (_value == newValue)
            {
                onComplete?.Invoke();
                return;
            }
            
            _value = newValue;

            // Values above 0.9 count as complete: a value of 1 hides the item and applies the
            // completion steps, while 0 shows it and runs the reset steps.
            if (_value > 0.9f)
            {
                gameObject.SetActive(false);

                if (_shadow != null)
                {
                    _shadow.SetActive(false);
                }
                
                // When loading, the steps go through Executor.Load and the callback runs at once;
                // otherwise the callback waits for Execute to finish.
                if (isLoading)
                {
                    Executor.Load(_onComplete);
                    onComplete?.Invoke();
                }
                else
                {
                    Executor.Execute(_onComplete, onComplete: () =>
                    {
                        onComplete?.Invoke();
                    });
                }
            }
            else
            {
                gameObject.SetActive(true);

                if (_shadow != null)
                {
                    _shadow.SetActive(true);
                }
                Executor.Execute(_resetSteps, onComplete: () =>
                {
                    onComplete?.Invoke();
                });
            }
        }

        public float GetValue()
        {
            return _value;
        }

        public void SetInput(bool state)
        {
            _image.raycastTarget = state;
            _collider.enabled = state;
        }

        public List<GameObject> GetDependencies()
        {
            return null;
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            if (_shadow != null)
            {
                _shadow.SetActive(false);
            }
            
            if (_dragLayer)
            {
                transform.SetParent(_dragLayer);
            }
            
            BaseDragNDrop.StartDrag(this, 0);
        }
        protected override void OnTriggerEnter2D(Collider2D other)
        {
            // Records each drop zone once and ignores other colliders.
            if (other.gameObject.GetComponent<DropZoneUI>() && !_intersections.Exists(x => x == other.gameObject))
            {
                _intersections.Add(other.gameObject);
            }
        }
        
        public override void CheckBehavior()
        {
            // Checks only whether the target was touched, so a drop over several zones still
            // succeeds if one of them is the target.
            if (_intersections.Contains(_target.gameObject))
            {
                // The lock is held until the completion steps end, and _value becomes 1 only then,
                // so a win check during the steps still sees 0.
                LockController.Instance.Lock(this);
                gameObject.SetActive(false);

                Executor.Execute(_onComplete, onComplete: () =>
                {
                    _value = 1;
                    OnChangeValue?.Invoke(this);
                    LockController.Instance.UnLock(this);
                });
            }
            else if (_shadow != null)
            {
                // On a failed drop the shadow shows again, since pointer down hid it.
                _shadow.SetActive(true);
            }

            if (_currentLayer)
            {
                transform.SetParent(_currentLayer);
            }
            transform.localPosition = _startPosition;
        }
    }
}
