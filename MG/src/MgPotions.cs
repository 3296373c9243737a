/*
 * Drives a sequence of antidote stages that share one MgAntidotepreparationStateController, sized
 * by each stage's RightOrder count. On enable it restores saved progress in story mode or starts
 * fresh, initialises every stage with the shared state and SaveState, shows only the current stage
 * and loads it. SaveState writes the state in story mode and then calls CheckWin. Each save a
 * stage makes therefore also checks whether the current stage is complete, moves on to the next
 * stage, and ends the game after the last.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = System.Object;

public class MgPotions : MgManager
{
    [SerializeField] private List<MgStage> _stages = new List<MgStage>();

    private MgAntidotepreparationStateController _stateController;

    [SerializeField] bool _blockMap;


    private void OnEnable()
    {
        StartGame(_blockMap);

        // Each stage is cast to MgAntidotepreparationStage, so every entry must be one; with two
        // stages of 3 and 2 lists, the state holds 5 flags.
        int[] stageSizes = new int[_stages.Count];

        for (int i = 0; i < _stages.Count; i++)
        {
            stageSizes[i] = (_stages[i] as MgAntidotepreparationStage).RightOrder.Count;
        }

        _stateController = new MgAntidotepreparationStateController(stageSizes);

        if (PlayerInfo.Instance.IsStoryMode && SaverAdapter.HasKey(_mgName))
        {
            _stateController = JsonConvert.DeserializeObject<MgAntidotepreparationStateController>(SaverAdapter.GetString(_mgName));

            for (int i = 0; i < _stages.Count; i++)
            {
                _stages[i].Init(i, _stateController, SaveState);
            }
        }
        else
        {
            for (int i = 0; i < _stages.Count; i++)
            {
                _stages[i].Init(i, _stateController, SaveState);
            }

            StaticInstance<AudioSystem>.Instance.PlayEffectSound(CommonSounds.start_mmg);
            // A fresh start resets only the current stage, index 0, before the first save.
            SetDefaultState();
            SaveState();
        }

        // Stages are initialised before LoadGame activates them, because their OnEnable reads the
        // state that Init assigns.
        LoadGame();

        CheckWin();
    }
    private void OnDisable()
    {
        for (int i = 0; i < _stages.Count; i++)
        {
            _stages[i].OnStageWin -= CheckWin;
        }
    }

    protected override void SetDefaultState()
    {
        _stages[_stateController.CurrentState].SetDefaultState();
    }
    protected override void SaveState()
    {
        if (PlayerInfo.Instance.IsStoryMode)
        {
            SaverAdapter.SetString(_mgName, JsonConvert.SerializeObject(_stateController));
            SaverAdapter.Save();
        }

        CheckWin();
    }

    protected override void CheckWin()
    {
        if (_stages[_stateController.CurrentState].IsCompleted())
        {
            if (_stateController.CurrentState == _stages.Count - 1)
            {
                Win();
            }
            else
            {
                // Advancing hides the finished stage and updates (in story mode also saves) the new
                // index before showing the next one, so its OnEnable sees the updated index.
                _stages[_stateController.CurrentState].gameObject.SetActive(false);
                _stateController.CurrentState++;
                if (PlayerInfo.Instance.IsStoryMode)
                {
                    SaverAdapter.SetString(_mgName, JsonConvert.SerializeObject(_stateController));
                    SaverAdapter.Save();
                }
                _stages[_stateController.CurrentState].gameObject.SetActive(true);
            }
        }
    }
    protected override void Win()
    {
        EndGame();
    }

    public override void ResetMg()
    {
        _stages[_stateController.CurrentState].Reset();
    }

    public override void SkipMg()
    {
        _stages[_stateController.CurrentState].Skip();
    }
    protected override void LoadGame()
    {
        for (int i = 0; i < _stages.Count; i++)
        {
            _stages[i].gameObject.SetActive(i == _stateController.CurrentState);
        }

        _stages[_stateController.CurrentState].Load();
    }
}
