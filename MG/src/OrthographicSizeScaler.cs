/*
 * Keeps this object at the same size and place within an orthographic camera's view as the camera
 * zooms. Init records the object's offset from the camera and the camera's orthographic size; each
 * LateUpdate then scales the object and that offset by the ratio of current to initial size. Init
 * may be called before Awake, which then skips it.
 */
using UnityEngine;

public class OrthographicSizeScaler : MonoBehaviour
{
    [SerializeField] private float _scaleFactor = 1f;
    [SerializeField] private bool _scaleSize = true;
    [SerializeField] private bool _scalePosition = true;
    private Camera _mainCamera;
    private Vector3 _initialOffset; // Initial position offset relative to the camera
    private float _initialOrthographicSize; // Initial orthographic size of the camera
    private bool _wasInited;

    private void Awake()
    {
        if (!_wasInited)
        {
            Init();
        }
    }

    public void Init()
    {
        _mainCamera = StaticInstance<CameraController>.Instance.Camera;

        if (_mainCamera != null)
        {
            _initialOffset = transform.position - _mainCamera.transform.position;
            _initialOrthographicSize = _mainCamera.orthographicSize;
        }

        _wasInited = true;
    }

    private void LateUpdate()
    {
        // Without a camera at Init the object is left untouched.
        if (_mainCamera == null)
        {
            return;
        }

        if (_scaleSize)
        {
            // Initial size 5 and current size 10 give a ratio of 2, so a scale factor of 1.5 gives
            // a uniform scale of 3.
            var zoomRatio = _mainCamera.orthographicSize / _initialOrthographicSize;
            float scale = zoomRatio * _scaleFactor;
            transform.localScale = new Vector3(scale, scale, scale); // Scale directly with camera zoom
        }

        if (_scalePosition)
        {
            // An offset of (2, 1, 0) at size 5 becomes (4, 2, 0) at size 10, keeping the object at
            // the same place in view.
            Vector3 adjustedOffset = _initialOffset * (_mainCamera.orthographicSize / _initialOrthographicSize);
            transform.position = _mainCamera.transform.position + adjustedOffset;
        }
    }
}
