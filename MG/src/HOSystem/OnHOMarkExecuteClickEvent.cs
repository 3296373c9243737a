/*
 * Forwards a pointer press on this object to HOManager.MarkExecute, passing the configured mark
 * name.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace HOSystem
{
    public class OnHOMarkExecuteClickEvent : MonoBehaviour, IPointerDownHandler
    {
        public string MarkName;
        public void OnPointerDown(PointerEventData eventData)
        {
            HOManager.MarkExecute(MarkName);
        }
    }    
}
