/*
 * Keeps track of which callers hold a lock on an interactive object and whether the object is
 * hidden. Each change to either state calls the subclass's UpdateInput, so input is recomputed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace HOSystem
{
    public abstract class AUniversalHOLockedObject : MonoBehaviour
    {
        /// <summary>
        /// A locker is counted once however often it locks, so a single Unlock from it clears its
        /// hold.
        /// </summary>
        private readonly List<object> _lockerObjects = new List<object>();

        public bool IsLocked => _lockerObjects.Count > 0;
        
        private bool _isHidden;
        public bool IsHidden => _isHidden;

        public void Lock(object locker)
        {
            if (!_lockerObjects.Contains(locker))
            {
                _lockerObjects.Add(locker);
            }
            UpdateInput();
        }

        public void Unlock(object locker)
        {
            if (_lockerObjects.Contains(locker))
            {
                _lockerObjects.Remove(locker);
            }
            UpdateInput();
        }

        public virtual void SetHiddenState(bool isHidden)
        {
            _isHidden = isHidden;
            UpdateInput();
        }
        
        public abstract void UpdateInput();
    }
}
