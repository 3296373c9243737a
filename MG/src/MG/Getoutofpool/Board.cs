/*
 * Serializable scene data for one board: its transform, two sprites, an arrow button and index
 * pairs.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MG.Getoutofpool
{
    [System.Serializable]
    public class Board
    {
        public Transform BoardTransform;

        public Sprite UnderwaterFocusSprite;
        public Sprite UnderwaterPipeSprite;
        public Button ConnectedArrow;
        public Pair[] Pairs;
    }
}
