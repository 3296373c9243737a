/*
 * Holds an arrow's serialized settings (a type, a row or column index and a direction) and exposes
 * them as properties that only this class can set.
 */
using UnityEngine;

namespace MG.Debunkerspast
{
    public class MmgDebunkerspastArrow : MonoBehaviour
    {
        [SerializeField] private ARROWTYPE _type;
        [SerializeField] private int _rowOrColumnIndex;
        [SerializeField] private int _direction;
        
        public ARROWTYPE Type { get => _type; private set => _type = value; }
        public int RowOrColumnIndex { get => _rowOrColumnIndex; private set => _rowOrColumnIndex = value; }
        public int Direction { get => _direction; private set => _direction = value; }
    }
}
