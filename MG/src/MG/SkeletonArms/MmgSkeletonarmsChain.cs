/*
 * Lights a chain image while a target item is connected to it, and fades the image out when a
 * non-target item replaces that item.
 */
using DG.Tweening;
using MG.Base;
using UnityEngine;
using UnityEngine.UI;

namespace MG.SkeletonArms
{
    public class MmgSkeletonarmsChain : MonoBehaviour
    {
        [SerializeField] private Image[] _targetItems;

        /// <summary>
        /// ConnectNewItem fades only when this flag flips, so repeated calls with the same kind of
        /// item do nothing.
        /// </summary>
        private bool _isRightItemConnected;
        
        public void ConnectNewItem(Image item)
        {
            if (!_isRightItemConnected && System.Array.IndexOf(_targetItems, item) != -1 )
            {
                GetComponent<Image>().DOFade(1, 0.5f);
                _isRightItemConnected = true;
            }
            else if (_isRightItemConnected && System.Array.IndexOf(_targetItems, item) == -1)
            {
                GetComponent<Image>().DOFade(0, 0.5f);
                _isRightItemConnected = false;
            }
        }

        public bool IsRightItemConnected()
        {
            return _isRightItemConnected;
        }

        public Image GetWinItem()
        {
            // The first target is the winning item, so at least one target is required.
            return _targetItems[0];
        }
    }
}
