/*
 * Drives the bonus room scene as a single instance. Awake wires every menu button and shows the
 * sub-room chosen by the static LoadingMode. In DEFAULT mode it also reopens the preview matching
 * the static Mode, or falls back to the bonus chapter. Preview buttons switch on one
 * PreViewController at a time. Sub-room buttons fade a full-screen image in, swap GameObjects from
 * _prefabs and fade back out under a LockController lock. Exit either closes the open sub-room or
 * leaves the scene; in a non-default loading mode it goes back to the scene it came from and
 * resets the static state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace BonusRoom
{
    public class BonusRoomController : MonoBehaviour
    {
        public static BonusRoomController Instance;
        /// <summary>
        /// Static fields outlive the scene: whatever LoadingMode and Mode hold when Awake runs
        /// picks the starting sub-room and preview, and OnButtonExit resets them before leaving.
        /// </summary>
        public static BONUSROOMMODE LoadingMode;

        /// <summary>
        /// The currently open collectibles zone and note. They are closed before a sub-room fades
        /// out on exit and set to null when leaving in a non-default mode.
        /// </summary>
        public static CollectiblesZoneController openZone;

        public static Notes.BigUniversalNoteController openNote;

        [SerializeField]
        private List<PreViewController> _preView = new List<PreViewController>();

        [SerializeField]
        private BonusRoomModes _prefabs = new BonusRoomModes();

        /// <summary>
        /// Maps the level mode the player came from to the preview handler that reopens it; Awake
        /// fills it with three entries.
        /// </summary>
        private Dictionary<PlayerInfo.LevelMode, Action> _lastScene = new Dictionary<PlayerInfo.LevelMode, Action>();

        [SerializeField] [Header("Preview Buttons")]
        private Button _wallpapers;
        [SerializeField]
        private Button _music;
        [SerializeField]
        private Button _bonusChapter;
        [SerializeField]
        private Button _puzzles;
        [SerializeField]
        private Button _hops;
        [SerializeField]
        private Button _screenSaver;
        [SerializeField]
        private Button _expidition;
        [SerializeField]
        private Button _achievements;
        [SerializeField]
        private Button _collectibles;
        [SerializeField]
        private Button _secretRoom;
        [SerializeField]
        private Button _exit;

        [SerializeField]
        private Image _fader;

        public static PlayerInfo.LevelMode Mode;

        public Button Exit => _exit;
        
        private void Awake()
        {
            // A second controller destroys its own GameObject, so buttons are subscribed only on
            // the first instance.
            if (Instance == null)
            {                
                Instance = this;

                SubscribeAllButtons();

                _lastScene[PlayerInfo.LevelMode.replayMG] = OnPuzzlesButton;
                _lastScene[PlayerInfo.LevelMode.replayHO] = OnHOPsButton;
                _lastScene[PlayerInfo.LevelMode.expedition] = OnExpeditionButton;

                SelectMode(LoadingMode);

                // Example: with DEFAULT loading mode and Mode == replayHO, OnHOPsButton runs and
                // the hidden-object preview is shown; Mode == none has no entry and opens the
                // bonus chapter.
                if(LoadingMode == BONUSROOMMODE.DEFAULT)
                {
                    if (_lastScene.ContainsKey(Mode))
                    {
                        _lastScene[Mode].Invoke();
                    } 
                    else
                    {
                        OnBonusChapterButton();
                    }
                }
            }
            else
            {
                Destroy(this.gameObject);
            }
        }

        private void SubscribeAllButtons()
        {
            _wallpapers.onClick.AddListener(OnWallpaperButton);
            _music.onClick.AddListener(OnMusicButton);
            _bonusChapter.onClick.AddListener(OnBonusChapterButton);
            _puzzles.onClick.AddListener(OnPuzzlesButton);
            _hops.onClick.AddListener(OnHOPsButton);
            _screenSaver.onClick.AddListener(OnScreenSaverButton);
            _expidition.onClick.AddListener(OnExpeditionButton);
            _achievements.onClick.AddListener(OnAchievementsButton);
            _collectibles.onClick.AddListener(OnCollectiblesButton);
            _secretRoom.onClick.AddListener(OnSecretRoomButton);
            _exit.onClick.AddListener(OnButtonExit);
        }
        
        public void OnSecretRoomButton()
        {
            StartCoroutine(ChangeSubRoom(BONUSROOMMODE.SECRETROOM, true));
        }

        public void OnAchievementsButton()
        {
            StartCoroutine(ChangeSubRoom(BONUSROOMMODE.ACHIEVEMENTS, true));
        }

        public void OnCollectiblesButton()
        {
            StartCoroutine(ChangeSubRoom(BONUSROOMMODE.COLLECTIBLES, true));
        }
        
        private void OnExpeditionButton()
        {
            // Demo-edition guard: it shows the unavailable message and leaves the current preview
            // untouched.
            if (CheckCEDemoEditionAndShowDemoMessage())
            {
                return;
            }
            
            TurnOffAllPreviews();
            // Every ID used here must exist in _preView, because Find returns null for a missing
            // one and SetActive would then throw.
            _preView.Find(x => x.ID == BONUSROOMPREVIEWID.EXPEDITION).gameObject.SetActive(true);
        }

        private void OnMusicButton()
        {
            TurnOffAllPreviews();
            _preView.Find(x => x.ID == BONUSROOMPREVIEWID.MUSIC).gameObject.SetActive(true);
        }

        private void OnWallpaperButton()
        {
            TurnOffAllPreviews();
            _preView.Find(x => x.ID == BONUSROOMPREVIEWID.WALLPAPERS).gameObject.SetActive(true);
        }

        private void OnScreenSaverButton()
        {
            if (CheckCEDemoEditionAndShowDemoMessage())
            {
                return;
            }
            
            TurnOffAllPreviews();
            _preView.Find(x => x.ID == BONUSROOMPREVIEWID.SCREENSAVER).gameObject.SetActive(true);
        }

        private void OnPuzzlesButton()
        {
            if (CheckCEDemoEditionAndShowDemoMessage())
            {
                return;
            }
            
            TurnOffAllPreviews();
            _preView.Find(x => x.ID == BONUSROOMPREVIEWID.PUZZLES).gameObject.SetActive(true);
        }

        private void OnHOPsButton()
        {
            if (CheckCEDemoEditionAndShowDemoMessage())
            {
                return;
            }
            
            TurnOffAllPreviews();
            _preView.Find(x => x.ID == BONUSROOMPREVIEWID.HOPS).gameObject.SetActive(true);
        }

        private void OnBonusChapterButton()
        {
            TurnOffAllPreviews();
            _preView.Find(x => x.ID == BONUSROOMPREVIEWID.BONUSCHAPTER).gameObject.SetActive(true);
        }

        /// <summary>
        /// Deactivating a preview fires its OnDisable; for the bonus chapter card that restores the
        /// arrows and clears the button listeners before the next card is enabled.
        /// </summary>
        private void TurnOffAllPreviews()
        {
            foreach (var preview in _preView)
            {
                preview.gameObject.SetActive(false);
            }
        }

        private bool CheckCEDemoEditionAndShowDemoMessage()
        {
            if (EditionManager.Instance.CurrentEdition == EditionType.CollectorsDemoEdition)
            {
                InterfaceController.Instance.OpenMessageWindow(LocalizationController.GetLocalizedString(
                    "BonusRoom", "bonus_content_not_available"));
                return true;
            }

            return false;
        }
        
        public void OnButtonExit()
        {
            if (LoadingMode == BONUSROOMMODE.DEFAULT)
            {
                // The first active sub-room found is faded out and the method returns. The scene
                // changes only when no sub-room is open, so one click closes a sub-room and the
                // next one leaves.
                foreach (var obj in _prefabs)
                {
                    if (obj.Value && obj.Value.activeSelf)
                    {
                        openZone?.Close();
                        openNote?.CloseNote();
                        
                        StartCoroutine(ChangeSubRoom(obj.Key, false));
                        return;
                    }
                }

                PlayerInfo.Instance.IsStoryMode = true;

                OptionsScript.OnGoToMainMenu?.Invoke();
                Mode = PlayerInfo.LevelMode.none;
                SceneTransition.SwitchToScene("MainMenu");
            }
            else
            {
                // The return target is the scene PlayerInfo reports as current or, in expedition
                // level mode, the scene name stored under expeditionScene.
                string returnPoint = PlayerInfo.Instance.GetCurrentScene();

                if (PlayerInfo.CurrentLevelMode == PlayerInfo.LevelMode.expedition)
                {
                    returnPoint = SaverAdapter.GetString("expeditionScene");
                }

                LoadingMode = BONUSROOMMODE.DEFAULT;
                InterfaceController.Instance?.SetInterfaceVisibleRequest(true, "inventoryPanel");

                openZone = null;
                openNote = null;
                
                Mode = PlayerInfo.LevelMode.none;
                SceneTransition.SwitchToScene(returnPoint);
            }
        }

        /// <summary>
        /// Turns every sub-room object off and then enables only the one for id, so at most one is
        /// active; null entries are skipped.
        /// </summary>
        private void SelectMode(BONUSROOMMODE id)
        {
            foreach (var obj in _prefabs)
            {
                if(obj.Value)
                {
                    obj.Value.SetActive(false);
                }
            }

            if(_prefabs[id])
            {
                _prefabs[id].SetActive(true);
            }
        }

        private IEnumerator ChangeSubRoom(BONUSROOMMODE mode, bool state)
        {
            // The lock spans both fades and is released only at the end, so stopping this
            // coroutine early would skip UnLock.
            LockController.Instance.Lock(this);

            Color tempColor = _fader.color;

            while (_fader.color.a < 1f)
            {
                // Alpha rises by 2 per second, so a fade from 0 to 1 takes about half a second; at
                // 60 fps each frame adds about 0.033.
                tempColor.a += 2f * Time.deltaTime;
                _fader.color = tempColor;
                yield return null;
            }

            if (state)
            {
                SelectMode(mode);
            }
            else
            {
                // With state false, only this room is switched off and the others stay as they
                // were.
                _prefabs[mode].SetActive(false);
            }

            while (_fader.color.a > 0f)
            {
                tempColor.a -= 2f * Time.deltaTime;
                _fader.color = tempColor;
                yield return null;
            }

            // The fade-out loop can stop below zero, so alpha is pinned to exactly 0 before
            // unlocking.
            tempColor.a = 0f;
            _fader.color = tempColor;

            LockController.Instance.UnLock(this);
        }
    }

    /// <summary>
    /// Serializable map from sub-room mode to its root GameObject. The constructors only create the
    /// backing key and value lists; the sized one presets their capacity.
    /// </summary>
    [System.Serializable]
    public class BonusRoomModes : UnitySerializedDictionary<BONUSROOMMODE, GameObject>
    {
        public BonusRoomModes()
        {
            keyData = new List<BONUSROOMMODE>();
            valueData = new List<GameObject>();
        }

        public BonusRoomModes(int size)
        {
            keyData = new List<BONUSROOMMODE>(size);
            valueData = new List<GameObject>(size);
        }
    }
}
