/*
 * A UI request that sets buttons by mode and state. ActiveButtons starts empty and is replaced
 * only when a list is passed in.
 */
using System.Collections.Generic;

public class UIRequestSetButtons : UIRequest
{
    public bool State;
    public SetButtonMode Mode;
    public List<string> ActiveButtons = new List<string>();
    public UIRequestSetButtons(string requestName, SetButtonMode mode, bool state, List<string> activeButtons = null) : base(requestName)
    {
        if (activeButtons != null) ActiveButtons = activeButtons;
        State = state;
        Mode = mode;
    }
}
