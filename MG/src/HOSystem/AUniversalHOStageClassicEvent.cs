/*
 * Base for one completable hidden-object event. Completion sets the flag, refreshes input,
 * releases the objects this event holds locked, then plays or restores the completion effects. The
 * runtime path fires OnComplete when effects end and OnFullyComplete once they are fully shown.
 * The load path restores effects without firing either callback. Subclasses supply the lock,
 * hidden, hint and input logic.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace HOSystem
{
    public abstract class AUniversalHOStageClassicEvent : MonoBehaviour
    {
        [SerializeField]
        private AUniversalHOLockedObject[] _lockedEvents = new AUniversalHOLockedObject[0];
        [SerializeField]
        protected AdditionalHideEffectsList _completeEffectsList = new AdditionalHideEffectsList();
        
        [NonSerialized]
        public Action OnComplete;
        [NonSerialized]
        public Action OnFullyComplete;
        
        protected bool _isCompleted;
        public bool IsCompleted => _isCompleted;

        private bool _isCompleteEffectsShown;
        public bool IsCompleteEffectsShown => _isCompleteEffectsShown;

        public abstract bool IsLocked { get; }
        public abstract bool IsHidden { get; }
        public abstract bool IsAvailableForHint { get; }
        
        public virtual void Init()
        {
            
        }

        public virtual void SetCompletedInRuntime()
        {
            // Completing a locked or already completed event only logs a warning, so a second
            // click changes nothing.
            if (!IsLocked && !IsCompleted)
            {
                _isCompleted = true;
                UpdateInput();
                UnlockLockedEvents();
                ShowCompleteEffects(this, OnComplete, OnFullyComplete);
            }
            else
            {
                Debug.LogWarning($"This HOEvent is locked or completed!", this);
            }
        }

        /// <summary>
        /// Unlike the runtime path, this runs no lock or completed check and fires neither
        /// callback.
        /// </summary>
        public virtual void SetCompletedInLoad()
        {
            _isCompleted = true;
            UpdateInput();
            UnlockLockedEvents();
            LoadCompleteEffects();
        }
        
        public void ShowCompleteEffects(MonoBehaviour monoBehaviour, Action endFunction, Action fullyEndFunction)
        {
            // The last callback marks the effects as shown before OnFullyComplete runs, so a
            // handler already sees IsCompleteEffectsShown as true.
            _completeEffectsList.Show(monoBehaviour, endFunction, false, () =>
            {
                _isCompleteEffectsShown = true;
                fullyEndFunction?.Invoke();
            });
        }

        public void LoadCompleteEffects()
        {
            _completeEffectsList.Load();
            _isCompleteEffectsShown = true;
        }
        
        public void LockLockedEvents()
        {
            for (int i = 0; i < _lockedEvents.Length; i++)
            {
                _lockedEvents[i].Lock(this);
            }
        }


        public void UnlockLockedEvents()
        {
            for (int i = 0; i < _lockedEvents.Length; i++)
            {
                _lockedEvents[i].Unlock(this);
            }
        }

        protected abstract void UpdateInput();
        public abstract void Lock(object locker);
        public abstract void Unlock(object locker);
        public abstract UniversalHOHintAction GetHintAction();
        public abstract List<GameObject> GetHintGameObjectsForChecking();
        public abstract List<AUniversalHOLockedObject> GetUniversalHOLockedObjectsForChecking();
    }
}
