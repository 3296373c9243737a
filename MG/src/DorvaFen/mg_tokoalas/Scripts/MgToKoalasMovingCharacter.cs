/*
 * A draggable maze character moved through its rigidbody's velocity rather than by setting its
 * position directly. While it is dragged, it steers toward the pointer's world point. When the
 * drag ends, it stops and raises OnNewPosition. Its 2D trigger contacts tell crosses where it
 * entered and left them, and touching a maze-end marker raises OnMazeEnd.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;

namespace DorvaFen.mg_tokoalas.Scripts
{
    public class MgToKoalasMovingCharacter: MonoBehaviour, IDragHandler, IEndDragHandler
    {
        [SerializeField] private float _speed = 1.5f;
        [SerializeField] private Rigidbody2D _rigidbody;
        [SerializeField] private UnityEngine.UI.Image _image;
        
        private Camera _camera;
        
        public event Action OnNewPosition;
        public event Action OnMazeEnd;

        private bool _isDragBlocked;
        
        public UnityEngine.UI.Image GetImage => _image;
        
        public void SetPosition(float xPos, float yPos)
        {
            transform.position = new Vector3(xPos,yPos);
        }

        public void DisableDrag()
        {
            // Nothing here clears this flag, so once set, dragging stays blocked for this
            // instance.
            _isDragBlocked = true;
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (_isDragBlocked)
                return;
            
            // Velocity grows with distance to the pointer: a pointer 2 units away with speed 1.5
            // gives 3 units per second, so the character slows as it closes in.
            var moveDirection = _camera.ScreenToWorldPoint(eventData.position) - transform.position;
            _rigidbody.velocity = moveDirection * _speed;
        }
        
        public void OnEndDrag(PointerEventData eventData)
        {
            // Runs even when drag is blocked, so OnNewPosition still fires.
            _rigidbody.velocity = Vector2.zero;
            OnNewPosition?.Invoke();
        }

        private void Start()
        {
            _camera = StaticInstance<CameraController>.Instance.Camera;
        }
        
        private void OnTriggerExit2D(Collider2D other)
        {
            var cross = other.gameObject.GetComponentInParent<MgToKoalasCross>();
            if (cross == null)
                return;
            cross.Rotate(transform.position);
        }
        
        private void OnTriggerEnter2D(Collider2D col)
        {
            var cross = col.gameObject.GetComponentInParent<MgToKoalasCross>();
            if (cross != null)
            {
                // A cross hit returns early, so a collider inside a cross is never checked for the
                // maze end.
                cross.SetEnterPosition(transform.position);
                return;
            }

            if (col.TryGetComponent<MgToKoalasMazeEnd>(out _))
            {
                OnMazeEnd?.Invoke();
            }
        }
    }
}
