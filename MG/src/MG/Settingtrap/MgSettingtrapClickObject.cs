/*
 * Forwards a click to the stage with this object's id and flashes feedback images. The stage's
 * IsCorrectClick decides which image set flashes, and the outcome is reported to the stage before
 * the flash starts. Each flash fades an image in over 0.3 s and back out over another 0.3 s. Init
 * must run before OnClick, or the stage reference is unset.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace MG.Settingtrap
{
    public class MgSettingtrapClickObject : MonoBehaviour
    {
        [SerializeField]
        private Image[] _correctClickFocusImages;
        [SerializeField]
        private Image[] _wrongClickFocusImages;

        /// <summary>
        /// Each half of the flash lasts this long, so one full flash takes 0.6 s.
        /// </summary>
        private const float FADE_DURATION = 0.3f;

        private MgSettingtrapStage _mgManager;
        private int _id;

        public void Init(int id, MgSettingtrapStage mgManager)
        {
            _id = id;
            _mgManager = mgManager;
        }

        public void OnClick()
        {
            if(_mgManager.IsCorrectClick(_id))
            {
                _mgManager.OnCorrectClick(_id);
                foreach (var image in _correctClickFocusImages)
                {
                    // The fade-out is chained in OnComplete so it starts only once the fade-in has
                    // ended; the lambda captures this iteration's image.
                    image.DOFade(1, FADE_DURATION).OnComplete(() =>
                    {
                        image.DOFade(0, FADE_DURATION);
                    });
                }
            }
            else
            {
                _mgManager.OnWrongClick();
                foreach (var image in _wrongClickFocusImages)
                {
                    image.DOFade(1, FADE_DURATION).OnComplete(() =>
                    {
                        image.DOFade(0, FADE_DURATION);
                    });
                }
            }
        }
    }
}
