/*
 * Plays a slider's preview clip while the pointer is pressed on it and stops when the pointer
 * leaves; OptionsSoundsScript assigns the clip.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class SliderHandleSound : MonoBehaviour, IPointerDownHandler, IPointerExitHandler
{
     [SerializeField]
    private AudioSource _audioSource;
    public AudioClip PassedClip { get; set; }

    [SerializeField] 
    private bool _isMusic;

    private void Start()
    {
        // Lets the preview play while TimeManager has AudioListener paused, as it is whenever the
        // options panel is open.
        _audioSource.ignoreListenerPause = true;
    }
    
    public void OnPointerDown (PointerEventData eventData)
    {
        // For the music slider, no preview plays while music is already playing.
        if (_isMusic && StaticInstance<AudioSystem>.Instance.MusicSource.isPlaying)
        {
            return;
        }
        
        if (PassedClip == null)
        {
            return;
        }
        _audioSource.clip = PassedClip;
        _audioSource.Play();
    }
    
    public void OnPointerExit(PointerEventData eventData)
    {
        _audioSource.Stop();
    }
}
