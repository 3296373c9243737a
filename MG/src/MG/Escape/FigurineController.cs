/*
 * Holds a figurine's logical grid position and facing, plus four direction buttons that turn
 * clicks into MoveObject events carrying their direction. The figurine does not move itself on a
 * click: whoever handles MoveObject updates X, Y and the rotation. Init must be called before the
 * other methods, since it fills the rotation map, the button map and the collider reference.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using MG.Criminalsymbols;
using UnityEngine;

namespace MG.Escape
{
    public class FigurineController : MonoBehaviour
    {
        [SerializeField] private int _startX;
        [SerializeField] private int _startY;
        [SerializeField] private Direction _startDirection;

        [SerializeField] private int _winX;
        [SerializeField] private int _winY;

        [SerializeField] private DirectionButton _moveUp, _moveDown, _moveLeft, _moveRight;
        [SerializeField] private Transform _spritesTransform;
        [SerializeField] private List<SpriteRenderer> _sprites;

        public int StartX
        {
            get => _startX;
            set => _startX = value;
        }

        public int StartY
        {
            get => _startY;
            set => _startY = value;
        }

        public Direction StartDirection
        {
            get => _startDirection;
            set => _startDirection = value;
        }

        private int _x;
        private int _y;
        private Direction _direction;
        /// <summary>
        /// Maps each direction to a Z rotation in degrees: right 0, up 90, left 180, down -90.
        /// </summary>
        private Dictionary<Direction, Vector3> _directionMap = new Dictionary<Direction, Vector3>();
        private Dictionary<Direction, DirectionButton> _buttons;
        private Collider2D _collider;

        public int X
        {
            get => _x;
            set => _x = value;
        }

        public int Y
        {
            get => _y;
            set => _y = value;
        }


        public event Action<Direction> MoveObject;


        public void Init()
        {
            _directionMap[Direction.UP] = new Vector3(0, 0, 90);
            _directionMap[Direction.DOWN] = new Vector3(0, 0, -90);
            _directionMap[Direction.RIGHT] = new Vector3(0, 0, 0);
            _directionMap[Direction.LEFT] = new Vector3(0, 0, 180);

            // SetRotation returns early when the start direction equals _direction's default
            // value, which is still unset here, so in that case the sprites keep their rotation.
            SetRotation(_startDirection);

            _collider = GetComponent<Collider2D>();

            // The logical position is reset to the configured start cell on every Init.
            _x = _startX;
            _y = _startY;

            _buttons = new Dictionary<Direction, DirectionButton>()
                {
                    { Direction.UP, this._moveUp },
                    { Direction.DOWN, this._moveDown },
                    { Direction.LEFT, this._moveLeft },
                    { Direction.RIGHT, this._moveRight },
                }
                ;

            foreach (var button in _buttons)
            {
                button.Value.Init();
                // Each foreach iteration captures its own button, so each handler raises the
                // direction of the button that was clicked.
                button.Value.OnMouseClick += () => { MoveObject?.Invoke(button.Key); };
            }
        }

        public bool IsInWinPosition()
        {
            return (this._x == this._winX && this._y == this._winY);
        }

        public void SetInput(bool state)
        {
            // Input is gated only through the collider on this object; the direction buttons are
            // not touched.
            _collider.enabled = state;
        }

        public void SetWinPositions()
        {
            this._x = this._winX;
            // Sets only the logical coordinates; moving the transform is left to the caller.
            this._y = this._winY;
        }

        public void SetVisible(bool isVisible, Action onComplete = null)
        {
            HideDirections();
            // All sprites except the last fade without a callback, and the last one carries
            // onComplete. Every fade lasts 0.5 seconds, so the callback fires as they all finish.
            // The list must hold at least one sprite for the ^1 index.
            for (int i = 0; i < this._sprites.Count - 1; i++)
            {
                this._sprites[i].DOFade(isVisible ? 1f : 0f, 0.5f);
            }

            this._sprites[^1].DOFade(isVisible ? 1f : 0f, 0.5f).OnComplete(() => { onComplete?.Invoke(); });
        }

        public void ShowAvalibleDirection(List<Direction> avalibleDirection = null)
        {
            foreach (var button in this._buttons)
            {
                // A null list shows no direction buttons.
                button.Value.SetVisible(avalibleDirection != null && avalibleDirection.Contains(button.Key));
            }
        }

        public void HideDirections()
        {
            foreach (var button in this._buttons)
            {
                button.Value.SetVisible(false);
            }
        }

        public void SetRotation(Direction side)
        {
            // Snaps instantly, unlike TurnTo. Nothing happens when the figurine already faces side
            // or when no sprite transform is assigned.
            if (this._direction == side || this._spritesTransform == null)
                return;
            var rotationVector = this._directionMap[side];

            this._direction = side;
            this._spritesTransform.eulerAngles = new Vector3(this._spritesTransform.rotation.x + rotationVector.x,
                this._spritesTransform.rotation.y + rotationVector.y,
                this._spritesTransform.rotation.z + rotationVector.z);
        }

        public void TurnTo(Direction side)
        {
            if (this._direction == side || this._spritesTransform == null)
                return;
            var rotationVector = this._directionMap[side];
            this._direction = side;
            // Tweens to the absolute angle for side over 0.3 seconds. _direction is updated at
            // once, so a second call with the same side during the tween is ignored.
            this._spritesTransform.DORotate(rotationVector, 0.3f);
        }
    }
}
