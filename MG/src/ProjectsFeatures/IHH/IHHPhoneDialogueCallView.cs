/*
 * Shows an ongoing call with the contact's name, photo and a running mm:ss timer. Show looks the
 * contact up in a shared container and starts the timer coroutine. CloseWithoutNotify stops the
 * timer, clears the photo and releases the container. Close does not invoke the completion
 * callback; IHHPhoneView.HideCall runs the close handling itself.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectsFeatures.IHH
{
    internal sealed class IHHPhoneDialogueCallView : IHHPhoneCommonView
    {
        [SerializeField] private TMP_Text _contactName;
        [SerializeField] private TMP_Text _timerText;
        [SerializeField] private Image _contactPhoto;

        private IHHPhoneContactsContainer _contactsContainer;

        public void Show(string contactId)
        {
            _contactsContainer = IHHPhoneContactsContainer.GetContainer(this);

            var contact = _contactsContainer[contactId];
            _contactName.text = contact.GetLocalizedName();
            _contactPhoto.sprite = contact.Icon;

            gameObject.SetActive(true);

            StartCoroutine(TimerCoroutine());
        }

        /// <summary>
        /// Counts whole seconds from zero, so 75 seconds shows as 01:15. It loops until
        /// StopAllCoroutines runs or the object is disabled.
        /// </summary>
        private IEnumerator TimerCoroutine()
        {
            int seconds = 0;

            while (true)
            {
                TimeSpan elapsedTime = TimeSpan.FromSeconds(seconds);
                _timerText.text = elapsedTime.ToString(@"mm\:ss");

                yield return new WaitForSeconds(1f);

                seconds++;
            }
        }

        public override void CloseWithoutNotify()
        {
            StopAllCoroutines();
            _contactPhoto.sprite = null;
            IHHPhoneContactsContainer.ReleaseContainer(this);
            gameObject.SetActive(false);
        }

        public override void Close()
        {
            CloseWithoutNotify();
        }

        public override GameObject GetHintObject()
        {
            return null;
        }
    }
}
