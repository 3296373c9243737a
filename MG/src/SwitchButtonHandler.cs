/*
 * Shows or hides the buttons that ButtonsViewController.Init collected, matching each button
 * GameObject's name against the request's list, then completes the request at once.
 */
using System.Collections.Generic;
using UnityEngine;

//Handles all requests to Show/Hide buttons
public class SwitchButtonHandler : InterfaceRequestHandler
{
    private ButtonsViewController _controller = null;

    public SwitchButtonHandler(ButtonsViewController buttonsController)
    {
        _controller = buttonsController;
    }

    public override string Execute(UIRequest request)
    {
        var ssbRequest = request as UIRequestSetButtons;

        if (ssbRequest.Mode == SetButtonMode.Additive)
        {
            AdditiveMode(ssbRequest.State, ssbRequest.ActiveButtons);
        }
        else
        {
            OverrideMode(ssbRequest.State, ssbRequest.ActiveButtons);
        }

        request.SetDone();

        return null;
    }

    //Adds State to toggled Buttons
    private void AdditiveMode(bool state, List<string> buttons)
    {
        // Example with buttons A, B and C, list [A] and state false: A hides, while B and C keep
        // their current state.
        foreach (var button in _controller.Buttons)
        {
            if (buttons.FindIndex(x => x == button.name) > -1)
            {
                button.SetActive(state);
            }
        }
    }

    //Clears current buttons
    private void OverrideMode(bool state, List<string> buttons)
    {
        foreach (var button in _controller.Buttons)
        {
            // With list [A], A becomes active and B and C inactive.
            button.SetActive(buttons.FindIndex(x => x == button.name) > -1);
        }
    }
}
