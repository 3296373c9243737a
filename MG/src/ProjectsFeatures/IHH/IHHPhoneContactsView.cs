/*
 * Lists every contact from a shared contacts container, lets only the requested contact be tapped,
 * and scrolls the list so that contact is in view. Show builds the rows, wires the target row to
 * Close, forces a layout pass so the rows have real sizes, and then computes the scroll offset.
 * CloseWithoutNotify destroys the rows and hands the container back, so each Show rebuilds the
 * list from scratch.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectsFeatures.IHH
{
    internal sealed class IHHPhoneContactsView : IHHPhoneCommonView
    {
        [SerializeField] private ScrollRect _scrollRect;
        [SerializeField] private IHHPhoneContactsItem _itemPrefab;

        private IHHPhoneContactsContainer _contactsContainer;
        /// <summary>
        /// The row the player must tap; GetHintObject returns it.
        /// </summary>
        private GameObject _targetContact;
        private List<IHHPhoneContactsItem> _contactsItems;

        public override void Initialize(Action onComplete)
        {
            base.Initialize(onComplete);
            _contactsItems = new List<IHHPhoneContactsItem>();
        }

        public override void CloseWithoutNotify()
        {
            // Destroy takes effect at the end of the frame, so childCount stays the same while
            // this loop runs.
            for (int i = 0; i < _scrollRect.content.childCount; i++)
            {
                Destroy(_scrollRect.content.GetChild(i).gameObject);
            }

            _contactsItems.Clear();

            _contactsContainer = null;
            // Pairs with GetContainer(this) in CreateContactItems.
            IHHPhoneContactsContainer.ReleaseContainer(this);
            gameObject.SetActive(false);
        }

        public override void Close()
        {
            _onCompleteCallback.Invoke();
            CloseWithoutNotify();
        }

        public override GameObject GetHintObject()
        {
            return _targetContact;
        }

        public void Show(string contactId)
        {
            gameObject.SetActive(true);

            CreateContactItems();
            // contactId must be one of the container's contacts, because Find returns null
            // otherwise.
            IHHPhoneContactsItem item = _contactsItems.Find(item => item.ID == contactId);
            item.SetButtonCallback(Close);
            _targetContact = item.gameObject;

            // The rows were just instantiated, so their rects are only valid after this rebuild,
            // and the scroll math below reads them.
            LayoutRebuilder.ForceRebuildLayoutImmediate(_scrollRect.content);

            _tutorialTarget = item.gameObject;
            float normalPosition = GetRectNormalPosition(item.transform as RectTransform);
            _scrollRect.content.anchoredPosition = new Vector2(_scrollRect.content.anchoredPosition.x, GetContentPosition(normalPosition));

            TryStartTutorial();
        }

        private void CreateContactItems()
        {
            _contactsContainer = IHHPhoneContactsContainer.GetContainer(this);

            foreach (var contact in _contactsContainer.Contacts)
            {
                IHHPhoneContactsItem spawned = Instantiate(_itemPrefab, _scrollRect.content);
                spawned.Initialize(contact);
                _contactsItems.Add(spawned);
            }
        }

        /// <summary>
        /// Maps the row's position to a fraction of the scrollable height, taken as the content
        /// height minus the last row's height. Example: content 1000 and last row 100 give a delta
        /// of 900; a row of height 100 at local y -450 gives (-450 - 50) / 900 ≈ -0.56. A zero
        /// delta returns 0 instead of dividing by zero.
        /// </summary>
        private float GetRectNormalPosition(RectTransform rectTransform)
        {
            var lastChild = _contactsItems[_contactsItems.Count - 1];
            var lastChildTransform = lastChild.transform as RectTransform;

            float contentSizeDelta = _scrollRect.content.rect.height - lastChildTransform.rect.height;

            if (contentSizeDelta == 0f)
            {
                return 0f;
            }

            return (rectTransform.localPosition.y - rectTransform.rect.height / 2f) / contentSizeDelta;
        }

        /// <summary>
        /// Turns that fraction into the content's anchored y. With a 400 viewport and 1000 content,
        /// -0.56 gives (400 - 1000) × -0.56 ≈ 336.
        /// </summary>
        private float GetContentPosition(float normalPosition)
            => (_scrollRect.viewport.rect.height - _scrollRect.content.rect.height) * normalPosition;
    }
}
