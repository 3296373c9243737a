/*
 * Queue handler that shows or hides the interface buttons from a bool request; the request is
 * marked done only when the buttons view calls back.
 */
using UnityEngine;

public class ButtonsVisibleHandler : InterfaceRequestHandler
{
    private ButtonsViewController _controller;

    public ButtonsVisibleHandler(ButtonsViewController buttonsController)
    {
        _controller = buttonsController;
        _controller.Init();
    }

    public override string Execute(UIRequest request)
    {
        var requestDetail = request as UIRequestBool;
        _controller.SetButtonsView(requestDetail.BoolParam, () => request.SetDone());
            
        return null;
    }
}
