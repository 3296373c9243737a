/*
 * Applies the serialized button state to the phone manager, which saves it and updates the button.
 */
using UnityEngine;

namespace ProjectsFeatures.IHH
{
    internal sealed class IHHPhoneStateSetter : MonoBehaviour
    {
        [SerializeField] private IHHPhoneManager.ButtonState _state;

        public void SetState()
        {
            IHHPhoneManager.Instance.SetButtonState(_state);
        }
    }
}
