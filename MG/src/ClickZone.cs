/*
 * Two components run their action list when triggered: ClickZone on a pointer press, and
 * EnableZone each time its object is enabled. Each then raises OnSaveEvent with itself once its
 * SaveEvent callback runs.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class ClickZone : ActionList, IPointerDownHandler
{
    public event Action OnClickEventComplete;
    public event Action<ClickZone> OnSaveEvent;

    public virtual void OnPointerDown(PointerEventData eventData)
    {
        // SaveEvent is subscribed first so that the delegate handed to Execute as the callback
        // already includes it.
        OnClickEventComplete += SaveEvent;

        Executor.Execute(ActionSteps, null, OnClickEventComplete);
    }

    private void SaveEvent()
    {
        OnSaveEvent?.Invoke(this);
        OnClickEventComplete -= SaveEvent;
    }
}

public class EnableZone : ActionList
{
    public event Action OnEnableEventComplete;
    public event Action<EnableZone> OnSaveEvent;

    void OnEnable()
    {
        OnEnableEventComplete += SaveEvent;

        Executor.Execute(ActionSteps, gameObject, OnEnableEventComplete);
    }

    private void SaveEvent()
    {
        OnSaveEvent?.Invoke(this);
        OnEnableEventComplete -= SaveEvent;
    }
}
