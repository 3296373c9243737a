/*
 * Shows a reference photo on the phone at a given world position and waits for the player to press
 * the back button. Show picks the sprite by photo id from a serialized table. Pressing back runs
 * Close, which notifies the owner and then tears the screen down, removing the listener so that
 * the next Show starts with one.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectsFeatures.IHH
{
    internal sealed class IHHPhoneComparisonView : IHHPhoneCommonView
    {
        [Serializable]
        internal sealed class PhotoData
        {
            public string Id;
            public Sprite Photo;
        }

        [SerializeField] private Button _backButton;
        [SerializeField] private Image _photoImage;
        [SerializeField] private Transform _phoneTransform;
        [SerializeField] private PhotoData[] _photoDatas;

        private GameObject _photoInstance;

        public void Show(string photoId, Vector3 position)
        {
            _phoneTransform.position = position;

            gameObject.SetActive(true);
            // Added on each Show and removed in CloseWithoutNotify, so one listener is attached
            // while the screen is open.
            _backButton.onClick.AddListener(Close);
            _backButton.gameObject.SetActive(true);

            // photoId is expected to match an Id in _photoDatas; Array.Find returns null when none
            // does.
            PhotoData photoData = GetPhotoData(photoId);
            _photoImage.sprite = photoData.Photo;
        }

        public override void CloseWithoutNotify()
        {
            _backButton.onClick.RemoveListener(Close);
            _backButton.gameObject.SetActive(false);

            gameObject.SetActive(false);

            Destroy(_photoInstance);
            _photoInstance = null;
        }

        public override void Close()
        {
            // The owner is notified before the screen is hidden, so its callback runs while this
            // screen is still active.
            _onCompleteCallback.Invoke();
            CloseWithoutNotify();
        }

        /// <summary>
        /// The hint points at the back button, the only action this screen offers.
        /// </summary>
        public override GameObject GetHintObject()
        {
            return _backButton.gameObject;
        }

        private PhotoData GetPhotoData(string photoId) 
            => Array.Find(_photoDatas, data => data.Id == photoId);
    }
}
