/*
 * Inspector-set data for one piece on the kelpie board: its sprite index, the index it leaves on
 * the hex it departs, its start hex and its goal hex. The stage reads these through properties,
 * and this class never changes them after load.
 */
using UnityEngine;

namespace MG.Fightwithkelpie
{
    public class MgFightwithkelpieMovingObject : MonoBehaviour
    {
        [SerializeField] private int _currentSpriteIndex;
        /// <summary>
        /// Written into the vacated hex's SpriteIndexes entry on each move.
        /// </summary>
        [SerializeField] private int _indexOfSpriteLeftBehind;
        [SerializeField] private MgFightwithkelpieHex _targetHex;
        [SerializeField] private MgFightwithkelpieHex _defaultHex;

        public int CurrentSpriteIndex
        {
            get { return _currentSpriteIndex; }
            private set { _currentSpriteIndex = value; }
        }
        public int IndexOfSpriteLeftBehind
        {
            get { return _indexOfSpriteLeftBehind; }
            private set { _indexOfSpriteLeftBehind = value; }
        }
        public MgFightwithkelpieHex TargetHex
        {
            get { return _targetHex; }
            private set { _targetHex = value; }
        }
        public MgFightwithkelpieHex DefaultHex
        {
            get { return _defaultHex; }
            private set { _defaultHex = value; }
        }
    }
}
