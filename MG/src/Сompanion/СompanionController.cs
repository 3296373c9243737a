/*
 * Drives a companion button that is visible only for listed inventory characters once the
 * companion has been received, and that holds at most one pending dialogue. CompanionActivator
 * events either play the receive animation and save the flags, or store a dialogue and switch the
 * animator to Active with a custom hint. Pressing the button then starts that dialogue, saves its
 * key and returns to Inactive. The pending dialogue is dropped when a scene loads whose name is
 * not part of its save key. The button also follows the inventory panel's vertical moves.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System.Collections;
using System;

namespace Сompanion
{
    [RequireComponent(typeof(Animator))]
    [RequireComponent(typeof(CanvasGroup))]
    public class СompanionController : MonoBehaviour, IPointerDownHandler
    {
        [SerializeField] private string _companionName;
        [SerializeField] private string _inactiveBbtKey = "CompanionInactiveBbt";
        [SerializeField] private List<string> _namesWithThisCompanion;
        /// <summary>
        /// An empty Name means no dialogue is pending; OnPointerDown and OnChangeActiveScene both
        /// test for that.
        /// </summary>
        private DialogueInfo _currentDialogue = new DialogueInfo("", "");

        private const string GET_ANIMATION_NAME = "GetCompanion";
        private float _getAnimationLength;

        private CanvasGroup _canvasGroup;
        private Animator _animator;

        private Tween _moveTween;
        private float _panelOffset;

        /// <summary>
        /// Input stays locked from the start of the fade until the GetCompanion clip's length has
        /// elapsed.
        /// </summary>
        public void Open(Action onComplete = null)
        {
            gameObject.SetActive(true);
            LockController.Instance.Lock(this);

            _canvasGroup.DOFade(1f, 0.3f);
            _animator.Play(GET_ANIMATION_NAME, 0, 0);
            StartCoroutine(AnimateRoutine(_getAnimationLength, () =>
            {
                // Switch and Load test only that this key exists, not its stored value.
                SaverAdapter.SetBool(_companionName + "Received", true);
                SaverAdapter.Save();
                onComplete?.Invoke();
                LockController.Instance.UnLock(this);
            }));
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (!string.IsNullOrEmpty(_currentDialogue.Name))
            {
                // Any open note or zone is closed before the dialogue starts.
                if (PlayerInfo.Instance.ActiveNote != null) PlayerInfo.Instance.ActiveNote.CloseNote();
                if (PlayerInfo.Instance.ActiveZone != null) PlayerInfo.Instance.ActiveZone.CloseZone();
                DialogueSystem.DialogueManagerWrapper.Instance.StartDialogue(_currentDialogue.Name);
                SaverAdapter.SetBool(_currentDialogue.SaveKey, true);
                SaverAdapter.Save();
                // Clears the custom hint that SetCompanionActive(true) pointed at this button.
                HintSystem.HintController.Instance.SetCustomHint("", null, null);
                _currentDialogue.Name = "";
                _currentDialogue.SaveKey = "";
                SetCompanionActive(false);
            }
            else
            {
                // With nothing pending, a press only shows the message under _inactiveBbtKey.
                InterfaceController.Instance.ShowBbtRequest(_inactiveBbtKey, "bbt_features", false);
            }
        }

        private void Start()
        {
            _canvasGroup = GetComponent<CanvasGroup>();
            _animator = GetComponent<Animator>();
            var clips = _animator.runtimeAnimatorController.animationClips;
            // Array.Find yields null without a clip named GetCompanion, so the animator controller
            // must include one.
            _getAnimationLength = Array.Find(clips, (c) => c.name == GET_ANIMATION_NAME).length;

            Load();
            Inventory.Instance.OnInventoryChange += Switch;
            CompanionActivator.OnActive += Activate;

            // Stored gap between the button and the inventory panel, used to re-anchor the button
            // before each move.
            _panelOffset = transform.localPosition.y - InterfaceController.Instance.Panels.Inventory.transform.localPosition.y;
            InterfaceController.Instance.Panels.Inventory.OnYChanged += MoveButtonOnYAxis;
        }

        /// <summary>
        /// The scene-load handler is attached only while active, so a hidden companion keeps its
        /// pending dialogue across scene loads.
        /// </summary>
        private void OnEnable()
        {
            SceneTransition.OnSceneLoaded += OnChangeActiveScene;
        }

        private void OnDisable()
        {
            SceneTransition.OnSceneLoaded -= OnChangeActiveScene;
        }

        private void OnDestroy()
        {
            CompanionActivator.OnActive -= Activate;

            if (Inventory.Instance != null)
            {
                Inventory.Instance.OnInventoryChange -= Switch;
            }

            if (InterfaceController.Instance != null)
            {
                InterfaceController.Instance.Panels.Inventory.OnYChanged -= MoveButtonOnYAxis;
            }
        }


        private void Switch(string name, string newName)
        {
            // Identical names mean no real switch, so visibility is left as it is.
            if (name == newName) return;
            // The button shows only when the new character is listed and the companion was
            // received; every other change fades it out.
            if (_namesWithThisCompanion.Contains(newName))
            {
                if (SaverAdapter.HasKey(_companionName + "Received"))
                {
                    Show();
                    return;
                }
            }
            Hide();
        }

        private void Show()
        {
            gameObject.SetActive(true);
            _canvasGroup.DOFade(1f, 0.3f);
        }

        private void Hide()
        {
            // The object deactivates only after the 0.3-second fade completes.
            _canvasGroup.DOFade(0f, 0.3f).OnComplete(() => gameObject.SetActive(false));
        }

        private void SetCompanionActive(bool state)
        {
            if(state) 
            {
                // The hint targets this button while in the current scene.
                HintSystem.HintController.Instance.SetCustomHint(SceneTransition.Instance.CurrentSceneName, () => new List<GameObject> { gameObject }, null);
                // Resetting the opposite trigger keeps a stale trigger from firing a transition
                // afterwards.
                _animator.ResetTrigger("Inactive");
                _animator.SetTrigger("Active");
            }
            else
            {
                _animator.ResetTrigger("Active");
                _animator.SetTrigger("Inactive");
            }
        }

        private void Activate(CompanionActivator current)
        {
            // An activator whose save key already exists is ignored, so each activator acts once
            // per save.
            if(SaverAdapter.HasKey(current.SaveKey)) return;

            switch(current.Type)
            {
                case CompanionActivationType.getCompanion:
                    // For getCompanion, the activator's key is saved only after the receive
                    // animation finishes.
                    Open(() => 
                    {
                        SaverAdapter.SetBool(current.SaveKey, true);
                        SaverAdapter.Save();
                    });
                    break;
                case CompanionActivationType.newDialogue:
                    // A newer newDialogue activation overwrites any pending dialogue.
                    _currentDialogue.Name = current.DialogueName;
                    _currentDialogue.SaveKey = current.SaveKey;
                    SetCompanionActive(true);
                    break;
            }
        }

        private void OnChangeActiveScene(string s)
        {
            // Contains is a substring test. With key "Door_Hall", loading "Hall" keeps the
            // dialogue, while loading "Garden" clears it and sets Inactive.
            if (!string.IsNullOrEmpty(_currentDialogue.Name) && !_currentDialogue.SaveKey.Contains(s))
            {
                _currentDialogue.Name = "";
                _currentDialogue.SaveKey = "";
                SetCompanionActive(false);
            }
        }

        private void Load()
        {
            // Without a saved inventory name, the object keeps its scene-authored visibility.
            if (SaverAdapter.HasKey("current_inventory_name"))
            {
                if (_namesWithThisCompanion.Contains(SaverAdapter.GetString("current_inventory_name", "")))
                {
                    if (SaverAdapter.HasKey(_companionName + "Received"))
                    {
                        gameObject.SetActive(true);
                        _canvasGroup.alpha = 1f;
                        return;
                    }
                }
                // Alpha 0 makes a later Show fade in from fully transparent.
                gameObject.SetActive(false);
                _canvasGroup.alpha = 0f;
            }
        }

        private IEnumerator AnimateRoutine(float time, Action onComplete = null)
        {
            yield return Executor.Instance.StartCoroutine(WaitForSecondsHelper.WaitRoutine(time));
            onComplete?.Invoke();
        }

        private void MoveButtonOnYAxis(bool state, float offsetY)
        {
            // Any running move is killed first, so the most recent call decides the position.
            KillMoveTween();

            if(state)
            {
                // Snaps to the panel's current y plus the stored gap, then tweens by offsetY over
                // 0.3 seconds. With state false, the button stays wherever the killed tween left
                // it.
                transform.localPosition = new Vector3(transform.localPosition.x, InterfaceController.Instance.Panels.Inventory.transform.localPosition.y + _panelOffset, transform.localPosition.z);
                float startPos = transform.localPosition.y;
                _moveTween = transform.DOLocalMoveY(startPos + offsetY, 0.3f).SetEase(Ease.Linear).OnComplete(() => _moveTween = null);
            }
        }

        private void KillMoveTween()
        {
            if(_moveTween != null && _moveTween.IsActive())
            {
                _moveTween.Kill();
                _moveTween = null;
            }
        }
    }
}
