/*
 * A camera-framing puzzle. A camera button enables a start object, and StartInteractive then runs
 * a per-frame coroutine that pans the camera with the pointer and tests whether the target's
 * collider sits under the screen centre. That framed flag swaps the two focus images and is the
 * only thing checked when the camera is clicked. On success the drag stops, the camera tween is
 * paused, the win animation is placed from a corner ray and _winAction is shown. Win later hides
 * the target and tells CameraManager the interactive has ended.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Sirenix.Utilities;
using UnityEngine.Audio;

public class CameraInteractive : InteractiveManager
{
    [SerializeField] private GameObject _targetObject;
    [SerializeField] private GameObject _back;
    [SerializeField] private GameObject _focusImage;
    [SerializeField] private GameObject _focusImageTriggered;
    [SerializeField] private GameObject _startObject;
    [SerializeField] private GameObject _winSpineAnim;
    [SerializeField] private float _moveTime;
    
    private Vector3 _prevMousePosition;
    private bool _isTriggered = false;
    private Vector3 _rayStartPosition;
    private Vector3 _rayWinPosition;

    /// <summary>
    /// The hint list always holds exactly one entry, the target, even when the target is null.
    /// </summary>
    public override List<GameObject> GetHintObject()
    {
        var result = new List<GameObject>();

        result.Add(_targetObject);

        return result;
    }
    
    private void Start()
    {
        CameraManager.Instance.SetCameraButtonActive(true);
        // Start subscribes and OnDestroy unsubscribes, so a destroyed instance is not called back
        // by the camera button.
        CameraManager.Instance.OnCameraButtonClick += OnCameraButtonClick;
    }

    private void OnDestroy()
    {
        CameraManager.Instance.OnCameraButtonClick -= OnCameraButtonClick;
    }

    void OnCameraButtonClick()
    {
        _startObject?.SetActive(true);
    }

    public void StartInteractive()
    {
        _targetObject?.SetActive(true);
        // Drag deltas are measured from this first pointer sample.
        _prevMousePosition = Utilities.Helpers.GetPointerPosition();
        _isTriggered = false;
        // Both ray points are fixed in screen pixels when the interactive starts. For example,
        // 1920x1080 gives a centre of (960, 540) and a win corner of (0, 1080).
        _rayStartPosition = new Vector3(Screen.width/2, Screen.height/2, 0);
        _rayWinPosition = new Vector3(0, Screen.height, 0);
        // Started by name so StopCoroutine by name can stop it on win.
        StartCoroutine("DragCamera");
    }

    private IEnumerator DragCamera()
    {
        while (true)
        {
            var position = CameraController.Instance.Camera.transform.position;
            var mousePosition = (Vector3) Utilities.Helpers.GetPointerPosition();
            // The camera target is its current position plus the pointer's movement since the
            // previous frame.
            var DeltaX = mousePosition.x - _prevMousePosition.x;
            var DeltaY = mousePosition.y - _prevMousePosition.y;
            _prevMousePosition = mousePosition;
            var newPos = new Vector3(position.x + DeltaX, position.y + DeltaY, position.z);
            // A new tween starts every frame. The pixel delta is added directly in world units, so
            // a 5-pixel move to the right targets a point 5 units to the right.
            CameraController.Instance.Camera.transform.DOMove(newPos, _moveTime);
            // The focus test ray goes through the screen centre.
            var raycastHits = Physics2D.GetRayIntersectionAll(CameraController.Instance.Camera.ScreenPointToRay(_rayStartPosition));
            // Focus toggles only on changes, so SwitchFocusState runs once per enter or leave of
            // the target.
            if (raycastHits.Length != 0 & raycastHits.Count(e => e.collider.gameObject == _targetObject) > 0)
            {
                if (!_isTriggered)
                {
                    _isTriggered = !_isTriggered;
                    SwitchFocusState(_isTriggered);
                }
            }
            else
            {
                if (_isTriggered)
                {
                    _isTriggered = !_isTriggered;
                    SwitchFocusState(_isTriggered);
                }
            }

            yield return null;
        }
    }

    public void OnCameraClick()
    {
        if (CheckWin())
        {
            StopCoroutine("DragCamera");
            CameraController.Instance.Camera.transform.DOPause();
            // The win animation is placed where a ray through the top-left screen corner hits a 2D
            // collider.
            var worldRayPosition = CameraController.Instance.Camera.ScreenPointToRay(_rayWinPosition);
            var point = Physics2D.GetRayIntersection(worldRayPosition);
            _winSpineAnim.transform.position = point.point;
            _winAction?.SetActive(true);
        }
    }

    private bool CheckWin()
    {
        // The result reflects the framed state from the most recent coroutine frame.
        return _isTriggered;
    }

    public void Win()
    {
        _targetObject?.SetActive(false);
        CameraManager.Instance.OnEndInteractive();
        CameraManager.Instance.SetCameraButtonActive(false);
    }

    private void SwitchFocusState(bool state)
    {
        // Exactly one of the two focus images is visible after each call.
        _focusImage.SetActive(!state);
        _focusImageTriggered.SetActive(state);
    }
}
