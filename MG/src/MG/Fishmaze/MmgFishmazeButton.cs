/*
 * A clickable UI element: Init gives it the stage, a type string and an index, and each pointer
 * click is passed on to the stage's OnButtonClick with them. The stage enables or disables the
 * button by switching its CanvasGroup's raycast blocking.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

namespace MG.Fishmaze
{
    [RequireComponent(typeof(CanvasGroup))]
    public class MmgFishmazeButton : MonoBehaviour, IPointerClickHandler
    {
        private MmgFishmazeStage _mgManager;
        private string _type;
        private int _id;
        private CanvasGroup _canvasGroup;

        public void Init(MmgFishmazeStage mgManager, string type, int id)
        {
            _mgManager = mgManager;
            _type = type;
            _id = id;
            _canvasGroup = GetComponent<CanvasGroup>();
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            _mgManager.OnButtonClick(_type, _id);
        }

        public void SetRaycast(bool newValue)
        {
            _canvasGroup.blocksRaycasts = newValue;
        }
    }
}
