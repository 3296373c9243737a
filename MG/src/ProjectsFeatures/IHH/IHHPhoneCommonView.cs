/*
 * Base for the phone's screens. It stores the completion callback that each screen invokes when it
 * finishes, exposes the tutorial target, and can request a tutorial by id. Subclasses decide how a
 * screen shows, how it closes with or without notifying, and which object a hint should point to.
 */
using System;
using UnityEngine;

namespace ProjectsFeatures.IHH
{
    internal abstract class IHHPhoneCommonView : MonoBehaviour
    {
        [SerializeField] protected string _tutorialId;
        [SerializeField] protected GameObject _tutorialTarget;

        /// <summary>
        /// Set by Initialize; subclasses invoke it from Close to tell the owner the screen is done.
        /// </summary>
        protected Action _onCompleteCallback;

        public abstract void CloseWithoutNotify();
        public abstract void Close();
        public abstract GameObject GetHintObject();

        public virtual void Initialize(Action onComplete)
        {
            _onCompleteCallback = onComplete;
        }

        /// <summary>
        /// Returns true when the tutorial with _tutorialId has already been read; otherwise it
        /// requests that tutorial and returns false.
        /// </summary>
        protected bool TryStartTutorial()
        {
            if (InterfaceController.Instance.Tutorials.IsTutorialRead(_tutorialId) == false)
            {
                InterfaceController.Instance.ShowTutorialRequest(_tutorialId);
                return false;
            }

            return true;
        }

        public GameObject GetTutorialTarget()
        {
            return _tutorialTarget;
        }
    }
}
