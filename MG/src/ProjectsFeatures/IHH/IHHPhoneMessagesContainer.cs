/*
 * Signals the end of a message thread when the last of its serialized click events completes.
 * Initialize subscribes to that last event, and OnComplete fires the callback once and
 * unsubscribes. Release drops the subscription if it never fired. With no events nothing is
 * subscribed, so the callback never runs.
 */
using System;
using System.Linq;
using UnityEngine;

namespace ProjectsFeatures.IHH
{
    internal sealed class IHHPhoneMessagesContainer : MonoBehaviour
    {
        [SerializeField] private OnClickEvent[] _onClickEvents;

        private Action _onCompleteCallback;
        private OnClickEvent _lastEvent;

        public void Initialize(Action onComplete)
        {
            _onCompleteCallback = onComplete;
            _lastEvent = _onClickEvents.LastOrDefault();

            if (_lastEvent == null)
            {
                return;
            }

            _lastEvent.OnClickEventComplete += OnComplete;
        }

        public void Release()
        {
            if (_lastEvent != null)
            {
                _lastEvent.OnClickEventComplete -= (OnComplete);
            }
        }

        private void OnComplete()
        {
            _onCompleteCallback.Invoke();
            _lastEvent.OnClickEventComplete -= (OnComplete);
        }

        public GameObject GetHintObject()
        {
            // Points the hint at the first event whose object is active, or returns null if none
            // is.
            OnClickEvent firstEvent = _onClickEvents.FirstOrDefault(item => item.gameObject.activeSelf);
            return firstEvent == null ? null : firstEvent.gameObject;
        }
    }
}
