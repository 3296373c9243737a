/*
 * Drives the escape-trap minigame as a list of stage objects, with only the current one active.
 * Progress is the current stage index plus a map from substage index to state for that stage. In
 * story mode both are saved as JSON after every change. A finished stage calls MoveToNextStage,
 * which locks input, waits, activates the next stage, clears the map and saves. Reaching index 3
 * wins.
 */
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

public class MgEscapeTrapController
{
    public int lastPassedStage;
    /// <summary>
    /// Keys are substage indices and values their saved state. The map is replaced with an empty
    /// one whenever a stage is passed.
    /// </summary>
    public Dictionary<int, int> stageSubstage { get; set; }
}
public class MgEscapeTrapManager : MgManager
{
    [SerializeField] private List<EscapeTrapStage> _mgStages;
    
    [SerializeField] private float stageChangeWaitTime = 3;
    private int _lastPassedStage;
    private MgEscapeTrapController _stateController;

    private void Start()
    {
        StartGame(true);

        _stateController = new MgEscapeTrapController();
        
        if (PlayerInfo.Instance.IsStoryMode && SaverAdapter.HasKey(_mgName))
            _stateController = JsonConvert.DeserializeObject<MgEscapeTrapController>(SaverAdapter.GetString(_mgName));
        else
        {
            AudioSystem.Instance.PlayEffectSound(CommonSounds.start_mmg);
            SetDefaultState();
            SaveState();
        }
        
        LoadGame();
        CheckWin();
    }

    public void MoveToNextStage()
    {
        // The lock is held through the whole delay and released at the end of StageDelay.
        LockController.Instance.Lock(this);
        
        StartCoroutine(StageDelay());
    }

    public void SetStageState(int subStage, int state)
    {
        // Inserts or overwrites, so repeated reports for one substage keep only the latest state.
        if (_stateController.stageSubstage.ContainsKey(subStage))
        {
            _stateController.stageSubstage[subStage] = state;
        }
        else
        {
            _stateController.stageSubstage.Add(subStage, state);
        }

        SaveState();
    }
    
    private void SetStagesActive(bool state)
    {
        foreach (var stage in _mgStages)
        {
            stage.gameObject.SetActive(state);
        }
    }
    
    private IEnumerator StageDelay()
    {
        yield return new WaitForSeconds(stageChangeWaitTime);
        
        SetStagesActive(false);

        _lastPassedStage++;
        // The substage map belongs to the stage being entered, so earlier entries are dropped.
        _stateController.stageSubstage = new Dictionary<int, int>();
        _stateController.lastPassedStage = _lastPassedStage;

        // Past the last stage nothing is activated, and CheckWin decides the win.
        if (_lastPassedStage < _mgStages.Count)
            _mgStages[_lastPassedStage].gameObject.SetActive(true);
        
        SaveState();
        CheckWin();
        
        LockController.Instance.UnLock(this);
    }
    
    protected override void SaveState()
    {
        if (!PlayerInfo.Instance.IsStoryMode) return;
        
        SaverAdapter.SetString(_mgName, JsonConvert.SerializeObject(_stateController));
        SaverAdapter.Save();
    }

    protected override void SetDefaultState()
    {
        _stateController.lastPassedStage = 0;
        _stateController.stageSubstage = new Dictionary<int, int>();
    }

    protected override void LoadGame()
    {
        _lastPassedStage = _stateController.lastPassedStage;

        SetStagesActive(false);

        // A saved index beyond the list leaves every stage hidden and skips loading.
        if (_lastPassedStage >= _mgStages.Count) return;
        
        var stage = _mgStages[_lastPassedStage];
        stage.gameObject.SetActive(true);
        
        stage.LoadStage(_stateController.stageSubstage);
    }

    public override void SkipMg()
    {
        LockController.Instance.Lock(this);

        // Clamps the index so skipping when every stage has passed completes the last stage rather
        // than reading past the list.
        if (_lastPassedStage > _mgStages.Count - 1) _lastPassedStage = _mgStages.Count - 1;
        
        _mgStages[_lastPassedStage].SetComplete();
    }

    public override void ResetMg()
    {
       _mgStages[_lastPassedStage].ResetStage();
    }

    protected override void CheckWin()
    {
        // The threshold is fixed at 3 whatever the list length; with three stages, passing the
        // third makes the index 3 and wins.
        if (_lastPassedStage < 3) return;
        
        Win();
    }

    protected override void Win()
    {
        EndGame();
    }
}
