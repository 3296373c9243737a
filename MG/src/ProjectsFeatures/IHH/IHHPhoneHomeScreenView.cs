/*
 * Phone home screen whose only action is the messages button; pressing it notifies the owner and
 * hides the screen. The listener is added once in Initialize, and Show only activates the object.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectsFeatures.IHH
{
    internal sealed class IHHPhoneHomeScreenView : IHHPhoneCommonView
    {
        [SerializeField] private Button _messagesButton;

        public override void Initialize(Action onComplete)
        {
            base.Initialize(onComplete);
            _messagesButton.onClick.AddListener(Close);
        }

        public override void CloseWithoutNotify()
        {
            gameObject.SetActive(false);
        }

        public override void Close()
        {
            _onCompleteCallback.Invoke();
            CloseWithoutNotify();
        }

        public override GameObject GetHintObject()
        {
            return _messagesButton.gameObject;
        }

        public void Show()
        {
            gameObject.SetActive(true);
        }
    }
}
