/*
 * Holds a serialized, polymorphic list of hide effects. `Show` runs them in sequence inside a
 * coroutine on the supplied `MonoBehaviour`, while `Load` applies each effect's end state. Input
 * is locked through `LockController`, with this list as the key, while the effects run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace HOSystem
{
    [Serializable]
    public class AdditionalHideEffectsList
    {
        #region Fields

        /// <summary>
        /// `SerializeReference` lets the list store different `AdditionalHideEffectBase` subclasses
        /// in one collection.
        /// </summary>
        [SerializeReference]
        [SerializeReferenceButton]
        private List<AdditionalHideEffectBase> _effectsList = new List<AdditionalHideEffectBase>();

        #endregion Fields

        #region Public Methods

        public void Show(MonoBehaviour monoBehaviour, Action endFunction, bool isLockUntilFullyEnd, Action fullyEndFunction)
        {
            // A null or empty list takes no lock and completes both callbacks synchronously.
            if (_effectsList != null && _effectsList.Count > 0)
            {
                monoBehaviour.StartCoroutine(ShowAdditionalHideEffectsCoroutine(endFunction, isLockUntilFullyEnd, fullyEndFunction));
            }
            else
            {
                endFunction?.Invoke();
                fullyEndFunction?.Invoke();
            }
        }

        public void Load()
        {
            if (_effectsList != null)
            {
                // Effects are restored in list order, the same order `Show` plays them.
                for (var i = 0; i < _effectsList.Count; i++)
                {
                    _effectsList[i].SetLastState();
                }
            }
        }

        public void Add(AdditionalHideEffectBase newAdditionalHideEffectBase)
        {
            _effectsList.Add(newAdditionalHideEffectBase);
        }

        #endregion Public Methods

        #region Private Methods

        private IEnumerator ShowAdditionalHideEffectsCoroutine(Action endFunction, bool isLockUntilFullyEnd, Action fullyEndFunction)
        {
            // The lock is always released later, either after the first phase or after the second,
            // depending on `isLockUntilFullyEnd`.
            LockController.Instance.Lock(this);
            bool isWait = false;
            int withoutLockWaitCounter = 0;
            for (var i = 0; i < _effectsList.Count; i++)
            {
                // The next effect starts only after this one calls its `endFunction`. An effect
                // that never does stalls the sequence and keeps the lock.
                isWait = true;
                // This counts effects still waiting on `fullyEndFunction`. With three effects it
                // climbs to 3 and must return to 0.
                withoutLockWaitCounter++;
                _effectsList[i].ShowEffect(
                () =>
                {
                    isWait = false;
                },
                () =>
                {
                    withoutLockWaitCounter--;
                });
                
                yield return new WaitWhile(() => isWait);
            }

            if (!isLockUntilFullyEnd)
            {
                LockController.Instance.UnLock(this);
            }

            endFunction?.Invoke();

            // The second phase waits until every effect has called `fullyEndFunction`, so an
            // effect that fires it twice or never leaves the counter stuck away from 0.
            yield return new WaitWhile(() => withoutLockWaitCounter != 0);
            
            if (isLockUntilFullyEnd)
            {
                LockController.Instance.UnLock(this);
            }

            fullyEndFunction?.Invoke();
        }

        public bool IsEffectsListEmpty()
        {
            return _effectsList == null || _effectsList.Count == 0;
        }
        
        #endregion Private Methods
    }
}
