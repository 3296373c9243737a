/*
 * Queue handler that switches scene by name and completes the request through the transition's
 * callback.
 */
using UnityEngine;

public class GoToSceneHandler: InterfaceRequestHandler
{
    public override string Execute(UIRequest request)
    {
        var stringDetail = request as UIRequestString;
        SceneTransition.SwitchToScene(stringDetail.StringParam, request.SetDone);
        return null;
    }
}
