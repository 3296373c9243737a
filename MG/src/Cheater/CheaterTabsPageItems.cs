/*
 * Cheat-panel page holding a grid layout, an item button prefab, a 180 by 120 cell size and three
 * inspector-set tints.
 */
using Cheater;
using UnityEngine;
using UnityEngine.UI;

namespace Cheater
{
    public class CheaterTabsPageItems : ACheaterTabsPageBase
    {
        [SerializeField]
        private GridLayoutGroup _scrollViewContent;
        [SerializeField]
        private GameObject _itemButtonPrefab;
        [SerializeField]
        private Vector2 _cellSize = new Vector2(180, 120);

        /// <summary>
        /// Defaults: white for inventory, a pale yellow for multi-inventory and a yellow-green for
        /// complex inventory items.
        /// </summary>
        [SerializeField]
        private Color inventoryColor = new Color(1, 1, 1);

        [SerializeField]
        private Color multiInventoryColor = new Color(0.96f, 0.89f, 0.55f);

        [SerializeField]
        private Color complexInventoryColor = new Color(0.72f, 0.85f, 0.34f);
    }
}
