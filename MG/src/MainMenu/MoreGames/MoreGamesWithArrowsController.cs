/*
 * Extends the fading more-games screen with a carousel of items. _indexOfDefaultSelectedObject is
 * the one shared cursor: that item sits at _centerObjectPosition at full scale, and every other
 * item is greyed, shrunk and placed one offset step to the side. Awake wires the arrows and the
 * play button, caches each item's Image and MoreGamesObjectController, then lays out the items. An
 * arrow click moves the cursor, reorders siblings and tweens only the outgoing and incoming items.
 * Play forwards to the controller of the item under the cursor.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MainMenu.MoreGames
{
    public class MoreGamesWithArrowsController : MoreGamesController
    {
        [SerializeField]
        private Transform[] _objectsTransforms;
        [SerializeField]
        private int _indexOfDefaultSelectedObject;

        [SerializeField]
        private Button _leftArrowButton;
        [SerializeField]
        private Button _rightArrowButton;
        [SerializeField]
        private Button _playButton;

        [SerializeField]
        private ROTATIONTYPE _rotationType;
        [SerializeField]
        private Vector3 _centerObjectPosition;
        [SerializeField]
        private float _sideObjectsOffsets;


        private const float SCALE = 0.75f;
        
        /// <summary>
        /// Both arrays are parallel to _objectsTransforms by index and are filled in InitArrays.
        /// </summary>
        private Image[] _objectsImages;
        private MoreGamesObjectController[] _objectsControllers;
        
        protected override void Awake()
        {
            base.Awake();
            _playButton.onClick.AddListener(OnPlayButtonClick);
            // The left arrow moves to the next higher index and the right arrow to the next lower
            // one. This matches SetupObjects, which places lower-index items on the +offset side.
            _leftArrowButton.onClick.AddListener(()=>OnArrowClick(1));
            _rightArrowButton.onClick.AddListener(()=>OnArrowClick(-1));
            // InitArrays must run before SetupObjects, because SetupObjects reads _objectsImages.
            InitArrays();
            SetupObjects();
        }

        private void InitArrays()
        {
            _objectsImages = new Image[_objectsTransforms.Length];
            _objectsControllers = new MoreGamesObjectController[_objectsTransforms.Length];
            for(int i = 0; i < _objectsTransforms.Length; i++)
            {
                _objectsImages[i] = _objectsTransforms[i].GetComponent<Image>();
                _objectsControllers[i] = _objectsTransforms[i].GetComponent<MoreGamesObjectController>();
            }
        }

        private void SetupObjects()
        {
            for (int i = 0; i < _objectsTransforms.Length; i++)
            {
                // The selected item keeps the position, scale and colour it has in the scene. Only
                // the other items are moved.
                if (i != _indexOfDefaultSelectedObject)
                {
                    // Every item before the cursor sits at +offset and every item after it at
                    // -offset, whatever its distance. For example, with five items and the cursor
                    // at 2, items 0 and 1 share the same spot at center + offset.
                    float addOffset = (i < _indexOfDefaultSelectedObject)?_sideObjectsOffsets:-_sideObjectsOffsets;
                    if (_rotationType == ROTATIONTYPE.HORIZONTAL)
                    {
                        // The Vector2 converts to a Vector3 with z = 0, so the item's local z is
                        // reset.
                        _objectsTransforms[i].localPosition = new Vector2(_centerObjectPosition.x + addOffset, _centerObjectPosition.y);
                    }
                    else
                    {
                        _objectsTransforms[i].localPosition = new Vector2(_centerObjectPosition.x, _centerObjectPosition.y + addOffset);
                    }
                    _objectsImages[i].color = Color.gray;
                    _objectsTransforms[i].localScale = new Vector2(SCALE, SCALE);
                }
            }
            SetLayers();
        }

        public void OnArrowClick(int direction)
        {
            // The cursor is moved before Rotate, and Rotate recovers the old index as the new
            // index minus direction.
            _indexOfDefaultSelectedObject += direction;
            Rotate(direction);
        }

        private void Rotate(int direction)
        {
            // For example, with the cursor at 2 and direction +1, OnArrowClick makes the cursor 3,
            // so old = 2 and new = 3.
            int indexOfOldActiveObject = _indexOfDefaultSelectedObject - direction;
            int indexOfNewActiveObject = _indexOfDefaultSelectedObject;
            
            // Siblings are reordered before any tween starts, so the incoming item is drawn on top
            // for the whole animation.
            SetLayers();
            
            if (_rotationType == ROTATIONTYPE.HORIZONTAL)
            {
                _objectsTransforms[indexOfNewActiveObject].DOLocalMoveX(_centerObjectPosition.x, ANIM_DURATION);
                // Only the outgoing item moves aside, to center + offset * direction. With +1 it
                // lands on the side SetupObjects uses for lower indices, and no other item is
                // touched.
                _objectsTransforms[indexOfOldActiveObject].DOLocalMoveX(_centerObjectPosition.x + _sideObjectsOffsets * direction, ANIM_DURATION);
            }
            else
            {
                _objectsTransforms[indexOfNewActiveObject].DOLocalMoveY(_centerObjectPosition.y, ANIM_DURATION);
                _objectsTransforms[indexOfOldActiveObject].DOLocalMoveY(_centerObjectPosition.y + _sideObjectsOffsets * direction, ANIM_DURATION);
            }
            
            _objectsImages[indexOfNewActiveObject].DOColor(Color.white, ANIM_DURATION); 
            _objectsTransforms[indexOfNewActiveObject].DOScale(1f, ANIM_DURATION);
            
            _objectsImages[indexOfOldActiveObject].DOColor(Color.gray, ANIM_DURATION);
            _objectsTransforms[indexOfOldActiveObject].DOScale(SCALE, ANIM_DURATION);
        }
        
        /// <summary>
        /// The two neighbours and then the selected item are each made the last sibling. The
        /// selected item therefore draws topmost, with its neighbours just beneath it.
        /// </summary>
        private void SetLayers()
        {
            if (_indexOfDefaultSelectedObject - 1 > -1)
            {
                _objectsTransforms[_indexOfDefaultSelectedObject - 1].SetAsLastSibling();
            }
            
            if (_indexOfDefaultSelectedObject + 1 < _objectsTransforms.Length)
            {
                _objectsTransforms[_indexOfDefaultSelectedObject + 1].SetAsLastSibling();
            }
             
            _objectsTransforms[_indexOfDefaultSelectedObject].SetAsLastSibling();

            // At index 0 nothing lower exists, so the right arrow (-1) is disabled. At the last
            // index the left arrow (+1) is disabled.
            _rightArrowButton.interactable = _indexOfDefaultSelectedObject == 0 ? false : true;
            _leftArrowButton.interactable = _indexOfDefaultSelectedObject == _objectsTransforms.Length - 1 ? false : true;
            
            if (_indexOfDefaultSelectedObject == 0)
            {
                // A pointer-exit event is sent to the arrow that was just disabled, so its hover
                // state ends even if the pointer is still over it.
                ExecuteEvents.Execute<IPointerExitHandler>(_rightArrowButton.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerExitHandler);
            } 
            else if (_indexOfDefaultSelectedObject == _objectsTransforms.Length - 1)
            {
                ExecuteEvents.Execute<IPointerExitHandler>(_leftArrowButton.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerExitHandler);
            }
        }

        public void OnPlayButtonClick()
        {
            // Forwards to the controller cached for the item under the cursor. That controller
            // opens the link for the current edition.
            _objectsControllers[_indexOfDefaultSelectedObject].OnPlayButtonClick();
        }
    }
}
