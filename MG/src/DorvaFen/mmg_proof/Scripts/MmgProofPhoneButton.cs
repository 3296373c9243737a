/*
 * Phone button that, on click, runs the base handler and then flashes its _add image for 0.2
 * seconds, hiding it again through a DOTween delayed call.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DorvaFen.mmg_proof.Scripts
{
    public class MmgProofPhoneButton: PointerEventsHandler
    {
        [SerializeField] private Image _add;

        public override void OnPointerClick(PointerEventData eventData)
        {
            base.OnPointerClick(eventData);
            _add.gameObject.SetActive(true);
            DOVirtual.DelayedCall(0.2f, () =>
            {
                _add.gameObject.SetActive(false);
            });
        }
    }
}
