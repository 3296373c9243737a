/*
 * A draggable hexagon cell that carries a connection count and its grid position. Pressing a cell
 * that has connections starts a drag and raises StartOfTurn. Dropping it raises EndOfTurn with
 * either an overlapped empty cell or its own coordinates, then snaps the cell back, and the owner
 * redraws the board from state. Between turns the owner calls Reset and AddConnection to light
 * connector slots, and HasEnoughConnections reports whether the linked count equals the required
 * count.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MG.MgHexagons
{
    [RequireComponent(typeof(DropZoneBase))]
    [RequireComponent(typeof(PolygonCollider2D))]
    [RequireComponent(typeof(Rigidbody2D))]
    [RequireComponent(typeof(Image))]
    public class HexagonElementController : DragObjectBase
    {
        public event Action<int, int, int> EndOfTurn;
        public event Action<int, int> StartOfTurn;

        [SerializeField] private Image _light;
        [SerializeField] private AudioClip _pickUpSound;
        [SerializeField] private AudioClip _dropSound;

        [SerializeField] private List<HexagonConnectController> _connectionControllers = new List<HexagonConnectController>();

        private Image _image;
        private Rigidbody2D _body;
        private Collider2D _collider;
        private int _connections;
        private int _row;
        private int _column;

        /// <summary>
        /// Number of connector slots currently linked; it is compared against _connections to
        /// decide completion.
        /// </summary>
        private int _engagedConnection;
        private bool _isSubscribed;

        public int Connections { get { return _connections; } set { _connections = value; } }
        public int Row { get { return _row; } set { _row = value; } }
        public int Column { get { return _column; } set { _column = value; } }
        public bool IsSubscribed { get { return _isSubscribed; } set { _isSubscribed = value; } }


        /// <summary>
        /// Picks the drop target: the first overlapped element with zero connections, which is an
        /// empty cell. Without one, the cell reports its own coordinates, which the owner treats as
        /// no move. Either way the cell returns to its start position and parent, because the
        /// visible move comes from the owner redrawing the board.
        /// </summary>
        public override void CheckBehavior()
        {
            AudioSystem.Instance.PlayEffectSound(_dropSound);
            for (int i = 0; i < _intersections.Count; i++)
            {
                var controller = _intersections[i].GetComponent<HexagonElementController>();
                if (controller.Connections == 0)
                {
                    EndOfTurn?.Invoke(controller.Row, controller.Column, _connections);
                    transform.localPosition = _startPosition;
                    if (_currentLayer != null)
                    {
                        transform.SetParent(_currentLayer);
                    }
                    return;
                }
            }
            EndOfTurn?.Invoke(_row, _column, _connections);
            if (_currentLayer != null)
            {
                transform.SetParent(_currentLayer);
            }
            transform.localPosition = _startPosition;
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            // Cells with no connections are empty and cannot be picked up.
            if (_connections > 0)
            {
                AudioSystem.Instance.PlayEffectSound(_pickUpSound);
                // The start position is recorded only while it is still zero, so later drags reuse
                // the first value.
                if (_startPosition == Vector3.zero)
                {
                    _startPosition = transform.localPosition;
                }
                if (_dragLayer != null)
                {
                    transform.SetParent(_dragLayer);
                }
                StartOfTurn?.Invoke(_row, _column);
                BaseDragNDrop.StartDrag(this);
            }
        }

        public void Init(int connections, int row, int column)
        {
            _image = GetComponent<Image>();
            _body = GetComponent<Rigidbody2D>();
            _collider = GetComponent<Collider2D>();
            // A dynamic body with all motion frozen plus a trigger collider keeps physics from
            // moving the cell while it can still take part in trigger overlaps.
            _body.bodyType = RigidbodyType2D.Dynamic;
            _body.constraints = RigidbodyConstraints2D.FreezeAll;
            _collider.isTrigger = true;
            _connections = connections;
            _row = row;
            _column = column;
            // Empty cells hide their image but keep their collider.
            _image.enabled = !(_connections == 0);

            foreach (var controller in _connectionControllers)
            {
                controller.Init();
            }
        }

        public bool HasEnoughConnections()
        {
            return _connections == _engagedConnection;
        }

        public void AddConnection(int index)
        {
            // Linking an already linked connector is ignored, so a pair visited from both sides is
            // counted once.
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

        /// <summary>
        /// Shows up to "required minus linked" unlinked slots, in list order; for example, 3
        /// required and 1 linked shows the first 2 unlinked slots.
        /// </summary>
        public void ShowRemainingConnections()
        {
            var remain = _connections - _engagedConnection;
            foreach (var controller in _connectionControllers)
            {
                if (remain > 0 && !controller.IsConnected)
                {
                    remain--;
                    controller.AddRemainConection();
                }
            }
        }

        /// <summary>
        /// Clears all links and the completion light; the count and the position stay as Init set
        /// them.
        /// </summary>
        public void Reset()
        {
            _engagedConnection = 0;
            _light.color = new Color(255, 255, 255, 0);
            foreach (var controller in _connectionControllers)
            {
                controller.HideConnection();
            }
        }

        /// <summary>
        /// The completion light is only faded out here; it is lit again through AddConnection.
        /// </summary>
        public void TransitionTo(bool isShow)
        {
            _image.DOFade(isShow ? 1 : 0, 0.3f);
            if (!isShow)
            {
                _light.DOFade(0, 0.3f);
            }

            foreach (var controller in _connectionControllers)
            {
                controller.TransitionTo(isShow);
            }
        }
    }
}
