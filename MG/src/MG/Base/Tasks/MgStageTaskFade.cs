/*
 * Fades a CanvasGroup to a set visibility as a stage task. Init puts the group in the opposite
 * state so Execute has something to animate, and Load jumps straight to the end state. Execute
 * holds the lock for the length of the tween. Kill stops a running tween and releases the lock
 * without calling the completion callback.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace MG.Base.Tasks
{
    [Serializable]
    public class MgStageTaskFade : AMgStageTask
    {
        [SerializeField] private CanvasGroup _canvasGroup;
        [SerializeField] private float _duration = 0.5f;
        [SerializeField] private bool _isVisible;

        private Tween _tween;

        public override void Init()
        {
            // Inverse of the target: when _isVisible is true the group starts transparent and lets
            // clicks through.
            _canvasGroup.blocksRaycasts = !_isVisible;
            _canvasGroup.alpha = _isVisible ? 0f : 1f;
        }

        public override void Execute(Action onComplete)
        {
            SetVisible(_isVisible, onComplete);
        }

        private void SetVisible(bool isVisible, Action onComplete)
        {
            LockController.Instance.Lock(this);
            
            // Raycast blocking switches at once, before the fade plays.
            _canvasGroup.blocksRaycasts = isVisible;
            _tween = _canvasGroup
                .DOFade(isVisible
                    ? 1f
                    : 0f, _duration)
                .OnComplete(() =>
                {
                    LockController.Instance.UnLock(this);
                    onComplete?.Invoke();
                });
        }

        public override void Load()
        {
            _canvasGroup.blocksRaycasts = _isVisible;
            _canvasGroup.alpha = _isVisible ? 1f : 0f;
        }

        public override void Kill()
        {
            // A finished tween is no longer active, so the lock is never released twice.
            if (_tween == null || !_tween.IsActive())
            {
                return;
            }
            
            LockController.Instance.UnLock(this);
            _tween.Kill();
        }
    }
}
