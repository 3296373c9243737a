/*
 * Event completed by a single press on its click object. Its lock, hidden and input state all come
 * from that object, and its hint points at that object with IsResetHint set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace HOSystem
{
    [Serializable]
    public class UniversalHOStageClassicEventClick : AUniversalHOStageClassicEvent
    {
        [SerializeField]
        private UniversalHOStageClassicEventClickObject _clickObject;
        
        public override bool IsLocked => _clickObject.IsLocked;
        public override bool IsHidden => _clickObject.IsHidden;
        /// <summary>
        /// Hidden state is not checked, so a hidden but unlocked and unfinished event still counts
        /// as available for hints.
        /// </summary>
        public override bool IsAvailableForHint => !IsCompleted && !IsLocked;

        public override void Init()
        {
            base.Init();
            _clickObject.Init(this);
        }

        protected override void UpdateInput()
        {
            _clickObject.UpdateInput();
        }
        
        public override void Lock(object locker)
        {
            // The object is locked with this event as the key rather than the passed locker, so
            // several callers share one hold and the first Unlock releases it.
            _clickObject.Lock (this);
        }

        public override void Unlock(object locker)
        {
            _clickObject.Unlock (this);
        }
        
        public override UniversalHOHintAction GetHintAction()
        {
            return new UniversalHOHintAction()
            {
                GameObjectsForHint = GetHintGameObjectsForChecking(), IsResetHint = true
            };
        }

        public override List<GameObject> GetHintGameObjectsForChecking()
        {
            return new List<GameObject>() { _clickObject.gameObject };
        }

        public override List<AUniversalHOLockedObject> GetUniversalHOLockedObjectsForChecking()
        {
            return new List<AUniversalHOLockedObject> { _clickObject };
        }
    }
}
