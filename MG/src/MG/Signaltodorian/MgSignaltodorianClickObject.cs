/*
 * Passes pointer clicks on a UI object to the Signaltodorian stage as this object's index. It also
 * lets the stage toggle whether the object receives raycasts through its CanvasGroup. Init must
 * run first so that both the stage reference and the CanvasGroup are set.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace MG.Signaltodorian
{
    [RequireComponent(typeof(CanvasGroup))]
    public class MgSignaltodorianClickObject : MonoBehaviour, IPointerClickHandler
    {
        private MgSignaltodorianStage _mgManager;
        private CanvasGroup _canvasGroup;
        private int _id;

        public void Init(MgSignaltodorianStage mgManager, int id)
        {
            _mgManager = mgManager;
            _id = id;
            _canvasGroup = GetComponent<CanvasGroup>();
        }

        public void SetRaycast(bool newValue)
        {
            _canvasGroup.blocksRaycasts = newValue;
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            _mgManager.OnObjectClick(_id);
        }
    }
}
