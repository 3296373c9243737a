/*
 * Each time the object is enabled, fades its canvas group in from transparent over one second,
 * then out over one second, then deactivates itself, so enabling it again replays the fade.
 */
using DG.Tweening;
using UnityEngine;

namespace MG.Trespasser
{
    public class MgTrespasserLevelWindow : MonoBehaviour
    {
        [SerializeField]
        private CanvasGroup _setCanvasGroup;

        private void OnEnable()
        {
            _setCanvasGroup.alpha = 0.0f;
            _setCanvasGroup.DOFade(1f, 1f).OnComplete(() =>
            {
                _setCanvasGroup.DOFade(0f, 1f).OnComplete(() =>
                {
                    gameObject.SetActive(false);
                });
            });
        }
    }
}
