/*
 * A clickable grid tile that carries a type and column and row coordinates, the latter assigned by
 * the board. It forwards pointer clicks through OnClick and fades an optional highlight group in
 * or out over 0.2 seconds.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

namespace MG.Toadonleaves
{
    [RequireComponent(typeof(CanvasGroup))]
    public class MmgToadonleavesTile : MonoBehaviour, IPointerClickHandler
    {
        [field: SerializeField]
        public int Type { get; set; }

        [field: SerializeField]
        public int X { get; set; }

        [field: SerializeField]
        public int Y { get; set; }

        [SerializeField]
        private CanvasGroup _onActiveImage;

        public event Action<MmgToadonleavesTile> OnClick;

        public void SetActiveImage(bool isActive)
        {
            if (_onActiveImage != null)
            {
                _onActiveImage.DOFade(isActive ? 1 : 0, 0.2f);
            }
        }
        
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            OnClick?.Invoke(this);
        }
    }
}
