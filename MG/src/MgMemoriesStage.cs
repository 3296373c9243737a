/*
 * Runs a drag-and-drop ordering stage. PiecesState maps each piece index to a point index, with -1
 * for pieces not yet placed. Dropping a piece near the drop area sends it to point 1 and moves
 * every placed piece one point on, along a curve or a straight line; the last unplaced piece goes
 * to the drop area as point 0 instead. Once every piece is placed, the stage completes if each
 * piece i is at point i and fails otherwise. LockController locks are held while these animations
 * run.
 */
using System;
using System.Collections;
using DG.Tweening;
using MG.Base;
using UnityEngine;
using UnityEngine.UI;
using Utilities;
using Sequence = DG.Tweening.Sequence;

public class MgMemoriesStage : AMgStageController<MgMemoriesStage.State>
{
    /// <summary>
    /// When on, shifted pieces follow a Bezier curve through a waypoint; when off, they move in a
    /// straight line.
    /// </summary>
    [SerializeField] private bool _isWithWaypoints = true;
    [SerializeField] private float _timeOfFly = 0.4f;
    [SerializeField, Header("Order of points and pieces must match each other")] private Transform[] _points;
    [SerializeField] private MemoryPiece[] _memoryPieces;
    [SerializeField] private Transform[] _waypoints;
    [SerializeField, Header("first point by default, optionally")] private Transform _dropArea;
    [SerializeField] private Transform _dragLayer;
    [SerializeField] private RectTransform _avalibleRect;
    [SerializeField] private Transform _piecesLayer;

    public override event Action<IMgStageState> OnStateUpdate;
    public override event Action OnStageCompleted;
    public override event Action OnStageFailed = () => { };

    private Vector3[] _piecesStartPositions;

    #region API

    public override void Init()
    {
        // Falls back to the first point when no drop area is assigned.
        _dropArea = _dropArea ? _dropArea : _points[0];
        _piecesStartPositions = new Vector3[_memoryPieces.Length];
        for (int i = 0; i < _memoryPieces.Length; i++)
        {
            MemoryPiece memoryPiece = _memoryPieces[i];
            // World start positions are saved, as resets and returns pass them to the world-space
            // DOMove.
            _piecesStartPositions[i] = memoryPiece.transform.position;
            memoryPiece.OnStartDrag += OnStartDrag;
            memoryPiece.OnDrag += OnDrag;
            memoryPiece.OnDragDrop += OnDragDrop;
            memoryPiece.Init(_piecesLayer, _dragLayer);
        }
    }
    
    public override IMgStageState GetDefaultState()
    {
        State state = new State {PiecesState = new int[_memoryPieces.Length]};
        // -1 marks a piece that is not placed; every piece starts that way.
        Array.Fill(state.PiecesState, -1);

        return state;
    }

    public override void UpdateState(State state)
    {
        _state = state;

        for (int i = 0; i < _state.PiecesState.Length; i++)
        {
            int value = _state.PiecesState[i];
            if (value != -1)
            {
                // Placed pieces snap to the local position of their point; unplaced pieces stay
                // where they are.
                _memoryPieces[i].transform.localPosition = _points[value].localPosition;
            }
        }

        // Placed pieces stop taking raycasts, so only unplaced pieces can be dragged.
        UpdateInput();
    }
    
    public override void SetVisibleForReset(bool isVisible, Action onComplete)
    {
        if (!isVisible)
        {
            // Locked until every shake-and-return tween has finished.
            LockController.Instance.Lock(this);

            const float SHAKE_TIME = 0.5f;
            const float MOVE_TIME = 0.5f;
            const int SHAKE_RANDOMNESS = 90;
            Sequence seq = DOTween.Sequence();
            for (int i = 0; i < _memoryPieces.Length; i++)
            {
                Sequence localSeq = DOTween.Sequence();
                MemoryPiece piece = _memoryPieces[i];
                // Each piece shakes and then moves back to its start. Because the per-piece
                // sequences are joined, all pieces animate together, and the reset takes about
                // SHAKE_TIME plus MOVE_TIME.
                localSeq.Join(piece.transform
                    .DOShakePosition(SHAKE_TIME, Vector3.one * 3 , 10, SHAKE_RANDOMNESS))
                    .Append(piece.transform.DOMove(_piecesStartPositions[i], MOVE_TIME).SetEase(Ease.InOutSine));
                seq.Join(localSeq);
            }

            seq.OnComplete(() =>
            {
                LockController.Instance.UnLock(this);
                onComplete.Invoke();
            });
        }
        else
        {
            onComplete.Invoke();
        }
    }

    public override bool CheckWin()
    { 
        for (int i = 0; i < _state.PiecesState.Length; i++)
        {
            // Win means piece i is at point i for every i; with 3 pieces the state must be {0, 1,
            // 2}.
            if (_state.PiecesState[i] != i) 
                return false;
        }

        return true;
    }
    
    public override IEnumerator Skip(bool isChained)
    {
        LockController.Instance.Lock(this);
        
        if (Array.Exists(_state.PiecesState, x => x == 1))
        {
            Sequence seq = DOTween.Sequence();
            for (int i = 0; i < _state.PiecesState.Length; i++)
            {
                if (_state.PiecesState[i] != -1)
                {
                    seq.Join(_memoryPieces[i].transform.DOMove(_piecesStartPositions[i], _timeOfFly));
                }
            }
            yield return seq.WaitForCompletion();
        }
        
        // Pieces then fly one after another to their own points, each waiting for the previous
        // 0.2-second tween, so this part takes about 0.2 s per piece.
        for (int i = 0; i < _memoryPieces.Length; i++)
        {
            _state.PiecesState[i] = i;
            bool isAnimating = true;
            _memoryPieces[i].transform.DOMove(_points[i].transform.position, 0.2f).OnComplete(() => isAnimating = false);
            yield return new WaitWhile(() => isAnimating);
        }
        
        LockController.Instance.UnLock(this);
        OnStageCompleted?.Invoke();
    }

    #endregion

    #region Drag And Drop

    private void OnStartDrag(MemoryPiece currentPiece)
    {
        // While a drag is under way no piece takes raycasts, so a second drag cannot start;
        // UpdateInput restores them after a return or a drop.
        foreach (var piece in _memoryPieces)
            piece.GetComponent<Image>().raycastTarget = false;
    }

    private void OnDrag(MemoryPiece piece)
    {
        // Leaving the allowed rect cancels the drag. StopDrag raises no drop event, so OnDragDrop
        // never runs for this gesture.
        if (_avalibleRect != null && !_avalibleRect.IsPointerInRect())
        {
            piece.StopDrag();
            MovePieceToStart(piece);
            UpdateInput();
        }
    }

    private void OnDragDrop(MemoryPiece piece)
    {
        // 150 is in world units. A drop closer than that places the piece; a drop farther away
        // sends it back to its start.
        if (Vector3.Distance(piece.transform.position, _dropArea.transform.position) < 150)
        {
            LockController.Instance.Lock(this);
            // MovePiecesInSpiral changes the state before its tweens start, but the state is
            // reported and win or fail is checked only after they finish, while the lock is held.
            MovePiecesInSpiral(piece, () =>
            {
                OnStateUpdate?.Invoke(_state);
                CheckWinAndFail();
                UpdateInput();
                LockController.Instance.UnLock(this);
            });
        }
        else
        {
            MovePieceToStart(piece);
            UpdateInput();
        }
    }
    
    private void CheckWinAndFail()  
    {
        // Win or fail is decided only when no piece is left at -1.
        if (!Array.Exists(_state.PiecesState, x => x == -1))
        {
            if (CheckWin())
            {
                OnStageCompleted?.Invoke();
            }
            else
            {
                OnStageFailed?.Invoke();
            }
        }
    }

    private void UpdateInput()
    {
        for (int i = 0; i < _state.PiecesState.Length; i++)
        {
            if (_state.PiecesState[i] != -1)
                _memoryPieces[i].gameObject.GetComponent<Image>().raycastTarget = false;
            else
                _memoryPieces[i].gameObject.GetComponent<Image>().raycastTarget = true;
        }
    }

    private void MovePieceToStart(MemoryPiece piece)
    {
        int pieceIndex = Array.IndexOf(_memoryPieces, piece);
        Vector3 startPos = _piecesStartPositions[pieceIndex];
        // The piece itself is the lock owner, and the same owner releases the lock when its return
        // tween ends.
        LockController.Instance.Lock(piece);
        piece.transform.DOMove(startPos, _timeOfFly).OnComplete(() =>  LockController.Instance.UnLock(piece));
    }
    
    private void MovePiecesInSpiral(MemoryPiece currentPiece, Action onComplete) 
    {
        int currentPieceIndex = Array.IndexOf(_memoryPieces, currentPiece);

        // Stays true only if every other piece is already placed, so it marks the last piece to be
        // dropped.
        bool isFirstPositionPuzzle = true;
        for (int i = 0; i < _state.PiecesState.Length; i++)
        {
            if (i == currentPieceIndex)
                continue;
            if (_state.PiecesState[i] == -1)
            {
                isFirstPositionPuzzle = false;
                break;
            }
        }

        Sequence seq = DOTween.Sequence();
        // Trace with three pieces: dropping A gives A=1; dropping B moves A to 2 and puts B at 1;
        // dropping C puts C at 0. That is a win only if C, B and A are pieces 0, 1 and 2.
        if (isFirstPositionPuzzle)
        {
            seq.Append(currentPiece.transform.DOMove(_dropArea.position, _timeOfFly));
            _state.PiecesState[currentPieceIndex] = 0;
        }
        else 
        {
            // Other drops land on point 1 while each placed piece moves one point on, so _points
            // needs an entry for every piece.
            seq.Append(currentPiece.transform.DOMove(_points[1].position, _timeOfFly));

            for (int i = 0; i < _state.PiecesState.Length; i++)
            {
                int pieceIndex = _state.PiecesState[i];
                if (pieceIndex != -1)
                {
                    MemoryPiece pieceToMove = _memoryPieces[i];
                    if (_isWithWaypoints)
                        seq.Join(pieceToMove.transform.DOPath(
                            GetPath(_points[pieceIndex].position, _waypoints[pieceIndex - 1].position, _points[pieceIndex + 1].position),
                            _timeOfFly, PathType.CubicBezier));
                    else
                    {
                        seq.Join(pieceToMove.transform.DOMove(_points[pieceIndex + 1].position, _timeOfFly));
                    }

                    // The dragged piece is still -1 at this point, so it is skipped here and then
                    // set to 1.
                    _state.PiecesState[i]++;
                }
            }
            
            _state.PiecesState[currentPieceIndex] = 1;
        }
        
        seq.OnComplete(() => onComplete());
    }

    /// <summary>
    /// Builds data in DOTween's CubicBezier layout, where each group of three is a waypoint, the
    /// control point leaving the previous point, and the control point entering this one. That
    /// gives two curves, begin to wp0 and wp0 to wp1. The path starts from the piece's current
    /// position, and because the inputs are Vector2 the path lies at z 0.
    /// </summary>
    private Vector3[] GetPath(Vector2 begin, Vector2 wp0, Vector2 wp1)
    {
        // Example: with begin (0,0) and wp1 (100,0), the perpendicular is (0,1), so the first and
        // last control points are (0,20) and (100,20). The ±100 handles along the travel direction
        // pass smoothly through wp0.
        Vector2 pathOffsetPoint1 = Vector2.Perpendicular(wp1 - begin).normalized;
        Vector2 pathDirectionNormalized = (wp1 - begin).normalized;
        
        Vector3 startPoint = wp0;
        Vector3 controlPoint1 = begin + pathOffsetPoint1 * 20;
        Vector3 controlPoint2 = (wp0 - pathDirectionNormalized * 100f);
        Vector3 endPoint = wp1;
        Vector3 controlPoint3 = (wp0 + pathDirectionNormalized * 100f);
        Vector3 controlPoint4 = (wp1 + pathOffsetPoint1 * 20f);
        
        Vector3[] path = { startPoint, controlPoint1, controlPoint2, endPoint, controlPoint3, controlPoint4};
        return path;
    }

    #endregion

    public class State : IMgStageState
    {
        public int[] PiecesState;
    }
}
