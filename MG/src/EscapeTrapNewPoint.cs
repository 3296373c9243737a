using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

///<summary>
/// This is the new escape traps logic for the points, points still need to be connected to work.
/// Points can only check and set movement for the cursor if a connection has been made to the current set point
/// if another connection becomes available, the updates should be recorded
/// if a player moves to a point that doesn't lead to the end, and there are no more connections, the points will reset
///</summary>

public class EscapeTrapNewPoint : MonoBehaviour, IPointerDownHandler
{
    [SerializeField] private bool _isSet;
    [SerializeField] private bool _isLast;
    [SerializeField] private GameObject _setIcon;
    [SerializeField] private NewEscapeTrapStage _setStage;
    [SerializeField] private EscapeTrapNewCursor _setCursor;
    [SerializeField] private List<EscapeTrapNewPoint> _setConnections;
    public bool IsSet { get { return _isSet; } }
    public bool IsLast { get { return _isLast; } }
    public void OnPointerDown(PointerEventData eventData)
    {
        // Points already visited cannot be entered again, so a route never revisits a point.
        if (_isSet)
        {
            return;
        }

        // Moves only to points listed as connections of the cursor's current point; the list is
        // one-way unless both points list each other.
        if (!_setCursor.SetPoint._setConnections.Contains(this))
        {
            return;
        }
        // Taps are ignored while the cursor is still moving to a point.
        if (DOTween.IsTweening(_setCursor))
        {
            return;
        }
        _setCursor.transform.DOMove(transform.position, 0.5f).SetId(_setCursor).OnComplete(MoveEndAction);
    }

    private void MoveEndAction()
    {
        // State is marked and saved before the win or dead-end check, so a reset that follows
        // overwrites this save.
        SetPointState(true);
        _setCursor.SetPoint = this;
        _setStage.SetState();


        bool hasPath = HasPath();

        // Reaching the last point while others remain unset counts as a failure and starts the
        // route over.
        if (_isLast) //If its the last on the connections, have we won?
        {
            if (_setStage.HasAvailable()) //Are there any points still to be selected?
            {
                _setStage.ResetPoints();
                return;
            }
            //if not then we win
            _setStage.WinStage();
            return;
        }
        //If its not the last, is there a path attached?
        if (!hasPath)
        {
            _setStage.ResetPoints();
        }
    }

    public void SetPointState(bool state)
    {
        _isSet = state;
        _setIcon.SetActive(state);
    }

    private bool HasPath()
    {
        foreach (var connection in _setConnections)
        {
            if (!connection._isSet)
            {
                return true;
            }
        }
        return false;
    }
}
