/*
 * Assigns the camera of the CameraController instance to a canvas on Awake, and only logs a
 * warning when no instance exists.
 */
using UnityEngine;
using UnityEngine.UI;

public class SetCameraOnAwake : MonoBehaviour
{
    [SerializeField] private Canvas _canvas;

    public void Awake()
    {
        if (CameraController.Instance == null)
        {
            Debug.LogWarning("CameraController is null!");
            return;
        }
        _canvas.worldCamera = CameraController.Instance.Camera;
    }
}
