/*
 * Queue handler that sets the settings button's active state from a bool request and completes the
 * request at once, so the queue moves on next frame.
 */
using UnityEngine;

public class MenuButtonVisibleHandler: InterfaceRequestHandler
{
    private GameObject _menuButton;

    public MenuButtonVisibleHandler(GameObject menuButton)
    {
        _menuButton = menuButton;
    }
    
    public override string Execute(UIRequest request)
    {
        var requestDetail = request as UIRequestBool;
        _menuButton.SetActive(requestDetail.BoolParam);
        request.SetDone();
        return null;
    }
}
