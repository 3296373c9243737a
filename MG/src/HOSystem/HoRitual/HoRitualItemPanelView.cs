/*
 * Marks one ritual item slot as collected by fading its add image in or out over 0.25 seconds.
 * When no animation is wanted, it sets the alpha at once.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace HOSystem.HoRitual {
    public class HoRitualItemPanelView  : MonoBehaviour {
        [SerializeField]
        private Image _addImg;

        private bool _isCollected;

        public bool IsCollected => _isCollected;

        public void SetCollected(bool isCollected, bool needAnim = true) {
            _isCollected = isCollected;
            if (needAnim) {
                _addImg.DOFade(isCollected ? 1f : 0f, 0.25f);
            } else {
                _addImg.color = isCollected ? Color.white : new Color(1f, 1f, 1f, 0f);
            }
        }
    }
}
