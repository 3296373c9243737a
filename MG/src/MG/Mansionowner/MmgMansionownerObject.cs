/*
 * A clickable picture part. Init stores the owning stage, the part's index and its CanvasGroup,
 * which the stage uses to fade the part and to block clicks on it. Each click passes the part and
 * that index to the stage.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace MG.Mansionowner
{
    [RequireComponent(typeof(CanvasGroup))]
    public class MmgMansionownerObject : MonoBehaviour, IPointerClickHandler
    {
        private MmgMansionownerStage _mgManager;
        private CanvasGroup _canvasGroup;
        private int _id;

        public CanvasGroup CanvasGroup => _canvasGroup;

        public void Init(MmgMansionownerStage mgManager, int id)
        {
            _mgManager = mgManager;
            _id = id;
            _canvasGroup = GetComponent<CanvasGroup>();
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            _mgManager.OnEmptyZoneClick(this, _id);
        }
    }
}
