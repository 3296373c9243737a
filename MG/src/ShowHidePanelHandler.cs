/*
 * Answers show and hide requests for the panels and keeps at most one visible. It remembers the
 * panel on screen and the one shown before it, and swaps them with a hide animation followed by a
 * show. It holds the global lock through each animated change and marks the request done in the
 * final callback, so the request completes only after the animation ends. A null return means
 * handled; a string return describes a failure.
 */
using UnityEngine;

//Handles all requests to Show/Hide InventoryButton with MGButton or HOButton
//Will swap current open Panel if needed
public class ShowHidePanelHandler : InterfaceRequestHandler
{
    //A InterfaceController panel that open with InventoryButton
    private Panels _panels;

    //A panel that is currently openned
    private UIController _activePanel;

    //A panel which was openned last time
    private UIController _lastPanel;

    public UIController GetActivePanel() => _activePanel;
    
    /// <summary>
    /// The inventory counts as visible at the start, so the first show of another panel hides it
    /// first.
    /// </summary>
    public ShowHidePanelHandler(Panels panels)
    {
        _panels = panels;
        _activePanel = _panels.Inventory;
        _lastPanel = _panels.Inventory;
    }

    public override string Execute(UIRequest request)
    {
        var shpRequest = request as UIRequestPanel;

        //Panels are never shown on these scenes
        if (shpRequest.State && SceneTransition.Instance != null)
        {
            var sceneName = SceneTransition.Instance.CurrentSceneName;

            // On these scenes a show request is marked done at once, without touching any panel or
            // calling OnComplete.
            if (sceneName == "MainMenu"
                || sceneName == "InitializationScene"
                || sceneName == "BonusRoom"
                || sceneName == "rm_credits"
                || sceneName == "rm_outro")
            {
                request.SetDone();
                return null;
            }
        }

        if (shpRequest.State)
        {
            return ShowPanel(shpRequest);
        }
        else
        {
            return HidePanel(shpRequest);
        }
    }

    //Switch active panel
    private string ShowPanel(UIRequestPanel request)
    {
        // An empty name re-shows the previous panel. Example: Inventory is active and Mg is
        // requested; _lastPanel becomes Inventory, Inventory hides and Mg shows. A later request
        // with no name targets Inventory and swaps back.
        var targetPanel = string.IsNullOrEmpty(request.PanelName)
            ? _lastPanel
            : _panels.GetPanelByName(request.PanelName);

        if (targetPanel != null)
        {
            if (_activePanel != null)
            {
                _lastPanel = _activePanel;
            }
            
            // The panel is already visible, so nothing animates and the request finishes at once;
            // _lastPanel has just been set to this same panel.
            if (_activePanel == targetPanel)
            {
                request.OnComplete?.Invoke();
                request.SetDone();
            }
            else if (_activePanel == null)
            {
                _activePanel = targetPanel;

                LockController.Instance.Lock(this);

                _activePanel.Show(() =>
                    {
                        request.OnComplete?.Invoke();
                        request.SetDone();
                        LockController.Instance.UnLock(this);
                    }
                );
            }
            else
            {
                LockController.Instance.Lock(this);

                // _activePanel switches to the target only inside the hide callback, so during the
                // hide it still names the old panel.
                _activePanel.Hide(() =>
                {
                    _activePanel = targetPanel;

                    _activePanel.Show(() =>
                        {
                            request.OnComplete?.Invoke();
                            request.SetDone();
                            LockController.Instance.UnLock(this);
                        }
                    );
                });
            }
        }
        else
        {
            // No panel was found, so this text goes back to the caller and no panel changes.
            return "ShowPanelHandler: InterfaceController does not contain panel " + request.PanelName;
        }
        
        return null;
    }

    //Hide active panel without replacing it by another one
    private string HidePanel(UIRequestPanel request)
    {
        if (_activePanel != null)
        {
            LockController.Instance.Lock(this);
            
            if (_activePanel != null)
            {
                _lastPanel = _activePanel;
            }
            
            _activePanel.Hide(() =>
                {
                    _activePanel = null;
                    request.OnComplete?.Invoke();
                    request.SetDone();
                    LockController.Instance.UnLock(this);
                }
            );
        }
        else
        {
            request.OnComplete?.Invoke();
            request.SetDone();
        }
        
        return null;
    }

    /// <summary>
    /// Snaps the visible panel off screen with no animation, no lock and no callback, and leaves no
    /// panel active. A later show with no name brings it back.
    /// </summary>
    public void HideImmediately()
    {
        if (_activePanel != null)
        {
            _lastPanel = _activePanel;
        }
        
        if (_activePanel == _panels.Inventory)
        {
            _panels.Inventory.HideImmediately();
        }
        else if (_activePanel == _panels.Mg)
        {
            _panels.Mg.HideImmediately();
        }
        else if (_activePanel == _panels.HoTask)
        {
            _panels.HoTask.HideImmediately();
        }
        else
        {
            _panels.HoItem.HideImmediately();
        }

        _activePanel = null;
    }
}
