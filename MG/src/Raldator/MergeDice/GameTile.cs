using System;
using UnityEngine;
using UnityEngine.UI;

namespace Raldator.MergeDice
{
    /// <summary>
    /// A tile on the board. It is found by raycasting its graphics, so turning its raycast targets
    /// off hides it from board look-ups.
    /// </summary>
    public class GameTile : MonoBehaviour
    {
        public bool IsDestroyed { get; private set; }

        public event Action<GameTile> OnTileDestroyed;

        public void DisableCollider()
        {
            SetRaycastTarget(false);
        }

        public void EnableCollider()
        {
            // A popped tile stays out of reach.
            SetRaycastTarget(!IsDestroyed);
        }

        public void TriggerAnimation(string trigger)
        {
            Animator animator = GetComponentInChildren<Animator>();
            if (animator != null)
            {
                animator.SetTrigger(trigger);
            }
        }

        /// <summary>
        /// Removes the tile from the board; a second call does nothing.
        /// </summary>
        public void Pop()
        {
            if (IsDestroyed)
            {
                return;
            }

            IsDestroyed = true;
            SetRaycastTarget(false);
            OnTileDestroyed?.Invoke(this);
            Destroy(gameObject);
        }

        private void SetRaycastTarget(bool isOn)
        {
            foreach (Graphic graphic in GetComponentsInChildren<Graphic>(true))
            {
                graphic.raycastTarget = isOn;
            }
        }
    }
}
