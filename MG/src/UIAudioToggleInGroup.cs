/*
 * Plays the toggle sound only when this toggle ends up on, so switching within a ToggleGroup
 * sounds once rather than also for the toggle turned off.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Toggle))]
public class UIAudioToggleInGroup : UIAudioToggle
{
    protected override void PlayClip(bool value)
    {        
        if (!TryGetComponent(out Toggle setToggle))
        {
            Debug.LogWarning(gameObject.name + " has no Toggle component. Audio Will not play");
            return;
        }
        
        if (setToggle.isOn)
        {
            base.PlayClip(value);
        }
    }
}
