using System.Collections.Generic;

/// <summary>
/// The interface as InterfaceController.MemoryzeState saved it, for RestoreState to bring back.
/// A struct, so the controller's field needs no construction.
/// </summary>
public struct InterfaceState
{
    public bool IsSaved { get; set; }
    public string Panel { get; set; }
    public List<string> Buttons { get; set; }
    public bool MenuButton { get; set; }
    public bool IsButtonsActive { get; set; }
}
