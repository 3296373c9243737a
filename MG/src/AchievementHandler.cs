/*
 * Queue handler for achievement requests: it passes the request's achievement to the view
 * controller, which the constructor initializes once, and marks the request done at once.
 */
using UnityEngine;

public class AchievementHandler: InterfaceRequestHandler
{
    private AchievementsViewController _controller;

    public AchievementHandler(AchievementsViewController achievementController)
    {
        _controller = achievementController;  
        _controller.Init();
    }
    
    public override string Execute(UIRequest request)
    {
        var requestDetail = request as UIRequestAchievementData;
        _controller.ShowAchievement(requestDetail.Achievement);
            
        request.SetDone();
            
        return null;
    }
}
