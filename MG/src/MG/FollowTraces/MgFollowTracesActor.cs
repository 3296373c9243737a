/*
 * A clickable actor that exposes its set of action icons and fades a selection highlight in or out
 * over half a second. Each click is passed to the handler assigned to OnClick.
 */
namespace MG.FollowTraces
{
    using System;
    using DG.Tweening;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;

    public class MgFollowTracesActor : MonoBehaviour, IPointerClickHandler
    {
        public Action<MgFollowTracesActor> OnClick;
        
        [SerializeField] private Sprite[] _actionIcons;
        [SerializeField] private Image    _selectionImage;

        public Sprite[] Icons => this._actionIcons;

        public void SetSelected(bool isSelected)
        {
            this._selectionImage.DOFade(isSelected ? 1f : 0f, 0.5f);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            this.OnClick(this);
        }
    }
}
