/*
 * Lets the player drag a wired object and drop it onto one of several fixed slots, each paired
 * with a rotating object. A press starts a drag coroutine that makes the object follow the
 * pointer. On release it snaps to the first slot in range whose rotating object no other drag
 * object holds, or tweens back home. Every move is written to the stage through SaveDragPosition,
 * where -1 means at start, and SetPositionAndAngle rebuilds the placement from that saved id. The
 * collider is on only while the object sits in a slot, so sign objects detect it, and mark it
 * Connected, only there.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

namespace MG.Doorbreaking
{
    [RequireComponent(typeof(CanvasGroup), typeof(Collider2D), typeof(Canvas))]
    public class MmgDoorbreakingDragObject : MonoBehaviour, IPointerDownHandler
    {
        private const float TWEEN_TIME = 0.3f;
        /// <summary>
        /// Drop radius in local units, compared with the distance between a slot and the object's
        /// local position.
        /// </summary>
        private const float MIN_DROP_DISTANCE = 40;
        
        [SerializeField] private Sign _sign;
        [SerializeField] private GameObject _highlighter;
        [SerializeField] private MmgDoorbreakingWire _wire;
        /// <summary>
        /// _connections, _angles and _positions are parallel arrays: index i pairs a rotating
        /// object with the slot position and Z angle this object takes when docked to it.
        /// </summary>
        [SerializeField] private MmgDoorbreakingRotatingObject[] _connections;
        [SerializeField] private int[] _angles;
        [SerializeField] private Vector2[] _positions;
        /// <summary>
        /// Index into those arrays used by the skip path; no occupancy check is made for it.
        /// </summary>
        [SerializeField] private int _positionIndexForSkip;

        private MmgDoorbreakingStage _mgManager;
        private int _id;
        private CanvasGroup _canvasGroup;
        private Coroutine _dragCoroutine;
        private Vector2 _startPosition;
        private Collider2D _collider;
        private bool _connected;
        private Canvas _canvas;
        /// <summary>
        /// Sorting order the canvas had at Init, restored whenever the object is put down.
        /// </summary>
        private int _initialDragLayer;
        private AudioClip _wireStartDragSound;
        private AudioClip _wireConnectionSound;
        
        public int Id => _id;

        public Sign Sign => _sign;

        public GameObject Highlighter => _highlighter;
        
        public bool Connected
        {
            get => _connected;
            set => _connected = value;
        }

        public void Init(MmgDoorbreakingStage mgManager, int id, AudioClip wireStartDragSound, AudioClip wireConnectionSound)
        {
            _mgManager = mgManager;
            _id = id;
            _canvasGroup = GetComponent<CanvasGroup>();
            _canvas = GetComponent<Canvas>();
            _initialDragLayer = _canvas.sortingOrder;
            _collider = GetComponent<Collider2D>();
            // The start position is the local position at Init; ReturnToStartPosition and any id
            // not in _connections both go back to it.
            _startPosition = transform.localPosition;
            _highlighter.SetActive(false);
            // The collider starts off, so no sign object sees this object until it is placed in a
            // slot.
            _collider.enabled = false;
            _wireStartDragSound = wireStartDragSound;
            _wireConnectionSound = wireConnectionSound;
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            // A live coroutine means a drag is already running, so a second press is ignored.
            if (_dragCoroutine == null)
            {
                _wire.UpdateLine(true);
                SetSortingLayer(false);
                // The collider stays off during the drag, so passing over sign objects makes no
                // connection.
                _collider.enabled = false;
                // Clearing the saved slot first frees the rotating object it was on, so
                // IsRotationObjectOccupied lets the object drop back onto the same slot.
                _mgManager.SaveDragPosition(_id, -1);
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(_wireStartDragSound);
                _dragCoroutine = StartCoroutine(DragDropHelpMethods.DragCoroutine(UpdateObjectPosition, CheckStopDrag));
            }
        }

        private void SetSortingLayer(bool isInitialLayer)
        {
            // With DragLayer 100 the canvas goes to 100 and the wire gets 99, just under the
            // object; putting it down restores the Init order and gives the wire 0.
            _canvas.sortingOrder = isInitialLayer ? _initialDragLayer : _mgManager.DragLayer;
            var orderInLayer = isInitialLayer ? 0 : _mgManager.DragLayer - 1;
            _wire.SetSortingOrder(isInitialLayer, orderInLayer);
        }

        public void SetRaycast(bool newValue)
        {
            _canvasGroup.blocksRaycasts = newValue;
        }
        
        private void UpdateObjectPosition(DRAGTYPE dragType)
        {
            // While TimeManager.Pause is set the object stays still; the cursor is hidden only by
            // moves that run, and StopDrag shows it again.
            if(TimeManager.Pause)
                return;
            Cursor.visible = false;

            transform.position = DragDropHelpMethods.GetPointerPosition();
        }

        private void CheckStopDrag(DRAGTYPE dragType)
        {
            StopDrag();
            // Slots are tried in array order, and the first that is both in range and free wins.
            // Example: slot at (100, 0), drop at (120, 25): the distance is about 32, under 40, so
            // the object docks there.
            for (var i = 0; i < _positions.Length; i++)
            {
                if (Vector2.Distance(_positions[i], transform.localPosition) < MIN_DROP_DISTANCE && !_mgManager.IsRotationObjectOccupied(_connections[i].Id))
                {
                    StaticInstance<AudioSystem>.Instance.PlayEffectSound(_wireConnectionSound);
                    // SetPositionAndAngle also turns the collider on, which lets sign objects
                    // report the new contact.
                    SetPositionAndAngle(_connections[i].Id);
                    _mgManager.SaveDragPosition(_id, _connections[i].Id);
                    SetSortingLayer(true);
                    
                    return;
                }
            }
            ReturnToStartPosition();
        }

        public void ReturnToStartPosition()
        {
            // Input stays locked until the rotate tween ends; both tweens share TWEEN_TIME, so the
            // move has ended too.
            LockController.Instance.Lock(this);
            _wire.UpdateLine(true);
            _collider.enabled = false;
            transform.DOLocalMove(_startPosition, TWEEN_TIME);
            transform.DOLocalRotate(Vector3.zero, TWEEN_TIME).OnComplete(() =>
            {
                _wire.UpdateLine(false);
                SetSortingLayer(true);
                LockController.Instance.UnLock(this);
            });
        }

        private void StopDrag()
        {
            if (_dragCoroutine != null)
            {
                _wire.UpdateLine(false);
                StopCoroutine(_dragCoroutine);
                _dragCoroutine = null;
                Cursor.visible = true;
            }
        }

        public void SetPositionAndAngle(int connectionId)
        {
            // FindIndex gives -1 for the start marker or any unknown id, which puts the object
            // home, unrotated, with its collider off.
            var index = Array.FindIndex(_connections, r => r.Id == connectionId);
            transform.localEulerAngles = new Vector3(0, 0, index == -1 ? 0 : _angles[index]);
            transform.localPosition = index == -1 ? _startPosition : _positions[index];
            _collider.enabled = index == -1 ? false : true;
            _wire.UpdateLine(false);
        }

        public void SetWinPositionAndAngle()
        {
            // The skip slot is saved to the state before the object is moved there.
            _mgManager.SaveDragPosition(_id, _connections[_positionIndexForSkip].Id);
            transform.localEulerAngles = new Vector3(0, 0, _angles[_positionIndexForSkip]);
            transform.localPosition = _positions[_positionIndexForSkip];
            _collider.enabled = true;
            _wire.UpdateLine(false);
        }
        
        private void OnDisable()
        {
            // Ends any drag in progress on disable, so the coroutine stops and the cursor is shown
            // again.
            StopDrag();
        }
    }
}
