/*
 * Win dialog that shows the reward as a prefab instance or a sprite and fades its CanvasGroup in
 * the overridden Show coroutine. ShowWindow needs CurrentHOController to be set beforehand, as
 * HOControllerBase.Win does. PressOkButton disables the buttons, hides the window, tells the
 * controller and clears it. While isIntransition is set, ShowWindow, PressOkButton and new fades
 * return at once.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace HOSystem
{
    public class HODialogWinController : UIController
    {
        [SerializeField] private Image WinItemIconImage;
        [SerializeField] private Button[] _buttons;

        [System.NonSerialized] public HOControllerBase CurrentHOController;
        private System.Action _onComplete;

        private bool isIntransition;

        private GameObject _winItemInstance;


        public void Init()
        {
            gameObject.SetActive(false);
        }

        public void ShowWindow(System.Action onComplete)
        {
            if (isIntransition) { return; }

            _onComplete = onComplete;
            Show(_onComplete); 

            // With a prefab, the image is hidden and an instance is placed at its local origin;
            // otherwise the icon sprite is shown at its native size.
            bool isPrefab = CurrentHOController.WinItemPrefab != null;
            WinItemIconImage.enabled = !isPrefab;
            if (isPrefab)
            {
                _winItemInstance = Instantiate(CurrentHOController.WinItemPrefab, WinItemIconImage.transform);
                _winItemInstance.transform.localPosition = Vector3.zero;
                _winItemInstance.SetActive(true);
            }
            else
            {
                WinItemIconImage.sprite = CurrentHOController.WinItemIcon;
                WinItemIconImage.SetNativeSize();
            }
            foreach (Button button in _buttons)
            {
                button.interactable = true;
            }
        }

        public void PressOkButton()
        {
            if (isIntransition) { return; }

            foreach (Button button in _buttons)
            {
                button.interactable = false;
            }

            Hide(_onComplete);
            CurrentHOController.PressWinOkButton();
            // Cleared after the callback, so a later ShowWindow needs a controller to be assigned
            // again.
            CurrentHOController = null;
        }

        protected override IEnumerator Show(bool state, System.Action onComplete = null)
        {
            if (isIntransition) { yield break; }

            isIntransition = true;
            CanvasGroup cGroup = gameObject.GetComponent<CanvasGroup>();

            float speed = 2f;
            bool isAchived = false;
            while (!isAchived)
            {
                // Speed 2 per unscaled second gives about a 0.5-second fade that still runs when
                // the time scale is 0.
                float delta = speed * Time.unscaledDeltaTime;
                cGroup.alpha = state ? cGroup.alpha += delta : cGroup.alpha -= delta;
                yield return null;

                // Checked after the yield, so at least one frame passes; alpha is then snapped to
                // exactly 1 or 0.
                if (state && cGroup.alpha >= 1f || !state && cGroup.alpha <= 0f)
                {
                    isAchived = true;
                }
            }
            cGroup.alpha = state ? 1 : 0;
            onComplete?.Invoke();
            // Cleared after the callback runs, so a later show does not reuse a stale callback.
            _onComplete = null;

            // On hide, destroys the prefab instance, clears the sprite and deactivates the window,
            // ready for the next win.
            if (!state)
            {
                if (_winItemInstance != null)
                {
                    Destroy(_winItemInstance);
                    _winItemInstance = null;
                }
                WinItemIconImage.sprite = null;
                gameObject.SetActive(false);
            }
            // Only reset here; a call that returned early during a fade does nothing, and its
            // onComplete never runs.
            isIntransition = false;
        }
    }
}
