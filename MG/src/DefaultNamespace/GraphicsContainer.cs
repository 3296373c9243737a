/*
 * Wraps either a UI Image or a SpriteRenderer, both assigned in the Inspector, behind one color,
 * sprite and draw-order interface. When both are assigned, the Image takes precedence in every
 * getter, setter and order change. When neither is assigned, reads fall back to white or null and
 * writes do nothing.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DefaultNamespace
{
    [Serializable]
    public class GraphicsContainer
    {
        [SerializeField] private SpriteRenderer _setSpriteRenderer;
        [SerializeField] private Image _setImage;

        private bool IsSpriteRenderer => _setSpriteRenderer != null;
        private bool IsImage => _setImage != null;

        public SpriteRenderer spriteRenderer
        {
            get
            {
                return _setSpriteRenderer;
            }
            set
            {
                _setSpriteRenderer = value;
            }
        }
        public Image image
        {
            get
            {
                return _setImage;
            }
            set
            {
                _setImage = value;
            }
        }

        public Color Color
        {
            get
            {
                // Unity's bool conversion treats a destroyed component like null, so a destroyed
                // Image falls through to the SpriteRenderer. With neither present, the color reads
                // as white.
                if (!image)
                {
                    if (!spriteRenderer)
                    {
                        return Color.white;
                    }
                    return spriteRenderer.color;
                }
                return image.color;
            }
            set
            {
                if (image)
                {
                    image.color = value;
                }
                else if (spriteRenderer)
                {
                    spriteRenderer.color = value;
                }
            }
        }

        public Sprite Sprite
        {
            get
            {
                // Follows the same fallback order as Color, but with nothing assigned the result
                // is null instead of a default.
                if (!image)
                {
                    if (!spriteRenderer)
                    {
                        return null;
                    }
                    return spriteRenderer.sprite;
                }
                return image.sprite;
            }
            set
            {
                if (image)
                {
                    image.sprite = value;
                }
                else if (spriteRenderer)
                {
                    spriteRenderer.sprite = value;
                }
            }
        }
        
        public void MoveUp()
        {
            MoveOrder(1);
        }

        public void MoveDown()
        {
            MoveOrder(-1);
        }

        /// <summary>
        /// For an Image, the step moves it among its transform's siblings, so +1 makes it draw one
        /// sibling later in the UI hierarchy. For a SpriteRenderer, sortingOrder shifts by the same
        /// amount, e.g. 3 becomes 4 on MoveUp.
        /// </summary>
        private void MoveOrder(int increment)
        {
            if (image)
            {
                image.transform.SetSiblingIndex(image.transform.GetSiblingIndex() + increment);
            }
            else if (spriteRenderer)
            {
                spriteRenderer.sortingOrder += increment;
            }
        }
    }
}
