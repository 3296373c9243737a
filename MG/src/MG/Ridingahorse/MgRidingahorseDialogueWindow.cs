/*
 * Fades a canvas group in, keeps it visible for three seconds, then fades it out, all inside one
 * coroutine started by Show. Stop cancels that coroutine and fades out early, but only while the
 * running flag set by Show is on.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

namespace MG.Ridingahorse
{
    public class MgRidingahorseDialogueWindow : MonoBehaviour
    {
        [SerializeField] private CanvasGroup _canvasGroup;
       
        private Coroutine _coroutine;
        private float _alphaTime = 0.3f;
        private bool _isRunning;
        
        public void Show()
        {
            _isRunning = true;
            _coroutine = StartCoroutine(ShowCoroutine());
        }

        public void Stop()
        {
            // The flag keeps Stop from passing a null coroutine to StopCoroutine before Show has
            // ever run.
            if (_isRunning) {
                _isRunning = false;
                StopCoroutine(_coroutine);
                _canvasGroup.DOFade(0, _alphaTime);
            }
        }

        private IEnumerator ShowCoroutine()
        {
            yield return _canvasGroup.DOFade(1, _alphaTime).WaitForCompletion();
            yield return new WaitForSeconds(3f);
            yield return _canvasGroup.DOFade(0, _alphaTime).WaitForCompletion();
        }
    }

}
