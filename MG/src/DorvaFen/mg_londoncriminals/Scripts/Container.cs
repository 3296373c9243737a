/*
 * Exposes one SwapItem assigned in the Unity inspector through a read-only getter.
 */
using UnityEngine;

namespace DorvaFen.mg_londoncriminals.Scripts
{
    public class Container : MonoBehaviour
    {
        [SerializeField]
        private SwapItem _swapItem;
        
        public SwapItem GetSwapItem()
        {
            return _swapItem;
        }
    }
}
