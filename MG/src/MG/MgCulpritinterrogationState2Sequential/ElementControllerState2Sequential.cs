/*
 * Shows a clickable element with an "add" image and a group of extra images. A click raises
 * OnClick and then fades the add image out. State reads and sets the add image's alpha directly.
 * SetRemoveObjects shows or hides the extra images, either instantly or with a 0.3 second fade.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MG.MgCulpritinterrogationState2Sequential
{
    public class ElementControllerState2Sequential : MonoBehaviour, IPointerClickHandler
    {
        public event Action<ElementControllerState2Sequential> OnClick;

        [SerializeField] private Image _add;
        [SerializeField] private Image[] _removedImages = new Image[0];

        /// <summary>
        /// The getter is true only when the alpha is exactly 1.
        /// </summary>
        public bool State { get { return _add.color.a == 1;  } set { _add.color = value ? Color.white : new Color(255, 255, 255, 0); } }

        public void Init()
        {
        }

        public void ShowAdd(bool state)
        {
            _add.DOFade(state ? 1 : 0, 0.3f);
            State = state;
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // Handlers run before ShowAdd(false), so they still see the element's earlier State.
            OnClick?.Invoke(this);
            ShowAdd(false);
        }

        public void SetRemoveObjects(bool state, bool isWithAnim)
        {
            foreach (var image in _removedImages)
            {
                if (isWithAnim)
                {
                    image.DOFade(state ? 1 : 0, 0.3f);
                }
                else
                {
                    // The instant path changes only the alpha and keeps each image's color.
                    var color = image.color;
                    color.a = state ? 1 : 0;
                    image.color = color;
                }
            }
        }
    }
}
