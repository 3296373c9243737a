/*
 * Plays the pre-intro video for the current edition and, only when that video reaches its end,
 * follows it with a logo animation before reporting completion. Skipping the video through the
 * video controller reports completion straight away, while this component's own skip button cuts
 * the animation short with a half-second fade. Completion after the animation goes through the
 * _onComplete field, which is cleared before being invoked so the animation end and the skip
 * button cannot both fire it.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Object = System.Object;

namespace VideoSystem
{
    public class PreIntroPlayer : MonoBehaviour
    {
        [SerializeField]
        private string _preintroSE;
        [SerializeField]
        private string _preintroCE;
        [SerializeField]
        private Animator _animator;
        [SerializeField]
        private string _animation;
        [SerializeField]
        private Button _skipButton;
        [SerializeField]
        private CanvasGroup _mainCanvas;

        private VideoController _videoController;
        private bool _isNotSkiped;
        private Coroutine _playAnimationCoroutine;
        private Action _onComplete;

        public void PlayVideo(Action onComplete)
        {
            _videoController = VideoController.Instance;
            _onComplete = onComplete;

            var videoId = _preintroCE;
            // The three listed editions use _preintroSE; every other edition falls back to
            // _preintroCE.
            if(EditionManager.Instance.CurrentEdition == EditionType.StandardEdition ||
               EditionManager.Instance.CurrentEdition == EditionType.StandardDemoEdition || 
               EditionManager.Instance.CurrentEdition == EditionType.SurveyEdition)
                videoId = _preintroSE;

            _skipButton.onClick.AddListener(OnSkipClick);
            _isNotSkiped = false;
            // This lambda runs after the controller's teardown and fires only when the video was
            // skipped early, because the end-of-video handler sets _isNotSkiped first.
            _videoController.PlayClipWithSubtitles(videoId,
                () =>
                {
                    if (!_isNotSkiped)
                    {
                        onComplete?.Invoke(); 
                    }
                },
                (VideoPlayer) =>
                {
                    // Setting the flag before SkipVideo suppresses the lambda above; forced makes
                    // the controller tear down whatever its playing state.
                    _isNotSkiped = true;
                    VideoController.Instance.SkipVideo(true);
                    _playAnimationCoroutine = StartCoroutine(PlayAnimation());
                }); 
        }

        private IEnumerator PlayAnimation()
        {        
            AudioSystem.Instance.PlayEffectSound(CommonSounds.logo_animation);
            var waitTime = 0f;

            if (_animator != null)
            {
                _mainCanvas.alpha = 1;
                _skipButton.gameObject.SetActive(true);
                _animator.enabled = true;
                // The clip named _animation must exist in the animator's controller; otherwise
                // Array.Find returns null and reading length throws.
                waitTime = Array.Find(_animator.runtimeAnimatorController.animationClips, c => c.name == _animation).length;
                _animator.Play(_animation, 0, 0f);
            }           

            // Without an animator the wait time stays zero and completion follows without any
            // animation.
            yield return new WaitForSeconds(waitTime);

            var onComplete = _onComplete;
            _onComplete = null;
            onComplete?.Invoke();
        }

        private void OnSkipClick()
        {
            AudioSystem.Instance.StopAllEffects();
            // Stopping the coroutine keeps its timed completion from firing as well.
            StopCoroutine(_playAnimationCoroutine);
            var onComplete = _onComplete;
            _onComplete = null;
            _mainCanvas.DOFade(0, 0.5f).OnComplete(() =>onComplete?.Invoke());
        }
    }
}
