/*
 * Lets a picture piece be dragged with the pointer and dropped onto its slot. A drag moves the
 * piece only once the pointer is at least _minOpenPosition from the start point. On release the
 * piece tweens into the slot if it is within _distanceToSlot, marks itself set and reports to the
 * second stage; otherwise it tweens back. A release with the piece still near its start point
 * opens its zoomed image.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using Debug = UnityEngine.Debug;
using Utilities;


public class AccidentPicturePiece : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler
{
    [SerializeField] private AccidentPictureSecondStage _setStage;
    [SerializeField] private Transform _setSlot;
    [SerializeField] private Transform _initialPoint;
    [SerializeField] private float _distanceToSlot;
    [SerializeField] private float _minOpenPosition;
    [SerializeField] private AccidentPictureZoomImage _zoomController;
    [SerializeField] private Sprite _zoomedImage;
    [SerializeField] private string _zoomImageKey;
    [SerializeField] private AudioClip _takeSound;
    [SerializeField] private AudioClip _placeSound;
    [SerializeField] private AudioClip _openImage;

    public bool PieceSet { get; private set; }
    public Transform SetSlot => _setSlot;
    
    private Camera _mainCamera;

    private void Start()
    {
        _mainCamera = CameraController.Instance.Camera;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        AudioSystem.Instance.PlayEffectSound(_takeSound);
    }

    public void OnDrag(PointerEventData eventData)
    {
        var mousePos = Helpers.GetMouseWorldPosition();

        // Pointer positions close to the start point are ignored, so a short press leaves the
        // piece in place and acts as a tap that opens the zoom on release.
        if (Vector3.Distance(mousePos, _initialPoint.position) < _minOpenPosition)
            return;

        // Stops any running return or slot tween first. A piece that is already set does not
        // follow the pointer.
        transform.DOKill();

        if (PieceSet) return;

        // Keeps the piece's own depth, so only x and y follow the pointer.
        mousePos.z = transform.position.z;
        transform.position = mousePos;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        AudioSystem.Instance.PlayEffectSound(_placeSound);

        if (_setSlot != null && Vector3.Distance(transform.position, _setSlot.position) < _distanceToSlot)
        {
            transform.DOMove(_setSlot.position, 1f);
            PieceSet = true;
            _setStage.SetPieceState(this);
        }
        else
        {
            transform.DOMove(_initialPoint.position, 1f);
        }

        // Uses the position at release, so a piece that was never dragged out of the start area
        // opens its zoomed image.
        if (Vector3.Distance(transform.position, _initialPoint.position) < _minOpenPosition)
        {
            _zoomController.ZoomImage(_zoomedImage, _zoomImageKey);
            AudioSystem.Instance.PlayEffectSound(_openImage);
        }
    }

    /// <summary>
    /// Sends the piece home and clears PieceSet. The stage's saved flags are not updated here.
    /// </summary>
    public void ResetPiece()
    {
        transform.DOMove(_initialPoint.position, 1f);
        PieceSet = false;
    }

    /// <summary>
    /// Moves the piece to its slot without notifying the stage. A piece with no slot is left where
    /// it is and stays unset.
    /// </summary>
    public void SetPiece()
    {
        if (_setSlot == null) return;
        transform.DOMove(_setSlot.position, 1f);
        PieceSet = true;
    }
}
