/*
 * Applies when the inventory reports a complex item with a gate. It stops a sliding inventory
 * panel, registers that item as a hint with _overInterface, and starts the animation from the
 * scroll callback.
 */
using UnityEngine;

namespace HintSystem
{
    public class ComplexInvWithGateHandler : HintBehaviour
    {
        public override bool Condition()
        {
            return Inventory.Instance.IsThereAnyComplexInvWithGate() != null;
        }

        public override bool Behaviour()
        {
            CloseNotes();
            var gate = Inventory.Instance.IsThereAnyComplexInvWithGate();
            if (InterfaceController.Instance.Panels.Inventory.IsSliding)
            {
                InterfaceController.Instance.Panels.Inventory.CoroutinesHandler(false);
            }
            _addNewHint?.Invoke(gate, _overInterface);
            // The animation starts only when ScrollForHint invokes the callback, not straight
            // after the hint is added.
            Inventory.Instance.ScrollForHint(gate, ()=> { _startAnimation?.Invoke(); });
            return false;
        }
    }
}
