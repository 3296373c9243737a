/*
 * A hoverable item that fades a highlight image in on pointer enter and out on pointer exit, but
 * leaves the highlight alone while it is marked current. The stage marks it current or clears that
 * mark.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;

namespace MG.Secretorder
{
    public class MgSecretorderItem : PointerEventsHandler
    {
        [SerializeField] Image _additionalImage;
        bool _isCurrent;
        public override void OnPointerEnter(PointerEventData eventData)
        {
            if (!_isCurrent)
            {
                _additionalImage.DOFade(1, 0.2f);
            }
        }
        public override void OnPointerExit(PointerEventData eventData)
        {
            if (!_isCurrent)
            {
                _additionalImage.DOFade(0, 0.2f);
            }
        }
        public void SetCurrent(bool isCurrent)
        {
            _isCurrent = isCurrent;
            // Becoming current starts no fade, so the highlight keeps whatever alpha hovering
            // left. Clearing the mark always fades it out.
            if (!isCurrent)
            {
                _additionalImage.DOFade(0, 0.2f);
            }
        }
    }
}
