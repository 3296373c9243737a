/*
 * Exposes the aim image's height, which the stage uses as the aim's size when placing and clamping
 * it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DorvaFen.mg_coindistribution.Scripts
{
    public class MgCoinDistributionAim : MonoBehaviour
    {
        [SerializeField] private Image _image;
        
        public float GetSize => _image.rectTransform.rect.height;
    }
}
