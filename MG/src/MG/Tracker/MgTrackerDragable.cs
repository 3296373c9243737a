/*
 * Runs a pointer-driven drag and reports it through events. A press that began this frame sets
 * _isDragging, starts DragDropHelpMethods.DragCoroutine with OnDraging and OnEndDrag as callbacks,
 * and raises OnStartDrag. OnDraging raises OnDrag with this instance. OnEndDrag stops that
 * coroutine, clears _isDragging and raises OnDragDrop. SetValue here only stores the value;
 * subclasses use duration and OnComplete.
 */
using System;
using DG.Tweening;
using MG.Base;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using Utilities;

namespace MG.Tracker
{
    public class MgTrackerDragable : MonoBehaviour, IPointerDownHandler
    {
        protected DragableProperties _properties;
        public DragableProperties Properties { get => _properties; private set => _properties = value; }
        protected bool _isDragging;

        private Coroutine _dragCoroutine;

        public event Action OnStartDrag;
        public event Action OnDragDrop;
        public event Action<MgTrackerDragable> OnDrag;

        public virtual void Init(DragableProperties properties)
        {
            _properties = properties;
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (Pointer.current.press.wasPressedThisFrame)
            {
                _isDragging = true;
                _dragCoroutine = StartCoroutine(DragDropHelpMethods.DragCoroutine(OnDraging, OnEndDrag, DRAGTYPE.REALDRAG));
                OnStartDrag?.Invoke();
            }
        }

        public virtual void OnDraging(DRAGTYPE type)
        {
            OnDrag?.Invoke(this);
        }

        public virtual void OnEndDrag(DRAGTYPE type)
        {
            // Stops the coroutine that called this method, so no further OnDraging calls arrive
            // for this drag.
            StopCoroutine(_dragCoroutine);
            _isDragging = false;
            OnDragDrop?.Invoke();
        }

        public virtual void SetValue(float value, float duration = 0f, Action OnComplete = null)
        {
            _properties.Value = value;
        }
    }
}
