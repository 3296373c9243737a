/*
 * A draggable item that a stage task picks up and drops. On pointer down it lifts itself. UI items
 * are reparented under the parent of HOManager's ItemPanel, and sprite items have their sorting
 * orders raised by 121. It then plays a start sound, fires StartDragEvent and hands itself to
 * DraggableObjectsController, which moves it through SetPosition each frame. On release the
 * controller calls StopDrag, which fires DropEvent, and the listener is expected to call
 * EndDragAndMoveToPosition to restore the item's layering and animate it to a drop place or back
 * to its start. Both events are invoked without a null check, so they must be assigned before any
 * drag.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections.Generic;

namespace HOSystem
{
    public class DraggableObjectForStageCorrelate : MonoBehaviour, DraggableObjectBase, IPointerDownHandler
    {
        [SerializeField] private AudioClip _startDragSound;
        [SerializeField] private AudioClip _dropSound;

        [NonSerialized] public HOStageCorrelate.HOTaskDragDrop Task;
        public System.Action<DraggableObjectForStageCorrelate> StartDragEvent;
        public System.Action<DraggableObjectForStageCorrelate> DropEvent;

        private bool _isUI;
        private Transform _startParent;
        private Vector3 _startPosition;

        /// <summary>
        /// Original sortingOrder of each child sprite, taken at drag start so
        /// EndDragAndMoveToPosition can restore it; cleared at every drag start and after every
        /// drop.
        /// </summary>
        private Dictionary<SpriteRenderer, int> _startSortingOrders = new Dictionary<SpriteRenderer, int>();


        /// <summary>
        /// Starts a drag from code without a pointer event; OnPointerDown never reads eventData, so
        /// passing null works.
        /// </summary>
        public void StartDrag() => OnPointerDown(null);

        private void Awake()
        {
            _startParent = transform.parent;
            // Captured in Awake, before any drag, so it stays the home position that the item
            // returns to when no drop place is given.
            _startPosition = transform.position;
        }


        private void Start()
        {
            Image[] images = GetComponentsInChildren<Image>();
            if (images != null && images.Length > 0)
            {
                // Any Image among the children makes the item count as UI, which is lifted by
                // reparenting rather than by sorting order.
                _isUI = true;
            }
            else
            {
                _isUI = false;
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // Ignored while any object is being dragged, so only one drag runs at a time.
            if (!DraggableObjectsController.IsDraggingNow)
            {
                _startSortingOrders.Clear();
                if (_isUI)
                {
                    transform.SetParent(HOManager.Instance.ItemPanel.transform.parent);
                }
                else
                {
                    SpriteRenderer[] sprites = GetComponentsInChildren<SpriteRenderer>();
                    foreach (var sprite in sprites)
                    {
                        _startSortingOrders.Add(sprite, sprite.sortingOrder);
                        // For example, a sprite at order 5 becomes 126 while dragged, drawing it
                        // above sprites with lower orders.
                        sprite.sortingOrder += 121;
                    }
                }

                if (_startDragSound != null)
                {
                    AudioSystem.Instance.PlayEffectSound(_startDragSound);
                }
                else
                {
                    AudioSystem.Instance.PlayEffectSound(CommonSounds.ho_drag_start);
                }

                StartDragEvent(this);
                DraggableObjectsController.StartDrag(this);
            }
        }

        public void StopDrag()
        {
            DropEvent(this);
        }

        public void SetPosition(Vector3 position)
        {
            transform.position = position;
        }

        //action for HOController InputController
        public void EndDragAndMoveToPosition(GameObject dropPlaceGameObject, System.Action endFunction)
        {
            // Without a drop place the item goes back home; with one it takes that object's x and
            // y but keeps the home z, so its depth does not change.
            Vector3 dropPosition = _startPosition;
            if (dropPlaceGameObject != null)
            {
                dropPosition = dropPlaceGameObject.transform.position;
                dropPosition.z = _startPosition.z;
            }

            if (_isUI)
            {
                transform.SetParent(_startParent);
            }
            else
            {
                SpriteRenderer[] sprites = GetComponentsInChildren<SpriteRenderer>();
                foreach (var sprite in sprites)
                {
                    if (_startSortingOrders.ContainsKey(sprite))
                    {
                        sprite.sortingOrder = _startSortingOrders[sprite];
                    }
                    else
                    {
                        // A sprite not recorded at drag start, such as a child added during the
                        // drag, falls back to order 0.
                        sprite.sortingOrder = 0;
                    }
                }
            }

            // Input stays locked for the 0.1-second move; the unlock and endFunction run only from
            // the animation's completion callback.
            LockController.Instance.Lock(this);
            ProgramAnimationsManager.AnimatePosition(transform, transform.position, dropPosition, 0.1f, () =>
            {
                LockController.Instance.UnLock(this);
                endFunction?.Invoke();
            });

            if (_dropSound != null)
            {
                AudioSystem.Instance.PlayEffectSound(_dropSound);
            }
            else
            {
                AudioSystem.Instance.PlayEffectSound(CommonSounds.wrong_apply);
            }

            // Cleared here as well as at drag start, so no references to the sprites outlive the
            // drop.
            _startSortingOrders.Clear();
        }

    }
}
