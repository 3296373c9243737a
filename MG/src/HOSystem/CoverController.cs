using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.EventSystems;

namespace HOSystem
{
    /// <summary>
    /// A clickable cover that plays open and close animations and switches input on the objects it
    /// hides. `Init` must run first, because it fetches the `Animator` and `Collider2D` that `Open`
    /// and `Close` use. A click opens the cover and raises `OnOpen`.
    /// </summary>
    public class CoverController : MonoBehaviour, IPointerDownHandler
    {
        #region Fields

        public delegate void OnOpenEvent(CoverController cover);

        [SerializeField]
        private List<GameObject> _lockedObjects;
        [SerializeField]
        private string _openAnimationName;
        [SerializeField]
        private string _closeAnimationName;

        private Animator _animator;
        private Collider2D _collider;

        #endregion Fields

        #region Public Methods

        public event OnOpenEvent OnOpen;

        /// <summary>
        /// When `isOpen` is false, nothing is played, so the cover keeps its scene state.
        /// </summary>
        public void Init(bool isOpen)
        {
            _animator = GetComponent<Animator>();
            _collider = GetComponent<Collider2D>();

            if (isOpen)
            {
                Open(true);
            }      
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            Open();
        }

        public void Open(bool isInstant = false)
        {
            // Listeners are notified before the collider, animation and inputs change, so they
            // react while this cover still counts as closed.
            OnOpen?.Invoke(this);
            // The disabled collider stops further clicks, and `Close` re-enables it.
            _collider.enabled = false;
            // Instant opening plays a clip named with "_end" added, for example "open" becomes
            // "open_end".
            _animator.Play(isInstant ? _openAnimationName + "_end" : _openAnimationName);
            UpdateInputs(true);
        }

        public void Close()
        {
            _animator.Play(_closeAnimationName);
            _collider.enabled = true;
            UpdateInputs(false);
        }

        /// <summary>
        /// Returns the matching object when `go` is listed, or null otherwise.
        /// </summary>
        public GameObject IsBlockThisTask(GameObject go)
        {
            return _lockedObjects.Find(x => x == go);
        }

        public void UpdateInputs(bool isOpen)
        {
            foreach (var lockGo in _lockedObjects)
            {
                HOManager.SetInputGameObject(lockGo, isOpen);
            }
        }

        #endregion Public Methods
    }
}
