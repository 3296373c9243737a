/*
 * Answer that runs its ActionSteps through Executor.Execute after the AnswerPlayerPrefs finishing
 * step. An empty list skips the call.
 */
using System.Collections.Generic;
using Galrelio.UIElements;
using UnityEngine;

#pragma warning disable 0414

namespace DialogueSystem.Data.Nodes.Answers
{
    [System.Serializable]
    [GenericObjectName("Player Prefs with Action")]
    public class AnswerWithAction : AnswerPlayerPrefs
    {
        /// <summary>
        /// Steps starts as an empty list, so FinishAnswer can read Count on a new instance.
        /// </summary>
        public AnswerWithAction()
        {
            Steps = new List<ActionStep>();
        }
        
        public List<ActionStep> Steps;

        public override void FinishAnswer()
        {
            base.FinishAnswer();
            
            if (Steps.Count == 0)
                return;
            
            Executor.Execute(Steps, null, null);
        }
    }
}
