/*
 * Tags an arrow object with the ArrowType that InputController reports when it is clicked.
 */
using UnityEngine;

namespace  DorvaFen.mg_sorcerersinterference.Scripts
{
    public class Arrow : MonoBehaviour
    {
        [SerializeField] private ArrowType _arrowType;

        public ArrowType GetArrowType { get { return _arrowType; } }
    }
}
