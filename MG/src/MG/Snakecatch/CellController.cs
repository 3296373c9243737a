/*
 * Base board cell holding a serialized cell type and its sprites; SetLayer adds the given value to
 * every sprite's sorting order.
 */
using UnityEngine;

namespace MG.Snakecatch
{
    public class CellController : MonoBehaviour
    {
        [SerializeField] protected cellType _type;
        [SerializeField] protected SpriteRenderer[] _sprites;

        public cellType Type { get { return _type; } set { _type = value; } }

        public void SetLayer(int layer)
        {
            foreach (var sprite in _sprites)
            {
                sprite.sortingOrder += layer;
            }
        }
    }
}
