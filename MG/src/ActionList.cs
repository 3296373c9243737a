/*
 * Holds an inspector-edited list of ActionStep entries for one game object and answers the hint
 * system's questions about it. Load passes the list to Executor only when a SAVEACTION step is
 * present. IsDone checks completion either by the names stored in that step or by the game object
 * itself. IsHintable lazily finds and caches the nearest ZoneControllerBase parent and its name,
 * and GetHintTarget reads that cache, so IsHintable should run before GetHintTarget.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;

public class ActionList : MonoBehaviour, ISelfLoadingEvent, IHintable
{
    [SerializeField] private List<ActionStep> _actionSteps;
    protected ZoneControllerBase _hintableRoot;
    protected string _hintableRootName;
    protected bool _isHintableInited;
    protected string _hintableName;
    
    public List<ActionStep> ActionSteps
    {
        get => _actionSteps;
        set => _actionSteps = value;
    }

    public virtual void Load()
    {
        // Only whether a SAVEACTION step exists matters here; with none, Load does nothing.
        var steps = ActionSteps.Find((ActionStep step) => step.Steptype == STEPTYPE.SAVEACTION);
        
        if (steps != null)
        {
            Executor.Load(ActionSteps, gameObject);
        }
    }

    protected bool IsDone()
    {
        var steps = ActionSteps.Find((ActionStep step) => step.Steptype == STEPTYPE.SAVEACTION);
        
        // With the step's Bool set, completion is looked up by String2 and String1, in that order,
        // instead of by the game object.
        if (steps != null && steps.Bool)
        {
            return PlayerInfo.Instance.IsEventDone(steps.String2, steps.String1);
        }
        else
        {
            return PlayerInfo.Instance.IsEventDone(gameObject);
        }
    }

    public string GetName()
    {
        // Cached on the first call, so a later rename of the game object is not reflected.
        if (_hintableName == null)
        {
            _hintableName = gameObject.name;
        }

        return _hintableName;
    }

    public virtual bool IsHintable()
    {
        if (!_isHintableInited)
        {
            // The lookup runs once; includeInactive true lets an inactive parent zone still be
            // found, and with no zone the root name falls back to this object's name.
            _isHintableInited = true;
            _hintableRoot = GetComponentInParent<ZoneControllerBase>(true);
            _hintableRootName = _hintableRoot != null ? _hintableRoot.gameObject.name : GetName();   
        }
        
        // && binds tighter than ||: the branch is taken when the zone exists and is active, or
        // when there is no zone and this object is active in the hierarchy.
        if (_hintableRoot != null && _hintableRoot.gameObject.activeInHierarchy || _hintableRoot == null && gameObject.activeInHierarchy)
        {
            return gameObject.activeSelf && !PlayerInfo.Instance.IsEventDone(gameObject);
        }
        else
        {
            var zzRoot = _hintableRoot as ZZController;

            // Not hintable when the zone is a ZZController with an inactive Gate, or an
            // InvZoneController whose name has no complete match in the inventory; otherwise the
            // same activeSelf and done check applies.
            if ((zzRoot != null && !zzRoot.Gate.activeInHierarchy) ||
                (_hintableRoot is InvZoneController && Inventory.Instance.FindCompleteObjectInInventory(_hintableRootName) == null))
            {
                return false;
            }
            else
            {
                return gameObject.activeSelf && !PlayerInfo.Instance.IsEventDone(gameObject);
            }
        }
    }

    public virtual List<GameObject> GetHintTarget(ref bool isResetHint)
    {
        if (gameObject.activeInHierarchy)
        {
            // isResetHint is set only on this path; the other paths leave the caller's value as it
            // was.
            isResetHint = true;
            
            return new List<GameObject>() {gameObject};
        }
        else if (_hintableRoot == null)
        {
            // The cached root is null both when no zone exists and when IsHintable has not run
            // yet.
            Debug.LogWarning($"{GetType().Name}: {_hintableRootName} has no root and is inactive in hierarchy", gameObject);
            return null;
        }
        else
        {
            var zzRoot = _hintableRoot as ZZController;

            if (zzRoot != null)
            {
                return new List<GameObject>() {zzRoot.Gate};
            }
            else
            {
                // Any root that is not a ZZController is looked up in the inventory by the cached
                // root name.
                return new List<GameObject>(){Inventory.Instance.FindObjectInInventory(_hintableRootName)};
            }
        }
    }

    /// <summary>
    /// The base implementation returns a new empty list each call.
    /// </summary>
    public virtual List<string> GetObjectsBlockedByThis()
    {
        return new List<string>();
    }
}
