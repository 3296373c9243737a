/*
 * Queue handler that shows a new task by id in story mode and completes the request when the task
 * view reports back; in any other mode the request is completed without showing anything.
 */
using UnityEngine;

public class GlobalTaskHandler : InterfaceRequestHandler
{
    private GameTaskController _globalTask;
    public GlobalTaskHandler(GameTaskController globalTask)
    {
        _globalTask =  globalTask;
    }

    public override void Init()
    {
        _globalTask.Init();
    }

    public override string Execute(UIRequest request)
    {
        var stringDetail = request as UIRequestString;
        if (PlayerInfo.Instance.IsStoryMode)
        {
            InterfaceController.Instance.GetQueueSize();

            _globalTask.ShowNewTask(stringDetail.StringParam, () => request.SetDone());
        }
        else
        {
            request.SetDone();
        }
            
        return null;
    }
}
