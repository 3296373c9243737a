/*
 * The piece that moves around the Trip board, with arrow buttons and an optional trace image. Init
 * wires each arrow so that a click reports its array index to the stage as a direction. The stage
 * shows only the arrows for open directions, toggles raycasts and fades the piece during resets.
 * HideAndShowTraces fades the traces in after a delay while holding the lock.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace MG.Trip
{
    [RequireComponent(typeof(CanvasGroup))]
    public class MmgTripObject : MonoBehaviour
    {
        [Tooltip("Clockwise, starting from an up-arrow")]
        [SerializeField]
        private PointerEventsHandler[] _arrows;

        [SerializeField] private Image _optionalTraces;
        
        private MmgTripStage _mgManager;
        private CanvasGroup _canvasGroup;
        private const float TWEEN_TIME = 0.3f;

        public void Init(MmgTripStage mgManager)
        {
            _mgManager = mgManager;
            _canvasGroup = GetComponent<CanvasGroup>();
            
            for (int i = 0; i < _arrows.Length; i++)
            {
                // A per-iteration copy, because a for loop variable is shared across iterations.
                // Capturing i directly would give every arrow the final count.
                int direction = i; 
                _arrows[i].OnMouseClick += arrow => _mgManager.OnArrowClick(direction);
            }
            
            if (_optionalTraces != null)
            {
                HideTraces();
            }
            
            HideAllArrows();
        }
        
        public void HideAllArrows() 
        {
            foreach (PointerEventsHandler arrow in _arrows)
            {
                arrow.gameObject.SetActive(false);
            }
        }

        public void ShowArrows(List<int> indexes)
        {
            HideAllArrows();
            for (int i = 0; i < indexes.Count; i++)
            {
                // Each entry is an arrow index and must be inside _arrows.
                _arrows[indexes[i]].gameObject.SetActive(true);
            }
        }
        
        public void SetRaycast(bool newValue)
        {
            _canvasGroup.blocksRaycasts = newValue;
        }

        public void AnimateAlpha(float newValue, System.Action onComplete = null)
        {
            _canvasGroup
                .DOFade(newValue, TWEEN_TIME)
                .OnComplete(() => onComplete?.Invoke());
        }

        public void HideTraces()
        {
            if (_optionalTraces != null)
            {
                // White at zero alpha, so a later fade to 1 reveals the image in its own colours.
                _optionalTraces.color = new Color(1f, 1f, 1f, 0f);
            }
        }
        
        public void HideAndShowTraces(float delay)
        {
            if (_optionalTraces == null)
            {
                return;
            }

            // The stage passes the extra travel time as the delay, so the fade ends together with
            // the move. For example, a 3-cell slide takes 0.9 s; the delay is 0.6 s, and 0.6 + 0.3
            // = 0.9.
            LockController.Instance.Lock(this);
            
            HideTraces();
            _optionalTraces
                .DOFade(1f, TWEEN_TIME)
                .SetDelay(delay)
                .OnComplete(() => LockController.Instance.UnLock(this));
        }
        
    }
}
