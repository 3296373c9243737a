/*
 * When enabled, moves this object with DOTween along a Bezier path from its position to a named
 * interface button, optionally holding a LockController lock. Completion releases the lock and
 * fires the serialized event. Disabling first kills a running tween without completing it, then
 * releases.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;

namespace Interface
{
    public class AnimateFlyToInterfaceButton : MonoBehaviour
    {
        [SerializeField] private float _duration = .5f;
        [SerializeField] private Ease _easeType = Ease.Linear;
        [SerializeField] private string _targetButtonName;
        [SerializeField] private bool _needLock;
        [SerializeField] private UnityEvent _onCompleteEvent;

        private Tween _tween;

        private void OnEnable()
        {
            if (_needLock)
            {
                LockController.Instance.Lock(this);
            }

            var targetButton = InterfaceController.Instance.GetButton(_targetButtonName);
            // The button's position is read once here, so a button that moves during the flight is
            // not followed.
            var path = Utilities.DoTweenPathUtils.GetInvertBezierPath(transform.position, targetButton.transform.position, 0.7f, 3);

            _tween = transform.DOPath(path, _duration, PathMode.Full3D).SetEase(_easeType);
            _tween.OnComplete(OnComplete);
        }

        private void OnDisable()
        {
            if (_tween != null && _tween.IsActive())
            {
                // Kill(false) ends the tween without completing it, so _onCompleteEvent does not
                // fire on disable.
                _tween.Kill(false);
            }
            Release();
        }

        private void OnComplete()
        {
            Release();
            _onCompleteEvent.Invoke();
        }

        private void Release()
        {
            if (_needLock)
            {
                LockController.Instance.UnLock(this);
            }

            // Clearing _tween makes a later OnDisable skip the kill check.
            _tween = null;
        }
    }
}
