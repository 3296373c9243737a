/*
 * Forwards 2D trigger enter and exit events to the stage, but only for colliders that carry a
 * MgGetoutofchestDragable, passing this zone along so the stage can find its index. Other
 * colliders are ignored.
 */
using System;
using UnityEngine;

namespace MG.Getoutofchest
{
    public class MgGetoutofchestZone : MonoBehaviour
    {
        private MgGetoutofchestDragable _dragable;
        
        public event Action<MgGetoutofchestZone> OnEnter;
        public event Action<MgGetoutofchestZone> OnExit;

        private void OnTriggerEnter2D(Collider2D other)
        {
            // TryGetComponent stores the found component in _dragable, overwriting it on each
            // trigger.
            if (other.TryGetComponent(out _dragable))
            {
                OnEnter?.Invoke(this); 
            }
        }
        
        private void OnTriggerExit2D(Collider2D other)
        {
            if (other.TryGetComponent(out _dragable))
            {
                OnExit?.Invoke(this);
            }
        }
    }
    
}
