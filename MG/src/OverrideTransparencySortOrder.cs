/*
 * While enabled, applies the configured transparency sort mode and axis to the main camera, saving
 * the camera's previous mode and axis and restoring them on disable.
 */
using UnityEngine;

public class OverrideTransparencySortOrder : MonoBehaviour
{
    [SerializeField] private TransparencySortMode _sortMode;
    [SerializeField] private Vector3 _sortAxis;

    private Camera _savedCamera;
    private TransparencySortMode _savedMode;
    private Vector3 _savedAxis;

    private void OnEnable()
    {
        var cam = StaticInstance<CameraController>.Instance.Camera;
        // Settings are saved and overridden only when a camera exists.
        if (cam != null)
        {
            _savedCamera = cam;
            _savedMode = cam.transparencySortMode;
            _savedAxis = cam.transparencySortAxis;

            cam.transparencySortMode = _sortMode;
            cam.transparencySortAxis = _sortAxis;
        }
    }

    private void OnDisable()
    {
        if (_savedCamera != null)
        {
            _savedCamera.transparencySortMode = _savedMode;
            _savedCamera.transparencySortAxis = _savedAxis;
        }
    }
}
