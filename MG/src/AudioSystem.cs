/*
 * Central persistent audio hub. It owns one music source, one voice source, one real-time source
 * and pools of effect and environment sources. Every play request goes through the
 * PreloadedAudioController, which loads the clip and then runs a callback that assigns and starts
 * it. Music runs as a coroutine chain: PlayMusic picks a clip, PlayNextMusic waits for the load
 * and for the clip to end, then calls PlayMusic again, so _lastMusicClip and
 * _musicAutoplayCoroutine must stay in step. Stopping a source always releases its clip through
 * the controller, and volumes are read from Settings on Start and applied on each play call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Audio.AudioSystem;
using DG.Tweening;
using UnityEngine;

public class AudioSystem : PersistentSingleton<AudioSystem>
{
    #region Variables

    [SerializeField] private AudioSource _musicSource;
    [SerializeField] private AudioSource _voiceSource;
    /// <summary>
    /// Effect pool. A play request takes the first idle source and falls back to index 0 when all
    /// are busy, so the list needs at least one entry.
    /// </summary>
    [SerializeField] private List<AudioSource> _effectSources;
    /// <summary>
    /// Environment pool, chosen the same way as effects; the chosen idle source is remembered for
    /// StopEnvironment.
    /// </summary>
    [SerializeField] private List<AudioSource> _environmentSources;

    /// <summary>
    /// Playlist that autoplay draws random clips from; ChangeMusicList and a looping PlayMusic
    /// replace it with a new list rather than editing it.
    /// </summary>
    [SerializeField] private List<AudioClip> _musicClips;

    /// <summary>
    /// Plays even while AudioListener.pause is set, because Awake turns on ignoreListenerPause.
    /// </summary>
    [SerializeField] private AudioSource _realTimeSource;

    [SerializeField] private AudioPack _audioPack;

    private AudioSource _lastEnvironmentSource;
    /// <summary>
    /// The clip chosen by the newest PlayMusic call; load callbacks and coroutines holding any
    /// other clip treat themselves as stale.
    /// </summary>
    private AudioClip _lastMusicClip;
    /// <summary>
    /// Handle of the running PlayNextMusic chain, kept so a new request can stop it before starting
    /// another.
    /// </summary>
    private Coroutine _musicAutoplayCoroutine;
    /// <summary>
    /// Copy of the playlist taken by SwapMusicClips for ReturnToInitialList; null until the first
    /// swap.
    /// </summary>
    private List<AudioClip> _storedMusicClips;
    /// <summary>
    /// Set by ChangeMusicList(SoundHolder) and replayed by PlayLastSoundHolder.
    /// </summary>
    private SoundHolder _lastPassedHolder;

    private PreloadedAudioController _preloadedAudioController;
    #endregion

    #region Properties

    public AudioSource MusicSource => _musicSource;
    public AudioSource VoiceSource => _voiceSource;
    public List<AudioSource> EffectSources => _effectSources;
    public List<AudioSource> EnvironmentSources => _environmentSources;
    public AudioSource RealTimeSource => _realTimeSource;
    public PreloadedAudioController PreloadedAudioController => _preloadedAudioController;

    /// <summary>
    /// Volume settings on a 0 to 1 scale, converted from the 0 to 100 Settings values in
    /// SetAudioSettings.
    /// </summary>
    public float AudioMusicVolume { get; set; }
    public float AudioEffectsVolume { get; set; }
    public float AudioEnvironmentVolume { get; set; }
    public float AudioVoiceVolume { get; set; }

    #endregion

    #region Awake / OnEnable / Start

    protected override void Awake()
    {
        base.Awake();
        _realTimeSource.ignoreListenerPause = true;

        // Built in Awake so it exists before Start, which may already play music through it.
        _preloadedAudioController = new PreloadedAudioController(this);
    }

    private void OnEnable()
    {
        SceneTransition.OnSceneLoadBegun += OnSceneLoaded;
    }

    private void Start()
    {
        // Music, like the real-time source, keeps playing while the listener is paused.
        _musicSource.ignoreListenerPause = true;

        // Settings are applied before PlayMusic so the first track starts at the stored music
        // volume.
        SetAudioSettings();

        if (_musicSource.isPlaying == false)
        {
            PlayMusic();
        }
    }

    private void SetAudioSettings()
    {
        var settings = Settings.Instance;
        // Without Settings the four volume properties keep whatever values they already hold,
        // which is 0 unless set through their setters.
        if (settings == null) return;

        // Settings store 0 to 100, so a stored 75 becomes 0.75.
        AudioMusicVolume = settings.SoundSettingsCurrent.MusicVolume / 100f;
        AudioEffectsVolume = settings.SoundSettingsCurrent.EffectsVolume / 100f;
        AudioEnvironmentVolume = settings.SoundSettingsCurrent.EnvironmentVolume / 100f;
        AudioVoiceVolume = settings.SoundSettingsCurrent.VoiceVolume / 100f;

        // Only music gets its source volume here; the other channels read their property on each
        // play call.
        _musicSource.volume = AudioMusicVolume;
    }

    private void OnSceneLoaded(string sceneName)
    {
        //this is for GUI sound positions
        if (StaticInstance<CameraController>.Instance != null)
        {
            transform.position = StaticInstance<CameraController>.Instance.Camera.transform.position;
        }

        // Environment sounds end on every scene change while music keeps playing; effects and
        // voices are cut only when entering "MainMenu".
        StopAllEnvironments();
        if (sceneName == "MainMenu")
        {
            StopAllEffects();
            StopAllVoices();
        }
    }

    #endregion

    #region AudioHandling

    /// <summary>
    /// EventHandler to the GameObject with openSound / or to which SoundHolder is associated 
    /// </summary>
    public void PlayLastSoundHolder()
    {
        // There is nothing to replay until ChangeMusicList has been called with a SoundHolder.
        if (_lastPassedHolder == null)
        {
            Log.Warning(Log.LogType.All, "AudioSystem: last passed holder is null.", this);
            return;
        }

        _lastPassedHolder.PassClips();
    }


    /// <summary>
    /// Manually changes clip list
    /// </summary>
    /// <param name="soundHolder">Sets list to new AudioClips</param>
    public void ChangeMusicList(SoundHolder soundHolder)
    {
        var clips = soundHolder.AudioClips;
        // The holder is remembered before the list changes so PlayLastSoundHolder can reuse it.
        _lastPassedHolder = soundHolder;
        ChangeMusicList(clips);
    }

    public void ChangeMusicList(IList<AudioClip> audioClips)
    {
        // Skips when both lists have the same count and the new entries are distinct and all
        // present in the current list; [B, A] against [A, B] changes nothing and the current track
        // plays on.
        if (audioClips.Count == _musicClips.Count &&
            audioClips.Intersect(_musicClips).Count() == audioClips.Count()) return;

        // A fresh list is built, so the caller's collection is never shared with the playlist.
        _musicClips = new List<AudioClip>();
        _musicClips.AddRange(audioClips);

        // A track that also belongs to the new list keeps playing, and when it ends the chain
        // picks the next one from the new list; otherwise playback restarts now.
        if (_musicSource.isPlaying == false || audioClips.Contains(_musicSource.clip) == false)
        {
            PlayMusic();
        }
    }

    #endregion


    /// <summary>
    /// Play music from list;
    /// </summary>
    /// <param name="clip">Use clip to play song outside of a list</param>
    /// <param name="isLooping">Rotates between the same list</param>
    public void PlayMusic(AudioClip clip = null, bool isLooping = false)
    {
        // With no explicit clip and an empty playlist there is nothing to choose, so the call does
        // nothing and any running chain is left alone.
        if (clip == null && _musicClips.Count <= 0)
            return;

        // Looping one explicit clip empties the playlist, so a later PlayMusic() without a clip
        // does nothing until a new list is set.
        if (clip != null && isLooping)
            _musicClips = new List<AudioClip>();

        // Only one chain should run, so the old one is stopped before a new one starts.
        if (_musicAutoplayCoroutine != null)
            StopCoroutine(_musicAutoplayCoroutine);

        var clipToBePlayed = clip == null ? SelectRandomClip() : clip;
        // Set before the coroutine starts so that a still-pending load from an earlier call sees
        // it is stale and does not start its clip.
        _lastMusicClip = clipToBePlayed;
        _musicAutoplayCoroutine = StartCoroutine(PlayNextMusic(clipToBePlayed, isLooping));
    }

    //it is used for also for play to recursively start the next one
    private IEnumerator PlayNextMusic(AudioClip clip, bool isLooping)
    {
        var isLoaded = false;
        // The callback always marks the load as done, but it assigns and plays the clip only if
        // this clip is still the newest request.
        _preloadedAudioController.LoadClip(clip, _musicSource, () =>
        {
            if (clip == _lastMusicClip)
            {
                // The old clip is released only when it differs, so restarting the same clip in a
                // loop keeps it loaded.
                if (_musicSource.clip != null && _musicSource.clip != clip)
                {
                    ReleaseAudioClip(_musicSource);
                }
                
                _musicSource.clip = clip;
                _musicSource.Play();
                _musicSource.volume = AudioMusicVolume;
            }

            isLoaded = true;
        });

        // Waits frame by frame for the load callback to set isLoaded.
        while (!isLoaded)
        {
            yield return null;
        }

        // A newer PlayMusic call chose another clip, so this chain ends without scheduling
        // anything.
        if (clip != _lastMusicClip)
        {
            yield break;
        }

        // Polls each frame until playback stops or is within 0.01 s of the end; a 120 s clip ends
        // the wait once time passes 119.99 at the latest.
        while (_musicSource.isPlaying && _musicSource.clip.length - 0.01f >= _musicSource.time)
        {
            yield return null;
        }

        // Looping starts a new chain for the same clip; its load callback finds the clip already
        // assigned, keeps it and calls Play to restart it from the beginning.
        if (isLooping)
        {
            _musicAutoplayCoroutine = StartCoroutine(PlayNextMusic(clip, isLooping));
            yield break;
        }

        // The handle is cleared first so PlayMusic has no chain to stop. PlayMusic then picks a
        // new random clip, avoiding the one just heard when the playlist has another.
        _musicAutoplayCoroutine = null;
        PlayMusic();
    }

    public void StopAutoplayMusic()
    {
        // Stops the chain without stopping the current track, so the track ends and nothing
        // follows until ResumeAutoplayMusic.
        if (_musicAutoplayCoroutine == null) return;
        
        StopCoroutine(_musicAutoplayCoroutine);
        _musicAutoplayCoroutine = null;
    }
    
    /// <summary>
    /// Resume stopped autoplay
    /// </summary>
    public void ResumeAutoplayMusic()
    {
        // Picks a fresh random clip and replaces whatever the music source is playing, unless the
        // playlist is empty.
        PlayMusic();
    }

    //last parameters used only for SoundHolder to pass through click event
    public void PlayEffectSound(AudioClip clip = null, bool isLoop = false, float volume = 1.0f, float pitch = 1.0f)
    {
        AudioSource source = null;

        // The first idle source wins; when all are busy, the first source is cut off and reused.
        foreach (var soundSource in _effectSources)
        {
            if (soundSource.isPlaying == false)
            {
                source = soundSource;
                break;
            }
        }

        if (source == null) source = _effectSources[0];

        // Exactly 1.0, the default, means the effects volume setting is used; any other value is
        // taken as already scaled, which is what PlaySoundRandomly passes.
        volume = volume == 1.0f ? AudioEffectsVolume : volume;

        PlaySoundOneShot(source, clip, isLoop, volume, pitch);
    }

    public void PlayEffectSound(CommonSounds key)
    {
        // An unknown key gives null, which PlaySoundOneShot logs and ignores.
        var clip = FindClip(key);
        PlayEffectSound(clip);
    }


    public void PlayEnvironmentSound(AudioClip clip = null, bool isLoop = false, float pitch = 1.0f)
    {
        AudioSource source = null;

        foreach (var soundSource in _environmentSources)
        {
            if (soundSource.isPlaying) continue;

            source = soundSource;
            _lastEnvironmentSource = source;
            break;
        }

        // With every environment source busy, index 0 is reused and _lastEnvironmentSource keeps
        // its earlier value.
        if (source == null) source = _environmentSources[0];

        // Environment sounds always use the environment volume setting, with no per-call volume.
        PlaySoundOneShot(source, clip, isLoop, AudioEnvironmentVolume, pitch);
    }


    public void PlayVoice(AudioClip clip = null, bool isFadingMusic = true)
    {
        // Ducks the music to half the setting over 1 s, for example from 0.8 to 0.4, then polls
        // until the voice source stops and fades back to the full setting.
        IEnumerator FadeMusicForVoice()
        {
            _musicSource.DOFade(AudioMusicVolume / 2f, 1f).SetEase(Ease.InSine);

            while (_voiceSource.isPlaying)
            {
                yield return null;
            }

            _musicSource.DOFade(AudioMusicVolume, 1f).SetEase(Ease.InSine);
        }

        // Voice lines never loop and play at pitch 1 and the voice volume setting.
        PlaySoundOneShot(_voiceSource, clip, false, AudioVoiceVolume, 1.0f);

        if (isFadingMusic)
        {
            StopCoroutine(FadeMusicForVoice());
            StartCoroutine(FadeMusicForVoice());
        }
    }


    public void PlayRealTime(AudioClip clip = null, bool isLoop = false, float volume = 1.0f, float pitch = 1.0f)
    {
        // Same 1.0 rule as PlayEffectSound; the real-time source keeps playing through listener
        // pause.
        volume = volume == 1.0f ? AudioEffectsVolume : volume;
        PlaySoundOneShot(_realTimeSource, clip, isLoop, volume, pitch);
    }

    public void PlayRealTime(CommonSounds key)
    {
        var clip = FindClip(key);
        PlayRealTime(clip);
    }


    public void StopMusic(AudioClip clip)
    {
        // The autoplay chain stops in every case, while the source itself stops only when it holds
        // the given clip, or any clip when clip is null.
        if (_musicAutoplayCoroutine != null)
            StopCoroutine(_musicAutoplayCoroutine);
        StopSound(_musicSource, clip);
    }

    public void StopEffect(AudioClip clip)
    {
        // Every effect source holding the clip is stopped, so copies of one clip across the pool
        // all end.
        foreach (var effectSound in _effectSources)
        {
            StopSound(effectSound, clip);
        }
    }

    public void StopEnvironment(AudioClip clip)
    {
        // Targets only the environment source last chosen as idle by PlayEnvironmentSound, not the
        // whole pool.
        StopSound(_lastEnvironmentSource, clip);
    }

    public void StopVoice(AudioClip clip)
    {
        StopSound(_voiceSource, clip);
    }


    public void StopAllMusic()
    {
        if (_musicAutoplayCoroutine != null)
        {
            // The handle is cleared as well, so StopAutoplayMusic and PlayMusic see no chain to
            // stop.
            StopCoroutine(_musicAutoplayCoroutine);
            _musicAutoplayCoroutine = null;
        }
        
        StopSource(_musicSource);
    }

    public void StopAllEffects()
    {
        StopAllSources(_effectSources);
    }

    public void StopAllEnvironments()
    {
        StopAllSources(_environmentSources);
    }

    public void StopAllVoices(bool smoothing = false)
    {
        // With smoothing the voice fades out over 0.5 s before stopping; otherwise it stops at
        // once.
        StopSource(_voiceSource, smoothing);
    }


    /// <summary>
    /// Saves current clips, copies provided ones and starts music accordingly
    /// </summary>
    /// <param name="passedClips">Use to change current music for a specific scene</param>
    /// <param name="waitForComplete">Allows current music clip to play fully before setting new music</param>
    public void SwapMusicClips(IList<AudioClip> passedClips, bool waitForComplete = true)
    {
        // Each call overwrites the saved copy, so after two swaps ReturnToInitialList restores the
        // list that was active before the second one.
        _storedMusicClips = new List<AudioClip>(_musicClips);

        // Stopping first makes ChangeMusicList start a new clip at once; when waiting,
        // ChangeMusicList keeps the current track only if the new list contains it.
        if (waitForComplete == false)
        {
            StopAllMusic();
        }

        ChangeMusicList(passedClips);
    }

    /// <summary>
    /// Returns to initial clips through optional param
    /// </summary>
    /// <param name="waitForComplete">Allow current clip to play fully before changing back to initial clips</param>
    public void ReturnToInitialList(bool waitForComplete = true)
    {
        // Null means SwapMusicClips has never run. The saved copy is kept afterwards, so returning
        // again reuses it.
        if (_storedMusicClips == null)
        {
            Log.Warning(Log.LogType.All, "No stored music clips to return", this);
            return;
        }

        if (waitForComplete == false)
        {
            StopAllMusic();
        }

        ChangeMusicList(_storedMusicClips);
    }


    #region Helper Methods

    private void StopSourceFaded(AudioSource source)
    {
        // Fades to silence over 0.5 s, then stops the source, releases the clip and sets the
        // volume to the voice setting, because the fade leaves it at 0.
        source.DOFade(0f, 0.5f).OnComplete(() =>
        {
            StopSource(source);
            source.volume = AudioVoiceVolume;
        });
    }

    private void StopSource(AudioSource source, bool smoothing)
    {
        if (smoothing)
        {
            StopSourceFaded(source);
            return;
        }

        StopSource(source);
    }

    private void StopSource(AudioSource source)
    {
        source.Stop();
        ReleaseAudioClip(source);
    }

    private void StopAllSources(List<AudioSource> sources, bool smoothing = false)
    {
        if (smoothing)
        {
            foreach (var source in sources)
            {
                StopSourceFaded(source);
            }
        }
        else
        {
            foreach (var source in sources)
            {
                StopSource(source);
            }
        }
    }

    private void StopSound(AudioSource audioSource, AudioClip clip)
    {
        // An empty source has nothing to stop. A null clip argument stops whatever is loaded;
        // otherwise only a matching clip is stopped.
        if (audioSource.clip == null) return;

        if (clip == null || audioSource.clip == clip)
        {
            StopSource(audioSource);
        }
    }

    //last parameters used only for SoundHolder to pass through click event
    private void PlaySoundOneShot(AudioSource source, AudioClip clip, bool isLoop = false, float volume = 1.0f,
        float pitch = 1.0f)
    {
        // A null clip, such as one from an unknown CommonSounds key, is logged and skipped before
        // any load starts.
        if (clip == null)
        {
            Log.Warning(Log.LogType.Developer, "Null clip passed to " + source.gameObject.name, this);
            return;
        }

        // Clip, pitch, volume and loop are applied inside the load callback, so they take effect
        // only once loading completes; a different previous clip is released first.
        _preloadedAudioController.LoadClip(clip, source, () =>
        {
            if (source.clip != null && source.clip != clip)
            {
                ReleaseAudioClip(source);
            }
            
            source.clip = clip;
            source.pitch = pitch;
            source.volume = volume;
            source.loop = isLoop;
            source.Play();
        });
    }

    /// <summary>
    /// Runs random audio inside provided range
    /// </summary>
    /// <param name="clip">Clip to run random audio on</param>
    /// <param name="isPitchRandom">If enables generates pitch var between [-0.1f; 0.1f]</param>
    /// <param name="isVolumeRandom">If enabled generates volume var between [0.8; 1.0f]</param>
    public void PlaySoundRandomly(AudioClip clip, bool isPitchRandom = true, bool isVolumeRandom = false, bool isRealTime = false)
    {
        // Enabling pitch gives offsets of -0.1 to 0.1 around pitch 1, and enabling volume gives 80
        // to 100 percent of the effects volume.
        float minPitch = isPitchRandom ? -0.1f : 0.0f;
        float maxPitch = isPitchRandom ? 0.1f : 0.0f;
        float minVolume = isVolumeRandom ? 0.8f : 1.0f;

        PlaySoundRandomly(clip, minPitch, maxPitch, minVolume, isRealTime);
    }

    /// <summary>
    /// Runs random audio inside provided range
    /// </summary>
    /// <param name="clip">Clip to run random audio on</param>
    /// <param name="minPitch">Min pitch generate variable</param>
    /// <param name="maxPitch">Max pitch generate variable</param>
    /// <param name="minVolume">Min volume generate variable</param>
    public void PlaySoundRandomly(AudioClip clip, float minPitch, float maxPitch, float minVolume = 1.0f, bool isRealTime = false)
    {
        var currentVolume = AudioEffectsVolume;
        // The range is scaled by the setting: effects volume 0.5 and minVolume 0.8 give a volume
        // between 0.4 and 0.5. Pitch offsets are added to 1, so -0.1 and 0.1 give 0.9 to 1.1.
        minVolume = currentVolume * minVolume;

        var volume = UnityEngine.Random.Range(minVolume, currentVolume);
        var pitch = UnityEngine.Random.Range(minPitch + 1, maxPitch + 1);

        if (isRealTime)
        {
            PlayRealTime(clip, false, volume, pitch);
            return;
        }

        PlayEffectSound(clip, false, volume, pitch);
    }

    /// <summary>
    /// Also releases provided source if it is desired by AudioSystem
    /// </summary>
    /// <param name="source"></param>
    private void ReleaseAudioClip(AudioSource source)
    {
        // The controller is handed source.clip before the reference is cleared, since afterwards
        // the source no longer points to it.
        _preloadedAudioController.TryReleaseClip(source.clip, source);
        source.clip = null;
    }

    private AudioClip SelectRandomClip()
    {
        var clipHolder = _musicClips;

        // The clip just played is left out of the draw. With playlist [A] after A, the filtered
        // list is empty and A is returned again from index 0.
        if (_lastMusicClip != null)
        {
            clipHolder = _musicClips.Where(x => x != _lastMusicClip).ToList();
        }

        return clipHolder.Count > 0 ? clipHolder[UnityEngine.Random.Range(0, clipHolder.Count)] : _musicClips[0];
    }

    public AudioClip FindClip(CommonSounds key)
    {
        // Linear scan in which the first entry with the key wins; a missing key returns null.
        foreach (var audioInfo in _audioPack.audioInfos)
        {
            if (audioInfo.key == key)
            {
                return audioInfo.clip;
            }
        }

        return null;
    }

    private void OnDisable()
    {
        // Pairs with the subscription in OnEnable, so a disabled system receives no scene events.
        SceneTransition.OnSceneLoadBegun -= OnSceneLoaded;
    }

    #endregion
}
