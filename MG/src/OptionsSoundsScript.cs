/*
 * Holds the per-slider sound sets and, at Start, gives each slider handle its preview clip;
 * OptionsScript then adjusts the sets' sources by list index.
 */
using System.Collections.Generic;
using UnityEngine;

public class OptionsSoundsScript : MonoBehaviour
{
    [SerializeField]
    private List<SlidersAudiosSources> _setSources;
    public List<SlidersAudiosSources> SetSources
    {
        get => _setSources;
        set => _setSources = value;
    }

    private void Start()
    {
        foreach (var set in _setSources)
        {
            set.sliderHandleSound.PassedClip = set.sliderAudioClip;
        }
    }
}
