/*
 * Lets the player drag their own cards with the pointer and reports the start and end of each drag
 * through OnBeginMouseDrag and OnEndMouseDrag. Only cards of type Player react to drag begin and
 * drag movement. SetToDefault turns a card into PlayerDefault or EnemyDefault, which stops further
 * dragging and disables the pointer enter handler. ReturnCard undoes the draw-order and raycast
 * changes made when a drag began.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DorvaFen.mg_cardfight.Scripts
{
    public class MgCardFightCard : PointerEventsHandler
    {
        public Action<MgCardFightCard> OnBeginMouseDrag;
        public Action<MgCardFightCard> OnEndMouseDrag;
        public CardSettings CardSettings;

        [SerializeField]
        private Image _image;
        [SerializeField]
        private PointerEnterHandler _pointerEnterHandler;
        [SerializeField]
        private RectTransform _rectTransform;
        [SerializeField]
        private GameObject _focusObject;
        
        /// <summary>
        /// Sibling index saved at drag start so that ReturnCard can put the card back at its place
        /// in the hierarchy.
        /// </summary>
        private int _currentCardSiblingIndex;

        public void KillTween()
        {
            _rectTransform.DOKill();
        }

        public void SetImage(Sprite sprite)
        {
            _image.sprite = sprite;
        }

        public void SetFocusObject()
        {
            _pointerEnterHandler.FocusObject = _focusObject;
        }

        public void SetPointerState(bool state)
        {
            _pointerEnterHandler.enabled = state;
        }

        public void ReturnCard()
        {
            transform.SetSiblingIndex(_currentCardSiblingIndex);
            _image.raycastTarget = true;
        }

        public void SetToDefault()
        {
            if (CardSettings.CardType == CardType.Player)
            {
                CardSettings.CardType = CardType.PlayerDefault;
            }
            else
            {
                CardSettings.CardType = CardType.EnemyDefault;
            }
            _pointerEnterHandler.CursorType = CURSORTYPE.DEFAULT;
            SetPointerState(false);
        }

        private void Start()
        {
            if (CardSettings.CardType == CardType.Player)
            {
                _pointerEnterHandler.CursorType = CURSORTYPE.GET;
            }
            else
            {
                _pointerEnterHandler.CursorType = CURSORTYPE.DEFAULT;
            }
        }
        
        /// <summary>
        /// Turning off raycastTarget lets pointer events during the drag reach what lies under the
        /// card, and making it the last sibling draws it above its siblings.
        /// </summary>
        public override void OnBeginDrag(PointerEventData eventData)
        {
            if (CardSettings.CardType != CardType.Player)
                return;
            
            _image.raycastTarget = false;
            _currentCardSiblingIndex = transform.GetSiblingIndex();
            transform.SetAsLastSibling();
        
            CursorManager.Instance.ShowCursor(CURSORTYPE.GET);
        
            OnBeginMouseDrag?.Invoke(this);
        }

        public override void OnDrag(PointerEventData eventData)
        {
            if (CardSettings.CardType != CardType.Player)
                return;
            
            CursorManager.Instance.ShowCursor(CURSORTYPE.GET);
            
            // The screen position is mapped to world space through the camera controller's camera,
            // and z is forced to 0.
            var pos = StaticInstance<CameraController>.Instance.Camera.ScreenToWorldPoint(eventData.position);
            pos.z = 0f;
            transform.position = pos;
        }

        /// <summary>
        /// This handler has no card-type check, so it resets the cursor and raises OnEndMouseDrag
        /// for every card that gets an end-drag event.
        /// </summary>
        public override void OnEndDrag(PointerEventData eventData)
        {
            CursorManager.Instance.ShowCursor(CURSORTYPE.DEFAULT);
        
            OnEndMouseDrag?.Invoke(this);
        }
    }
}
