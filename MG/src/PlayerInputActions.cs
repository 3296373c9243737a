using UnityEngine.InputSystem;

/// <summary>
/// The game's input actions (the class the Input System generates from the actions asset).
/// </summary>
public class PlayerInputActions
{
    public PlayerActions Player { get; } = new PlayerActions();

    public void Enable()
    {
        Player.AltEnter.Enable();
    }

    public class PlayerActions
    {
        /// <summary>
        /// Alt+Enter: toggles full screen.
        /// </summary>
        public InputAction AltEnter { get; } = new InputAction("AltEnter");
    }
}
