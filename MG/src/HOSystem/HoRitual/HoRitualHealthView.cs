/*
 * Shows a row of heart images as a health meter. SetValue shows the first healthValue hearts and
 * stores that count, Decrease hides the last visible heart, and SetVisible fades the whole group.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace HOSystem.HoRitual {
    public class HoRitualHealthView : MonoBehaviour {
        [SerializeField]
        private CanvasGroup _canvasGroup;
        
        [SerializeField]
        private Image[] _hearts;

        private int _currentValue;

        public void SetVisible(bool isVisible) {
            _canvasGroup.DOFade(isVisible ? 1f : 0f, 0.5f);
        }

        public void SetValue(int healthValue) {
            for (int i = 0; i < _hearts.Length; ++i) {
                // Heart i stays active only while i is below the value: 3 on five hearts shows
                // indices 0 to 2, and zero or less hides them all.
                _hearts[i].gameObject.SetActive(i < healthValue);
            }
            _currentValue = healthValue;
        }

        public void Decrease() {
            _currentValue--;
            _hearts[_currentValue].gameObject.SetActive(false);
        }
    }
}
