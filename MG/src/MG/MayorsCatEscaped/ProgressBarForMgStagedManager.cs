/*
 * Displays stage progress as a row of images. Init shows the first current items opaque and the
 * rest transparent. UpdateProgress fades in the item for a one-based count, e.g. value 3 fades in
 * the third item.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace MG.MayorsCatEscaped
{
    public class ProgressBarForMgStagedManager : MonoBehaviour
    {
        [SerializeField] private Image[] _progressItems;

        public void Init(int current, int total)
        {
            var color = Color.white;
            color.a = 0f;
            for (var i = 0; i < _progressItems.Length; i++)
            {
                _progressItems[i].color = i < current ? Color.white : color;
            }
        }

        public void UpdateProgress(int value)
        {
            // Counts above the number of items are ignored.
            if (value > _progressItems.Length)
                return;
            
            _progressItems[value-1].DOFade(1, 0.5f);
        }
    }
}
