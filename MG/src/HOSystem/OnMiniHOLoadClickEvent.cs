/*
 * Calls TryLoad on the assigned MiniHOController whenever this object receives a pointer press.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace HOSystem
{
    public class OnMiniHOLoadClickEvent : MonoBehaviour, IPointerDownHandler
    {
        public MiniHOController MiniHOController;
        
        public void OnPointerDown(PointerEventData eventData)
        {
            MiniHOController.TryLoad();
        }
    }
}
