/*
 * A clickable on/off switch. A click flips State, an optional Light object mirrors it, and every
 * change raises OnStateChanged with the toggle itself, whether it came from a click or from
 * SetState.
 */
#region

using System;
using UnityEngine;
using UnityEngine.UI;

#endregion

namespace MG {
    // ReSharper disable once InconsistentNaming
    public class MmgEvilPumpkinsToggle : MonoBehaviour {
        public bool State;
        [SerializeField] private GameObject Light;

        public event Action<MmgEvilPumpkinsToggle> OnStateChanged;

        private void Awake() {
            // Needs a Button component on the same GameObject.
            GetComponent<Button>().onClick.AddListener(OnClick);
        }

        public void OnClick() {
            State = !State;
            if (Light) {
                Light.SetActive(State);
            }
            OnStateChanged?.Invoke(this);
        }

        /// <summary>
        /// Unlike a click, this sets a given value, yet it still raises the event, so listeners
        /// also react to restored states.
        /// </summary>
        public void SetState(bool state) {
            State = state;
            if (Light) {
                Light.SetActive(state);
            }
            OnStateChanged?.Invoke(this);
        }
    }
}
