/*
 * Shows or hides a gear's correct-position highlight. While a saved state loads, the alpha is set
 * instantly; otherwise it fades over FADE_DURATION.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace MG.Enigmadeciphering
{
    public class MgEnigmadecipheringGear : MonoBehaviour
    {
        [SerializeField] private Image _correctPositionImage;

        private const float FADE_DURATION = 0.3f;

        public void Fade(float value, bool isLoading = false)
        {
            if (isLoading)
            {              
                // Assigning a full color also forces the tint to white.
                _correctPositionImage.color = new Color(1f, 1f, 1f, value);
            }
            else
            {              
                _correctPositionImage.DOFade(value, FADE_DURATION);
            }
        }
    }
}
