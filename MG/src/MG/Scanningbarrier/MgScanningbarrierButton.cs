/*
 * Row button for the scanning stage: on pointer down it fades its uncompleted overlay out over 0.2
 * s and raises OnClick with itself, so the stage can find which row was pressed.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

namespace MG.Scanningbarrier
{
    public class MgScanningbarrierButton : MonoBehaviour, IPointerDownHandler
    {
        [SerializeField] private CanvasGroup _complited;
        [SerializeField] private CanvasGroup _uncomplited;

        public CanvasGroup Complited => _complited;
        public CanvasGroup Uncomplited => _uncomplited;

        public event Action<MgScanningbarrierButton> OnClick;
        
        public void OnPointerDown(PointerEventData eventData)
        {
            _uncomplited.DOFade(0, 0.2f);
            OnClick?.Invoke(this);
        }
    }
}
