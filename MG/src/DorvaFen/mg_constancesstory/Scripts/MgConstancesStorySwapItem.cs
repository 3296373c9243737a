/*
 * A clickable item that reports clicks to its controller and shows either its normal or its
 * correct-placement outline and light. SetSwapState switches between a clickable state with a
 * finger cursor and a locked state that drops all click subscribers.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace DorvaFen.mg_constancesstory.Scripts
{
    public class MgConstancesStorySwapItem : PointerEventsHandler
    {
        [SerializeField] private PointerEnterHandler _pointerEnterHandler;
        [SerializeField] private MgConstancesStorySwapItemInfo _swapItemInfo;
        [SerializeField] private GameObject _outLine;
        [SerializeField] private GameObject _light;
        [SerializeField] private GameObject _correctOutLine;
        [SerializeField] private GameObject _correctLight;
        [SerializeField] private GameObject _clickLight;
        /// <summary>
        /// Index into the controller's container list that counts as this item's correct place.
        /// </summary>
        [SerializeField] private int _correctContainerNumber;

        public event Action<MgConstancesStorySwapItem> OnMouseClick;
        
        public int GetCorrectContainerNumber()
        {
            return _correctContainerNumber;
        }

        public void SetCorrectContainerNumber(int container)
        {
            _correctContainerNumber = container;
        }
        
        public MgConstancesStorySwapItemInfo GetSwapItemInfo => _swapItemInfo;

        public void SetClickLightState(bool state)
        {
            _clickLight.gameObject.SetActive(state);
        }
        
        public override void OnPointerClick(PointerEventData eventData)
        {
            OnMouseClick?.Invoke(this);
        }

        public void SetSwapState(bool state)
        {
            // Clickable shows the normal outline and light. Locked shows the correct outline and
            // light.
            if (state)
            {
                _pointerEnterHandler.CursorType = CURSORTYPE.FINGER;
            }
            else
            {
                // Removing the event's own invocation list from itself clears every subscriber.
                // That is why MoveToStartPositions subscribes CheckClick again.
                OnMouseClick -= OnMouseClick;
                _pointerEnterHandler.CursorType = CURSORTYPE.DEFAULT;
            }
            
            SetOutlineAndLight(!state);
        }

        private void SetOutlineAndLight(bool state)
        {
            _outLine.SetActive(!state);
            _light.SetActive(!state);
            _correctOutLine.SetActive(state);
            _correctLight.SetActive(state);
        }

        /// <summary>
        /// Locks the item only when it already sits in its correct container; otherwise nothing
        /// changes.
        /// </summary>
        public void CheckSwapState()
        {
            if (_swapItemInfo.CurrentContainerNumber == _correctContainerNumber)
            {
                SetSwapState(false);
            }
        }
    }
}
