/*
 * Drags an object by physics rather than by setting its position. A pointer press starts the drag:
 * the object stops taking raycasts, its hover handler is turned off, the backscreen shows, the
 * cursor changes and the listed objects are hidden. StopDraggingObject reverses each of these
 * steps and zeroes the velocity. While dragging, FixedUpdate steers the Rigidbody2D toward the
 * pointer. Init must run first to cache the components.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MG.Safebreaking {
    public class MmgSafebreakingDragObjectController : MonoBehaviour, IPointerDownHandler {
        [SerializeField] private GameObject _backscreen;

        [SerializeField] private PointerEnterHandler _objPointerEnterHandler;

        [SerializeField] private GameObject[] _objectsToTurnOffOnStartDrag;
        [SerializeField] private GameObject[] _objectsToTurnOnOnEndDrag;

        private Rigidbody2D _rb;
        private Image _image;

        private bool _isDrag;


        public void Init() {
            _rb = GetComponent<Rigidbody2D>();
            _image = GetComponent<Image>();
            _image.raycastTarget = true;
        }

        public void SetDisabled() {
            // Ends a drag in progress first, so the backscreen and hidden objects are restored
            // before input is cut.
            if (_isDrag) StopDraggingObject();
            _image.raycastTarget = false;
        }

        public void OnPointerDown(PointerEventData eventData) {
            StartDraggingObject();
        }

        private void StartDraggingObject() {

            _objPointerEnterHandler.enabled = false;
            _image.raycastTarget = false;


            _backscreen.SetActive(true);
            CursorManager.Instance.ShowCursor(CURSORTYPE.NULL, true);

            _isDrag = true;

            if (_objectsToTurnOffOnStartDrag != null) {
                foreach (var obj in _objectsToTurnOffOnStartDrag) {
                    obj.SetActive(false);
                }
            }
        }

        public void StopDraggingObject() {
            _rb.velocity = new Vector2(0f, 0f);
            _backscreen.SetActive(false);
            _image.raycastTarget = true;
            _objPointerEnterHandler.enabled = true;

            _isDrag = false;

            if (_objectsToTurnOnOnEndDrag != null) {
                foreach (var obj in _objectsToTurnOnOnEndDrag) {
                    obj.SetActive(true);
                }
            }
            
        }

        private void FixedUpdate() {
            if (!_isDrag) return;
            Vector2 pointerPosition = DragDropHelpMethods.GetPointerPosition();
            Vector2 currentPosition = transform.position;
            float xDif = pointerPosition.x - currentPosition.x;
            float yDif = pointerPosition.y - currentPosition.y;

            // Speed grows with the square of the gap and keeps its sign. A gap of 2 gives 0.8 and
            // a gap of 10 gives 20, so far moves are quick and the object settles gently near the
            // pointer.
            _rb.velocity = new Vector2(Mathf.Abs(xDif) / 5f * xDif, Mathf.Abs(yDif) / 5f * yDif);
        }

        public void OnZzPreclose() {
            // Ends any drag in progress so nothing stays hidden or blocked.
            if (_isDrag) StopDraggingObject();
        }
    }
}
