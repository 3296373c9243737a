/*
 * A knot that the player picks up with one press and puts down with the next, following the mouse
 * in between. Only one knot can be carried at a time, through the manager's KnotTaken flag. Each
 * put-down hands positions to the manager to save and check. Touching a drop point other than its
 * own sends the knot back to where it was in Awake.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using Random = UnityEngine.Random;

public class MysteriousKnot : MonoBehaviour, IPointerDownHandler
{
    [SerializeField]
    private MgMysteriousSystemsManager _mysteriousSystems;
    [SerializeField]
    private MysteriousDropPoint _setDropPoint;
    [SerializeField]
    private Transform _correctPoint;
    [SerializeField]
    private SpriteRenderer _knotRenderer;
    public SpriteRenderer KnotRenderer
    {
        get => _knotRenderer;
        set => _knotRenderer = value;
    }

    [SerializeField]
    private List<AudioClip> _setSounds;
    [SerializeField]
    private AudioClip _resetSound;

    private bool _dragging;
    private Camera _mainCamera;
    private Vector2 _offset;
    private Vector3 _originalPosition;

    void Awake()
    {
        _originalPosition = transform.position;
        _mainCamera = StaticInstance<CameraController>.Instance.Camera;
    }

    IEnumerator PieceMovement()
    {
        CursorManager.Instance.ShowCursor();

        while (_dragging)
        {
            Vector2 mousePos = Utilities.Helpers.GetMouseWorldPosition2D();

            // The offset comes from the last put-down and starts at zero, so on the first pick-up
            // the knot centers on the cursor.
            Vector2 objPos = mousePos - _offset;
            // z is kept so the knot stays on its depth plane.
            transform.position = new UnityEngine.Vector3(objPos.x, objPos.y, transform.position.z);

            yield return new WaitForSeconds(Time.deltaTime);
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (!_dragging)
        {
            // Another knot being carried blocks the pick-up, but the sound below still plays.
            if (!_mysteriousSystems.KnotTaken)
            {
                _dragging = true;
                StartCoroutine(PieceMovement());
                _mysteriousSystems.KnotTaken = true;
            }
        }
        else
        {
            _dragging = false;
            _mysteriousSystems.KnotTaken = false;

            _offset = Utilities.Helpers.GetMouseWorldPosition2D() - (Vector2)transform.position; //for stop movement
            CursorManager.Instance.ShowCursor(CURSORTYPE.DEFAULT);

            // Positions are saved and the board is checked only on a put-down, not when a drop
            // point sends the knot back.
            _mysteriousSystems.SetKnotsPositions();
        }

        // Random.Range with ints excludes the upper bound, so any clip in _setSounds can be
        // picked.
        StaticInstance<AudioSystem>.Instance.PlayEffectSound(_setSounds[Random.Range(0, _setSounds.Count)], false);
    }

    void OnTriggerEnter2D(Collider2D col)
    {
        if (!col.TryGetComponent(out MysteriousDropPoint dropPoint))
        {
            return;
        }

        if (dropPoint != _setDropPoint)
        {
            _dragging = false;
            _mysteriousSystems.KnotTaken = false;

            MoveToInitialPoint();
        }
    }

    public void MoveToCorrectPoint()
    {
        MoveToPoint(_correctPoint);
    }

    public void MoveToInitialPoint()
    {
        // Tweens back to the position recorded in Awake over 0.5 seconds.
        MoveToPoint(_originalPosition);

        StaticInstance<AudioSystem>.Instance.PlayEffectSound(_resetSound, false);
    }

    void MoveToPoint(Transform movePosition, bool animateMovement = true)
    {
        if (animateMovement)
        {
            transform.DOMove(movePosition.position, 0.5f).SetEase(Ease.InOutSine);
        }
        else
        {
            transform.position = _originalPosition;
        }
    }

    void MoveToPoint(UnityEngine.Vector3 movePosition, bool animateMovement = true)
    {
        if (animateMovement)
        {
            transform.DOMove(movePosition, 0.5f).SetEase(Ease.InOutSine);
        }
        else
        {
            transform.position = _originalPosition;
        }
    }
}
