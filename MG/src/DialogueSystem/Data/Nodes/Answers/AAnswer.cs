/*
 * Serializable base for a dialogue answer: localized text, the next dialogue node index (-1 by
 * default) and a list of dependencies. CheckDependencies passes only when every dependency passes.
 * FinishAnswer and ClearData are empty hooks for subclasses.
 */
using System;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Localization;

namespace DialogueSystem.Data.Nodes.Answers
{
    [Serializable]
    public abstract class AAnswer
    {
        public LocalizedString Text;

        /// <summary>
        /// If -1, return after answer
        /// </summary>
        public int NextDialogueNode;
        
        /// <summary>
        /// SerializeReference lets the array hold different ADependency subclasses. The constructor
        /// makes it empty, so CheckDependencies returns true until entries are added.
        /// </summary>
        [SerializeReference]
        [ShowIf("@Dependencies != null")]
        [ListDrawerSettings(DefaultExpandedState = true)]
        public Dependencies.ADependency[] Dependencies;
        /// <summary>
        /// Reports whether any dependencies are set; CheckDependencies does not read it.
        /// </summary>
        public bool UseDependency => Dependencies.Length > 0;

        protected AAnswer()
        {
            NextDialogueNode = -1;
            Dependencies = Array.Empty<Dependencies.ADependency>();
        }
        
        public virtual void FinishAnswer()
        {

        }

        public virtual void ClearData()
        {
            
        }
        
        /// <summary>
        /// Stops at the first failing dependency. An empty array returns true.
        /// </summary>
        public bool CheckDependencies()
        {
            foreach (var dependency in Dependencies)
            {
                if (!dependency.CheckDependency())
                    return false;
            }
            
            return true;
        }

        public int GetNextDialogueNodeIndex()
        {
            return NextDialogueNode;
        }
    }
}
