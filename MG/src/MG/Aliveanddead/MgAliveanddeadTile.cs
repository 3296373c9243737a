/*
 * Holds inspector-set data for one tile of the layered center puzzle: the center angle at which it
 * may be placed, its layer and index, and the tile in the previous layer that must be placed
 * before it. The properties have private setters, so other code only reads these values.
 */
using UnityEngine;

namespace MG.Aliveanddead
{
    public class MgAliveanddeadTile : MonoBehaviour
    {
        [SerializeField]
        private int _centerWinAngle;
        [SerializeField] 
        private int _layerIndex;
        [SerializeField] 
        private int _tileIndex;
        [SerializeField] 
        private MgAliveanddeadTile _correspondingTileFromPreviousLayer;

        public int CenterWinAngle
        {
            get => _centerWinAngle;
            private set => _centerWinAngle = value;
        }

        public int LayerIndex
        {
            get => _layerIndex;
            private set => _layerIndex = value;
        }

        public int TileIndex
        {
            get => _tileIndex;
            private set => _tileIndex = value;
        }

        public MgAliveanddeadTile CorrespondingTileFromPreviousLayer
        {
            get => _correspondingTileFromPreviousLayer;
            private set => _correspondingTileFromPreviousLayer = value;
        }
    }
}
