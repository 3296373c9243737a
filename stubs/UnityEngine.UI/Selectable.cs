// Stand-in for Unity's uGUI package (UnityEngine.UI selectables: Button, Toggle, Slider); not Unity's code.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour, IPointerDownHandler
    {
        [SerializeField] bool _interactable = true;
        [SerializeField] Graphic _targetGraphic;

        public bool interactable { get => _interactable; set => _interactable = value; }

        // Unassigned, it is the object's own Graphic, as the editor wires it when the component is added.
        public Graphic targetGraphic
        {
            get { if (_targetGraphic == null) _targetGraphic = GetComponent<Graphic>(); return _targetGraphic; }
            set => _targetGraphic = value;
        }

        public Image image { get => targetGraphic as Image; set => targetGraphic = value; }

        /// <summary>Interactable, and no enabled CanvasGroup above turns interaction off.</summary>
        public virtual bool IsInteractable()
        {
            if (!_interactable) return false;
            foreach (var group in GetComponentsInParent<CanvasGroup>())
            {
                if (!group.enabled) continue;
                if (!group.interactable) return false;
                if (group.ignoreParentGroups) break;
            }
            return true;
        }

        /// <summary>A selectable takes the press itself, so its click is not lost to a press handler above it (no pressed look is drawn).</summary>
        public virtual void OnPointerDown(PointerEventData eventData) { }

        protected bool CanPress(PointerEventData eventData) =>
            eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable();
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] ButtonClickedEvent _onClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get => _onClick; set => _onClick = value; }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (CanPress(eventData)) _onClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] bool _isOn;

        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn { get => _isOn; set => Set(value, true); }

        public void SetIsOnWithoutNotify(bool value) => Set(value, false);

        void Set(bool value, bool notify)
        {
            if (_isOn == value) return;
            _isOn = value;
            if (notify) onValueChanged.Invoke(value);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (CanPress(eventData)) isOn = !isOn;
        }
    }

    /// <summary>A slider: pressed or dragged, it takes the value at the pointer's place along its rect, min at the left (or, for a
    /// bottom-to-top one, the bottom), max at the right (top).</summary>
    public class Slider : Selectable, IDragHandler
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        public enum Direction { LeftToRight, BottomToTop }

        [SerializeField] float _minValue;
        [SerializeField] float _maxValue = 1f;
        [SerializeField] float _value;
        [SerializeField] SliderEvent _onValueChanged = new SliderEvent();
        [SerializeField] RectTransform _handleRect;
        [SerializeField] Direction _direction;

        public Direction direction { get => _direction; set => _direction = value; }
        public RectTransform handleRect { get => _handleRect; set => _handleRect = value; }
        public SliderEvent onValueChanged { get => _onValueChanged; set => _onValueChanged = value; }

        // Changing the range re-clamps the value (and reports a change).
        public float minValue { get => _minValue; set { _minValue = value; Set(_value, true); } }
        public float maxValue { get => _maxValue; set { _maxValue = value; Set(_value, true); } }

        public virtual float value { get => _value; set => Set(value, true); }

        public virtual void SetValueWithoutNotify(float input) => Set(input, false);

        protected virtual void Set(float input, bool sendCallback)
        {
            float v = Mathf.Clamp(input, _minValue, _maxValue);
            if (v == _value) return;
            _value = v;
            if (sendCallback) _onValueChanged.Invoke(v);
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            if (CanPress(eventData)) SetFromPointer(eventData);
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (CanPress(eventData)) SetFromPointer(eventData);
        }

        // The pointer's screen point taken into the rect through the camera of the raycaster that the press hit.
        void SetFromPointer(PointerEventData eventData)
        {
            var rect = transform as RectTransform;
            var module = eventData.pointerPressRaycast.module;
            if (rect == null || !RectTransformUtility.ScreenPointToLocalPointInRectangle(rect, eventData.position, module != null ? module.eventCamera : null, out var local)) return;
            var area = rect.rect;
            bool up = _direction == Direction.BottomToTop;
            float size = up ? area.height : area.width;
            if (size > 0) value = Mathf.Lerp(_minValue, _maxValue, (up ? local.y - area.yMin : local.x - area.xMin) / size);
        }
    }
}
