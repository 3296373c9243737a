/*
 * Reparents a placed item under this slot and passes it to every connected chain. The slot counts
 * as correct only when all of those chains report a target item.
 */
using MG.Base;
using UnityEngine;
using UnityEngine.UI;

namespace MG.SkeletonArms
{
    public class MmgSkeletonarmsSlot : MonoBehaviour
    {
        [SerializeField] private MmgSkeletonarmsChain[] _connectedChains;
        
        public bool IsRightItemPlaced()
        {
            // An empty chain array makes this return true.
            foreach (var chain in _connectedChains)
            {
                if (!chain.IsRightItemConnected())
                {
                    return false;
                }    
            }
            
            return true;
        }

        public void PlaceNewItem(Image item)
        {
            var itemTransform = item.transform;
            
            // Resets the item's local transform so it sits centred, at unit scale and unrotated,
            // wherever it came from.
            itemTransform.SetParent(transform);
            itemTransform.localPosition = Vector2.zero;
            itemTransform.localScale = new Vector3(1, 1, 1);
            itemTransform.localEulerAngles = new Vector3(0, 0, 0);
            
            foreach (var chain in _connectedChains)
            {
                chain.ConnectNewItem(item);
            }
        }

        public Image GetWinItem()
        {
            // The first chain decides which item Skip puts into this slot.
            return _connectedChains[0].GetWinItem();
        }
    }
}
