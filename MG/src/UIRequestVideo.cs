/*
 * A UI request to play a video chosen by key, with an optional fade-in and a completion callback.
 */
using System;
using UnityEngine;

public class UIRequestVideo : UIRequest
{
    public string ScriptableObjectKey;
    public bool IsNeedFadeIn;
    public Action OnComplete;

    public UIRequestVideo(string requestName, string scriptableObjectKey, bool isNeedFadeIn, Action onComplete) : base(requestName)
    {
        IsNeedFadeIn = isNeedFadeIn;
        ScriptableObjectKey = scriptableObjectKey;
        OnComplete = onComplete;
    }

    /// <summary>
    /// Sets IsDone exactly as the base method does.
    /// </summary>
    public override void SetDone()
    {
        IsDone = true;
    }
}
