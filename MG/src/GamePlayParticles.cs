/*
 * Starts or stops the attached particle system to match the sparkles game-mode option, but only in
 * story mode. It subscribes to game-mode settings changes in Awake, re-syncs on each enable, and
 * unsubscribes on destroy.
 */
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class GamePlayParticles : SettingsListener
{
    private ParticleSystem _particleSystem;
    
    private void Awake()
    {
        _particleSystem = GetComponent<ParticleSystem>();
        Settings.Instance.OnGameModeSettingsChanged += OnSettingsChanged;
    }

    private void OnEnable()
    {
        UpdateState();
    }

    public override void UpdateState()
    {
        if (!PlayerInfo.Instance.IsStoryMode)
        {
            return;
        }

        bool sparklesIsOn = Settings.Instance.BoolGamemodeOptions[BOOLOPTIONS.SPARKLES];
        // Acting only on a mismatch avoids restarting a system that is already playing or clearing
        // one that is already stopped.
        if (_particleSystem.isPlaying != sparklesIsOn)
        {
            if (sparklesIsOn)
            {
                _particleSystem.Play();
            }
            else
            {
                _particleSystem.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            }
        }
    }

    private void OnDestroy()
    {
        Settings.Instance.OnGameModeSettingsChanged -= OnSettingsChanged;
    }
}
