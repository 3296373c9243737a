/*
 * Base for components that refresh themselves through UpdateState when notified of a settings
 * change.
 */
using UnityEngine;

public abstract class SettingsListener : MonoBehaviour
{
    public abstract void UpdateState();

    protected virtual void OnSettingsChanged()
    {
        UpdateState();
    }
}
