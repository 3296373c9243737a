/*
 * Scene marker that raises the static OnActive event with itself every time it is enabled. It
 * exposes an activation type, a dialogue name and a save key built from the object and scene
 * names.
 */
using System;
using UnityEngine;

namespace Сompanion 
{
    public class CompanionActivator : MonoBehaviour
    {
        public static event Action<CompanionActivator> OnActive;

        [SerializeField] private CompanionActivationType _type;
        public CompanionActivationType Type
        {
            get => _type;
            private set => _type = value;
        }
        public string SaveKey
        {
            get => _saveKey;
            private set => _saveKey = value;
        }
        public string DialogueName 
        {
            get => _dialogueName;
            private set => _dialogueName = value;
        }

        private string _saveKey;
        [SerializeField] private string _dialogueName;

        private void Awake()
        {
            // Example: an object "Door" in scene "Hall" gets "Door_Hall". Two objects with the
            // same name in one scene share a key.
            _saveKey = gameObject.name + "_" + gameObject.scene.name;
        }

        private void OnEnable()
        {
            // Awake runs before the first OnEnable, so subscribers always receive an instance
            // whose key is already set.
            OnActive?.Invoke(this);
        }
    }
}
