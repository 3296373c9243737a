/*
 * Cheat-panel page holding a grid layout, a scene button prefab and a cell size defaulting to 180
 * by 120.
 */
using Cutscenes;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Cheater
{
    public class CheaterTabsPageScenes : ACheaterTabsPageBase
    {
        [SerializeField]
        private GridLayoutGroup _scrollViewContent;
        [SerializeField]
        private GameObject _infoSceneButtonPrefab;
        [SerializeField]
        private Vector2 _cellSize = new Vector2(180, 120);
        
    }
}
