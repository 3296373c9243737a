/*
 * Runs a drag-and-drop puzzle room whose progress is one integer per puzzle, stored as a JSON list
 * under the player key "SecretRoom". Start loads or creates that list, and Load shows each puzzle
 * and its icon by state, where only state 2 means placed. ClickPuzzle starts a per-frame drag
 * coroutine that ClickToDropPuzzle or the exit button ends, and a drop near the puzzle's home spot
 * sets it to 2 and saves. When every entry is 2 the room locks and fades in the reset and save
 * buttons; Reset sets all entries to 1, reloads and fades them out.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using BonusRoom;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.AddressableAssets;

namespace BonusContent.SecretRoomAndCollectibles.SecretRoom
{
    public class SecretRoomManager : MonoBehaviour
    {
        #region Fields and properties

        /// <summary>
        /// Children of _puzzles and _icons are paired by sibling index, so both need the same
        /// number of children in the same order.
        /// </summary>
        [SerializeField] private Transform _puzzles;
        public Transform Puzzles => _puzzles;

        [SerializeField] private Transform _icons;
        public Transform Icons => _icons;

        [SerializeField] private CanvasGroup _resetAndSaveObject;
        public CanvasGroup ResetAndSaveObject => _resetAndSaveObject;

        [SerializeField] private AssetReferenceTexture2D _wallpaper;
        public AssetReferenceTexture2D Wallpaper { get => _wallpaper; set => _wallpaper = value; }

        [SerializeField] private Button _resetButton;
        [SerializeField] private Button _saveButton;

        private bool _isDragging;
        private Transform _draggingPuzzle;
        private Vector2 _draggingPuzzleStartCoordinates;
        private Transform _draggingPuzzleParent;
        private int _draggingPuzzleSiblingIndex;
        private GameObject _clickedPuzzle;

        /// <summary>
        /// One state per puzzle; the value is also the index of the icon child to show, so each
        /// icon needs at least three children once a puzzle can reach state 2.
        /// </summary>
        private List<int> _save;
        private int _numberOfPuzzles;

        #endregion

        public void Start()
        {
            // Counted before SetDefaultState or Load use it; Load reads one stored entry per
            // child, so the stored list is expected to hold at least this many entries.
            _numberOfPuzzles = _puzzles.childCount;

            if (SaverAdapter.CommonPlayerHasKey("SecretRoom"))
            {
                _save = new List<int>();
                _save = JsonConvert.DeserializeObject<List<int>>(SaverAdapter.CommonPlayerGetString("SecretRoom", ""));
            }
            else
            {
                // On first run every puzzle starts at state 0, saved at once so the key exists on
                // the next Start.
                SetDefaultState(0);
                SaveState();
            }

            Load();
        }

        private void Awake()
        {
            _resetButton.onClick.AddListener(Reset);
            _saveButton.onClick.AddListener(OnSaveButtonClick);
        }

        private void OnEnable()
        {
            // Added on every enable and removed in OnButtonExit.
            BonusRoomController.Instance.Exit.onClick.AddListener(OnButtonExit);
        }

        private void SetDefaultState(int state)
        {
            _save = new List<int>();

            for (int i = 0; i < _numberOfPuzzles; i++)
            {
                _save.Add(state);
            }
        }

        private void Load()
        {
            for (int i = 0; i < _numberOfPuzzles; i++)
            {
                var puzzle = _puzzles.GetChild(i).gameObject;
                // A puzzle is visible only in state 2; all icon children are hidden, then the one
                // at the state index is shown, e.g. state 1 shows child 1.
                puzzle.SetActive(_save[i] == 2);

                var icon = _icons.GetChild(i);

                foreach (Transform t in icon)
                {
                    t.gameObject.SetActive(false);
                }

                icon.GetChild(_save[i]).gameObject.SetActive(true);
            }

            // Checking here means a room loaded fully solved shows the reset and save buttons
            // straight away.
            CheckPuzzleCompletion();
        }

        private void SaveState()
        {
            SaverAdapter.CommonPlayerSetString("SecretRoom", JsonConvert.SerializeObject(_save));
            SaverAdapter.Save();
        }

        /// <summary>
        /// The clicked transform's sibling index picks the puzzle at the same index; the clicked
        /// object stays hidden until SetPositionAfterDrop. Clicks during a drag are ignored.
        /// </summary>
        public void ClickPuzzle(Transform clickedPuzzle)
        {
            if (!_isDragging)
            {
                _clickedPuzzle = clickedPuzzle.gameObject;
                _clickedPuzzle.SetActive(false);
                _draggingPuzzleSiblingIndex = clickedPuzzle.GetSiblingIndex();
                _draggingPuzzle = _puzzles.GetChild(_draggingPuzzleSiblingIndex);
                _draggingPuzzleStartCoordinates = _draggingPuzzle.position;
                _draggingPuzzleParent = _draggingPuzzle.parent;
                _isDragging = true;
                StartCoroutine(DragPuzzle());
            }
        }

        public void ClickToDropPuzzle()
        {
            _isDragging = false;
        }

        private IEnumerator DragPuzzle()
        {
            // Moved under this object for the drag; SetPositionAfterDrop restores the original
            // parent and sibling index.
            _draggingPuzzle.SetParent(transform);
            _draggingPuzzle.gameObject.SetActive(true);

            while (_isDragging == true)
            {
                // Over interface the piece is hidden and the system cursor shown; elsewhere the
                // piece follows the pointer with the cursor hidden.
                var isOverInterface = CursorManager.Instance.IsOverInterface;
                if (isOverInterface == true && _draggingPuzzle.gameObject.activeSelf == true)
                {
                    _draggingPuzzle.gameObject.SetActive(false);
                }
                else if(isOverInterface == false && _draggingPuzzle.gameObject.activeSelf == false)
                {
                    _draggingPuzzle.gameObject.SetActive(true);
                }

                Cursor.visible = isOverInterface;
                _draggingPuzzle.position = DragDropHelpMethods.GetPointerPosition();
                yield return null;
            }

            CursorManager.Instance.ShowCursor(CURSORTYPE.DEFAULT, true);

            SetPositionAfterDrop();
        }

        private void SetPositionAfterDrop()
        {
            // The piece counts as placed when dropped within 50 units of its home, e.g. a drop 30
            // units away sets state 2 and saves, while one 80 units away hides the piece again.
            if (Vector2.Distance(_draggingPuzzleStartCoordinates, _draggingPuzzle.position) < 50f)
            {
                // The icon child of the current state is swapped for child 2 to match the placed
                // state without a full Load.
                _clickedPuzzle.transform.GetChild(_save[_draggingPuzzleSiblingIndex]).gameObject.SetActive(false);
                _clickedPuzzle.transform.GetChild(2).gameObject.SetActive(true);

                _save[_draggingPuzzleSiblingIndex] = 2;
                SaveState();
                CheckPuzzleCompletion();
            }
            else
            {
                _draggingPuzzle.gameObject.SetActive(false);
            }

            // In both cases the icon reappears and the piece returns to its parent, index and home
            // position, so a placed piece stays visible there.
            _clickedPuzzle.SetActive(true);
            _draggingPuzzle.SetParent(_draggingPuzzleParent);
            _draggingPuzzle.SetSiblingIndex(_draggingPuzzleSiblingIndex);
            _draggingPuzzle.position = _draggingPuzzleStartCoordinates;
        }

        private void CheckPuzzleCompletion()
        {
            // Stops at the first unplaced puzzle; with no puzzles the loop is skipped and the
            // options are shown.
            for (int i = 0; i < _numberOfPuzzles; i++)
            {
                if (_save[i] != 2)
                {
                    return;
                }
            }

            LockController.Instance.Lock(this);
            StartCoroutine(ShowResetAndSaveOptions(true));
        }

        private IEnumerator ShowResetAndSaveOptions(bool toShow)
        {
            var canvasGroup = _resetAndSaveObject.GetComponent<CanvasGroup>();
            canvasGroup.alpha = toShow ? 0 : 1;

            int sign = toShow ? 1 : -1;

            if (toShow)
            {
                _resetAndSaveObject.gameObject.SetActive(true);
            }

            while (toShow == true && canvasGroup.alpha < 1 || toShow == false && canvasGroup.alpha > 0)
            {
                // Alpha changes by 2.5 per second, so a full fade takes about 0.4 s; the value is
                // then set to exactly 0 or 1, and the lock taken by the caller is released.
                canvasGroup.alpha += 2.5f * sign * Time.deltaTime;
                yield return null;
            }

            canvasGroup.alpha = toShow ? 1 : 0;

            if (toShow == false)
            {
                _resetAndSaveObject.gameObject.SetActive(false);
            }

            LockController.Instance.UnLock(this);
        }

        public void OnSaveButtonClick()
        {
            InterfaceController.Instance.OpenMessageWindow(LocalizationController.GetLocalizedString("BonusRoom", "bonus_room_secret_room_wallpaper_question"),
                false,
                () => { 
                    SaveWallpaper();
                    InterfaceController.Instance.CloseMessageWindow();
                    });
        }

        private void SaveWallpaper()
        {
            FileSaveSystem.SaveImageToDirectory(_wallpaper, LocalizationController.GetLocalizedString("BonusRoom", "bonus_wallpaper_file_name"), null, Environment.SpecialFolder.MyDocuments);
        }

        public void Reset()
        {
            // The fade-out runs while the state is reset and releases this lock when done; every
            // puzzle goes to state 1, so all pieces hide and each icon shows child 1.
            LockController.Instance.Lock(this);
            StartCoroutine(ShowResetAndSaveOptions(false));
            SetDefaultState(1);
            SaveState();
            Load();
        }

        private void OnButtonExit()
        {
            _isDragging = false;
            BonusRoomController.Instance.Exit.onClick.RemoveListener(OnButtonExit);
        }

        private void OnDestroy()
        {
            _resetButton.onClick.RemoveAllListeners();
            _saveButton.onClick.RemoveAllListeners();
        }
    }
}
