/*
 * Fades between the main menu and the more-games screen. Open and Close run the same fader
 * sequence, which turns _mainScreen on when entering and off when leaving. Awake destroys the
 * whole object when the edition disables this window, so the back button is wired only when the
 * window stays.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace MainMenu.MoreGames
{
    public class MoreGamesController : MonoBehaviour
    {
        protected const float ANIM_DURATION = 0.5f;

        [SerializeField]
        protected Image _fader;
        [SerializeField]
        protected GameObject _mainScreen;

        [SerializeField]
        protected Button _backButton;


        protected virtual void Awake()
        {
            if (!EditionManager.Instance.IsMoreGamesWindowEnabled)
            {
                Destroy(gameObject);
                return;
            }

            _backButton.onClick.AddListener(Close);
        }

        public void Open()
        {
            AnimateFader(true);
        }

        public void Close()
        {
            AnimateFader(false);
        }

        /// <summary>
        /// The fader fades to opaque first, and _mainScreen is switched only in that tween's
        /// OnComplete, so the swap happens while it is covered. The nested fade back to clear then
        /// deactivates the fader.
        /// </summary>
        private void AnimateFader(bool isEnteringMoreGamesScreen)
        {
            _fader.gameObject.SetActive(true);
            _fader.DOFade(1, ANIM_DURATION).OnComplete(()=> {
                _mainScreen.SetActive(isEnteringMoreGamesScreen);
                _fader.DOFade(0, ANIM_DURATION).OnComplete(()=> {
                    _fader.gameObject.SetActive(false);
                });
            });
        }
    }
}
