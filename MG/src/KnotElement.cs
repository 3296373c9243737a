/*
 * Lets the player drag knots between drop points: a first tap picks a knot up when the stage has
 * none taken, and Update makes it follow the pointer. Touching a free EscapeDropPoint claims that
 * point. A second tap tweens the knot to the last claimed point, and then KnotOrderStage checks
 * the board. KnotTaken on the stage acts as a lock shared by all knots.
 */
using DG.Tweening;
using Utilities;
using UnityEngine;
using UnityEngine.EventSystems;

///<summary>
/// This script manages the logic for the Individual Elements that get dragged in stage one.
///</summary>

public class KnotElement : MonoBehaviour, IPointerDownHandler
{
    [SerializeField]
    private EscapeDropPoint _intialDropPoint;
    [SerializeField]
    private EscapeDropPoint _setDropPoint;
    [SerializeField]
    private EscapeDropPoint _correctDropPoint;
    [SerializeField]
    private KnotOrderStage _knotOrderStage;
    [SerializeField]
    private GameObject _selectionRing;

    [Header("Sounds")]
    [SerializeField]
    private AudioClip _grabKnot;
    [SerializeField]
    private AudioClip _attachKnot;
    [SerializeField]
    private AudioClip _noPointKnot;
    public EscapeDropPoint SetDropPoint
    {
        get {
            return _setDropPoint;
        }
    }

    public EscapeDropPoint CorrectDropPoint
    {
        get {
            return _correctDropPoint;
        }
    }

    private bool _dragging;
    private Camera _mainCamera;
    private Vector2 _offset;
    private Vector3 _originalPosition;

    private void Awake()
    {
        _originalPosition = transform.position;
        _mainCamera = StaticInstance<CameraController>.Instance.Camera;
    }

    private void Update()
    {
        PieceMovement();
    }

    private void PieceMovement()
    {
        if (!_dragging)
        {
            return;
        }

        // Subtracting the grab offset keeps the pointer on the same spot of the knot, and z is
        // kept from the current position.
        Vector3 pos = Helpers.GetMouseWorldPosition2D() - _offset;

        transform.position = new Vector3(pos.x, pos.y, transform.position.z);

        CursorManager.Instance.ShowCursor(CURSORTYPE.NULL, false); //KnotElement selected
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        EscapeDropPoint noDropPoint = null;

        if (!_dragging)
        {        
            // While another knot is being dragged, KnotTaken stays true and this tap starts
            // nothing.
            if (!_knotOrderStage.KnotTaken)
            {
                _dragging = true;
                _knotOrderStage.KnotTaken = true;

                noDropPoint = _setDropPoint;
                
                _offset = Helpers.GetMouseWorldPosition2D() - (Vector2)transform.position;
                
                CursorManager.Instance.ShowCursor(CURSORTYPE.DEFAULT, false);//KnotElement selected

                StaticInstance<AudioSystem>.Instance.PlayEnvironmentSound(_grabKnot, false, 1.0f); //Sound when taking knot.
                _selectionRing.SetActive(true);
            }
        }
        else
        {
            _dragging = false;
            _knotOrderStage.KnotTaken = false;
            _selectionRing.SetActive(false);
            
            // _originalPosition holds the last point claimed while dragging, and the stage reads
            // the drop points only after the knot lands there.
            transform.DOMove(_originalPosition, 0.5f).SetEase(Ease.OutCubic).OnComplete(() =>
            {
                _knotOrderStage.CheckCorrectDropPoints();
            });           
        }

        // On a grab, noDropPoint equals _setDropPoint, so the no-point clip plays; otherwise
        // noDropPoint is null and the attach clip plays whenever a drop point is set.
        StaticInstance<AudioSystem>.Instance.PlayEnvironmentSound(_setDropPoint == noDropPoint ? _noPointKnot : _attachKnot, false, 1.0f); //Sound when placing knot.
    }
    private void OnTriggerEnter2D(Collider2D col)
    {
        if (!col.TryGetComponent(out EscapeDropPoint newDropPoint))
        {
            return;
        }
        // The knot's own point is busy as well, so touching it again changes nothing; a point held
        // by another knot leaves the current claim in place.
        if (newDropPoint.IsBusy)
        {
            return;
        }

        _setDropPoint.IsBusy = false;

        _setDropPoint = newDropPoint;

        _setDropPoint.IsBusy = true;
        
        _originalPosition = new Vector3(_setDropPoint.transform.position.x, _setDropPoint.transform.position.y, _originalPosition.z);
    }
    public void MoveToCorrectPoint()
    {
        MoveToPoint(_correctDropPoint);
    }

    public void MoveToInitialPoint()
    {
        MoveToPoint(_intialDropPoint);
    }    

    /// <summary>
    /// This path does not check IsBusy, so the caller chooses the point; passing false for
    /// animateMovement snaps the knot into place, as KnotOrderStage.LoadStage does.
    /// </summary>
    public void MoveToPoint(EscapeDropPoint movePoint, bool animateMovement = true)
    {
        _setDropPoint.IsBusy = false;

        _setDropPoint = movePoint;
        
        _setDropPoint.IsBusy = true;

        _originalPosition = new Vector3(_setDropPoint.transform.position.x, _setDropPoint.transform.position.y, _originalPosition.z);

        if (animateMovement)
        {
            transform.DOMove(_originalPosition, 0.5f).SetEase(Ease.OutCubic);
        }
        else
        {
            transform.position = _originalPosition;
        }
    }

    /// <summary>
    /// Editor helper that snaps the knot onto its current drop point and makes that point the one
    /// MoveToInitialPoint returns to.
    /// </summary>
    [ContextMenu("Set Positions")]
    public void SetPositions()
    {
        transform.position = new Vector3(_setDropPoint.transform.position.x, _setDropPoint.transform.position.y, transform.position.z);
        _intialDropPoint = _setDropPoint;
    }
}
