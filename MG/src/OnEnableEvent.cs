/*
 * Each activation, unless the object is tagged Action and already done, starts a coroutine on the
 * persistent Executor. The coroutine waits frame by frame while IsNeedWait holds, then runs
 * ActionSteps. Because Executor deactivates OnEnableEvent objects that have no available branch, a
 * later activation retries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class OnEnableEvent : ActionList, IDebuggable
{
    public event Action OnEnableEventComplete;

    [SerializeField]
    private bool _isWaitingForLoad;

    public virtual void OnEnable()
    {
        if (!gameObject.CompareTag("Action") || !IsDone())
            Executor.Instance.StartCoroutine(EnableObject());
    }

    protected virtual IEnumerator EnableObject()
    {
        while (IsNeedWait())
        {
            yield return null;
        }

        // The run is not yielded on, so this coroutine ends as soon as execution starts.
        Executor.Execute(ActionSteps, this.gameObject, OnEnableEventComplete);

        yield return null;
    }

    protected bool IsNeedWait()
    {
        return _isWaitingForLoad &&
               (SceneTransition.Instance.IsLoadingInProgress ||
                LocationController.Current == null ||
                LocationController.Current.AreaName != SceneTransition.Instance.CurrentSceneName ||
                LocationController.Current.IsLoading);
    }

    public override bool IsHintable()
    {
        if (!_isHintableInited)
        {
            _isHintableInited = true;
            _hintableRoot = GetComponentInParent<ZoneControllerBase>(true);
            _hintableRootName = _hintableRoot == null ? GetName() : _hintableRoot.gameObject.name;
        }

        if (_hintableRoot == null ||
            _hintableRoot is ZZController { Gate: { activeInHierarchy: true} } ||
            (_hintableRoot is InvZoneController &&
             Inventory.Instance.FindCompleteObjectInInventory(_hintableRootName) != null))
        {
            // Hintable only while some branch is available and the object's own event is not done.
            return gameObject.activeSelf && Executor.GetIndexOfAvailableStep(ActionSteps) > -1 &&
                   !PlayerInfo.Instance.IsEventDone(gameObject);
        }

        return false;
    }

    /// <summary>
    /// Collects String1 of every pending condition step, but only when one of them names a use_
    /// event whose inv_ item is not complete in inventory. For example, use_key_door checks
    /// inv_key. Otherwise the list is empty.
    /// </summary>
    public override List<string> GetObjectsBlockedByThis()
    {
        List<string> hintsBlockedByObject = new List<string>();
        List<ActionStep> actionsOnHints = new List<ActionStep>();
        actionsOnHints.AddRange(ActionSteps.FindAll(x => x.IsLogicStep() && !PlayerInfo.Instance.IsEventDone(x.String2, x.String1)));
        if (actionsOnHints.Exists(x => x.String1.StartsWith("use_") && Inventory.Instance.FindCompleteObjectInInventory("inv_" + x.String1.Split("_")[1]) == null))
        {
            foreach (var hints in actionsOnHints)
            {
                hintsBlockedByObject.Add(hints.String1);
            }
        }

        return hintsBlockedByObject;
    }
}
