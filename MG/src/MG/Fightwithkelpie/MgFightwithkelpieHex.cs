/*
 * A hex cell on the kelpie board. Init caches the cell's Image, Button and, on non-win hexes, its
 * first child's Image. It also finds neighbours: every hex whose collider overlaps this hex's
 * PolygonCollider2D. The stage moves pieces by calling OccupyHex on the destination and
 * DeoccupyHex on the source. It highlights reachable cells with TurnOnAdjacentHexes, which shows
 * only empty neighbours whose sprite index equals this hex's index. Win hexes have no child image,
 * so every child-image update is skipped for them.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace MG.Fightwithkelpie
{
    public class MgFightwithkelpieHex : MonoBehaviour
    {
        /// <summary>
        /// Neighbours are reachable only when their index matches this one. OccupyHex overwrites it
        /// with the piece's index.
        /// </summary>
        [SerializeField] private int _currentSpriteIndex;
        [SerializeField] private bool _isWinHex;

        private Image _focusImage;
        private Image _childImage;
        private Button _hexButton;
        private List<MgFightwithkelpieHex> _adjacentHexes;
        private MgFightwithkelpieMovingObject _occupyingObject;
        private bool _isOccupied;

        public int CurrentSpriteIndex
        {
            get { return _currentSpriteIndex; }
            set { _currentSpriteIndex = value; }
        }
        public bool IsWinHex
        {
            get { return _isWinHex; }
            private set { _isWinHex = value; }
        }
        public MgFightwithkelpieMovingObject OccupyingObject
        {
            get { return _occupyingObject; }
            private set { _occupyingObject = value; }
        }
        public bool IsOccupied
        {
            get { return _isOccupied; }
            private set { _isOccupied = value; }
        }

        public void Init()
        {
            _focusImage = GetComponent<Image>();
            if (_isWinHex == false)
            {
                // Non-win hexes expect an Image on their first child, which shows the cell's
                // sprite.
                _childImage = transform.GetChild(0).GetComponent<Image>();
            }
            _hexButton = GetComponent<Button>();

            List<Collider2D> _resultCollider2Ds = new();

            _adjacentHexes = new();
            // With no filter, every overlapping collider is returned. Only colliders carrying a
            // hex are kept as neighbours, so the colliders must overlap their neighbours when Init
            // runs.
            GetComponent<PolygonCollider2D>().OverlapCollider(new ContactFilter2D().NoFilter(), _resultCollider2Ds);
            foreach (Collider2D resultHex in _resultCollider2Ds)
            {
                if (resultHex.TryGetComponent(out MgFightwithkelpieHex hex))
                {
                    _adjacentHexes.Add(hex);
                }
            }
        }
        public void OccupyHex(MgFightwithkelpieMovingObject movingObject)
        {
            _isOccupied = true;
            _occupyingObject = movingObject;
            // Taking the piece's index makes the matching rules, applied from this hex, follow the
            // piece.
            _currentSpriteIndex = movingObject.CurrentSpriteIndex;
            movingObject.transform.SetParent(transform);
            movingObject.transform.localPosition = Vector2.zero;
            // The button is always enabled here, so an occupied hex can be clicked to select its
            // piece.
            _hexButton.interactable = _isOccupied;

            // Hides both the focus highlight and the sprite under the piece.
            _focusImage.color = new Color(1, 1, 1, 0);
            if (_isWinHex == false)
            {
                _childImage.color = new Color(1, 1, 1, 0);
            }
        }
        public void DeoccupyHex()
        {
            _isOccupied = false;
            _occupyingObject = null;

            // Clears the highlight and disables the button. The child image is left as it is for
            // the stage to repaint.
            SwitchRaycast(false);
        }
        public void TurnOnAdjacentHexes(bool newValue, bool toSwitchSelf = true)
        {
            foreach (MgFightwithkelpieHex hex in _adjacentHexes)
            {
                // Only empty neighbours with the same sprite index become visible and clickable.
                if (hex.CurrentSpriteIndex == _currentSpriteIndex && hex.IsOccupied == false)
                {
                    hex.SwitchRaycast(newValue);
                }
            }
        }
        public void SwitchRaycast(bool newValue)
        {
            _focusImage.color = new Color(1, 1, 1, newValue ? 1 : 0);
            _hexButton.interactable = newValue;
        }
        public void ChangeSprite(Sprite newSprite, int spriteIndex, float alpha)
        {
            // Win hexes have no child image, so their sprite and index stay fixed.
            if (_isWinHex) return;

            _currentSpriteIndex = spriteIndex;
            _childImage.sprite = newSprite;
            _childImage.color = new Color(1, 1, 1, alpha);
        }
        public void ChangeChildImageAlpha(float newAlpha, float duration)
        {
            _childImage.DOFade(newAlpha, duration);
        }
        /// <summary>
        /// Unlike TurnOnAdjacentHexes, this ignores occupancy, so an occupied matching neighbour
        /// still counts as a move.
        /// </summary>
        public bool IsAnyMoveAvailable()
        {
            foreach (MgFightwithkelpieHex hex in _adjacentHexes)
            {
                if (hex.CurrentSpriteIndex == _currentSpriteIndex)
                {
                    return true;
                }
            }
            return false;
        }
    }

}
