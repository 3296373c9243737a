/*
 * Represents one figurine on a grid, with a current cell, a start cell, an optional target cell
 * and four direction buttons. Init must run first: it caches the sprite and collider, puts the
 * figurine on its start cell, and wires each button so that a click raises MoveObject with that
 * button's direction. Clicking the figurine itself plays a sound and raises SelectObject. The
 * caller chooses which directions to offer through ShowAvalibleDirection.
 */
using System;

using System.Collections.Generic;
using UnityEngine;

using UnityEngine.EventSystems;
using DG.Tweening;
using UnityEngine.U2D;
namespace MG.Criminalsymbols
{
    public class FigurineController: MonoBehaviour, IPointerClickHandler
    {
        [SerializeField] private int _startX;
        [SerializeField] private int _startY;

        [SerializeField] private bool _importantForWin;
        [SerializeField] private int _winX;
        [SerializeField] private int _winY;

        [SerializeField] private DirectionButton _moveUp;
        [SerializeField] private DirectionButton _moveDown;
        [SerializeField] private DirectionButton _moveLeft;
        [SerializeField] private DirectionButton _moveRight;

        [SerializeField]
        private AudioClip _clickSound;

        /// <summary>
        /// Current grid cell; it is set from the start cell in Init and changed only through X, Y
        /// or SetWinPositions.
        /// </summary>
        private int _x;
        private int _y;
        
        private Dictionary<Direction, DirectionButton> _buttons;
        private SpriteRenderer _sprite;
        private Collider2D _collider;

        public bool IsImportantForWin { get => _importantForWin; set => _importantForWin = value; }
        public int StartX { get => _startX; set => _startX = value; }
        public int StartY { get => _startY; set => _startY = value; }
        public int X { get => _x; set => _x = value; }
        public int Y { get => _y; set => _y = value; }

        public event Action<Direction> MoveObject;
        public event Action<FigurineController> SelectObject;
        public void Init()
        {
            _sprite = GetComponent<SpriteRenderer>();
            _collider = GetComponent<Collider2D>();
            _x = _startX;
            _y = _startY;
            _buttons = new Dictionary<Direction, DirectionButton>
            {
                { Direction.UP, _moveUp },
                { Direction.DOWN, _moveDown },
                { Direction.LEFT, _moveLeft },
                { Direction.RIGHT, _moveRight }
            };
            // Each lambda captures its own loop variable, so every button reports its own
            // direction.
            foreach(var button in _buttons)
            {
                button.Value.Init();
                button.Value.OnMouseClick += () => 
                { MoveObject?.Invoke(button.Key); };
            }
        }
        public bool IsInWinPosition()
        {
            // Figurines that do not count toward the win always pass this check.
            if (!_importantForWin)
                return true;

            if (_importantForWin && (_x == _winX && _y == _winY))
                return true;
            
            return false;
        }
        public void SetInput(bool state)
        {
            _collider.enabled = state;
        }

        public void SetWinPositions()
        {
            // Only the grid coordinates change here; the transform is not moved.
            _x = _winX;
            _y = _winY;
        }
        public void SetVisible(bool isVisible, Action  onComplete = null)
        {
            HideDirections();
            // In both cases the direction buttons are hidden first, then the sprite fades over 0.5
            // s, and onComplete runs when the fade ends.
            _sprite.DOFade(isVisible ? 1 : 0, 0.5f).OnComplete(() => onComplete?.Invoke());
        }

        public void ShowAvalibleDirection(List<Direction> avalibleDirection = null)
        {
            foreach(var button in _buttons)
            {
                // A button is shown only if its direction is in the list; every other button is
                // hidden.
                button.Value.SetVisible(avalibleDirection.Contains(button.Key));
            }
        }
        public void HideDirections()
        {
            foreach(var button in _buttons)
            {
                button.Value.SetVisible(false);
            }
        }
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // Plays the click sound before the selection event, so listeners react after the
            // feedback has started.
            AudioSystem.Instance.PlayEffectSound(_clickSound, false, 1);
            SelectObject?.Invoke(this);
        }
    }
}
