/*
 * A clickable puzzle piece that stores its target slot, its current slot, a CanvasGroup that is
 * faded during swaps and an object shown while it is selected. A pointer click locks input with
 * the piece as the key and raises OnClick.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace MG.BookShelf
{
    public class SwapObject : MonoBehaviour , IPointerClickHandler
    {
        [SerializeField] private int _rightPosition;
        [SerializeField] private int _currentPosition;
        [SerializeField] private CanvasGroup _fade;
        [SerializeField] private GameObject _add;
        public int RightPosition { get => _rightPosition; set => _rightPosition = value; }
        public int CurrentPosition { get => _currentPosition; set => _currentPosition = value; }
        public CanvasGroup Fade { get => _fade; set => _fade = value; }
        public GameObject Add { get => _add; set => _add = value; }
        public event Action<SwapObject> OnClick;

        public void OnPointerClick(PointerEventData eventData)
        {
            // The OnClick subscriber has to release this lock with the same object.
            LockController.Instance.Lock(this);
            OnClick?.Invoke(this);
        }
    }
}
