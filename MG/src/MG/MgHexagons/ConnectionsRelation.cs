/*
 * Serializable hexagon connection record: parity flag, connection indices, Index and Revers.
 */
namespace MG.MgHexagons
{
    [System.Serializable]
    public struct ConnectionsRelation
    {
        public bool IsEven;
        public int[] Connection;
        public int Index;
        public int Revers;
    }
}
