/*
 * Runs a stage built from an ordered list of action lists that the player triggers through click,
 * drop and enable zones. Each zone's save event marks that list's position as done in the shared
 * state controller and calls the manager's save callback. CheckWin then wins when every position
 * is done, or resets through _loseSteps when positions are done out of order. Load waits for the
 * current location to finish loading, then replays the done lists and resets the rest.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MgAntidotepreparationPotionStage : MgAntidotepreparationStage
{
    [SerializeField] private List<ActionList> _eventsAfterShouldCheck;
    [SerializeField] private List<Collider2D> _colliders = new List<Collider2D>();
    [SerializeField] private List<ActionStep> _loseSteps;
    [SerializeField] bool _resetOnWrongAction;

    public List<ActionStep> LoseSteps { get => _loseSteps; set => _loseSteps = value; }

    private List<bool> _startState = new List<bool>();

    private MgAntidotepreparationStateController _state;

    private Animator _animator;
    private bool _isSkipAnimationPlaying;

    private void OnEnable()
    {
        InterfaceController.Instance.Panels.Mg.SetMgInfo(_mgStageInfo);

        // Re-evaluates on showing if wrong actions reset the stage, or if this stage's flag at the
        // last stage size minus one is set.
        if (_resetOnWrongAction
            || _state.IsDone(_index, _state.StateSizes[_state.StateSizes.Length - 1] - 1))
        {
            CheckWin();
        }
    }

    public override void Init(int index, MgStageStateController state, Action saveState)
    {
        _index = index;
        _state = state as MgAntidotepreparationStateController;
        _saveState = saveState;

        _animator = GetComponent<Animator>();

        // Each zone type is subscribed separately, and each list's initial active flag is stored
        // at the same index so SetDefaultState can restore it.
        for (int i = 0; i < _rightOrder.Count; i++)
        {
            if (_rightOrder[i] is ClickZone)
            {
                (_rightOrder[i] as ClickZone).OnSaveEvent += OnEventDone;
            }
            else if (_rightOrder[i] is DropZone)
            {
                (_rightOrder[i] as DropZone).OnSaveEvent += OnEventDone;
            }
            else if (_rightOrder[i] is EnableZone)
            {
                (_rightOrder[i] as EnableZone).OnSaveEvent += OnEventDone;
            }

            _startState.Add(_rightOrder[i].gameObject.activeSelf);
        }
    }

    private void OnEventDone(ActionList eventList)
    {
        // The flag is set before any check, so the checks below already see this event as done.
        Save(eventList);

        // A list named in _eventsAfterShouldCheck resets the stage when any list before it in
        // _rightOrder is not yet done.
        if (_eventsAfterShouldCheck.Find(x => x == eventList)
            && !IsEventsBeforeDone(eventList))
        {
            Reset();
        }
        else if (_resetOnWrongAction || eventList == _rightOrder[_rightOrder.Count - 1])
        {
            CheckWin();
        }
    }

    public override void SetDefaultState()
    {
        _state.Clear(_index);

        for (int i = 0; i < _rightOrder.Count; i++)
        {
            _rightOrder[i].gameObject.SetActive(_startState[i]);
        }

        Save();
    }

    public override void Reset()
    {
        // The lose steps play first; defaults, the animator rebind and the reload happen only once
        // they finish.
        Executor.Execute(_loseSteps, null, () =>
        {
            SetDefaultState();
            _animator.Rebind();
            Load();
        });
    }

    public override void Skip()
    {
        StartCoroutine(SkipAnimation());
    }

    private bool IsEventsBeforeDone(ActionList eventList)
    {
        // Stops at eventList's position, so eventList must be in _rightOrder.
        int i = 0;
        while (_rightOrder[i] != eventList)
        {
            if (!_state.IsDone(_index, i))
            {
                return false;
            }
            i++;
        }

        return true;
    }

    protected override void CheckWin()
    {
        bool hasNoWin = false;
        bool hasSomeWin = false;
        
        // Done flags must form an unbroken run from the start: [done, not, done] resets at the
        // third flag, [done, done, not] neither wins nor resets, and all done wins.
        if (_resetOnWrongAction) 
        {
            for (int i = 0; i < _rightOrder.Count; i++)
            {
                if (!_state.IsDone(_index, i)
                    && !hasNoWin)
                {
                    hasNoWin = true;
                }
                else if(_state.IsDone(_index, i) && hasNoWin)
                {
                    Reset();
                    return;
                }
            }
            if (!hasNoWin)
            {
                Win();
            }
        }
        else
        {
            // Order is ignored here: all done wins, a mix such as [done, not] resets, and none
            // done does nothing.
            for (int i = 0; i < _rightOrder.Count; i++)
            {
                if (_state.IsDone(_index, i))
                {
                    hasSomeWin = true;
                }
                else
                {
                    hasNoWin = true;
                }
            }
            if (hasSomeWin && !hasNoWin)
            {
                Win();
            }
            else if (hasSomeWin && hasNoWin)
            {
                Reset();
            }
        }
    }

    protected override void Win()
    {
        _winEvent.SetActive(true);
        base.Win();
    }

    protected override void Save()
    {
        _saveState();
    }

    protected void Save(ActionList eventList)
    {
        _state.SetDone(_index, _rightOrder.FindIndex(x => x == eventList));
        _saveState();
    }

    public override void Load()
    {
        StartCoroutine(WaitForLocationLoaded(LoadEvents));
    }

    public override bool IsCompleted()
    {
        for (int i = 0; i < _rightOrder.Count; i++)
        {
            if (!_state.IsDone(_index, i))
            {
                return false;
            }
        }

        return true;
    }

    private IEnumerator WaitForLocationLoaded(Action onComplete)
    {
        // With no current location the callback runs at once.
        if(LocationController.Current != null)
        {
            yield return new WaitWhile(() => LocationController.Current.IsLoading);
        }

        onComplete();
    }

    private void LoadEvents()
    {
        for (int i = 0; i < _rightOrder.Count; i++)
        {
            // Steps are copied into a new list so that RemoveAll below leaves the action list's
            // own steps intact.
            List<ActionStep> steps = new List<ActionStep>();

            steps.AddRange(_rightOrder[i].ActionSteps);

            if (_state.IsDone(_index, i))
            {
                Executor.Load(steps);
            }
        }
        // This second pass, from last to first, resets the steps of lists not yet done and skips
        // animation steps.
        for (int i = _rightOrder.Count - 1; i > -1; i--)
        {
            List<ActionStep> steps = new List<ActionStep>();

            steps.AddRange(_rightOrder[i].ActionSteps);
            steps.RemoveAll(x => x.Steptype == STEPTYPE.PLAYANIMATION);
            if (!_state.IsDone(_index, i))
            {
                foreach (ActionStep step in steps)
                {
                    Executor.ResetStep(step);
                }
            }
 
        }
    }

    private IEnumerator SkipAnimation()
    {
        for (int i = 0; i < _rightOrder.Count; i++)
        {
            if (!_state.IsDone(_index, i))
            {
                // Each pending list plays to completion, signalled by the executor callback,
                // before the next one begins.
                _isSkipAnimationPlaying = true;
                Executor.Execute(_rightOrder[i].ActionSteps, _rightOrder[i].gameObject, () => _isSkipAnimationPlaying = false);
                yield return new WaitWhile(() => _isSkipAnimationPlaying == true);
            }

            // Every position is marked done, including ones already done, before a single save and
            // win check.
            _state.SetDone(_index, i);
        }
        _saveState();
        CheckWin();
    }
}
