/*
 * Holds one swap item assigned in the Unity inspector and hands it to callers through GetSwapItem.
 */
using UnityEngine;

namespace DorvaFen.mg_constancesstory.Scripts
{
    public class MgConstancesStoryContainer : MonoBehaviour
    {
        [SerializeField] private MgConstancesStorySwapItem _swapItem;

        public MgConstancesStorySwapItem GetSwapItem()
        {
            return _swapItem;
        }
    }
}
