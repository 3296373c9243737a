/*
 * Makes a UI piece that one click picks up to follow the cursor and the next click drops on the
 * nearest point in reach. Dropping onto an occupied point trades places with that piece unless it
 * already sits correctly. A miss returns the piece to its current or initial point. Every point
 * change passes through SetCurrentPoint, which updates the correct marker and reports to the
 * stage.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using Utilities;

public class MgMilvertonsFearsPiece : MonoBehaviour, IPointerDownHandler
{
    public const float SNAP_DURATION = 0.25f;

    [SerializeField] private Image _addCorrectImage;
    [SerializeField] private MgMilvertonsFearsPoint _currentPoint;
    [SerializeField] private MgMilvertonsFearsPoint _correctPoint;
    /// <summary>
    /// The world-space distance a drop must fall within, measured from the nearest point, to count
    /// as placed.
    /// </summary>
    [SerializeField] private float _minPlaceDistance;
    /// <summary>
    /// When set, a missed drop returns the piece to its initial point instead of its current one.
    /// </summary>
    [SerializeField] private bool _needResetOnOutDistance;

    private MgMilvertonsFearsPoint _initialPoint;
    private Transform _initialRoot;
    private Vector3 _initialPosition;
    private Vector3 _initialRotation;
    private Transform _dragRoot;
    private Sequence _snapSequence;
    private Coroutine _dragCoroutine;

    private PointerEnterHandler _pointerEnterHandler;

    public MgMilvertonsFearsPoint CurrentPoint => _currentPoint;
    public MgMilvertonsFearsPoint CorrectPoint => _correctPoint;
    public MgMilvertonsFearsFirstStage Stage { get; set; }

    public bool IsCorrect => _correctPoint != null && _currentPoint == _correctPoint;

    /// <summary>
    /// Must run before any move, since SetCurrentAndMove falls back on the point, position,
    /// rotation and parent recorded here.
    /// </summary>
    public void Initialize(Transform dragRoot)
    {
        _pointerEnterHandler = GetComponent<PointerEnterHandler>();

        _initialPoint = _currentPoint;

        _initialRoot = transform.parent;
        _initialPosition = transform.position;
        _initialRotation = transform.rotation.eulerAngles;

        _dragRoot = dragRoot;
    }

    public void SetCurrentAndMove(MgMilvertonsFearsPoint point, bool needAnim)
    {
        // A null request means "unplaced", which here becomes the initial point. If that is also
        // null, the piece goes back to its initial position and rotation.
        if (point == null)
            point = _initialPoint;

        // Only a real change reaches SetCurrentPoint, so re-snapping to the same point reports
        // nothing to the stage.
        if (_currentPoint != point)
            SetCurrentPoint(point);

        Vector3 targetPosition = _currentPoint == null ? _initialPosition : _currentPoint.transform.position;
        Vector3 targetRotation = _currentPoint == null ? _initialRotation : _currentPoint.transform.eulerAngles;

        if (needAnim)
        {
            PlaySnapSequence(targetPosition, targetRotation);
            return;
        }

        transform.position = targetPosition;
        transform.rotation = Quaternion.Euler(targetRotation);
        // Moves the piece out of the drag root back to its own parent, as the last sibling so it
        // draws above its siblings.
        transform.SetParent(_initialRoot);
        transform.SetAsLastSibling();
    }

    public void SetCorrectFromSkip()
    {
        if (_correctPoint == null)
            return;

        SetCurrentAndMove(_correctPoint, true);
    }

    private void SetCurrentPoint(MgMilvertonsFearsPoint point)
    {
        _currentPoint = point;

        if (_correctPoint != null)
            SetCorrect(IsCorrect);

        Stage.UpdatePointState(this, _currentPoint);
    }

    private void PlaySnapSequence(Vector3 position, Vector3 rotation)
    {
        if (_snapSequence != null && _snapSequence.IsActive())
            _snapSequence.Kill();

        _snapSequence = DOTween.Sequence();
        _snapSequence.Append(transform.DORotate(rotation, SNAP_DURATION));
        _snapSequence.Join(transform.DOMove(position, SNAP_DURATION));
        _snapSequence.OnComplete(() =>
        {
            transform.SetParent(_initialRoot);
            transform.SetAsLastSibling();
        });
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (IsCorrect) return;

        // Stopping the drag and any snap leaves the piece where the cursor last put it, which
        // CompleteDrag then measures.
        if (_dragCoroutine != null)
        {
            StopCoroutine(_dragCoroutine);
            _dragCoroutine = null;
        }

        if (_snapSequence != null && _snapSequence.IsActive())
            _snapSequence.Kill();

        if (Stage.DraggingPiece == null)
        {
            StartDrag();
            return;
        }

        // Cleared before CompleteDrag so that a displaced piece can start its own drag inside it.
        Stage.DraggingPiece = null;
        CompleteDrag(eventData);
    }

    private void StartDrag()
    {
        transform.SetParent(_dragRoot);
        Stage.DraggingPiece = this;
        _dragCoroutine = StartCoroutine(DragRoutine());
    }

    private void CompleteDrag(PointerEventData eventData)
    {
        MgMilvertonsFearsPoint point = Stage.GetClosestPoint(transform);
        bool isOnCurrentPoint = Vector3.Distance(transform.position, point.transform.position) < _minPlaceDistance;

        if (point != _currentPoint && isOnCurrentPoint)
        {
            MgMilvertonsFearsPiece anotherPiece = Stage.GetPieceInPoint(point);

            if (anotherPiece != null)
            {
                if (anotherPiece.IsCorrect)
                {
                    SetCurrentAndMove(_needResetOnOutDistance ? null : _currentPoint, true);
                    return;
                }

                // Swap example: A sits on point 1 and is dropped near point 2, which B holds. B is
                // given point 1 and snaps there if that is its correct point; otherwise B is
                // picked up for the player. A then snaps to point 2.
                anotherPiece.SetCurrentPoint(_currentPoint);

                if (anotherPiece.IsCorrect)
                {
                    anotherPiece.SetCurrentAndMove(_currentPoint, true);
                }
                else
                {
                    anotherPiece.OnPointerDown(eventData);
                }
            }

            SetCurrentAndMove(point, true);
            return;
        }

        SetCurrentAndMove(_needResetOnOutDistance ? null : _currentPoint, true);
    }

    private IEnumerator DragRoutine()
    {
        while (true)
        {
            Vector3 position = Utilities.Helpers.GetMouseWorldPositionZeroZ();
            // Keeps the piece's own depth and takes only the cursor's x and y, every frame until
            // the coroutine is stopped.
            position.z = transform.position.z;
            transform.position = position;

            yield return null;
        }
    }

    private void SetCorrect(bool isCorrect)
    {
        if (_addCorrectImage != null)
            _addCorrectImage.gameObject.SetActive(isCorrect);

        if (_pointerEnterHandler != null)
            _pointerEnterHandler.enabled = !isCorrect;
    }
}
