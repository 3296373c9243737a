/*
 * Manages seven player slots, whose names are kept in the common save keys saveSlot0 to saveSlot6,
 * while the currentPlayer key holds the selected slot. The user works through a choose-player
 * window and a create-player window. Init must run first: it wires the buttons and the name field,
 * loads the slot names into _profiles, then either loads the saved current player or forces
 * creation of a profile in slot 0. Selecting, creating, cancelling and deleting all end by
 * updating _currentPlayer and redrawing the panel, whose child buttons map to slots by their
 * order.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MainMenu
{
    public class PlayerWindowsController : MonoBehaviour
    {
        /// <summary>
        /// The number of slots read from the common save and scanned when looking for a fallback
        /// slot.
        /// </summary>
        private const int PROFILES_COUNT = 7;
        
        private const float TWEEN_TIME = 0.25f;

        [SerializeField]
        private TMP_Text _activePlayerView;

        [SerializeField]
        private MessageWindowController _messageWindow;

        [Header("Choose Player Window")]
        [SerializeField]
        private CanvasGroup _choosePlayerWindow;

        [SerializeField]
        private GameObject _playersPanel;

        [SerializeField]
        private GameObject _selectorLight;

        [SerializeField]
        private Button _acceptButton;

        [SerializeField]
        private Button _deleteProfileButton;

        [Header("Create Player Window")]
        [SerializeField]
        private CanvasGroup _createPlayerWindow;

        [SerializeField]
        private TMP_InputField playerNameInput;

        [SerializeField]
        private Button _cancelButton;

        [SerializeField]
        private Button _OKButton;

        /// <summary>
        /// Holds one entry per slot, in slot order. null marks an empty slot, and a string is that
        /// slot's player name.
        /// </summary>
        private List<string> _profiles;
        private int _currentPlayer;

        private Button[] _createPlayerButtons;

        /// <summary>
        /// The last text the name filter accepted. It starts as null.
        /// </summary>
        private string _lastValidName;
        /// <summary>
        /// The slot that the open create window fills when OK is pressed.
        /// </summary>
        private int _createProfileSlotIndex;

        public void Init()
        {
            playerNameInput.onValueChanged.AddListener(OnInputNameValueChanged);
            
            SubscribeAllButtons();
            PrepareProfiles();

            if (SaverAdapter.CommonHasKey("currentPlayer"))
            {
                // there is already some player profile
                _currentPlayer = SaverAdapter.CommonGetInt("currentPlayer", 0);
                SetCurrentPlayer(_currentPlayer);
            }
            else
            {
                // no profiles, show window for create first player
                _currentPlayer = 0;
                ShowCreateFirstProfileWindow();
            }
            // The panel is drawn last, so it reflects whichever branch set the slot above.
            UpdatePanel();
        }

        private void PrepareProfiles()
        {
            _profiles = new List<string>();

            for (int i = 0; i < PROFILES_COUNT; i++)
            {
                if (SaverAdapter.CommonHasKey("saveSlot" + i))
                {
                    _profiles.Add(SaverAdapter.CommonGetString("saveSlot" + i, ""));
                }
                else
                {
                    _profiles.Add(null);
                }
            }
        }


        /// <summary>
        /// currentPlayer is stored and saved before loading, so the choice persists even when
        /// loading throws. On a corrupted save, a queued OK-only message deletes the player file
        /// and then calls this method again for the same slot.
        /// </summary>
        public void SetCurrentPlayer(int playerIndex)
        {
            _currentPlayer = playerIndex;
            SaverAdapter.CommonSetInt("currentPlayer", playerIndex);
            SaverAdapter.CommonSave();
            try
            {
                PlayerInfo.Instance.LoadPlayer(playerIndex);
            }
            catch (CorruptedSaveException)
            {
                Log.Warning(Log.LogType.All , "Player save file was corrupted!", this);
                MessageWindowWithQueueController.AddMessageInQueue(LocalizationController.GetLocalizedString("Menu", "menu_corrupted_save_message"), showOkOnly: true,
                    onPositiveCallback: () =>
                    {
                        SaverAdapter.DeletePlayerFile();
                        SetCurrentPlayer(playerIndex);
                    }, 
                    onNegativeCallback: null);
            }
        }

        private void SetPlayerName(int playerIndex, string playerName)
        {
            // This writes the common key without calling CommonSave. In AddProfile, the
            // SetCurrentPlayer call that follows does the save.
            _profiles[playerIndex] = playerName;
            SaverAdapter.CommonSetString("saveSlot" + playerIndex, playerName);
        }

        private void SelectProfile(int slotNumber)
        {
            // Clicking the current slot again does nothing.
            if (slotNumber == _currentPlayer)
            {
                return;
            }

            // An empty slot opens the create window for that slot and leaves the current player
            // unchanged. The slot is filled later by AddProfile.
            if (_profiles[slotNumber] == null)
            {
                ShowCreateProfileWindow(slotNumber);
            }
            else
            {
                SetCurrentPlayer(slotNumber);
            }
            
            UpdatePanel();
        }
        
        /// <summary>
        /// A name must be 1 to 12 word characters and must not match any existing name, ignoring
        /// case; for example, "Ann" is refused when "ann" exists. Either failure shows a message
        /// and leaves the create window open.
        /// </summary>
        private void AddProfile(int slotIndex)
        {
            string newName = playerNameInput.text;

            if (!IsProfileNameValid(newName))
            {
                _messageWindow.Open(LocalizationController.GetLocalizedString("Menu", "Enter name"), true);
                return;
            }

            foreach (var str in _profiles)
            {
                if (string.Equals(str,newName, StringComparison.OrdinalIgnoreCase))
                {
                    _messageWindow.Open(LocalizationController.GetLocalizedString("Menu", "Player exists"), true);
                    return;
                }
            }

            SetPlayerName(slotIndex, newName);
            SetCurrentPlayer(slotIndex);
            SetWindowState(_createPlayerWindow, false);
            UpdatePanel();
        }

        /// <summary>
        /// Reopens the create window only when the current slot is empty. It leaves
        /// _createProfileSlotIndex as it was.
        /// </summary>
        public void CheckCurrentPlayer()
        {
            if (_profiles[_currentPlayer] == null)
            {
                SetWindowState(_createPlayerWindow, true);
            }
        }

        public void SetChoosePlayerWindowState(bool state)
        {
            SetWindowState(_choosePlayerWindow, state);
        }

        #region Main logic for window behaviors

        private void SubscribeAllButtons()
        {
            SubscribeCreatePlayerButtons();
            _acceptButton.onClick.AddListener(HidePlayersPanel);
            _deleteProfileButton.onClick.AddListener(DeleteProfile);

            _cancelButton.onClick.AddListener(CancelAddingProfile);

            // The slot is read at click time, so it is whichever slot ShowCreateProfileWindow
            // stored last.
            _OKButton.onClick.AddListener(() => { AddProfile(_createProfileSlotIndex); });
        }

        /// <summary>
        /// In .NET, \w matches letters, digits and underscores, so "Bob_2" passes while "Bob 2" and
        /// any name longer than 12 characters fail.
        /// </summary>
        private static bool IsProfileNameValid(string text)
        {
            return !string.IsNullOrEmpty(text) && Regex.IsMatch(text, @"^\w{1,12}$");
        }

        /// <summary>
        /// blocksRaycasts changes at once while the alpha fades over TWEEN_TIME.
        /// </summary>
        private void SetWindowState(CanvasGroup window, bool state)
        {
            window.blocksRaycasts = state;
            window.DOFade(state ? 1 : 0, TWEEN_TIME);
        }

        #endregion


        # region CreatePlayerWindow logic

        private void SubscribeCreatePlayerButtons()
        {
            // Buttons are taken in hierarchy order, and that order defines the slot index each one
            // selects.
            _createPlayerButtons = _playersPanel.gameObject.GetComponentsInChildren<Button>();
            
            for (int i = 0; i < _createPlayerButtons.Length; i++)
            {
                // The copy gives each listener its own index. A for-loop variable is shared by all
                // closures, so without it every button would see the final value.
                var index = i;
                _createPlayerButtons[i].onClick.AddListener(() =>
                {
                    SelectProfile(index);
                });
            }
        }
        private void HidePlayersPanel()
        {
            SetWindowState(_choosePlayerWindow, false);
        }

        private void CancelAddingProfile()
        {
            // After cancelling, a current slot without a profile gives way to the first filled
            // slot; a filled current slot, or no filled slot at all, leaves the index unchanged.
            SetWindowState(_createPlayerWindow, false);
            // Get first created slot
            for (int i = 0; i < PROFILES_COUNT && _profiles[_currentPlayer] == null; i++)
            {
                if (_profiles[i] != null)
                {
                    _currentPlayer = i;
                    break;
                }
            }
            UpdatePanel();
        }

        private void DeleteProfile()
        {
            _messageWindow.Open(LocalizationController.GetLocalizedString("Menu", "Delete profile"), false, ProcessDeleteProfile);
        }

        /// <summary>
        /// Clears the current slot in memory and in the common save, then falls back to the lowest
        /// filled slot. With no slot left, currentPlayer is removed, so the create window hides
        /// cancel and slot 0 must be filled.
        /// </summary>
        private void ProcessDeleteProfile()
        {
            _messageWindow.Close();

            _profiles[_currentPlayer] = null;
            SaverAdapter.DeletePlayerFile();
            SaverAdapter.CommonDeleteKey("saveSlot" + _currentPlayer);

            // get first existing profile
            bool foundProfile = false;
            for (int i = 0; i < PROFILES_COUNT; i++)
            {
                if (_profiles[i] != null)
                {
                    _currentPlayer = i;
                    foundProfile = true;
                    break;
                }
            }

            if (foundProfile)
            {
                SetCurrentPlayer(_currentPlayer);
            }
            else
            {
                SaverAdapter.CommonDeleteKey("currentPlayer");
                SaverAdapter.CommonSave();
                _currentPlayer = 0;
                ShowCreateFirstProfileWindow();
            }

            UpdatePanel();
        }

        /// <summary>
        /// The header shows the current name, or a localized placeholder when the slot is empty.
        /// The selector light is reparented to the current slot's panel child as its first sibling,
        /// so it draws behind that slot's content. Each button shows its slot's name, and empty
        /// slots hide the button image.
        /// </summary>
        private void UpdatePanel()
        {
            _activePlayerView.text = _profiles[_currentPlayer] ?? LocalizationController.GetLocalizedString("Menu", "Player name");
            _selectorLight.transform.SetParent(_playersPanel.transform.GetChild(_currentPlayer), false);
            _selectorLight.transform.SetAsFirstSibling();
            int i = 0;
            foreach (var button in _createPlayerButtons)
            {
                TMP_Text text = button.GetComponentInChildren<TMP_Text>();
                if (_profiles[i] != null)
                {
                    text.text = _profiles[i];
                    button.image.enabled = true;
                }
                else
                {
                    text.text = "";
                    button.image.enabled = false;
                }

                i++;
            }
        }

        private void ShowCreateFirstProfileWindow()
        {
            ShowCreateProfileWindow(0);
        }

        private void ShowCreateProfileWindow(int slotIndex)
        {
            _createProfileSlotIndex = slotIndex;
            // The field starts with the localized placeholder name, and cancel is hidden while no
            // player exists yet, so the first creation must be finished.
            playerNameInput.text = LocalizationController.GetLocalizedString("Menu", "Player name");
            _cancelButton.gameObject.SetActive(SaverAdapter.CommonHasKey("currentPlayer"));
            SetWindowState(_createPlayerWindow, true);
        }

        /// <summary>
        /// Rolls back invalid edits: an empty or valid value is remembered, and anything else puts
        /// back the last accepted text. For example, typing a space after "Bob" restores "Bob". The
        /// equality check stops the restore, which changes the value again, from looping.
        /// </summary>
        private void OnInputNameValueChanged(string nameNew)
        {
            if (nameNew == _lastValidName)
                return;
            
            if (nameNew.Length == 0 || IsProfileNameValid(nameNew))
            {
                _lastValidName = nameNew;
                return;
            }

            if (playerNameInput.text != _lastValidName)
                playerNameInput.text = _lastValidName;
        }

        #endregion
    }
}
