using UnityEngine;

/// <summary>
/// Screen effects set from the options. Gamma is the options slider value, 0..100 with 50 neutral.
/// </summary>
public static class CameraEffectsController
{
    private static int _gamma = 50;

    public static void SetGamma(int gamma)
    {
        _gamma = Mathf.Clamp(gamma, 0, 100);
    }
}
