/*
 * A clickable slot that holds one element. A click plays a sound and raises OnClick for the
 * controller, and SetActive turns click detection on or off through the image's raycast target.
 * SetAdd fades a highlight image while holding a lock, and Init must run before SetActive.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MG.Distractingmachine
{
    public class SlotController : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField] private ElementData _currentElement;
        [SerializeField] private Image _add;
        [SerializeField] private AudioClip _selectSound;
        private Image _image;

        public ElementData CurrentElement
        {
            get => _currentElement;
            set => _currentElement = value;
        }

        public event Action<SlotController> OnClick;

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            AudioSystem.Instance.PlayEffectSound(_selectSound);
            OnClick?.Invoke(this);
        }

        public void Init()
        {
            _image = GetComponent<Image>();
            _currentElement.Init();
        }

        public void SetActive(bool state)
        {
            _image.raycastTarget = state;
        }

        public void SetAdd(bool state, Action onComplete = null)
        {
            // The highlight is moved to the last sibling so it draws above the element.
            _add.transform.SetAsLastSibling();
            // Input stays locked until the 0.3 s fade finishes, and only then is onComplete
            // called.
            LockController.Instance.Lock(this);
            _add.DOFade(state ? 1 : 0, 0.3f).OnComplete(() =>
            {
                LockController.Instance.UnLock(this);
                onComplete?.Invoke();
            });
        }
    }
}
