/*
 * Suspends a coroutine until the current pointer is pressed.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace Raldator.MergeDice
{
    public class WaitForInput : CustomYieldInstruction
    {
        public override bool keepWaiting => !Pointer.current.press.isPressed;
    }
}
