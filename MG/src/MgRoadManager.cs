/*
 * Manages a road minigame by keeping a record of which rows and columns are removed. It saves that
 * record as JSON in story mode and passes it to the child MgRoadMapController. Changes reported by
 * the controller update the record and save it at once. Controller events also trigger a win or a
 * reset. Skipping and resetting both end the controller's stage, write a new state, save it and
 * begin the stage again.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

public class MgRoadManager : MgManager
{
    [Serializable]
    public class MgState
    {
        /// <summary>
        /// One flag per row, where true means the row is removed. The controller fills this array
        /// and sets its length.
        /// </summary>
        public bool[] RowsState = null;
        public bool[] ColsState = null;
    }

    private MgState _state;
    private MgRoadMapController _mgRoadMapController;

    private void Awake()
    {
        _mgRoadMapController = GetComponentInChildren<MgRoadMapController>();
        // The handlers write into _state, which Start creates before the stage begins.
        _mgRoadMapController.OnRowChanged += OnRowChanged;
        _mgRoadMapController.OnColumnChanged += OnColumnChanged;
        _mgRoadMapController.OnWin += Win;
        _mgRoadMapController.OnFail += ResetMg;
    }

    void OnColumnChanged(int column, bool isRemoved)
    {
        // Each single change is saved right away, so the record matches the board after every
        // move.
        _state.ColsState[column] = isRemoved;
        SaveState();
    }

    void OnRowChanged(int row, bool isRemoved)
    {
        _state.RowsState[row] = isRemoved;
        SaveState();
    }

    private void Start()
    {
        StartGame(true);
        // A saved record is used only in story mode. Otherwise the start sound plays and a fresh
        // default state is written.
        if (PlayerInfo.Instance.IsStoryMode && SaverAdapter.HasKey(_mgName))
        {
            _state = JsonConvert.DeserializeObject<MgState>(SaverAdapter.GetString(_mgName));
        } else {
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(CommonSounds.start_mmg);
            SetDefaultState();
            SaveState();
        }
        _mgRoadMapController.SetState(_state);
        LoadGame();
        // Checked immediately, so a loaded record that is already solved finishes the game
        // straight away.
        CheckWin();
    }

    protected override void SaveState()
    {
        // Outside story mode nothing is saved.
        if (PlayerInfo.Instance.IsStoryMode)
        {
            SaverAdapter.SetString(_mgName, JsonConvert.SerializeObject(_state));
            SaverAdapter.Save();
        }
    }

    protected override void SetDefaultState()
    {
        _state = new MgState();
        _mgRoadMapController.WriteDefaultsToState(_state);
    }

    protected override void LoadGame()
    {
        _mgRoadMapController.BeginStage();
    }

    public override void SkipMg()
    {
        // This callback never unlocks. Win is what releases a lock held by this manager.
        LockController.Instance.Lock(this);
        _mgRoadMapController.EndStage(() =>
        {
            _mgRoadMapController.WriteSkipToState(_state);
            SaveState();
            _mgRoadMapController.SetState(_state);
            _mgRoadMapController.BeginStage();
        });
    }

    public override void ResetMg()
    {
        LockController.Instance.Lock(this);
        _mgRoadMapController.EndStage(() =>
        {
            // Reuses the same state object, overwriting it with the defaults before it is saved
            // and applied.
            _mgRoadMapController.WriteDefaultsToState(_state);
            SaveState();
            _mgRoadMapController.SetState(_state);
            _mgRoadMapController.BeginStage();
            LockController.Instance.UnLock(this);
        });
    }

    protected override void CheckWin()
    {
        if (!_mgRoadMapController.IsWin)
        {
            return;
        }
        Win();
    }

    protected override void Win()
    {
        // Releases any lock taken by SkipMg or ResetMg before the game ends.
        LockController.Instance.UnLock(this);
        EndGame();
    }
}
