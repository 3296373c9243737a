/*
 * A clickable UI object that hands itself to the click-order stage, which compares it with the
 * expected object. Init must run first to store the stage and the CanvasGroup.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace MG.ClicksInTheRightOrder
{
    [RequireComponent(typeof(CanvasGroup))]
    public class MmgClicksInTheRightOrderObject : MonoBehaviour, IPointerClickHandler
    {
        private MmgClicksInTheRightOrderStage _mgManager;
        private CanvasGroup _canvasGroup;

        public void Init(MmgClicksInTheRightOrderStage mgManager)
        {
            _mgManager = mgManager;
            _canvasGroup = GetComponent<CanvasGroup>();
        }

        /// <summary>
        /// Turning raycast blocking off on the CanvasGroup stops clicks from reaching this object.
        /// </summary>
        public void SetRaycast(bool newValue)
        {
            _canvasGroup.blocksRaycasts = newValue;
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            _mgManager.OnObjectClick(this);
        }
    }
}
