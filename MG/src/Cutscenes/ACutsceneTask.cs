/*
 * Serializable base for a cutscene step that is loaded, run with a completion callback, or
 * skipped.
 */
using System;
using Galrelio.UIElements;
using UnityEngine;

namespace Cutscenes
{
    [Serializable]
    public abstract class ACutsceneTask
    {
        public abstract void Execute(Action onComplete);
        
        public abstract void Load();
        public abstract void Skip();
    }
}
