/*
 * Plays a referenced particle system while sparkles are on in story mode and the CanvasGroup
 * blocks raycasts, and clears it when the element is pressed. It listens to game-mode settings
 * changes from Awake to OnDestroy and re-evaluates on every enable.
 */
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(CanvasGroup))]
public class GetEventParticles : SettingsListener, IPointerDownHandler
{
    [SerializeField] private ParticleSystem _particles;
    private CanvasGroup _canvasGroup;
    
    public ParticleSystem Particles => _particles;

    private void Awake()
    {
        _canvasGroup = GetComponent<CanvasGroup>();
        Settings.Instance.OnGameModeSettingsChanged += OnSettingsChanged;
    }

    private void OnEnable()
    {
        UpdateState();
    }

    public virtual void OnPointerDown(PointerEventData eventData)
    {
        // After a press the particles stay off until UpdateState next runs, on a settings change
        // or a re-enable.
        _particles.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
    }

    public override void UpdateState()
    {
        if (!PlayerInfo.Instance.IsStoryMode)
        {
            return;
        }
        // Outside story mode UpdateState returns early, so the particles keep whatever state they
        // had.
        if(Settings.Instance.BoolGamemodeOptions[BOOLOPTIONS.SPARKLES] && _canvasGroup && _canvasGroup.blocksRaycasts)
        {
            _particles.Play();
        }
        else
        {
            _particles.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        }
    }

    private void OnDestroy()
    {
        Settings.Instance.OnGameModeSettingsChanged -= OnSettingsChanged;
    }
}
