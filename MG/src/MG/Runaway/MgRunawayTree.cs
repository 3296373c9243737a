/*
 * Clickable tree node for the Runaway stage: a pointer press raises OnClick with itself, and
 * SetActive fades its highlight CanvasGroup over 0.3 seconds instead of toggling the object.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MG.Runaway
{
    public class MgRunawayTree : MonoBehaviour, IPointerDownHandler
    {
        [SerializeField] private CanvasGroup _activeImage;

        public event Action<MgRunawayTree> OnClick;

        public void SetActive(bool active)
        {
            _activeImage.DOFade((active ? 1 : 0), 0.3f);
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            OnClick?.Invoke(this);
        }
    }
}
