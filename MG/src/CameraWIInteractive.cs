/*
 * Runs a camera-aiming mini-game. The manager's camera button enables a start object;
 * StartInteractive then hides active particle systems, locks the cursor, subscribes to the canvas
 * clicks and starts a coroutine that moves the camera by pointer deltas every frame and casts a
 * ray from the screen centre to see whether the target is in focus. A single click while focused
 * wins: dragging stops, a per-scene flag is saved and the win action is shown. A double click
 * leaves without saving. Win and Exit re-enable the particle systems cached by StartInteractive,
 * so that call must come first.
 */
using System.Collections;
using System.Linq;
using DG.Tweening;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Utilities;

public class CameraWIInteractive : InteractiveManager
{
    /// <summary>
    /// Largest camera offset applied per frame; a pointer delta of 250 becomes 100 with the
    /// default.
    /// </summary>
    [SerializeField] private float _moveSpeed = 100f;
    /// <summary>
    /// Duration of each DOMove tween; a new tween toward the latest point is started every frame.
    /// </summary>
    [SerializeField] private float _moveTime = 3f;
    /// <summary>
    /// Look-ahead distance used only for the bounds test, not as a move amount.
    /// </summary>
    [SerializeField] private float _maxStep = 50f;
    
    [SerializeField] private GameObject _targetObject;
    [SerializeField] private GameObject _focusImage;
    [SerializeField] private GameObject _focusImageTriggered;
    [SerializeField] private GameObject _startObject;
    [SerializeField] private GameObject _exitObject;
    [SerializeField] private GameObject _winSpineAnim;
    [SerializeField] private CameraWICanvas _canvas;
    
    private Vector3 _prevMousePosition;
    private bool _isTriggered;
    private Vector3 _rayStartPosition;
    private Vector3 _rayWinPosition;
    private ParticleSystem[] _particles;
    private Coroutine _dragCoroutine;
    
    /// <summary>
    /// The hint points at the manager's camera button rather than at this object.
    /// </summary>
    public override System.Collections.Generic.List<GameObject> GetHintObject()
    {
        var res = new System.Collections.Generic.List<GameObject>();
        res.Add(CameraWIManager.Instance.CameraButton);
        return res;
    }

    private void Start()
    {
        // IsInteractiveWon comes from the base class; once won, the button is neither shown nor
        // subscribed.
        if (!IsInteractiveWon())
        {
            CameraWIManager.Instance.SetCameraButtonActive(true);
            CameraWIManager.Instance.OnCameraButtonClick += OnCameraButtonClick;
        }
    }

    private void OnDestroy()
    {
        // Removing a handler that was never added is a no-op for C# events, so this works whether
        // or not StartInteractive ran.
        CameraWIManager.Instance.OnCameraButtonClick -= OnCameraButtonClick;
        _canvas.OnSingleClick -= OnSingleClick;
        _canvas.OnDoubleClick -= OnDoubleClick;
    }
    
    private void OnCameraButtonClick()
    {
        _startObject?.SetActive(true);
    }
    
    public void StartInteractive()
    {
        var gtc = InterfaceController.Instance.GameTask.GetComponent<GameTaskController>();

        // Closes the task panel through its own button handler if it is open.
        if (gtc.gameObject.activeSelf)
        {
            gtc.OnButtonClick();
        }

        // FindObjectsOfType returns only active objects by default, so Win and Exit later
        // re-enable exactly the systems hidden here.
        _particles = FindObjectsOfType<ParticleSystem>();
        
        foreach (var particle in _particles)
        {
            particle.gameObject.SetActive(false);
        }

        _targetObject?.SetActive(true);

        // Seeds the previous position so the first frame's delta starts from now rather than from
        // a stale value.
        _prevMousePosition = Helpers.GetPointerPosition();

        _isTriggered = false;
        
        // Screen centre in pixels, e.g. (960, 540, 0) on a 1920x1080 screen.
        _rayStartPosition = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
        // Screen coordinates start at the bottom-left, so (0, height) is the top-left corner; z
        // becomes 0.
        _rayWinPosition = new Vector2(0f, Screen.height);

        Cursor.lockState = CursorLockMode.Locked;

        _canvas.OnSingleClick += OnSingleClick;
        _canvas.OnDoubleClick += OnDoubleClick;
        
        _dragCoroutine = StartCoroutine(DragCamera());
    }

    private IEnumerator DragCamera()
    {
        while (true)
        {
            Cursor.visible = false;
            
            var currentPosition = StaticInstance<CameraController>.Instance.Camera.transform.position;
            // The pointer is read twice; the second read becomes the baseline for the next frame.
            var difference = Helpers.GetPointerPosition() - (Vector2)_prevMousePosition;
            _prevMousePosition = Helpers.GetPointerPosition();

            var signX = System.Math.Sign(difference.x);
            var signY = System.Math.Sign(difference.y);
            
            var cameraMoveX = currentPosition.x;
            var cameraMoveY = currentPosition.y;
            
            // An axis moves only if the position plus _maxStep in the direction of motion stays
            // strictly inside plus or minus a third of the screen (integer division). On a
            // 1920-wide screen the bound is 640: at x = 600 moving right, 650 fails so x holds,
            // while moving left is allowed.
            if ((currentPosition.x + _maxStep * signX > -Screen.width / 3) &
                (currentPosition.x + _maxStep * signX < Screen.width / 3))
            {
                // The delta is clamped to plus or minus _moveSpeed before it is added.
                cameraMoveX = currentPosition.x + System.Math.Min(System.Math.Max(difference.x, -_moveSpeed), _moveSpeed);
            }

            if ((currentPosition.y + _maxStep * signY > -Screen.height / 3) &
                (currentPosition.y + _maxStep * signY < Screen.height / 3))
            {
                cameraMoveY = currentPosition.y + System.Math.Min(System.Math.Max(difference.y, -_moveSpeed), _moveSpeed);
            }

            var cameraMove = new Vector3(cameraMoveX, cameraMoveY, currentPosition.z);
            
            StaticInstance<CameraController>.Instance.Camera.transform.DOMove(cameraMove, _moveTime);
            
            // Collects every 2D collider on the ray through the screen centre.
            var startRayHits = Physics2D.GetRayIntersectionAll(
                StaticInstance<CameraController>.Instance.Camera.ScreenPointToRay(_rayStartPosition));
            
            // Focus is on when any hit is the target; SwitchFocusState runs only when that state
            // changes, not every frame.
            if (startRayHits.Length != 0 &
                startRayHits.Count(e => e.collider.gameObject == _targetObject) > 0)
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

    private void StopDragCamera()
    {
        if (_dragCoroutine != null)
        {
            StopCoroutine(_dragCoroutine);
            _dragCoroutine = null;
        }
    }

    private void OnSingleClick()
    {
        // Clicks made while the target is out of focus are ignored.
        if (CheckWin())
        {
            _canvas.OnSingleClick -= OnSingleClick;
            _canvas.OnDoubleClick -= OnDoubleClick;
            
            StopDragCamera();
            
            // Pauses the running camera tweens so the camera stops where it is.
            StaticInstance<CameraController>.Instance.Camera.transform.DOPause();

            Cursor.lockState = CursorLockMode.None;

            // Places the win animation at the world point of the screen's top-left corner; casting
            // to Vector2 drops z.
            Vector2 pos = StaticInstance<CameraController>.Instance.Camera.ScreenToWorldPoint(_rayWinPosition);
            _winSpineAnim.transform.position = pos;
            
            // The key is the current scene name plus "_camera_interactive", written to storage at
            // once by Save.
            SaverAdapter.SetBool(PlayerInfo.Instance.GetCurrentScene() + "_camera_interactive", true);
            SaverAdapter.Save();

            if (_targetObject != null)
            {
                _targetObject.SetActive(false);
            }
            
            if (_winAction != null)
            {
                // _winAction is inherited from InteractiveManager.
                _winAction.SetActive(true);
            }
        }
    }
    
    /// <summary>
    /// Leaves regardless of focus, saves nothing and shows the exit object instead of the win
    /// action.
    /// </summary>
    private void OnDoubleClick()
    {
        _canvas.OnSingleClick -= OnSingleClick;
        _canvas.OnDoubleClick -= OnDoubleClick;
            
        StopDragCamera();
            
        StaticInstance<CameraController>.Instance.Camera.transform.DOPause();

        Cursor.lockState = CursorLockMode.None;

        _targetObject?.SetActive(false);
        
        _exitObject?.SetActive(true);
    }

    private bool CheckWin()
    {
        return _isTriggered;
    }

    public void Win()
    {
        foreach (var particle in _particles)
        {
            particle.gameObject.SetActive(true);
        }

        CameraWIManager.Instance.OnEndInteractive();
        // Unlike Exit, Win also switches the camera button off and shows the blocked indicator.
        CameraWIManager.Instance.SetCameraButtonActive(false);
    }
    
    public void Exit()
    {
        foreach (var particle in _particles)
        {
            particle.gameObject.SetActive(true);
        }
        
        CameraWIManager.Instance.OnEndInteractive();
    }

    /// <summary>
    /// Exactly one of the two focus images is visible at a time.
    /// </summary>
    private void SwitchFocusState(bool state)
    {
        _focusImage.SetActive(!state);
        _focusImageTriggered.SetActive(state);
    }
}
