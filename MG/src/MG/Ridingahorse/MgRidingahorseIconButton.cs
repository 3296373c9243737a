/*
 * An icon tagged with an obstacle type. A press fades out its outline, turns off its raycast
 * target so it can't be pressed again, and raises OnClick with that type. SetActive(true) restores
 * both.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MG.Ridingahorse
{
    public class MgRidingahorseIconButton : MonoBehaviour, IPointerDownHandler
    {
        [SerializeField] private GameObject _outline;
        [SerializeField] private OBSTACLESTYPE _type;

        public event Action<OBSTACLESTYPE> OnClick;

        public void OnPointerDown(PointerEventData eventData)
        {
            SetActive(false);
            OnClick?.Invoke(_type);
        }

        public void SetActive(bool isActive)
        {
            _outline.GetComponent<Image>().DOFade(isActive ? 1 : 0, 0.3f);
            GetComponent<Image>().raycastTarget = isActive;
        }

    }

}
