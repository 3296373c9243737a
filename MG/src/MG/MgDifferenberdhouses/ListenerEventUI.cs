/*
 * Completes once every watched event reaches its required value. Init resolves each entry of
 * _listen to an IEventBase and subscribes Check to its change event. Check compares all current
 * values; when every one matches, it unsubscribes, runs the completion steps, sets its own value
 * to 1 and raises OnChangeValue while holding the global lock. SetValue applies a value from
 * outside.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MG.MgDifferenberdhouses
{
    public class ListenerEventUI : MonoBehaviour, IEventBase
    {
        [SerializeField] private List<ListenEvent> _listen = new List<ListenEvent>();
        [SerializeField] private List<ActionStep> _onComplete;
        [SerializeField] private List<ActionStep> _resetSteps;
        
        private float _value;
        /// <summary>
        /// Kept in the same order as _listen, so index i pairs a watched event with its required
        /// value.
        /// </summary>
        private List<IEventBase> _listenEvents = new List<IEventBase>();
        public event Action<IEventBase> OnChangeValue;
        
        public void Init()
        {
            _value = 0;
            IEventBase listenEvent;
            foreach (var listen in _listen)
            {
                listenEvent = listen.Event.GetComponent<IEventBase>();
                _listenEvents.Add(listenEvent);
                listenEvent.OnChangeValue += Check;
            }
        }
        
        public void SetValue(float newValue, Action onComplete = null, bool isLoading = false)
        {
            if (_value == newValue)
            {
                onComplete?.Invoke();
                return;
            }
            
            _value = newValue;

            if (_value > 0.9f)
            {
                // Once complete it stops listening; values at or below 0.9 reconnect the listeners
                // after the reset steps run.
                foreach (var item in _listenEvents)
                {
                    item.OnChangeValue -= Check;
                }
                
                if (isLoading)
                {
                    Executor.Load(_onComplete);
                    onComplete?.Invoke();
                }
                else
                {
                    Executor.Execute(_onComplete, onComplete: () =>
                    {
                        onComplete?.Invoke();
                    });
                }
            }
            else
            {
                Executor.Execute(_resetSteps, onComplete: () =>
                {
                    foreach (var item in _listenEvents)
                    {
                        item.OnChangeValue += Check;
                    }
                    
                    onComplete?.Invoke();
                });
            }
        }

        public float GetValue()
        {
            return _value;
        }

        /// <summary>
        /// This object takes no input, so there is nothing to toggle.
        /// </summary>
        public void SetInput(bool state)
        {
        }

        public List<GameObject> GetDependencies()
        {
            return null;
        }

        private void Check(IEventBase changed)
        {
            // An inactive listener does not complete, even if all the values match.
            if (!gameObject.activeSelf)
            {
                return;
            }
            
            for (int i = 0; i < _listenEvents.Count; i++)
            {
                // Uses exact float comparison: a watched DropEventUI that completed reports 1,
                // which matches a required Value of 1 but not 0.99.
                if (_listenEvents[i].GetValue() != _listen[i].Value)
                {
                    return;
                }
            }
            LockController.Instance.Lock(this);

            foreach (var item in _listenEvents)
            {
                // Unsubscribing before the steps start stops later changes from running the
                // completion again.
                item.OnChangeValue -= Check;
            }
            
            Executor.Execute(_onComplete, onComplete: () =>
            {
                _value = 1;
                OnChangeValue?.Invoke(this);
                LockController.Instance.UnLock(this);
            });
        }
    }
}
