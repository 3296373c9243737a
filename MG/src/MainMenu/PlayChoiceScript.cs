/*
 * Runs the play-choice panel, with a standard progress card and, when available, a bonus card, and
 * routes their buttons to continuing or resetting a level mode. Awake builds two PlayLevelWindow
 * helpers from the inspector references and subscribes to their callbacks. Each Show refreshes
 * both cards from saved progress before the panel fades in. Continue stores the mode and starts
 * the game. Reset, or continue on a card whose last event is done, opens a confirmation and keeps
 * the mode in _levelModeForReset until Yes clears that mode's progress or No closes the
 * confirmation.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace MainMenu
{

    public class PlayChoiceScript : UIController
    {

        private const float TWEEN_TIME = 0.25f;
        
        // all windows
        [SerializeField, Header("Other")]
        private int _distanceBetweenStandartAndBonusWindows = 220;
        [SerializeField, Header("AcceptWindow")]
        private CanvasGroup _acceptWindow;
        [SerializeField]
        private TextMeshProUGUI _acceptText;
        [SerializeField]
        private Button _buttonYes;
        [SerializeField]
        private Button _buttonNo;

        [SerializeField, Header("Standard")]
        private CanvasGroup _standardWindow;
        // standard progress
        [SerializeField]
        private Image _locationMiniBackStandard;
        [SerializeField]
        private Sprite _defaultMiniBackImageStandard;
        [SerializeField]
        private Sprite _defaultMiniCompleteBackImageStandard;
        [SerializeField]
        private Button _resetButtonStandard;
        [SerializeField]
        private Button _continueButtonStandard;

        [SerializeField, Header("Bonus")]
        private CanvasGroup _bonusWindow;
        // bonus progress
        [SerializeField]
        private Image _locationMiniBackBonus;
        [SerializeField]
        private Sprite _defaultMiniBackImageBonus;
        [SerializeField]
        private Sprite _defaultMiniCompleteBackImageBonus;
        [SerializeField]
        private Button _resetButtonBonus;
        [SerializeField]
        private Button _continueButtonBonus;
        [SerializeField]
        private Button _closeButtonBonus;

        /// <summary>
        /// This group is taken from the same GameObject in Awake, and Show fades the whole panel
        /// through it.
        /// </summary>
        private CanvasGroup _canvasGroup;
        /// <summary>
        /// Set when the confirmation opens and read by ResetProgress. The value none means no reset
        /// is pending.
        /// </summary>
        private PlayerInfo.LevelMode _levelModeForReset;

        private PlayLevelWindow _standardPlayLevelWindow;
        private PlayLevelWindow _bonusPlayLevelWindow;


        /// <summary>
        /// Each helper subscribes to its own buttons in its constructor, so both are built once
        /// here and their callbacks are attached right after.
        /// </summary>
        void Awake()
        {
            _levelModeForReset = PlayerInfo.LevelMode.none;
            _buttonYes.onClick.AddListener(ResetProgress);
            _buttonNo.onClick.AddListener(CloseAcceptWindow);
            _closeButtonBonus.onClick.AddListener(Hide);
            // standard
            _standardPlayLevelWindow = new PlayLevelWindow(PlayerInfo.LevelMode.standart, 
                _locationMiniBackStandard, _defaultMiniBackImageStandard, _defaultMiniCompleteBackImageStandard, 
                _resetButtonStandard, _continueButtonStandard);
            _standardPlayLevelWindow.OnContinueClick += OnContinueButtonPressed;
            _standardPlayLevelWindow.OnResetClick += OnResetButtonPressed;
            // bonus
            _bonusPlayLevelWindow = new PlayLevelWindow(PlayerInfo.LevelMode.bonus, 
                _locationMiniBackBonus, _defaultMiniBackImageBonus, _defaultMiniCompleteBackImageBonus,
                _resetButtonBonus, _continueButtonBonus);
            _bonusPlayLevelWindow.OnContinueClick += OnContinueButtonPressed;
            _bonusPlayLevelWindow.OnResetClick += OnResetButtonPressed;
            
            _canvasGroup = gameObject.GetComponent<CanvasGroup>();
        }

        public void OnContinueButtonPressed(PlayerInfo.LevelMode mode)
        {
            // The panel is hidden before the mode is stored and the game starts.
            Hide();
            PlayerInfo.Instance.SetCurrentLevelMode(mode);
            MainMenuScript.Instance.PlayGame();
        }

        private void OnResetButtonPressed(PlayerInfo.LevelMode mode, bool isAfterLevelComplete)
        {
            // The confirmation text differs when it is reached through a completed card's continue
            // button (isAfterLevelComplete true) rather than through its reset button.
            string key = isAfterLevelComplete ? "playchoice_reset_after_complete" : "playchoice_text";
            _acceptText.text = LocalizationController.GetLocalizedString("Menu", key);
            _levelModeForReset = mode;
            SetWindowVisible(_acceptWindow, true);
        }

        private void CloseAcceptWindow()
        {
            SetWindowVisible(_acceptWindow, false);
        }

        private void ResetProgress()
        {
            // The chosen mode is made current before its saved progress is cleared. The pending
            // mode then goes back to none, so no mode stays queued for a later Yes.
            Settings.Instance.ShowOptions(false, true); // close
            PlayerInfo.Instance.SetCurrentLevelMode(_levelModeForReset);
            SaverAdapter.Instance.ClearLevelProgress(_levelModeForReset);
            _levelModeForReset = PlayerInfo.LevelMode.none;
            SkipHintTimerManager.RenewSkipPercent();
            CloseAcceptWindow();
            Hide();
        }

        /// <summary>
        /// On show, both cards are refreshed and laid out before the fade starts, so the content is
        /// current when it appears. On hide, the object is deactivated only after the 0.25 s fade
        /// finishes.
        /// </summary>
        protected override System.Collections.IEnumerator Show(bool isVisible, System.Action onComplete = null)
        {
            if (isVisible)
            {
                _standardPlayLevelWindow.UpdateWindow();
                _bonusPlayLevelWindow.UpdateWindow();
                // The bonus card appears only in the collector's edition and only when a bonus
                // level is available. Otherwise the standard card is centred.
                bool showBonusWindow = EditionManager.Instance.CurrentEdition == EditionType.CollectorsEdition && PlayerInfo.IsBonusLevelAvailable;
                UpdateWindowsLayout(showBonusWindow);
            }
            yield return _canvasGroup.DOFade(isVisible ? 1 : 0, TWEEN_TIME).WaitForCompletion();
            if (!isVisible)
                gameObject.SetActive(false);
        }

        /// <summary>
        /// With the bonus card, the two cards sit at -d and +d on x; the default d of 220 gives
        /// -220 and 220. Without it, the standard card moves to x 0. Only x changes, and y and z
        /// keep their scene values.
        /// </summary>
        private void UpdateWindowsLayout(bool showBonusWindow)
        {
            _bonusWindow.gameObject.SetActive(showBonusWindow);
            if (showBonusWindow)
            {
                Vector3 standardPosition = _standardWindow.transform.localPosition;
                standardPosition.x = -_distanceBetweenStandartAndBonusWindows;
                _standardWindow.transform.localPosition = standardPosition;

                Vector3 bonusPosition = _bonusWindow.transform.localPosition;
                bonusPosition.x = _distanceBetweenStandartAndBonusWindows;
                _bonusWindow.transform.localPosition = bonusPosition;
            }
            else
            {
                Vector3 standardPosition = _standardWindow.transform.localPosition;
                standardPosition.x = 0;
                _standardWindow.transform.localPosition = standardPosition;
            }
        }

        /// <summary>
        /// blocksRaycasts switches at once while alpha tweens. A window being hidden stops catching
        /// clicks immediately, and a window being shown catches them during its fade-in.
        /// </summary>
        private Tween SetWindowVisible(CanvasGroup window, bool isVisible)
        {
            window.blocksRaycasts = isVisible;
            return window.DOFade(isVisible ? 1 : 0, TWEEN_TIME);
        }

        /// <summary>
        /// Holds one mode's card: its mini image, reset button and continue button. UpdateWindow
        /// sets their state from saved progress, and clicks are reported through the two callbacks
        /// rather than handled here.
        /// </summary>
        private class PlayLevelWindow
        {
            public System.Action<PlayerInfo.LevelMode, bool> OnResetClick;
            public System.Action<PlayerInfo.LevelMode> OnContinueClick;

            [SerializeField]
            private PlayerInfo.LevelMode _levelMode;
            [SerializeField]
            private Image _locationMiniBack;
            [SerializeField]
            private Sprite _defaultMiniBackImage;
            [SerializeField]
            private Sprite _defaultMiniCompleteBackImage;
            [SerializeField]
            private Button _resetButton;
            [SerializeField]
            private Button _continueButton;
            private TextMeshProUGUI _continueButtonTxt;

            private bool _isAfterLevelComplete;

            public PlayLevelWindow(PlayerInfo.LevelMode levelMode, Image locationMiniBack, 
                Sprite defaultMiniBackImage, Sprite defaultMiniCompleteBackImage,
                Button resetButton, Button continueButton)
            {
                _levelMode = levelMode;
                _locationMiniBack = locationMiniBack;
                _defaultMiniBackImage = defaultMiniBackImage;
                _defaultMiniCompleteBackImage = defaultMiniCompleteBackImage;
                _resetButton = resetButton;
                _continueButton = continueButton;
                // The continue button's label is found once among its children and is relabelled
                // on every UpdateWindow.
                _continueButtonTxt = _continueButton.GetComponentInChildren<TextMeshProUGUI>();
                _continueButton.onClick.AddListener(OnContinueButtonClick);
                _resetButton.onClick.AddListener(OnResetButtonClick);
            }

            /// <summary>
            /// Chooses one of three states. With no saved scene for this mode, the card shows the
            /// default image, the play label and a disabled reset. With a save whose last event is
            /// done, it shows the complete image, the play label and a disabled reset, and continue
            /// asks for a reset. Any other save shows that scene's mini image, the continue label
            /// and an enabled reset.
            /// </summary>
            public void UpdateWindow()
            {
                _isAfterLevelComplete = false;
                string continueButtonTxtKey = "playchoice_play";
                bool isResetButtonInteractable = false;
                Sprite locationMiniBackSprite = null;
                bool hasKey = SaverAdapter.HasKey(PlayerInfo.Instance.CurrentSceneKey, _levelMode);
                if (hasKey)    // if starting game then there is no save file
                {
                    string locationName = _levelMode == PlayerInfo.LevelMode.standart
                                            ? PlayerInfo.Instance.LastLocationInStandartProgress
                                            : PlayerInfo.Instance.LastLocationInBonusProgress;
                    string eventName = _levelMode == PlayerInfo.LevelMode.standart
                                            ? PlayerInfo.Instance.LastEventInStandartProgress
                                            : PlayerInfo.Instance.LastEventInBonusProgress;
                    // The last location and event come from this mode's own progress fields, so
                    // the standard and bonus cards are judged separately.
                    if (PlayerInfo.Instance.IsEventDone(locationName, eventName, _levelMode))
                    {
                        locationMiniBackSprite = _defaultMiniCompleteBackImage;
                        _isAfterLevelComplete = true;
                    }
                    else
                    {
                        // some cat scene (named rm_outro) was added to WIP build, compatibility check
                        string sceneName = SaverAdapter.GetString(PlayerInfo.Instance.CurrentSceneKey, "", _levelMode);
                        // This applies only in standard mode: a saved rm_outro scene with build
                        // index -1 uses FirstScene2Level for its mini image instead.
                        if (_levelMode == PlayerInfo.LevelMode.standart 
                            && sceneName == "rm_outro" 
                            && UnityEngine.SceneManagement.SceneUtility.GetBuildIndexByScenePath(sceneName) == -1)
                        {
                            sceneName = PlayerInfo.Instance.FirstScene2Level;
                        }
                        locationMiniBackSprite = MiniBackStorage.Instance.GetMiniBackImage(sceneName);
                        isResetButtonInteractable = true;
                        continueButtonTxtKey = "playchoice_continue";
                    }
                }
                else
                {
                    locationMiniBackSprite = _defaultMiniBackImage;
                }
                _locationMiniBack.sprite = locationMiniBackSprite;
                SetButtonInteractable(_resetButton, isResetButtonInteractable);
                _continueButtonTxt.text = LocalizationController.GetLocalizedString("Menu", continueButtonTxtKey);
            }

            private void OnContinueButtonClick()
            {
                // A completed card does not start play. It opens the reset confirmation with the
                // after-complete text.
                if (_isAfterLevelComplete)
                {
                    OnResetClick(_levelMode, true);
                }
                else
                {
                    OnContinueClick(_levelMode);
                }
            }

            private void OnResetButtonClick()
            {
                OnResetClick(_levelMode, false);
            }

            /// <summary>
            /// Besides setting interactable, the button's own Image, if it has one, is tinted white
            /// or grey to match.
            /// </summary>
            private void SetButtonInteractable(Button button, bool isInteractable)
            {
                button.interactable = isInteractable;
                if (button.TryGetComponent(out Image buttonImage))
                {
                    if (isInteractable)
                        buttonImage.color = Color.white;
                    else
                        buttonImage.color = Color.grey;
                }
            }
        }
    }
}
