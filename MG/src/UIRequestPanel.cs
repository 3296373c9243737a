/*
 * A UI request naming a panel, the state to set it to, and an optional completion callback that
 * defaults to null.
 */
using System;
using UnityEngine;

public class UIRequestPanel : UIRequest
{
    public string PanelName;
    public bool State;
    public Action OnComplete;
    public UIRequestPanel(string requestName, string panelName, bool state, Action onComplete = null) : base(requestName)
    {
        PanelName = panelName;
        State = state;
        OnComplete = onComplete;
    }
}
