/*
 * Lets the player drag a knot along a path of segments. While held, the knot eases toward the
 * pointer. An inner trigger reports each segment reached, which becomes the new rest point, is
 * hidden, and is saved through the unwind stage. Leaving the knot's own motion path cancels the
 * drag, shakes the knot and sends it back to its rest point. Reaching a segment flagged as last
 * fades the knot out and reports a pass to the stage.
 */
using System.Collections;
using System.Collections.Generic;
using Utilities;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

public class KnotMovement : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField] private SpriteRenderer _currentRenderer;
    [SerializeField] private GameObject _selectionRing;
    [SerializeField] private CircleCollider2D _knotCollider;
    [SerializeField] private CircleCollider2D _knotInternalCollider;
    [SerializeField] private MotionPath _setMotionPath;
    [SerializeField] private List<PathSegment> _setSegments;
    [SerializeField] private UnwindStage _unwindStage;
    /// <summary>
    /// Index of this knot in the stage's list; it is also the key under which its progress is
    /// saved.
    /// </summary>
    [SerializeField] private int substageIndex;
    
    [Header("Sounds")]
    [SerializeField] private AudioClip _grabKnot;
    [SerializeField] private AudioClip _dropKnot;
    [SerializeField] private AudioClip _loseKnot;
    [SerializeField] private AudioClip _finishKnot;

    private bool _dragging;
    private Camera _mainCamera;
    private Vector2 _offset;
    private Vector3 _initialPosition;
    /// <summary>
    /// Rest point used on release and after a loss. It starts at the spawn position and moves to
    /// each segment reached.
    /// </summary>
    private Vector3 _setPosition;
    /// <summary>
    /// Set while the loss animation runs; it stops pointer following and the release tween.
    /// </summary>
    private bool _lockCollider;
    /// <summary>
    /// Count of segments reached; its value before each increment is what gets saved.
    /// </summary>
    private int pathsPassed;

    private void Awake()
    {
        _initialPosition = transform.position;
        _setPosition = _initialPosition;
        _mainCamera = CameraController.Instance.Camera;
    }

    private void Update()
    {
        PieceMovement();
    }

    private void PieceMovement()
    {
        if(!_dragging) return;
        if (_lockCollider) return;
        
        var mousePosition = Helpers.GetMouseWorldPosition2D()- _offset;
        // With factor deltaTime*3, about 5% of the gap closes per frame at 60 fps, so the knot
        // trails the pointer; z is kept.
        transform.position = Vector3.Lerp(transform.position, new Vector3(mousePosition.x, mousePosition.y, transform.position.z), Time.deltaTime * 3f);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        AudioSystem.Instance.PlayEnvironmentSound(_grabKnot);

        _selectionRing.SetActive(true);
        _dragging = true;
        
        // The offset keeps the grabbed point under the pointer instead of snapping the knot's
        // centre to it.
        _offset = Helpers.GetMouseWorldPosition2D() - (Vector2)transform.position;
        _currentRenderer.sortingOrder++;

        CursorManager.Instance.ShowCursor(CURSORTYPE.NULL);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        AudioSystem.Instance.PlayEnvironmentSound(_dropKnot);

        _selectionRing.SetActive(false);
        CursorManager.Instance.ShowCursor(CURSORTYPE.DEFAULT);
        
        // During a loss, LoseKnot handles the return, and _dragging was already cleared by
        // InternalExit.
        if (_lockCollider) return;
        
        transform.DOMove(_setPosition, 0.5f).SetEase(Ease.InOutSine);

        _dragging = false;
    }

    public void ResetPathsAndSegments()
    {
        _setPosition = _initialPosition;
        pathsPassed = 0;
        // Both colliders stay off during the one-second return, so the trip back cannot trigger
        // segments or a path exit.
        _knotCollider.enabled = false;
        _knotInternalCollider.enabled = false;

        transform.DOMove(_setPosition, 1f).OnComplete(() =>
        {
            _knotCollider.enabled = true;
            _knotInternalCollider.enabled = true;
        });

        foreach (var pathSegment in _setSegments)
        {
            pathSegment.gameObject.SetActive(true);
            pathSegment.SegmentSprite.DOFade(1f, 0.2f);
        }
    }
    
    public void SetComplete(int lastSegment)
    {
        // Restores saved progress: the knot jumps to segment lastSegment, and that segment and all
        // before it are hidden. For example, 2 places the knot on segment 2, hides segments 0 to 2
        // and sets the count to 3.
        _setPosition = _setSegments[lastSegment].transform.position;
        transform.position = _setPosition;

        pathsPassed = lastSegment + 1;
        
        for (var i = 0; i <= lastSegment; i++)
        {
            _setSegments[i].SegmentSprite.DOFade(0f, 0.4f);
            _setSegments[i].gameObject.SetActive(false);

            // If any of those segments is the last one, the knot finishes at once.
            if (_setSegments[i].LastPath)
            {
                LastSegmentPassed();
            }
        }
    }
    
    public void InternalEnter(Collider2D col)
    {
        if (!col.TryGetComponent(out PathSegment pathSegment)) return;
        // Segments belonging to other knots are ignored.
        if (!_setSegments.Contains(pathSegment)) return;

        _setPosition = new Vector3(pathSegment.transform.position.x, pathSegment.transform.position.y, transform.position.z);
        // Saves the count before this segment, e.g. 0 for the first, which LoadStage later passes
        // to SetComplete as a segment index.
        _unwindStage.SetUnwind(substageIndex, pathsPassed);

        pathsPassed++;
        
        pathSegment.SegmentSprite.DOFade(0f, 0.5f);
        pathSegment.gameObject.SetActive(false);

        if (pathSegment.LastPath)
        {
            LastSegmentPassed();
            
            AudioSystem.Instance.PlayEnvironmentSound(_finishKnot);
        }
        
    }

    private void LastSegmentPassed()
    {
        // Completion waits for the 0.2 s fade, then counts the pass, hides the path and disables
        // the knot.
        GetComponent<SpriteRenderer>().DOFade(0f, 0.2f).OnComplete(
            () =>
            {
                _unwindStage.PassStage();
                _setMotionPath.gameObject.SetActive(false);
                CursorManager.Instance.ShowCursor(CURSORTYPE.DEFAULT);
                gameObject.SetActive(false);
            });
    }
    
    public void InternalExit(Collider2D other)
    {
        if (!other.TryGetComponent(out MotionPath motionPath)) return;
        if (_lockCollider) return;
        // Only leaving this knot's own path counts, and exits during a running loss are ignored.
        if (motionPath != _setMotionPath) return;
        
        _lockCollider = true;
        _dragging = false;
        _knotCollider.enabled = false;

        // An inactive object cannot start a coroutine, so no return animation runs then.
        if (!gameObject.activeInHierarchy) return;
        
        StartCoroutine(LoseKnot());
    }
    
    private IEnumerator LoseKnot()
    {
        AudioSystem.Instance.PlayEnvironmentSound(_loseKnot);

        // Shakes for one second, waits slightly longer, then returns over 0.5 s and re-enables the
        // collider after a small margin.
        transform.DOShakePosition(1f, new Vector3(1,1,0f) * 10f, 5);
        yield return new WaitForSeconds(1.1f);
        transform.DOMove(_setPosition, 0.5f).SetEase(Ease.InOutSine);
        yield return new WaitForSeconds(0.6f);
        _lockCollider = false;
        _knotCollider.enabled = true;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Cursor changes on hover are skipped mid-drag, so the cursor set in OnPointerDown stays.
        if (_dragging) return;
        
        CursorManager.Instance.ShowCursor(CURSORTYPE.GET);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (_dragging) return;
        CursorManager.Instance.ShowCursor(CURSORTYPE.DEFAULT);
    }
}
