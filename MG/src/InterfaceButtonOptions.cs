/*
 * Component with public entry points that turn interface buttons on or off by queueing requests on
 * InterfaceController under fixed button names. It can also grant an achievement by index and
 * raise a static lens event with a root transform.
 */
using System;
using UnityEngine;

public class InterfaceButtonOptions : MonoBehaviour
{
    public static event Action<Transform> LensOpen;

    public void SwitchInfoButton(bool state)
    {
        InterfaceController.Instance.SwitchInterfaceButtonRequest("characterInfoButton", state);
    }

    public void SwitchMapButton(bool state)
    {
        InterfaceController.Instance.SwitchInterfaceButtonRequest("map", state);
    }

    public void SwitchCameraButton(bool state)
    {
        InterfaceController.Instance.SwitchInterfaceButtonRequest("camera", state);
    }
    
    public void SwitchAlbumButton(bool state)
    {
        InterfaceController.Instance.SwitchInterfaceButtonRequest("album", state);
    }

    public void SwitchCameraPanel(bool state)
    {
        // Two separate requests, each pushed as its own batch.
        InterfaceController.Instance.SwitchInterfaceButtonRequest("camera", state);
        InterfaceController.Instance.SwitchInterfaceButtonRequest("album", state);
    }

    public void GiveAchievement(int achievementIndex)
    {
        // Casting an int to the enum does not validate it, so the index must match an
        // ACHIEVEMENTTYPE value.
        AchievementsController.Instance.GiveAchievement((ACHIEVEMENTTYPE) achievementIndex);
    }

    public void Lens(Transform root)
    {
        LensOpen?.Invoke(root);
    }
}
