/*
 * Shows a conductor's connection status. ShowStatus fades both images in only when a show is
 * requested and IsConnected is set, and fades them out otherwise.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace MG.Distractingmachine
{
    public class TargetController : ConductorBehaviour
    {
        [SerializeField] private Image _conductorImage;
        [SerializeField] private Image _targetImage;

        public void ShowStatus(bool state, Action onComplete = null)
        {
            _targetImage.DOFade(state && IsConnected ? 1 : 0, 0.5f);
            _conductorImage.DOFade(state && IsConnected ? 1 : 0, 0.5f).OnComplete(() =>
            {
                // When shown, a further 0.5 s fade runs before onComplete, so the callback arrives
                // after about 1 s. When hidden, it arrives after 0.5 s.
                if (state && IsConnected)
                {
                    _conductorImage.DOFade(1, 0.5f).OnComplete(() =>
                    {
                        onComplete?.Invoke();
                    });
                    return;
                }
                onComplete?.Invoke();
            });
        }
    }
}
