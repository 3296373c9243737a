/*
 * Handles pointer dragging of an item onto a drop zone. On pointer down, `OnPointerDown` records
 * the start parent, position, scale and rotation. It then lifts the item: UI items move under the
 * item panel's parent, while sprite items have their sorting orders raised. Finally it hands the
 * item to `DraggableObjectsController`. On release, `StopDrag` tests overlap with `_dropZone`. A
 * hit hides the item, disables its input and fires `DropEvent`. A miss restores the recorded
 * transform, parent and orders and counts as a miss click.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace HOSystem
{
    public class DraggableObject: MonoBehaviour, DraggableObjectBase, IPointerDownHandler
    {
        #region Fields

        [SerializeField]
        private Vector3 _whileDragLocalScale = new Vector3(1,1,1);
        
        /// <summary>
        /// This is fixed once in `Start` and chooses between reparenting and changing sorting
        /// order.
        /// </summary>
        private bool _isUI;

        private Transform _startParent;
        private Vector3 _startPosition;
        private Vector3 _startLocalScale;
        private Quaternion _startLocalRotation;
        
        /// <summary>
        /// Holds each sprite renderer's original order for the current drag. It is cleared at both
        /// drag start and drag end.
        /// </summary>
        private Dictionary<SpriteRenderer, int> _startSortingOrders = new Dictionary<SpriteRenderer, int>();

        [SerializeField]
        private GameObject _dropZone;
        
        [SerializeField]
        private bool _isChangeScaleAndRotationWhileDrag;
        
        [SerializeField]
        private float _whileDragLocalRotation;

        public UnityEvent DropEvent = new UnityEvent();
        
        public List<GameObject> disableWhileDraggingObjects;

        #region Sounds

        [SerializeField]
        private AudioClip _startDragSound;
        
        [SerializeField]
        private AudioClip _wrongDropSound;

        [SerializeField]
        private AudioClip _correctDropSound;
        
        #endregion Sounds

        #endregion Fields

        #region Properties

        public bool IsChangeScaleAndRotationWhileDrag
        {
            get => _isChangeScaleAndRotationWhileDrag;
            set => _isChangeScaleAndRotationWhileDrag = value;
        }

        public GameObject DropZone
        {
            get => _dropZone;
            set => _dropZone = value;
        }

        #endregion Properties

        #region Unity Methods

        private void Start()
        {
            // Only active children are searched by default, and the result is empty rather than
            // null when none are found.
            Image[] images = GetComponentsInChildren<Image>();

            if (images != null && images.Length > 0)
            {
                _isUI = true;
            }
            else
            {
                _isUI = false;
            }
        }

        #endregion Unity Methods

        #region Public Methods

        public void OnPointerDown(PointerEventData eventData)
        {
            // When a drag is already running, the pointer down is ignored entirely, so the saved
            // start state of the dragged item is not overwritten.
            if (!DraggableObjectsController.IsDraggingNow) //заглушка для нельзя перетаскивать несколько объектов одновременно
            {
                _startParent = transform.parent;
                _startPosition = transform.position;
                _startLocalScale = transform.localScale;
                _startLocalRotation = transform.localRotation;

                _startSortingOrders.Clear();

                if (_isUI)
                {
                    // SetParent keeps the world position, so the item does not jump when lifted.
                    transform.SetParent(HOManager.Instance.ItemPanel.transform.parent);
                }
                else
                {
                    var spriteRenderers = GetComponentsInChildren<SpriteRenderer>();
                    foreach (var spriteRenderer in spriteRenderers)
                    {
                        _startSortingOrders.Add(spriteRenderer, spriteRenderer.sortingOrder);
                        // Raising orders moves the item above the scene: for example, 5 becomes
                        // 146, and a miss restores 5 from the dictionary.
                        spriteRenderer.sortingOrder += 141;
                    }
                }

                if (_isChangeScaleAndRotationWhileDrag)
                {
                    transform.localScale = _whileDragLocalScale;
                    // Only the z rotation is set from `_whileDragLocalRotation`, in degrees.
                    transform.localRotation = Quaternion.Euler(transform.localRotation.x, transform.localRotation.y, _whileDragLocalRotation);
                }

                for (var i = 0; i < disableWhileDraggingObjects.Count; i++)
                {
                    HOManager.SetVisibleGameObject(disableWhileDraggingObjects[i], false);
                }

                if (_startDragSound != null)
                {
                    StaticInstance<AudioSystem>.Instance.PlayEffectSound(_startDragSound);
                }
                else
                {
                    StaticInstance<AudioSystem>.Instance.PlayEffectSound(CommonSounds.ho_drag_start);
                }

                DraggableObjectsController.StartDrag(this);
            }
        }

        public void StopDrag() //Когда отпускают ЛКМ
        {
            // On a hit, the item is hidden and its input turned off. A UI item also returns to its
            // start parent, but its position, scale and sprite orders stay as they were during the
            // drag.
            if (DraggableObjectsController.IsGameObjectsIntersects(gameObject, _dropZone)) //Попадание перетаскиваемого объекта еще и в будущий сет
            {
                HOManager.SetVisibleGameObject(gameObject, false);
                HOManager.SetInputGameObject(gameObject, false);
                
                DropEvent.Invoke();

                if (_correctDropSound != null)
                {
                    StaticInstance<AudioSystem>.Instance.PlayEffectSound(_correctDropSound);
                }

                if (_isUI)
                {
                    transform.SetParent(_startParent);
                }
            }
            else //Возврат перетаскиваемого объекта в зону команд
            {
                if (_isUI)
                {
                    transform.SetParent(_startParent);
                }
                else
                {
                    var spriteRenderers = GetComponentsInChildren<SpriteRenderer>();
                    foreach (var spriteRenderer in spriteRenderers)
                    {
                        // Renderers created after the drag started are not in the dictionary and
                        // fall back to order 0.
                        if (_startSortingOrders.ContainsKey(spriteRenderer))
                        {
                            spriteRenderer.sortingOrder = _startSortingOrders[spriteRenderer];
                        }
                        else
                        {
                            spriteRenderer.sortingOrder = default;
                        }
                    }
                }

                // Position is set after reparenting so the world position lands correctly under
                // the original parent.
                transform.position = _startPosition;
                transform.localScale = _startLocalScale;
                transform.localRotation = _startLocalRotation;
                
                //Reset changes
                for (var i = 0; i < disableWhileDraggingObjects.Count; i++)
                {
                    HOManager.SetVisibleGameObject(disableWhileDraggingObjects[i], true);
                }

                if (_wrongDropSound != null)
                {
                    StaticInstance<AudioSystem>.Instance.PlayEffectSound(_wrongDropSound);
                }
                else
                {
                    StaticInstance<AudioSystem>.Instance.PlayEffectSound(CommonSounds.wrong_apply);
                }

                // A miss is reported to the miss-click handling as well as playing the wrong
                // sound.
                HOMissClickManager.OnHOMissClick();
            }
            
            _startSortingOrders.Clear();
        }

        /// <summary>
        /// The position is in world space, not local space.
        /// </summary>
        public void SetPosition(Vector3 position)
        {
            transform.position = position;
        }

        #endregion Public Methods
    }
}
