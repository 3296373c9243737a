/*
 * Persistent singleton that plays addressable video assets with audio, subtitles and an optional
 * delayed skip button, or a black screen with text when an asset has no clip.
 * PlayClipWithSubtitles stores the callbacks and starts PlayVideoCoroutine, which loads the
 * VideoData, preloads its audio while the player prepares, then starts playback and subtitles
 * under a LockController lock. OnVideoComplete, reached from the clip's end event or from a skip,
 * fades out, releases the audio and asset handle, and only then invokes the caller's callback.
 * Only one video is tracked, as its handle and callbacks live in fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;
using UnityEngine.Video;
using Color = UnityEngine.Color;
using Object = UnityEngine.Object;

namespace VideoSystem
{
    public class VideoController : MonoBehaviour
    {
        [Header("Video fields")]
        [SerializeField] private CanvasGroup _canvasGroup;
        [SerializeField] private VideoPlayer _videoPlayer;
        [SerializeField] private RawImage _videoOutputImage;
        [SerializeField] private GameObject _subsPanel;

        [Header("Subtitles outputs")]
        [SerializeField] private TMPro.TMP_Text _textOutput;
        [SerializeField] private TMPro.TMP_Text _dummyVideoTextOutput;
        [SerializeField] private TMPro.TMP_Text _textOutput2;

        [SerializeField] private SubtitleDisplayer _subtitlesDisplayer;

        [Header("")]
        [SerializeField] private Button _skipButton;
        [SerializeField] private Canvas _blockerImage;
        
        /// <summary>
        /// True while the placeholder text is shown; IsPlaying counts it because the video player
        /// itself is idle then.
        /// </summary>
        private bool _isPlayingDummyVideo;

        private Action _currentVideoOnComplete;
        /// <summary>
        /// The finish handler, when supplied, replaces OnVideoComplete on the clip's end event.
        /// </summary>
        private VideoPlayer.EventHandler _currentVideoOnFinish;
        private Coroutine _subtitlesRun;
        private Coroutine _skipButtonRun;
        
        private Dictionary<string, string> _videos;

        /// <summary>
        /// Handle of the VideoData for the current video; Result is read throughout playback and
        /// the handle is released in the fade-out of OnVideoComplete.
        /// </summary>
        private AsyncOperationHandle<VideoData> _activeVideo;
        
        private AudioSystem _audioSystem;

        /// <summary>
        /// Set for three seconds by OnExitFromMenu; videos started meanwhile get the higher blocker
        /// sorting order.
        /// </summary>
        private bool _isFirstSceneFromMenuLoad;

        /// <summary>
        /// Chosen per call; decides between showing the blocker at once and fading the canvas in
        /// once the clip is prepared.
        /// </summary>
        private bool _isNeedFadeIn;

        public bool IsPlaying => _videoPlayer.isPlaying || _isPlayingDummyVideo;

        public static VideoController Instance { get; private set; }

        private void Awake()
        {
            // A second instance destroys itself, so Instance, the skip listener and the video
            // table stay unique.
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);

                return;
            }
			
            Instance = this;
            DontDestroyOnLoad(gameObject);

            // The button stays hidden until ShowSkipButton reveals it for a video.
            _skipButton.gameObject.SetActive(false);
            _skipButton.onClick.AddListener(OnSkipClick);

            _videos = LoadVideos();
            _audioSystem = AudioSystem.Instance;
        }

        /// <summary>
        /// Builds the id-to-key table synchronously by blocking on WaitForCompletion, so every
        /// video id is resolvable as soon as Awake returns.
        /// </summary>
        private static Dictionary<string, string> LoadVideos()
        {
            var addressablesItems = new Dictionary<string, string>();


            var operation = Addressables.LoadResourceLocationsAsync("VideoSettings");
            var resourcesLocations = operation.WaitForCompletion();

            var keyPrefix = "VideoSettings/";

            var keys = resourcesLocations
                .Where(item => item.PrimaryKey.StartsWith(keyPrefix))
                .Select(item => item.PrimaryKey);
            
            Addressables.Release(operation);

            foreach (var key in keys)
            {
                // remove ".asset"
                var trimKey = key.Substring(keyPrefix.Length, key.Length - keyPrefix.Length - 6);

                // After the prefix and extension go, only the part up to the first slash is
                // dropped: VideoSettings/Intro/Logo.asset gives Intro/Logo and then Logo, while
                // A/B/C becomes B/C.
                int lastPath = trimKey.IndexOf("/");
                if (lastPath != -1)
                {
                    trimKey = trimKey.Substring(lastPath + 1, trimKey.Length - lastPath - 1);
                }
                    
                // Indexer assignment lets a later key with the same trimmed id replace an earlier
                // one instead of throwing.
                addressablesItems[trimKey] = key;
            }

            return addressablesItems;
        }


        /// <summary>
        /// Increase sorting order for show video first after loading
        /// </summary>
        public void OnExitFromMenu()
        {
            _isFirstSceneFromMenuLoad = true;
            StartCoroutine(ResetFirstSceneFromMenuLoad());
        }

        IEnumerator ResetFirstSceneFromMenuLoad()
        {
            yield return new WaitForSeconds(3f);
            _isFirstSceneFromMenuLoad = false;
        }
        
        /// <summary>
        /// Polls the handle once per frame and stores it only when done, so code after the yield in
        /// PlayVideoCoroutine can read Result.
        /// </summary>
        private IEnumerator LoadAsset(string key)
        {
            var assetHandle = Addressables.LoadAssetAsync<VideoData>(key);

            while (!assetHandle.IsDone)
            {
                yield return null;
            }
            
            _activeVideo = assetHandle;
        }

        public void PlayClipWithSubtitles(string videoId, Action onComplete, VideoPlayer.EventHandler videoOnFinish = null, bool isNeedFadeIn = false)
        {
            // An unknown id logs an error and returns without showing anything or calling
            // onComplete.
            if (!_videos.TryGetValue(videoId, out var videoKey))
            {
                Log.Error(Log.LogType.All, $"Video {videoId} not found!", this);
                return;
            }

            _blockerImage.sortingOrder = _isFirstSceneFromMenuLoad ? 122 : 119;
            
            _isNeedFadeIn = isNeedFadeIn;
            // With fade-in requested the blocker stays hidden and OnVideoPrepared fades the canvas
            // in instead.
            if (!_isNeedFadeIn)
            {
                _blockerImage.gameObject.SetActive(true);
            }

            // These overwrite the callbacks of any video still in progress.
            _currentVideoOnFinish = videoOnFinish;
            _currentVideoOnComplete = onComplete;

            StartCoroutine(PlayVideoCoroutine(videoKey));
        }
        
        private IEnumerator PlayVideoCoroutine(string videoKey)
        {
            // The lock is released at the end of this coroutine, or by OnSkipClick when a skip
            // stops the coroutine first.
            if (LockController.Instance != null)
            {
                LockController.Instance.Lock(this);
            }
            yield return LoadAsset(videoKey);
            
            // Seconds before the skip button shows.
            var skipButtonDelay = _activeVideo.Result.SkipIsOnInSec;

            // A non-skippable video gets no timer here, though the placeholder path shows the
            // button regardless.
            if(_activeVideo.Result.IsSkippable)
                _skipButtonRun = StartCoroutine(ShowSkipButton(skipButtonDelay));

            if (_activeVideo.Result.VideoClip != null)
            {
                _videoPlayer.clip = _activeVideo.Result.VideoClip;
                _videoPlayer.enabled = true;

                // Preparation runs while the audio preloads below, and the wait loop afterwards
                // covers whichever finishes later.
                _videoPlayer.Prepare();
            }

            yield return PreloadAudioClips(_activeVideo.Result);

            if (_activeVideo.Result.VideoClip != null)
            {
                while (!_videoPlayer.isPrepared)
                {
                    yield return null;
                }

                OnVideoPrepared();
            }
            else
            {
                // No clip means no end event is hooked, so the placeholder ends only through a
                // skip.
                PlayDummyVideo(_activeVideo.Result.PlaceholderText);
            }

            // Subtitles start in both branches, once the clip or the placeholder is up.
            PlaySubtitles(_activeVideo.Result.Subtitles);
            if (LockController.Instance != null)
            {
                LockController.Instance.UnLock(this);
            }
        }
        
        private IEnumerator PreloadAudioClips(VideoData videoData)
        {
            // Counts the clips requested and waits until each load callback has fired; with
            // neither clip both counters stay zero and the loop ends at once.
            var preloaded = 0;
            var clipsCount = 0;

            if (videoData.Soundtrack != null)
            {
                clipsCount++;
                _audioSystem.PreloadedAudioController.LoadClip(videoData.Soundtrack, this, () => preloaded++);
            }

            if (videoData.Voice != null)
            {
                clipsCount++;
                _audioSystem.PreloadedAudioController.LoadClip(videoData.Voice, this, () => preloaded++);
            }

            while (preloaded != clipsCount)
            {
                yield return null;
            }
        }
        
        /// <summary>
        /// Releases the same clips PreloadAudioClips requested, passing this component as LoadClip
        /// did.
        /// </summary>
        private void ReleasePreloadedAudioClips(VideoData videoData)
        {
            if (videoData.Soundtrack != null)
            {
                _audioSystem.PreloadedAudioController.TryReleaseClip(videoData.Soundtrack, this);
            }

            if (videoData.Voice != null)
            {
                _audioSystem.PreloadedAudioController.TryReleaseClip(videoData.Voice, this);
            }
        }
        
        private void PlayDummyVideo(string text)
        {
            _isPlayingDummyVideo = true;

            // The skip button appears at once here, ignoring IsSkippable and SkipIsOnInSec.
            StartCoroutine(ShowSkipButton(0));
            PlayBlackScreen(_dummyVideoTextOutput, text);
        }
        
        public void SkipVideo(bool forced = false)
        {
            // Without forced, a call while nothing plays is ignored; forced runs the full teardown
            // anyway, as the pre-intro end handler does.
            if (!IsPlaying && !forced)
            {
                return;
            }

            OnSkipClick();
        }
        
        private void OnSkipClick()
        {
            _isPlayingDummyVideo = false;
            _videoPlayer.Stop();
            _subtitlesDisplayer.StopAllCoroutines();
            // Stops every coroutine on this component, including an unfinished PlayVideoCoroutine
            // and the skip-button timer, so no later setup step runs after the skip; the unlock
            // below stands in for the one that coroutine would have reached.
            StopAllCoroutines();
            if (LockController.Instance != null)
            {
                LockController.Instance.UnLock(this);
            }
            _skipButton.gameObject.SetActive(false);
            
            // Only the skip path stops the voice; a video that ends naturally goes straight to
            // OnVideoComplete.
            _audioSystem.StopVoice(_activeVideo.Result.Voice);

            OnVideoComplete(_videoPlayer);
        }
        
        private void OnVideoComplete(VideoPlayer source)
        {
            // Removes whichever handler OnVideoPrepared subscribed, chosen by the same test, so
            // handlers do not pile up across videos. With a custom finish handler OnVideoComplete
            // is not subscribed, so that handler must start the teardown itself, as PreIntroPlayer
            // does through SkipVideo.
            if (_currentVideoOnFinish != null)
            {
                _videoPlayer.loopPointReached -= _currentVideoOnFinish;
            }
            else
            {
                _videoPlayer.loopPointReached -= OnVideoComplete;
            }
            
            if (_subtitlesRun != null)
            {
                StopCoroutine(_subtitlesRun);
            }

            if (_skipButtonRun != null)
            {
                StopCoroutine(_skipButtonRun);
            }
            _skipButton.gameObject.SetActive(false);

            // The blocker hides at once while the canvas fades out over half a second.
            _blockerImage.gameObject.SetActive(false);

            _canvasGroup.DOFade(0, 0.5f).OnComplete(() =>
            {
                // Restores the tint PlayBlackScreen set to black; alpha is reset below so the next
                // video starts visible.
                _videoOutputImage.color = UnityEngine.Color.white;
                
                _subsPanel.SetActive(false);
                _videoPlayer.enabled = false;
                _videoOutputImage.gameObject.SetActive(false);
                _dummyVideoTextOutput.gameObject.SetActive(false);
                ReleasePreloadedAudioClips(_activeVideo.Result);
                _canvasGroup.alpha = 1;

                _audioSystem.PlayMusic(null, false);

                // The handle is released after the clips taken from its Result have been released.
                Addressables.Release(_activeVideo);

                // The field is cleared before the callback runs, so a callback that starts another
                // video keeps its newly stored callback.
                var onComplete = _currentVideoOnComplete;
                _currentVideoOnComplete = null;
                onComplete?.Invoke();
            });
        }

        private void OnVideoPrepared()
        {            
            var clip = _videoPlayer.clip;
            _videoPlayer.renderMode = VideoRenderMode.RenderTexture;
            // A render texture sized to the clip is created for each prepared video and shown
            // through the raw image.
            var texture = new RenderTexture((int)clip.width, (int)clip.height, 1);

            _videoPlayer.targetTexture = texture;
            _videoOutputImage.texture = texture;
            _videoOutputImage.gameObject.SetActive(true);

            // Fading in here pairs with the blocker being left hidden in PlayClipWithSubtitles.
            if (_isNeedFadeIn)
            {
                _canvasGroup.alpha = 0;
                _canvasGroup.DOFade(1, 0.5f);
            }

            if (_activeVideo.Result.Voice != null)
            {
                _audioSystem.PlayVoice(_activeVideo.Result.Voice, false);
            }
            
            // Running music stops before the soundtrack starts, so a video without a soundtrack
            // plays with only its voice.
            _audioSystem.StopAllMusic();
            
            if (_activeVideo.Result.Soundtrack != null)
            {
                _audioSystem.PlayMusic(_activeVideo.Result.Soundtrack, false);
            }

            _videoPlayer.Play();

            if (_currentVideoOnFinish != null)
            {
                _videoPlayer.loopPointReached += _currentVideoOnFinish;
            }
            else
            {
                _videoPlayer.loopPointReached += OnVideoComplete;
            }
        }

        /// <summary>
        /// Waits the given seconds of scaled time; OnVideoComplete stops it through _skipButtonRun
        /// if the video ends first.
        /// </summary>
        private IEnumerator ShowSkipButton(float time)
        {
            yield return new WaitForSeconds(time);
            _skipButton.gameObject.SetActive(true);
        }

        private void PlaySubtitles(SubtitleData[] subtitles)
        {
            // Both subtitle texts are cleared before the displayer coroutine starts, and its
            // handle lets OnVideoComplete stop it.
            _subsPanel.SetActive(true);
            _textOutput.gameObject.SetActive(true);
            _textOutput2.gameObject.SetActive(true);
            _subtitlesDisplayer.Text.text = "";
            _subtitlesDisplayer.Text2.text = "";

            _subtitlesRun = StartCoroutine(_subtitlesDisplayer.Begin(subtitles, "Voiceovers"));
        }

        private void PlayBlackScreen(TMPro.TMP_Text subsTextOutput, string phrase)
        {
            // The raw image, tinted black, serves as the background for the phrase;
            // OnVideoComplete restores white.
            _videoOutputImage.color = Color.black;
            _videoOutputImage.gameObject.SetActive(true);
            _subsPanel.SetActive(true);
            _textOutput.text = "";
            _subtitlesDisplayer.Text.text = "";
            _subtitlesDisplayer.Text2.text = "";
            subsTextOutput.gameObject.SetActive(true);
            subsTextOutput.text = phrase;
        }

        /// <summary>
        /// Shows the blocker on demand; OnVideoComplete hides it again.
        /// </summary>
        public void SetFaderActive()
        {
            _blockerImage.gameObject.SetActive(true);
        }
    }
}
