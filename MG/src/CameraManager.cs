/*
 * Keeps one camera manager alive across scene loads. It toggles the camera button, and starting an
 * interactive hides the interface and cursor and raises the camera-click event, while ending one
 * shows them again.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public class CameraManager : MonoBehaviour
{
    public static CameraManager Instance;

    [SerializeField] private GameObject _cameraButton;

    public event System.Action OnCameraButtonClick;

    private void Awake()
    {
        // Only the first instance becomes the shared Instance, and any later instance leaves that
        // reference unchanged.
        if (Instance == null)
        {
            Instance = this;
        }

        DontDestroyOnLoad(this);
    }

    public void SetCameraButtonActive(bool state)
    {
        _cameraButton.SetActive(state);
    }

    public void OnStartInteractive()
    {
        InterfaceController.Instance.SetInterfaceVisibleRequest(false, "");
        Cursor.visible = false;
        OnCameraButtonClick.Invoke();
    }

    public void OnEndInteractive()
    {
        InterfaceController.Instance.SetInterfaceVisibleRequest(true, "");
        Cursor.visible = true;
    }
}
