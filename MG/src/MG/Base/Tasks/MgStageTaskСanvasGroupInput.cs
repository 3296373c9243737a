/*
 * Turns a CanvasGroup's raycast blocking on or off as an instant stage task. Init sets the
 * opposite value so the change shows when the task runs, and Execute applies the value through
 * Load and completes immediately.
 */
using System;
using UnityEngine;

namespace MG.Base.Tasks
{
    [Serializable]
    public class MgStageTaskСanvasGroupInput : AMgStageTask
    {
        [SerializeField] private CanvasGroup _target;
        [SerializeField] private bool _isEnabled;

        public override void Init()
        {
            _target.blocksRaycasts = !_isEnabled;
        }

        public override void Execute(Action onComplete)
        {
            Load();
            onComplete?.Invoke();
        }

        public override void Load()
        {
            _target.blocksRaycasts = _isEnabled;
        }

        public override void Kill()
        {
        }
    }
}
