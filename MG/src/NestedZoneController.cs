/*
 * Zoom zone that always opens from its gate's position at zero scale, using the base jump
 * animation. Unlike the base, opening does not set the active zone or rebind the fader button.
 */
using DG.Tweening;
using HintSystem;
using UnityEngine;

/// <summary>
/// Provides initial position for zone open
/// </summary>
public class NestedZoneController : ZZController
{
    public override void OpenZone()
    {
        transform.position = _gate.transform.position;
        transform.localScale = Vector3.zero;
        gameObject.SetActive(true);

        _fader.SetActive(true);

        AnimateZoomZone(true);
    }

    public override void CloseZone()
    {
        LockController.Instance.Lock(this);

        _isTransitioning = true;

        AnimateZoomZone(false);
    }

    /// <summary>
    /// Hides the fader and the zone without animating and without touching the lock or the active
    /// zone.
    /// </summary>
    public void InstantClose()
    {
        _fader.SetActive(false);
        gameObject.SetActive(false);
    }
}
