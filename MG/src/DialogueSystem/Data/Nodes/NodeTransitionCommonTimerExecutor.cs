/*
 * Dialogue transition that shows a continue button and moves to the data's next node either on a
 * click or after AutoContinueAfterTime, whichever comes first. Both paths go through
 * OnContinueClick, which cleans up before requesting the node. Skipping the node only cleans up
 * and requests nothing. The timer coroutine runs on Executor.Instance, and the partial data class
 * marks this transition skippable.
 */
using System;
using System.Collections;
using Galrelio.UIElements;
using DialogueSystem.View;
using Sirenix.OdinInspector;
using UnityEngine.UI;
using UnityEngine;

namespace DialogueSystem.Data.Nodes
{
    public partial class NodeTransitionCommonTimerData
    {
        public override bool IsSkippable => true;
    }

    class NodeTransitionCommonTimerExecutor : ADialogueNodeTransitionExecutor<NodeTransitionCommonTimerData>
    {
        private Action<int> OnNextNodeRequested;

        private Button _continueButton;

        /// <summary>
        /// Holds -1 until Execute copies the data's NextNodeIndex.
        /// </summary>
        private int RequestedNodeIndex;

        private Coroutine _autoContinueCoroutine;

        public NodeTransitionCommonTimerExecutor(Button continueButton, Action<int> nextNodeRequest)
        {
            _continueButton = continueButton;
            RequestedNodeIndex = -1;
            OnNextNodeRequested = nextNodeRequest;
        }

        protected override void Execute(NodeTransitionCommonTimerData data, Action onComplete)
        {
            RequestedNodeIndex = data.NextNodeIndex;
            _continueButton.onClick.AddListener(OnContinueClick);
            _continueButton.gameObject.SetActive(true);
            
            _autoContinueCoroutine = Executor.Instance.StartCoroutine(WaitForSeconds(data.AutoContinueAfterTime));
        }
        
        public override void OnNodeSkipped()
        {
            Final();
        }

        protected virtual void OnContinueClick()
        {
            Final();
            OnNextNodeRequested.Invoke(RequestedNodeIndex);
        }

        /// <summary>
        /// Stopping the timer matters when the click comes first; otherwise the timer would later
        /// call OnContinueClick and request the node a second time.
        /// </summary>
        void Final()
        {
            _continueButton.gameObject.SetActive(false);
            _continueButton.onClick.RemoveListener(OnContinueClick);
            
            if (_autoContinueCoroutine != null)
                Executor.Instance.StopCoroutine(_autoContinueCoroutine);
        }

        /// <summary>
        /// Timer path: after the wait it runs the same code as a click.
        /// </summary>
        IEnumerator WaitForSeconds(float duration)
        {
            yield return WaitForSecondsHelper.WaitRoutine(duration);
            OnContinueClick();
        }

        /// <summary>
        /// This transition offers no hint or tutorial target, and both methods return null rather
        /// than an empty sequence.
        /// </summary>
        public override GameObject GetHintTarget()
        {
            return null;
        }

        public override System.Collections.Generic.IEnumerable<GameObject> GetTutorialTargets()
        {
            return null;
        }
    }
}
