using UnityEngine;

/// <summary>
/// The game's main camera object; Camera is the camera component on it.
/// </summary>
public class CameraController : StaticInstance<CameraController>
{
    public Camera Camera { get; private set; }

    protected override void Awake()
    {
        base.Awake();
        Camera = GetComponent<Camera>();
    }
}
