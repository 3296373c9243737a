/*
 * Represents a board piece that tweens itself to a grid cell with DOTween and reports its arrival
 * to the Board. Init must run before Move, because the move's completion calls PlaceGamePiece on
 * that board; Pop turns on the particles and plays a shrink-then-grow scale.
 */
using DG.Tweening;
using UnityEngine;

public class GamePiece : MonoBehaviour
{
    [SerializeField]
    private PieceType _setPieceType;
    public int XIndex { get; set; }
    public int YIndex { get; set; }

    public PieceType SetPieceType { get => _setPieceType; set => _setPieceType = value; }

    [SerializeField]
    private ParticleSystem _particles;
    
    private bool _isMoving;

    private Board _setBoard;

    public void SetCoord(int x, int y)
    {
        XIndex = x;
        YIndex = y;
    }

    public void Init(Board board)
    {
        _setBoard = board;
    }

    public void Move(int x, int y, float movementScaler, Vector3 offset, float timeToMove)
    {
        // Calls made while a move is still running are dropped, not queued.
        if(_isMoving)
            return;
        _isMoving = true;
        // Example: cell (2,3) with scaler 1.5 maps to (3, 4.5, 0) plus offset.
        var trans = new Vector3(x, y, 0) * movementScaler + offset;
        transform.DOMove(trans, timeToMove, true).SetEase(Ease.InOutSine).OnComplete(()=>
        {
            _setBoard.PlaceGamePiece(this, x, y);
            _isMoving = false;
        });                                                                       
    }

    public void Pop()
    {
        _particles.gameObject.SetActive(true);
        transform.DOScale(.5f, .1f).OnComplete(() =>
        {
            transform.DOScale(1f, .2f).SetEase(Ease.OutSine).SetDelay(.2f);
        }).SetEase(Ease.InSine);


    }
}
