/*
 * Shows either a correct or an incorrect indicator by giving two canvas groups complementary alpha
 * values, either at once or with a fade.
 */
namespace MG.Fixinggenerator
{
    using DG.Tweening;
    using UnityEngine;
    using Sirenix.OdinInspector;

    public class MgFixinggeneratorLight : MonoBehaviour
    {
        [SerializeField] private CanvasGroup _correct;
        [SerializeField] private CanvasGroup _unCorrect;


        public void SetCorrect(bool isCorrect, float time = 0)
        {
            var val = isCorrect ? 1f : 0f;
            // A time of zero sets the alpha directly, with no tween.
            if (time == 0)
            {
                this._correct.alpha   = val;
                this._unCorrect.alpha = 1 - val;
            }
            else
            {
                this._correct.DOFade(val, time);
                this._unCorrect.DOFade(1 - val, time);
            }
        }
    }
}
