/*
 * Scene singleton owning the camera button, its blocked indicator and the album view; the first
 * instance to wake keeps Instance. It relays the camera button to OnCameraButtonClick subscribers,
 * hiding interface and cursor, and OnEndInteractive restores both.
 */
using System;
using UnityEngine;

public class CameraWIManager : MonoBehaviour
{
    public static CameraWIManager Instance;

    [SerializeField] private GameObject _cameraButton;
    [SerializeField] private GameObject _cameraBlocked;

    [SerializeField] private GameObject _albumView;
    
    public GameObject CameraButton => _cameraButton;

    public event Action OnCameraButtonClick;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }        
    }

    public void SetCameraButtonActive(bool state)
    {
        // The blocked indicator is always the opposite of the button.
        _cameraBlocked.SetActive(!state);
        _cameraButton.SetActive(state);
    }
    
    public void OnStartInteractive()
    {
        // With no subscriber, clicking changes neither interface nor cursor.
        if (OnCameraButtonClick != null)
        {
            InterfaceController.Instance.SetInterfaceVisibleRequest(false);
            Cursor.visible = false;
            OnCameraButtonClick?.Invoke();
        }
    }
    
    public void OnEndInteractive() 
    {
        InterfaceController.Instance.SetInterfaceVisibleRequest(true);
        Cursor.visible = true;
    }

    public void OnAlbumButtonClick()
    {
        LockController.Instance.Lock(this);
        
        _albumView?.SetActive(true);
        
        LockController.Instance.UnLock(this);
    }
}
