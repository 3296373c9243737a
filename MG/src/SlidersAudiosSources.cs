/*
 * Groups one slider's handle sound, preview source and clip for editing in an inspector list.
 */
using UnityEngine;


[System.Serializable]
public class SlidersAudiosSources
{
    public SliderHandleSound sliderHandleSound;
    public AudioSource sliderAudioSource;
    public AudioClip sliderAudioClip;
}
