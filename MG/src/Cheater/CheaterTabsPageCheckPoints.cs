/*
 * Cheat-panel page holding a grid layout, a button prefab and a cell size defaulting to 60 by 50.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Cheater
{
    public class CheaterTabsPageCheckPoints : ACheaterTabsPageBase
    {
        [SerializeField]
        private GridLayoutGroup _scrollViewContent;
        [SerializeField]
        private GameObject _infoSceneButtonPrefab;
        [SerializeField]
        private Vector2 _cellSize = new Vector2(60, 50);

    }
}
