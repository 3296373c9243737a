/*
 * Base for one serialized step of a begin, end or reset sequence. Execute must call onComplete for
 * the sequence to advance. Steps flagged as story-only are passed over in replay.
 */
using System;
using UnityEngine;

namespace MG.Base.Tasks {
    [Serializable]
    public abstract class AMgStageTask {
        [SerializeField, Tooltip("Execute step only in story mode and skip in replay?")]
        private bool _isStoryModeOnly;

        public bool IsStoryModeOnly => _isStoryModeOnly;

        public abstract void Init();

        public abstract void Execute(Action onComplete);

        public abstract void Load();

        public abstract void Kill();
    }
}
