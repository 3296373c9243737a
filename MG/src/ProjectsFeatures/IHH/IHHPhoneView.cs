/*
 * Hosts the phone's screens and shows one at a time, fading the phone in and out over 0.25
 * seconds. Each Show method makes its screen active with the caller's completion callback, then
 * calls that screen's own Show. Every screen reports back through OnScreenViewClose, which fades
 * out, clears the active screen and only then runs the stored callback. ForceClose hides
 * everything instantly without running any callback.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectsFeatures.IHH
{
    internal sealed class IHHPhoneView : MonoBehaviour
    {
        [SerializeField] private CanvasGroup _phoneCanvasGroup;
        [SerializeField] private Button _backButton;
        [SerializeField] private GameObject _backLocker;

        [Header("Screens")]
        [SerializeField] private IHHPhoneHomeScreenView _homeScreen;
        [SerializeField] private IHHPhoneComparisonView _comparisonView;
        [SerializeField] private IHHPhonePhotographyView _photographyView;
        [SerializeField] private IHHPhoneRecordingView _recordingView;
        [SerializeField] private IHHPhoneMessagesView _messagesView;
        [SerializeField] private IHHPhoneContactsView _contactsView;
        [SerializeField] private IHHPhoneDialogueCallView _dialogueCallView;

        /// <summary>
        /// Set while a screen is shown and cleared when it closes; IsOpened reads it.
        /// </summary>
        private IHHPhoneCommonView _activeScreen;
        private Action _onCompleteCallback;
        private Action _onBackButtonCallback;
        private Tween _showHideTween;

        public bool IsOpened => _activeScreen != null;

        public void Initialize()
        {
            // All screens report their close to the same handler, which forwards to whichever
            // callback the last Show stored.
            _homeScreen.Initialize(OnScreenViewClose);
            _comparisonView.Initialize(OnScreenViewClose);
            _photographyView.Initialize(OnScreenViewClose);
            _recordingView.Initialize(OnScreenViewClose);
            _messagesView.Initialize(OnScreenViewClose);
            _contactsView.Initialize(OnScreenViewClose);
            _dialogueCallView.Initialize(OnScreenViewClose);

            _backButton.onClick.AddListener(OnBackButtonClick);
            _backLocker.SetActive(false);
        }

        private void OnBackButtonClick()
        {
            _onBackButtonCallback?.Invoke();
        }

        /// <summary>
        /// The back button is visible only while a handler is set; passing null hides it.
        /// </summary>
        public void SetBackButtonClick(Action onClick)
        {
            _onBackButtonCallback = onClick;
            _backButton.gameObject.SetActive(onClick != null);
        }

        public void ShowHome(Action onComplete)
        {
            SetActiveView(_homeScreen, onComplete);
            _homeScreen.Show();
        }

        public void ShowMessage(string contactId, Transform messageObj, Action onComplete)
        {
            SetActiveView(_messagesView, onComplete);
            _messagesView.Open(contactId, messageObj);
        }

        public void ShowComparison(string photoId, Vector3 position, Action onComplete)
        {
            SetActiveView(_comparisonView, onComplete);
            _comparisonView.Show(photoId, position);
        }

        public void ShowContacts(string contactId, Action onComplete)
        {
            SetActiveView(_contactsView, onComplete);
            _contactsView.Show(contactId);
        }

        /// <summary>
        /// The call screen gets no completion callback, and raycasts are turned off right after
        /// activation, so the phone does not catch clicks while the dialogue runs.
        /// </summary>
        public void ShowCall(string contactId)
        {
            SetActiveView(_dialogueCallView, null);
            _dialogueCallView.Show(contactId);
            _phoneCanvasGroup.blocksRaycasts = false;
        }

        /// <summary>
        /// The call screen's Close does not notify, so OnScreenViewClose is run here to fade out
        /// and run any stored callback.
        /// </summary>
        public void HideCall()
        {
            _dialogueCallView.Close();
            OnScreenViewClose();
        }

        public void ShowPhotography(Vector3 position, Action onComplete)
        {
            SetActiveView(_photographyView, onComplete);
            _photographyView.Show(position);
        }

        public void ShowRecording(string contactId, Action onComplete)
        {
            SetActiveView(_recordingView, onComplete);
            _recordingView.Show(contactId);
        }

        /// <summary>
        /// Any running fade is killed first, so a new fade-in does not compete with an older
        /// fade-out. Opening a screen also hides the back button, clearing the handler the manager
        /// set while the task waited.
        /// </summary>
        private void SetActiveView(IHHPhoneCommonView screenView, Action onComplete)
        {
            _phoneCanvasGroup.blocksRaycasts = true;

            if (_showHideTween != null && _showHideTween.IsActive())
            {
                _showHideTween.Kill();
            }

            _showHideTween = _phoneCanvasGroup.DOFade(1f, 0.25f);

            _activeScreen = screenView;
            _onCompleteCallback = onComplete;
            _backLocker.SetActive(true);

            SetBackButtonClick(null);
        }

        private void OnScreenViewClose()
        {
            _phoneCanvasGroup.blocksRaycasts = false;

            if (_showHideTween != null && _showHideTween.IsActive())
            {
                _showHideTween.Kill();
            }

            _showHideTween = _phoneCanvasGroup.DOFade(0f, 0.25f);

            // The callback is copied and the fields are cleared before it runs, because it may
            // open the next screen through SetActiveView, whose new values would otherwise be
            // wiped.
            Action completeCallback = _onCompleteCallback;

            _activeScreen = null;
            _onCompleteCallback = null;
            _backLocker.SetActive(false);

            completeCallback?.Invoke();
        }

        public GameObject GetHintObject()
        {
            if (_activeScreen != null)
            {
                return _activeScreen.GetHintObject();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Unlike OnScreenViewClose, alpha drops to 0 at once and the screen closes through
        /// CloseWithoutNotify, so no completion callback runs.
        /// </summary>
        public void ForceClose()
        {
            if (IsOpened == false)
            {
                return;
            }

            _phoneCanvasGroup.blocksRaycasts = false;
            _phoneCanvasGroup.alpha = 0f;

            if (_showHideTween != null && _showHideTween.IsActive())
            {
                _showHideTween.Kill();
            }

            _activeScreen.CloseWithoutNotify();
            _backLocker.SetActive(false);

            _activeScreen = null;
            _onCompleteCallback = null;
        }

        /// <summary>
        /// Expects an open screen, since _activeScreen is null otherwise.
        /// </summary>
        public GameObject GetTutorialTarget()
        {
            return _activeScreen.GetTutorialTarget();
        }
    }
}
