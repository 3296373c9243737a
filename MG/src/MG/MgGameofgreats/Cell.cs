/*
 * Represents a board cell that can offer a bobbing arrow while empty and raises OnClick with
 * itself when clicked. Init must run first: it fetches and disables the collider and records the
 * arrow's starting world position. ShowAdd fades the arrow in or out and switches the collider
 * with it. A non-empty cell only runs the callback and leaves the arrow and collider untouched.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using DG.Tweening;
using UnityEngine.EventSystems;

namespace MG.MgGameofgreats
{
    [RequireComponent(typeof(PolygonCollider2D))]
    [RequireComponent(typeof(PointerEnterHandler))]
    public class Cell : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField] private Image _arrow;

        private bool _isEmpty = true;
        private Collider2D _collider;

        private RectTransform _arrowRoot;
        private Vector3 _startCoordinates;

        public event Action<Cell> OnClick;

        public bool IsEmpty
        {
            get => _isEmpty;
            set => _isEmpty = value;
        }

        public void Init()
        {
            _collider = GetComponent<Collider2D>();
            _collider.enabled = false;

            _arrowRoot = _arrow.GetComponent<RectTransform>();
            // The stored value is a world position, which is how SetAnimation restores it.
            _startCoordinates = _arrowRoot.position; 
        }

        private void SetAnimation(bool state)
        {
            if (state)
            {
                // The arrow jumps on the spot with power 10, one jump per second, and loops
                // forever until killed.
                _arrowRoot.DOJumpAnchorPos(_arrowRoot.anchoredPosition, 10, 1, 1, true).SetLoops(-1);
            }
            else
            {
                // Killing by target stops the loop, and the saved position undoes any mid-jump
                // offset.
                DOTween.Kill(_arrowRoot);
                _arrowRoot.transform.position = _startCoordinates;
            }
        }

        public void ShowAdd(bool state, Action onComplete = null)
        {
            if (_isEmpty)
            {
                if (state)
                {
                    _arrow.gameObject.SetActive(state);
                    SetAnimation(true);
                }
                // Hiding waits for the fade to finish before it stops the jump and deactivates the
                // arrow. Both paths call onComplete only after the fade.
                _arrow.DOFade(state ? 1f : 0f, 0.3f).OnComplete(() =>
                {
                    if (!state)
                    {
                        SetAnimation(false);
                        _arrow.gameObject.SetActive(state);
                    }
                    onComplete?.Invoke();
                });

                // The collider switches at once, while the fade is still running.
                _collider.enabled = state;
            }
            else
            {
                onComplete?.Invoke();
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            OnClick?.Invoke(this);
        }
    }
}
