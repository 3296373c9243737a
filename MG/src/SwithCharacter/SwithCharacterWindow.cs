/*
 * Single-instance window that animates a switch from one character to another whenever the
 * inventory reports a character change. Start keeps only the first instance, subscribes to
 * inventory changes, reads the Change and Hide clip lengths and hides the window; later copies
 * destroy themselves. Show fills the portraits and localized texts and plays Change, while Hide
 * plays Hide. Each locks input through LockController for the clip's length and unlocks in a
 * callback run after the wait. OnHide is a one-shot callback cleared after every hide.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System;
using System.Collections;
using UnityEngine.UI;
using TMPro;
using Shop;

namespace SwithCharacter
{
    [RequireComponent(typeof(Animator))]
    public class SwithCharacterWindow : MonoBehaviour, IPointerDownHandler
    {
        /// <summary>
        /// Set by the first window to reach Start and never cleared here.
        /// </summary>
        public static SwithCharacterWindow Instance;
        [SerializeField] private List<CharacterAvatar> _data;
        [SerializeField] private CanvasGroup _cGroup;
        [SerializeField] private Transform _portraitRoot;
        [SerializeField] private Button _button;
        [SerializeField] private Image _startPortrait;
        [SerializeField] private Image _endPortrait;
        [SerializeField] private TextMeshProUGUI _textHeader;
        [SerializeField] private TextMeshProUGUI _textName;
        [SerializeField] private TextMeshProUGUI _textBottom;
        [SerializeField] private Sprite _noneCharacterSprite;

        public Action OnHide 
        {
            get => _onHide;
            set => _onHide = value;
        }

        private const string CHANGE_ANIMATION_NAME = "Change";
        private const string HIDE_ANIMATION_NAME = "Hide";

        private Action _onHide;

        private Animator _animator;
        private float _changeTime;
        private float _hideTime;

        /// <summary>
        /// Any press on the window closes it, the same as the close button.
        /// </summary>
        public virtual void OnPointerDown(PointerEventData eventData)
        {
            Hide();
        }

        private void Start()
        {
            if(Instance == null)
            {
                Instance = this;
                _button.onClick.AddListener(Hide);
                Inventory.Instance.OnInventoryChange += ChangeCharacter;
                _animator = GetComponent<Animator>();
                var clips = _animator.runtimeAnimatorController.animationClips;
                // Array.Find returns null when no clip has this name, so the controller must
                // contain clips named exactly "Change" and "Hide".
                _changeTime = Array.Find(clips, (c) => c.name == CHANGE_ANIMATION_NAME).length;
                _hideTime = Array.Find(clips, (c) => c.name == HIDE_ANIMATION_NAME).length;
                // The window starts hidden after setup; Show reactivates it.
                gameObject.SetActive(false);
            }
            else
            {
                Destroy(gameObject);
            }
        }

        private void OnDestroy()
        {
            if (Inventory.Instance != null)
            {
                Inventory.Instance.OnInventoryChange -= ChangeCharacter;
            }
        }

        private void ChangeCharacter(string characterName, string newCharacterName)
        {
            // Both names must exist in _data. Otherwise nothing is shown and a warning names the
            // missing character, using the old name when both are missing.
            if(_data.FindIndex(x => x.Name == characterName) > -1 && _data.FindIndex(x => x.Name == newCharacterName) > -1)
            {
                Show(_data.Find(x => x.Name == characterName), _data.Find(x => x.Name == newCharacterName));
            }
            else
            {
                string name = _data.FindIndex(x => x.Name == characterName) < 0 ? characterName : newCharacterName;
                Debug.LogWarning("CharacterController does not contain character " + name);
            }
        }

        private void Show(CharacterAvatar oldData, CharacterAvatar newData)
        {
            LockController.Instance.Lock(this);

            // When both avatars are the same sprite, the start portrait shows _noneCharacterSprite
            // and the header uses the "WindowHeaderWithTutorial" key.
            _startPortrait.sprite = oldData.Avatar == newData.Avatar ? _noneCharacterSprite : oldData.Avatar;
            _endPortrait.sprite = newData.Avatar;
            _textHeader.text = LocalizationController.GetLocalizedString("CharacterWindow", oldData.Avatar == newData.Avatar ? "WindowHeaderWithTutorial" : "WindowHeader");
            _textName.text = LocalizationController.GetLocalizedString("CharacterWindow", newData.Name);
            _textBottom.text = LocalizationController.GetLocalizedString("CharacterWindow", newData.SpecialtiesKey);
            gameObject.SetActive(true);

            // Layer 0 at normalized time 0, so a repeated show replays the whole clip from the
            // start.
            _animator.Play(CHANGE_ANIMATION_NAME, 0, 0);
            StartCoroutine(AnimateRoutine(_changeTime, () =>
            {
                LockController.Instance.UnLock(this);
            }));
        }

        private void Hide()
        {
            LockController.Instance.Lock(this);
            _animator.Play(HIDE_ANIMATION_NAME, 0, 0);
            // After the Hide clip's length the window deactivates, invokes _onHide and clears it,
            // so each assigned callback fires at most once, then input unlocks.
            StartCoroutine(AnimateRoutine(_hideTime, () =>
            {
                gameObject.SetActive(false);
                if (_onHide != null) _onHide();
                _onHide = null;
                LockController.Instance.UnLock(this);
            }));
        }

        private IEnumerator AnimateRoutine(float delay,  Action onComplete = null)
        {
            // The timed wait runs as a coroutine hosted by Executor.Instance; this routine resumes
            // only after it ends and then calls onComplete.
            yield return Executor.Instance.StartCoroutine(WaitForSecondsHelper.WaitRoutine(delay));
            onComplete?.Invoke();
        }
    }
}
