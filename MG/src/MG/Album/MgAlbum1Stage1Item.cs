/*
 * Shows one tappable item. SetClicked marks it tapped or untapped and crossfades between its
 * normal icon and its target icon. It also turns off raycasts on the item's own Graphic, so a
 * tapped item stops catching pointer events.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace MG.Album
{
    public class MgAlbum1Stage1Item : PointerEventsHandler
    {
        [SerializeField] 
        private Image _icon;
        [SerializeField] 
        private Image _taskTargetIcon;

        public bool IsClickable { get; private set; }

        public void SetClicked(bool isClicked, bool needAnim = true)
        {
            IsClickable = !isClicked;

            // With animation both icons fade over 0.5 s; without it their colors switch at once
            // between white and fully transparent.
            if (needAnim)
            {
                _icon.DOFade(isClicked ? 0f : 1f, 0.5f);
                _taskTargetIcon.DOFade(isClicked ? 1f : 0f, 0.5f);
            }
            else
            {
                _icon.color = isClicked ? Color.clear : Color.white;
                _taskTargetIcon.color = isClicked ? Color.white : Color.clear;
            }

            Graphic graphic = GetComponent<Graphic>();
            if (graphic != null)
            {
                graphic.raycastTarget = !isClicked;
            }
        }
    }
}
