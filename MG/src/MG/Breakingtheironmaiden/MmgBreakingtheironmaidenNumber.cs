/*
 * A clickable UI element that reports its assigned number to the stage when clicked. Init must run
 * before any click or SetRaycast call, since both use the references it stores.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace MG.Breakingtheironmaiden
{
    [RequireComponent(typeof(CanvasGroup))]
    public class MmgBreakingtheironmaidenNumber : MonoBehaviour, IPointerClickHandler
    {
        private MmgBreakingtheironmaidenStage _mgManager;
        private CanvasGroup _canvasGroup;

        private int _number;

        public void Init(MmgBreakingtheironmaidenStage mgManager, int number)
        {
            _mgManager = mgManager;
            _canvasGroup = GetComponent<CanvasGroup>();
            _number = number;
        }

        /// <summary>
        /// Turning raycast blocking off on the CanvasGroup stops this element from receiving
        /// pointer clicks.
        /// </summary>
        public void SetRaycast(bool newValue)
        {
            _canvasGroup.blocksRaycasts = newValue;
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            _mgManager.OnNumberClick(_number);
        }
    }
}
