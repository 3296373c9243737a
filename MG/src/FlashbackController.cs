/*
 * Plays a chain of video clips once per save key. When the chain ends or is skipped, it records
 * the flashback as seen and swaps the backdrop for the win object. ShowVideo starts each clip
 * through VideoController and chains the next one from its finish callback. When a clip reports
 * its loop point, playback pauses and the output image drifts and zooms until a click or skip
 * resumes it and moves on. A static reference lets other code skip the flashback that is playing
 * now.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Video;
using VideoSystem;

public class FlashbackController : MonoBehaviour, IPointerClickHandler
{
    [SerializeField] private GameObject _winObject;
    [SerializeField] private GameObject _back;
    [SerializeField, Header("if many flashbacks on one scene fill, else not need")] private string _saveKey = "";

    [SerializeField] private string[] _videoKeys;
    [SerializeField] private Button _skipButton;

    [SerializeField] private float _speedOfShake = 10;

    private bool _isPlaying;
    private bool _isLoopedPointReached;
    private VideoPlayer _videoPlayer;
    private Coroutine _shakeCoroutine;
    private RawImage _videoOutputImage;
    private DG.Tweening.Tween[] _tweens;
    /// <summary>
    /// The flashback playing now, cleared in OnComplete and used by SkipCurrentFlashback.
    /// </summary>
    private static FlashbackController _currentFlashback;
    private string _baseSaveKey;

    public static void SkipCurrentFlashback()
    {
        if (_currentFlashback != null)
        {
            _currentFlashback.OnSkipClick();
        }
    }

    private void OnEnable()
    {
        // Builds on the original serialized value, so the key stays the same on every OnEnable; the
        // object name plus scene name keep keys on one scene apart.
        if (_baseSaveKey == null) _baseSaveKey = _saveKey;
        _saveKey = _baseSaveKey + gameObject.name + SceneTransition.Instance.CurrentSceneName;
        // Already watched: only the backdrop is hidden, and no video plays.
        if (SaverAdapter.HasKey(_saveKey))
        {
            _back.SetActive(false);
            return;
        }

        _currentFlashback = this;
        _skipButton.onClick.AddListener(OnSkipClick);

        if (_videoKeys.Length < 1)
        {
            Log.Warning(Log.LogType.All, "array of videos in flashback controller not filled", gameObject);
        }

        _isPlaying = true;
        ShowVideo(0);
    }

    private void ShowVideo(int id)
    {
        _isLoopedPointReached = false;

        // Ends the chain after the last clip or once a skip cleared _isPlaying; with no keys the
        // flashback completes at once.
        if (id >= _videoKeys.Length || !_isPlaying)
        {
            _isPlaying = false;
            OnComplete();
            return;
        }

        // The first callback chains the next clip; the second hands over the player when a clip
        // reaches its loop point.
        VideoController.Instance.PlayClipWithSubtitles(_videoKeys[id], () =>
        {
            ShowVideo(id + 1);
        }, (videoPlayer) =>
        {
            OnLoopPointReached(videoPlayer);
        }, false);
    }

    private void OnSkipClick()
    {
        // With _isPlaying cleared, the next ShowVideo call completes the flashback instead of
        // playing another clip.
        _isPlaying = false;
        OnVideoFinish();
    }

    private void OnComplete()
    {
        _currentFlashback = null;
        SaverAdapter.SetBool(_saveKey, true);
        _winObject.SetActive(true);
        _back.SetActive(false);
    }

    public virtual void OnPointerClick(PointerEventData eventData)
    {
        StaticInstance<AudioSystem>.Instance.PlayEffectSound(CommonSounds.flashback_click);
        // A click only ends the current clip; _isPlaying stays set, so the next clip follows.
        OnVideoFinish();
    }

    private void OnVideoFinish()
    {
        // A paused clip is freed first: the shake loop and tweens stop, the image returns to its
        // rest position and scale, and playback resumes before the skip.
        if (_isLoopedPointReached)
        {
            StopCoroutine(_shakeCoroutine);
            foreach (var tween in _tweens)
            {
                tween.Kill();
            }
            DOTween.KillAll();
            _videoOutputImage.transform.localPosition = new Vector3(0, 0, 0);
            _videoOutputImage.transform.localScale = new Vector3(1, 1, 1);
            _videoPlayer.Play();
        }
        VideoController.Instance.SkipVideo(false);
    }

    private void OnLoopPointReached(VideoPlayer videoPlayer)
    {
        _videoPlayer = videoPlayer;
        // First throws if the player has no RawImage child, so one must exist.
        _videoOutputImage = _videoPlayer.GetComponentsInChildren<RawImage>().First();
        _isLoopedPointReached = true;
        videoPlayer.Pause();
        // Passing true makes each move last 5 seconds, since isFirst is not changed inside the
        // loop.
        _shakeCoroutine = StartCoroutine(ShakeVideo(true));
    }

    private IEnumerator ShakeVideo(bool isFirst = false)
    {
        while (true)
        {
            bool isPlayed = false;

            Vector2 position = GetRandomPosition();
            Vector2 imagePosition = StaticInstance<CameraController>.Instance.Camera.transform.position;
            // Otherwise duration is ten times the distance from the camera position divided by
            // _speedOfShake: 50 units at speed 10 take 50 seconds.
            float duration = isFirst ? 5 : (((imagePosition - position).magnitude) / _speedOfShake) * 10;

            MoveVideo(position, 1.1f, duration, () =>
           {
               isPlayed = true;
           });

            // Each move must finish before the next target is picked; the loop ends only when
            // OnVideoFinish stops it.
            yield return new WaitWhile(() => { return !isPlayed; });
        }
    }

    private Vector2 GetRandomPosition()
    {
        // Upper bounds of Next are exclusive, so x falls in -65..64 and y in -34..33.
        System.Random random = new System.Random();
        Vector2 destPosition = new Vector2
        {
            x = random.Next(-65, 65),
            y = random.Next(-34, 34)
        };

        return destPosition;
    }

    private void MoveVideo(Vector2 position, float scale, float duration, Action onComplete)
    {
        Sequence sequence = DOTween.Sequence();
        // Replaced on every move, so OnVideoFinish only reaches the latest entries; Append and
        // Join return the sequence itself, so both entries hold it.
        _tweens = new DG.Tweening.Tween[2];
        _tweens[0] = sequence.Append(_videoOutputImage.transform.DOScale(scale, duration).SetEase(Ease.InCubic));
        // Join makes the move run alongside the scale, both easing over the same duration.
        _tweens[1] = sequence.Join(_videoOutputImage.transform.DOMove(position, duration).SetEase(Ease.InCubic));
        sequence.OnComplete(() =>
        {
            onComplete?.Invoke();
        });
    }
}
