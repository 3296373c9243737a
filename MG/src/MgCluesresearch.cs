/*
 * Drives a vertical chain of CluesresearchStage objects, keeping one StateController with each
 * stage's trash positions and found traces plus the current stage index. LoadGame restores it from
 * SaverAdapter as JSON in story mode or builds defaults, then hands each stage its slice, and
 * stages report changes back through SetState. ChangeStage advances the index, ends the game after
 * the last stage, and slides this object 768 units down per stage, carrying _getEvents along.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Newtonsoft.Json;
using UnityEngine;

public class MgCluesresearch : MgManager
{
    /// <summary>
    /// When set, the container also slides after the last stage is won, revealing one more screen.
    /// </summary>
    [SerializeField] private bool _hasLastCustomStage;
    /// <summary>
    /// When set, SkipMg jumps straight to the last stage instead of advancing by one.
    /// </summary>
    [SerializeField] private bool _skipAllStagesAtOnce;
    [SerializeField] protected List<CluesresearchStage> _cluesresearchStages;

    /// <summary>
    /// Optional object moved by the same offset as this one during stage changes.
    /// </summary>
    [SerializeField] private GameObject _getEvents;
    private StateController _stateController;
    

    private void Start()
    {
        StartGame();
        LoadGame();
        CheckWin();
    }

    protected override void SetDefaultState()
    {
        // Rebuilds every stage's default arrays and sets Stage to 0. Callers decide whether to
        // save.
        _stateController.State = new int[_cluesresearchStages.Count][];
        _stateController.Traces = new bool[_cluesresearchStages.Count][];

        for (int i = 0; i < _cluesresearchStages.Count; i++)
        {
            (int[] stageState, bool[] traces) = _cluesresearchStages[i].GetDefaultState();
            _stateController.State[i] = stageState;
            _stateController.Traces[i] = traces;
        }

        _stateController.Stage = 0;
    }

    protected override void LoadGame()
    {
        _stateController = new StateController();
        // Saved data is read only in story mode. Otherwise defaults are built and saved, and
        // SaveState itself writes only in story mode.
        if (PlayerInfo.Instance.IsStoryMode && SaverAdapter.HasKey(_mgName))
        {
            _stateController = JsonConvert.DeserializeObject<StateController>(SaverAdapter.GetString(_mgName));
            // Restores the container offset: at stage 2 it sits at y = -1536.
            transform.position = new Vector3(0, -768 * _stateController.Stage, 0);

            if (_getEvents != null)
            {
                _getEvents.transform.position = _getEvents.transform.position + new Vector3(0, -768 * _stateController.Stage, 0);
            }
        }
        else
        {
            SetDefaultState();
            SaveState();
        }

        // Each stage gets the controller's own arrays, not copies, so a stage's in-place edits go
        // straight into the state that SaveState writes.
        for (int i = 0; i < _cluesresearchStages.Count; i++)
        {
            CluesresearchStage stage = _cluesresearchStages[i];
            CluesresearchStage.StageState state = new CluesresearchStage.StageState();
            state.State = _stateController.State[i];
            state.Traces = _stateController.Traces[i];
            stage.SetState(state);
        }
    }

    /// <summary>
    /// Files the arrays under the current Stage index, not under the caller's own index, then
    /// saves.
    /// </summary>
    public void SetState(CluesresearchStage.StageState stageState)
    {
        int stage = _stateController.Stage;
        _stateController.State[stage] = stageState.State;
        _stateController.Traces[stage] = stageState.Traces;
        SaveState();
    }

    protected override void SaveState()
    {
        if (PlayerInfo.Instance.IsStoryMode)
        {
            SaverAdapter.SetString(_mgName, JsonConvert.SerializeObject(_stateController));
            SaverAdapter.Save();
        }
    }

    public override void SkipMg()
    {
        // Example with three stages at stage 0: Stage becomes 2, the container shifts by minus
        // that stage's world y, and then ChangeStage raises Stage to 3 and wins.
        if (_skipAllStagesAtOnce && _stateController.Stage < _cluesresearchStages.Count - 1)
        {
            _stateController.Stage = _cluesresearchStages.Count - 1;
            CluesresearchStage stage = _cluesresearchStages[_stateController.Stage];
            StartCoroutine(ChangeStageCoroutine(transform.position + new Vector3(0, -1 * stage.transform.position.y, 0), ChangeStage));
            return;
        }

        ChangeStage();
    }

    public override void ResetMg()
    {
        // Resets every stage's progress but keeps the current stage index.
        int curStage = _stateController.Stage;
        SetDefaultState();
        _stateController.Stage = curStage;
        SaveState();

        for (int i = 0; i < _cluesresearchStages.Count; i++)
        {
            CluesresearchStage stage = _cluesresearchStages[i];
            CluesresearchStage.StageState state = new CluesresearchStage.StageState();
            state.State = _stateController.State[i];
            state.Traces = _stateController.Traces[i];
            stage.SetState(state);
        }
    }

    protected override void CheckWin()
    {
    }

    protected override void Win()
    {
        EndGame();
    }

    /// <summary>
    /// Speed is the full distance per second, so a change lasts about one second. The lock is held
    /// until arrival, and onComplete runs after it is released.
    /// </summary>
    IEnumerator ChangeStageCoroutine(Vector3 destination, Action onComplete = null)
    {
        LockController.Instance.Lock(this);
        Vector3 start = transform.position;
        Vector3 getEventsEnd = Vector3.zero;
        if (_getEvents != null)
        {
            getEventsEnd = _getEvents.transform.position + destination - start;
        }

        float distance = Vector2.Distance(start, destination);
        while (transform.position != destination)
        {
            transform.position = Vector2.MoveTowards(transform.position, destination, distance * 1 * Time.deltaTime);
            if (_getEvents != null)
            {
                _getEvents.transform.position = Vector2.MoveTowards(_getEvents.transform.position, getEventsEnd,
                    distance * 1 * Time.deltaTime);
            }

            yield return null;
        }

        transform.position = destination;
        LockController.Instance.UnLock(this);
        onComplete?.Invoke();
    }
    

    public void ChangeStage()
    {
        // Once Stage has reached the stage count, further calls return here, so Win is not raised
        // again.
        if (_stateController.Stage >= _cluesresearchStages.Count)
        {
            return;
        }

        _stateController.Stage++;
        // Stage equal to the stage count means all stages are done. Win then calls EndGame before
        // the new index is saved.
        bool win = _stateController.Stage >= _cluesresearchStages.Count;
        if (win)
        {
            Win();
        }

        SaveState();

        // After a win the container slides only when a custom last stage exists. With two stages,
        // advancing from 1 to 2 wins, and only with _hasLastCustomStage does it move a further 768
        // units.
        if (!_hasLastCustomStage & win)
        {
            return;
        }

        StartCoroutine(ChangeStageCoroutine(transform.position + new Vector3(0, -768, 0)));
    }

    /// <summary>
    /// Serialized as JSON: State[stage][trash] holds point ids, Traces[stage][trace] holds found
    /// flags, and Stage is the current index, which equals the stage count once won.
    /// </summary>
    public class StateController
    {
        public int[][] State;
        public bool[][] Traces;
        public int Stage;
    }
}
