/*
 * Queue handler that shows or hides the bbt box and completes the request immediately, without
 * waiting for the fade, so later requests can start while the box is still animating. Its Init
 * forwards to BbtController.Init.
 */
using UnityEngine;

public class ShowBbtHandler: InterfaceRequestHandler
{
    private BbtController _bbt;

    public ShowBbtHandler(BbtController bbt)
    {
        _bbt = bbt;
    }
    
    public override void Init()
    {
        _bbt.Init();
    }

    public override string Execute(UIRequest request)
    {
        var requestDetail = request as UIRequestBbt;

        if (requestDetail.State)
        {
            _bbt.ShowBbt(requestDetail.Key, requestDetail.Table, requestDetail.IsVoiceBbt);
        }
        else
        {
            _bbt.HideBbt();
        }
        
        request.SetDone();

        return null;
    }
}
