/*
 * Moves a transform to a target's world position with a tween. When configured, it first reparents
 * the object under the target. Load applies the same end state instantly. Kill stops the tween
 * without invoking completion.
 */
using System;
using DG.Tweening;
using UnityEngine;

namespace MG.Base.Tasks
{
    [Serializable]
    public class MgStageTaskMoveTransform : AMgStageTask
    {
        [SerializeField] private Transform _object;
        [SerializeField] private Transform _target;
        [SerializeField] private float _duration = 0.5f;
        [SerializeField] private bool _needParentToTarget;
        
        private Tween _tween;

        public override void Init()
        {
        }

        public override void Execute(Action onComplete)
        {
            if (_needParentToTarget)
            {
                // Keeping the world position means the tween starts from where the object
                // currently is.
                _object.SetParent(_target, true);
            }

            // The end point is read once here, so the tween does not follow a target that moves
            // later. onComplete must be non-null, because the method group is bound when the tween
            // is built.
            _tween = _object
                .DOMove(_target.position, _duration)
                .OnComplete(onComplete.Invoke);
        }

        public override void Load()
        {
            if (_needParentToTarget)
            {
                _object.SetParent(_target, true);
            }
            
            _object.position = _target.position;
        }

        public override void Kill()
        {
            if (_tween != null && _tween.IsActive())
            {
                _tween.Kill();
            }
        }
    }
}
