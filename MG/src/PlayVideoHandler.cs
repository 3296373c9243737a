/*
 * Queue handler that plays a clip with subtitles by key. When the clip finishes, the request's own
 * OnComplete runs first, and only then is the request marked done, which releases the queue.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Playables;
using UnityEngine.Video;
using VideoSystem;

public class PlayVideoHandler: InterfaceRequestHandler
{
    public override string Execute(UIRequest request)
    {
        var requestDetail = request as UIRequestVideo;

        VideoController.Instance.PlayClipWithSubtitles(
            requestDetail.ScriptableObjectKey,
            () =>
            {
                requestDetail.OnComplete.Invoke();
                request.SetDone();
            },null, requestDetail.IsNeedFadeIn);
        
        return null;
    }
}
