/*
 * Interactive that, each time it is enabled before being won, passes its serialized tasks to the
 * shared IHHPhoneManager. It forwards hint-object requests to that manager, and Win activates the
 * win object inherited from InteractiveManager.
 */
using UnityEngine;

namespace ProjectsFeatures.IHH
{
    internal sealed class IHHPhoneInteractive : InteractiveManager
    {
        [SerializeField] private IHHPhoneManager.Task[] _tasks;

        /// <summary>
        /// Reads only this object's own active flag, so it stays true even while a parent is
        /// inactive.
        /// </summary>
        public bool IsOpened => gameObject.activeSelf;

        protected override void OnEnable()
        {
            base.OnEnable();

            // Once the interactive is won, re-enabling it adds no tasks.
            if(IsInteractiveWon() == false)
            {
                StaticInstance<IHHPhoneManager>.Instance.AddTasks(_tasks);
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();
        }

        public void Win()
        {
            _winAction.SetActive(true);
        }

        public override System.Collections.Generic.List<GameObject> GetHintObject()
        {
            return StaticInstance<IHHPhoneManager>.Instance.GetHintObject();
        }
    }
}
