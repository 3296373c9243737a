/*
 * Runs the command-entry panel of the Findaway mini-game. Four arrow buttons append directions to
 * a list capped at nine, and each direction is shown as a pooled arrow image in a container while
 * a key transform nudges toward that direction and springs back. Init must run before any other
 * method: it builds the list and pool, wires the buttons and records the key's rest position, and
 * repeat calls do nothing. Presses by the user raise OnCommandAdd, while LoadCommands rebuilds the
 * list from given directions without animation or events. The Go button and the easy-mode toggle
 * forward to events, and SetVisible fades the whole panel through its CanvasGroup.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Utilities;

namespace MG.Findaway
{
    public class MgFindawayControlsView : MonoBehaviour
    {
        /// <summary>
        /// Upper bound on queued commands; AddCommand ignores any direction past this count.
        /// </summary>
        private const int MAX_COMMANDS = 9;

        public event System.Action<MgFindawayStage.Direction> OnCommandAdd;
        public event System.Action OnGoClick;
        public event System.Action<bool> OnEasyModeToggle;

        public bool IsEasyMode => _easyModeTgl.isOn;
        /// <summary>
        /// Equality is enough because AddCommand never lets the count go above MAX_COMMANDS.
        /// </summary>
        public bool IsMaxCommands => _commands.Count == MAX_COMMANDS;

        [SerializeField]
        private CanvasGroup _canvasGroup;
        [SerializeField]
        private Button _leftBtn;
        [SerializeField]
        private Button _rightBtn;
        [SerializeField]
        private Button _upBtn;
        [SerializeField]
        private Button _downBtn;
        [SerializeField]
        private Button _goBtn;
        [SerializeField]
        private Toggle _easyModeTgl;
        [SerializeField]
        private RectTransform _commandsContainer;
        [SerializeField]
        private Image _commandImgPrefab;
        [SerializeField]
        private Sprite _leftDirSprite;
        [SerializeField]
        private Sprite _rigthDirSprite;
        [SerializeField]
        private Sprite _upDirSprite;
        [SerializeField]
        private Sprite _downDirSprite;
        [SerializeField]
        private Transform _key;
        [SerializeField]
        private AudioClip _arrowClickSfx;

        /// <summary>
        /// The pool's factory instantiates the arrow prefab as a child of _commandsContainer, and
        /// images in use are tracked in _usedCommandImgs so ClearCommands can hand them back.
        /// </summary>
        private SimplePool<Image> _commandImgsPool;
        private List<Image> _usedCommandImgs;
        /// <summary>
        /// Kept parallel to _usedCommandImgs: entry i is the direction whose arrow is image i.
        /// </summary>
        private List<MgFindawayStage.Direction> _commands;
        /// <summary>
        /// Handles are kept so a new fade or key bounce can stop the one still running.
        /// </summary>
        private Tweener _visibilityTween;
        /// <summary>
        /// Captured once in Init; each bounce moves relative to this point and returns to it, so
        /// repeated bounces cannot make the key drift.
        /// </summary>
        private Vector3 _keyDefaultPosition;
        private Sequence _keyTweener;

        private bool _isInitialized;

        public void Init()
        {
            if (_isInitialized)
                return;

            _commands = new List<MgFindawayStage.Direction>();
            _commandImgsPool = new SimplePool<Image>(() => Instantiate(_commandImgPrefab, _commandsContainer));
            _usedCommandImgs = new List<Image>();

            _leftBtn.onClick.AddListener(() => OnAddCommandClick(MgFindawayStage.Direction.Left));
            _rightBtn.onClick.AddListener(() => OnAddCommandClick(MgFindawayStage.Direction.Right));
            _upBtn.onClick.AddListener(() => OnAddCommandClick(MgFindawayStage.Direction.Up));
            _downBtn.onClick.AddListener(() => OnAddCommandClick(MgFindawayStage.Direction.Down));

            _goBtn.onClick.AddListener(() => OnGoClick?.Invoke());
            // The new value is reported first, then Go stops taking raycasts while easy mode is
            // on, so in easy mode Go cannot be clicked.
            _easyModeTgl.onValueChanged.AddListener((newValue) =>
            {
                OnEasyModeToggle?.Invoke(newValue);
                _goBtn.image.raycastTarget = !_easyModeTgl.isOn;
            });

            _keyDefaultPosition = _key.localPosition;
            _isInitialized = true;
        }

        public void SetMode(bool isEasy)
        {
            // Setting the toggle this way does not fire onValueChanged, so OnEasyModeToggle is not
            // raised and the Go raycast state has to be set here by hand.
            _easyModeTgl.SetIsOnWithoutNotify(isEasy);
            _goBtn.image.raycastTarget = !_easyModeTgl.isOn;
        }

        private void OnAddCommandClick(MgFindawayStage.Direction direction)
        {
            if (_arrowClickSfx != null)
                AudioSystem.Instance.PlayEffectSound(_arrowClickSfx, false);
            AddCommand(direction, false);
        }

        private void AddCommand(MgFindawayStage.Direction direction, bool isLoadFromCall)
        {
            // On a full list the direction is dropped with no image, no bounce and no event.
            if (_commands.Count == MAX_COMMANDS)
                return;

            _commands.Add(direction);

            Image img = _commandImgsPool.Pop();
            // A reused pooled image may sit earlier among its siblings, so moving it last keeps
            // the arrows in the order they were added.
            img.transform.SetAsLastSibling();

            // The key offset is 20 units toward the direction; Left gives (-20, 0, 0), so the key
            // goes to its rest x minus 20 and back.
            Vector3 keyOffset = default;
            switch (direction)
            {
                case MgFindawayStage.Direction.Left:
                    keyOffset.x = -20f;
                    img.sprite = _leftDirSprite;
                    break;
                case MgFindawayStage.Direction.Right:
                    keyOffset.x = 20f;
                    img.sprite = _rigthDirSprite;
                    break;
                case MgFindawayStage.Direction.Up:
                    keyOffset.y = 20f;
                    img.sprite = _upDirSprite;
                    break;
                case MgFindawayStage.Direction.Down:
                    keyOffset.y = -20f;
                    img.sprite = _downDirSprite;
                    break;
            }

            _usedCommandImgs.Add(img);

            // Loaded commands skip the bounce and the event, so restoring a list is not reported
            // as user input.
            if (!isLoadFromCall)
            {
                // Completing the running bounce snaps the key to the sequence end, its rest
                // position, before a new bounce starts, so fast clicks don't stack offsets.
                if (_keyTweener != null && _keyTweener.IsActive())
                    _keyTweener.Complete();

                _keyTweener = DOTween.Sequence();
                // 0.25 s out to the offset, then 0.15 s back to rest.
                _keyTweener.Append(_key.DOLocalMove(_keyDefaultPosition + keyOffset, 0.25f));
                _keyTweener.Append(_key.DOLocalMove(_keyDefaultPosition, 0.15f));
                _keyTweener.Play();

                OnCommandAdd?.Invoke(direction);
            }
        }

        public void ClearCommands()
        {
            foreach (Image img in _usedCommandImgs)
                _commandImgsPool.Push(img);
            _usedCommandImgs.Clear();

            _commands.Clear();
        }

        public void LoadCommands(IEnumerable<MgFindawayStage.Direction> commands)
        {
            // Clearing first makes the loaded sequence replace the current one; directions past
            // the ninth are dropped by AddCommand.
            ClearCommands();

            foreach (MgFindawayStage.Direction command in commands)
                AddCommand(command, true);
        }

        public void SetVisible(bool isVisible)
        {
            // Killing the previous fade keeps two fades from fighting over alpha; the new one runs
            // 0.5 s toward 1 or 0.
            if (_visibilityTween != null && _visibilityTween.IsActive())
                _visibilityTween.Kill();

            _visibilityTween = _canvasGroup.DOFade(isVisible ? 1.0f : 0.0f, 0.5f);
        }
    }
}
