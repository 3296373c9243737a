/*
 * A draggable hexagon tile that carries a required connection count and a grid cell, and lights
 * its segments as connections are added. A press on a tile with connections starts a drag and
 * raises OnStartOfTurn. On drop, CheckBehavior reports a target cell through OnEndOfTurn and sends
 * the tile back to its start position. AddConnection, ShowRemainingConnections and Reset redraw
 * the segments and count the engaged ones against the required number.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class HexagonElementController : DragObjectBase
{
    [SerializeField]
    private List<HexagonConnectController> _connectionControllers = new();
    [SerializeField]
    private SpriteRenderer _sprite;
    [SerializeField]
    private int _spriteDragLayer;
    [SerializeField]
    private SpriteRenderer _light;
    [SerializeField]
    private int _lightDragLayer;
    [SerializeField]
    private AudioClip _pickUpSound;
    [SerializeField]
    private AudioClip _dropSound;

    public delegate void EndOfTurn(int row, int column, int connections);
    public delegate void StartOfTurn(int row, int column);

    public event EndOfTurn OnEndOfTurn;
    public event StartOfTurn OnStartOfTurn;

    private int _connections;
    public int Connections { get => _connections; set => _connections = value; }
    private int _row;
    public int Row { get => _row; set => _row = value; }
    private int _column;
    public int Column { get => _column; set => _column = value; }

    private int _engagedConnection;
    private int _lightBaseLayer;

    public override void CheckBehavior()
    {
        StaticInstance<AudioSystem>.Instance.PlayEffectSound(_dropSound, false);

        // The first overlapped cell with zero connections counts as the empty target, and its row
        // and column are reported with this tile's connection count.
        for (int i = 0; i < _intersections.Count; i++)
        {
            HexagonElementController intersection = _intersections[i].GetComponent<HexagonElementController>();
            if (intersection.Connections == 0)
            {
                foreach (var connection in _connectionControllers)
                {
                    connection.SetDragLayer(false);
                }
                OnEndOfTurn?.Invoke(intersection.Row, intersection.Column, _connections);
                transform.localPosition = _startPosition;
                return;
            }
        }

        // No empty cell was overlapped, so the tile's own cell is reported instead.
        OnEndOfTurn?.Invoke(_row, _column, _connections);
        transform.localPosition = _startPosition;
    }

    public override void OnPointerDown(UnityEngine.EventSystems.PointerEventData eventData)
    {
        StaticInstance<AudioSystem>.Instance.PlayEffectSound(_pickUpSound, false);
        // The start position is recorded only while it is still the zero vector, so the first
        // press fixes where the tile returns to.
        if (_startPosition == Vector3.zero) {
            _startPosition = transform.localPosition;
        }
        // Tiles with zero connections cannot be dragged; they only play the pick-up sound.
        if (_connections > 0)
        {
            OnStartOfTurn?.Invoke(_row, _column);
            BaseDragNDrop.StartDrag(this, -1);
            foreach (var connection in _connectionControllers)
            {
                connection.SetDragLayer(true);
            }
        }
    }

    public void Init(int connections, int row, int column)
    {
        this._connections = connections;
        this._row = row;
        this._column = column;
        _sprite.enabled = _connections != 0;

        _lightBaseLayer = _light.sortingOrder;
    }

    public bool HasEnoughConnections()
    {
        return _connections == _engagedConnection;
    }

    public void AddConnection(int index) 
    {
        // Already connected segments are skipped, so repeated calls for the same index do not
        // raise the engaged count.
        if (!_connectionControllers[index].IsConnected)
        {
            _connectionControllers[index].AddConnection();
            _engagedConnection++;
            if (HasEnoughConnections())
            {
                _light.color = new Color(255, 255, 255, 255);
            }
        }
    }

    public void ShowRemainingConnections()
    {
        // Example: 3 required and 1 engaged gives 2, so the first two unconnected segments in list
        // order are shown as hints.
        int remainingConnections = _connections - _engagedConnection;
        foreach ( var connection in  _connectionControllers )
        {
            if (remainingConnections > 0 && !connection.IsConnected)
            {
                remainingConnections--;
                connection.AddRemainConection();
            }
        }
    }

    public void Reset()
    {
        // Clearing the count restarts HasEnoughConnections and the light from zero.
        _engagedConnection = 0;
        _light.color = new Color(255, 255, 255, 0);
        foreach (var connection in _connectionControllers)
        {
            connection.HideConnection();
        }
    }

    public void TransitionTo(bool isShow)
    {
        _sprite.DOFade(isShow ? 1 : 0, 0.3f);
        // The tile's light is only ever faded out here, never in.
        if (!isShow)
        {
            _light.DOFade(0, 0.3f);
        }
        foreach (var connection in _connectionControllers)
        {
            connection.TransitionTo(isShow);
        }
    }
}
