/*
 * Switches a GameObject on or off as an instant stage task. Init sets the opposite state, while
 * Execute and Load both apply the target state; Execute then completes at once.
 */
using System;
using UnityEngine;

namespace MG.Base.Tasks
{
    [Serializable]
    public class MgStageTaskSetActive : AMgStageTask
    {
        [SerializeField] private GameObject _target;
        [SerializeField] private bool _isActive;

        public override void Init()
        {
            _target.SetActive(!_isActive);
        }

        public override void Execute(Action onComplete)
        {
            Load();
            onComplete?.Invoke();
        }

        public override void Load()
        {
            _target.SetActive(_isActive);
        }

        public override void Kill()
        {
        }
    }
}
