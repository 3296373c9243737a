/*
 * Holds the serialized data for one hidden-object task: its name, the scene objects to find and
 * its completion effects, which can be shown with a finishing callback or loaded directly.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace HOSystem
{
    [Serializable]
    public class HOTask
    {
        public string TaskName;
        [NonSerialized]
        public string TaskNameLocalizedString;

        public List<GameObject> ListTaskGameObjects = new List<GameObject>();

        [SerializeField]
        private AdditionalHideEffectsList _completeEffectsList = new AdditionalHideEffectsList();

        public HOTask(string name)
        {
            this.TaskName = name;
            // Replaces the field's empty list with one empty slot, waiting for an object to be
            // assigned.
            ListTaskGameObjects = new List<GameObject> { null };
        }

        public void ShowCompleteEffects(MonoBehaviour monoBehaviour, Action functionEnd)
        {
            _completeEffectsList.Show(monoBehaviour, null, true, functionEnd);
        }

        public void LoadCompleteEffects()
        {
            _completeEffectsList.Load();
        }
    }
}
