/*
 * Fades a UI dot in when it is selected and out when it is deselected, holding the global lock for
 * the length of each fade. Init must run before any alpha change, because it caches the Image that
 * the fades act on.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace MG.Ships
{
    public class MmgShipsDotController : MonoBehaviour
    {
        [SerializeField] private MmgShipsDotController[] _adjacentDots;
        
        private Image _image;
        private int _id;
        private bool _isSelected;
        private float _tweenDuration;
        
        public bool IsSelected => _isSelected;

        public MmgShipsDotController[] AdjacentDots => _adjacentDots;

        public int Id => _id;

        public void Init(int id, float tweenDuration)
        {
            _id = id;
            _image = GetComponent<Image>();
            _image.raycastTarget = false;
            _tweenDuration = tweenDuration;
        }

        public void ChangeAlpha(float newValue)
        {
            // This dot is the lock owner, so input stays blocked until the fade's completion
            // callback releases it. The fade runs for half the duration given to Init.
            LockController.Instance.Lock(this);
            _image.DOFade(newValue, _tweenDuration / 2).OnComplete(() =>
            {
                LockController.Instance.UnLock(this);
            });
        }

        public void ChangeSelectedState(bool newState)
        {
            // The dot receives raycasts only while it is selected.
            _image.raycastTarget = newState;
            _isSelected = newState;
            ChangeAlpha(newState ? 1 : 0);
        }
    }
}
