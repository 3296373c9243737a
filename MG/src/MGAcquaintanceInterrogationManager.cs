/*
 * Runs the interrogation game, keeping each suspect's reached dialogue number and correct-answer
 * count in a state object that is saved as JSON only in story mode. On start it restores saved
 * state or writes the four-entry default, pushes it into each SuspectInfo and checks for a win.
 * SuspectDialogueManager reports each finished interrogation through SetState. The game is won
 * once every suspect has at least one correct answer.
 */
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

public class MGAcquaintanceInterrogationManager : MgManager
{
    [SerializeField]
    private List<SuspectInfo> _suspectInfos;

    private MGAcquaintanceInterrogationController _stateController;

    #region State

    private void Start()
    {
        StartGame(true);

        _stateController = new MGAcquaintanceInterrogationController();
        // Saved state is read only in story mode; otherwise the start sound plays and the default
        // state is used.
        if (PlayerInfo.Instance.IsStoryMode && SaverAdapter.HasKey(_mgName))
        {
            _stateController = JsonConvert.DeserializeObject<MGAcquaintanceInterrogationController>(
                SaverAdapter.GetString(_mgName));
        }
        else
        {
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(CommonSounds.start_mmg);
            SetDefaultState();
            SaveState();
        }

        LoadGame();
        CheckWin();
    }

    public void SetState(int interrogationNumber, int passedDialogueNumber, int completedCorrectNumber)
    {
        // interrogationNumber indexes both lists, so with the default state it must lie between 0
        // and 3.
        _stateController.lastDialogues[interrogationNumber] = passedDialogueNumber;
        _stateController.correctAnswers[interrogationNumber] = completedCorrectNumber;
        SaveState();
        CheckWin();
    }

    protected override void SaveState()
    {
        if (PlayerInfo.Instance.IsStoryMode)
        {
            SaverAdapter.SetString(_mgName, JsonConvert.SerializeObject(_stateController));
            SaverAdapter.Save();
        }
    }

    protected override void SetDefaultState()
    {
        _stateController.lastDialogues = new List<int> { 0, 0, 0, 0 };
        _stateController.correctAnswers = new List<int> { 0, 0, 0, 0 };
    }

    protected override void LoadGame()
    {
        // Expects _suspectInfos to have at least as many entries as the saved lists.
        for (int i = 0; i < _stateController.lastDialogues.Count; i++)
        {
            _suspectInfos[i].SetProgress(_stateController.correctAnswers[i], _stateController.lastDialogues[i]);
        }
    }

    #endregion

    #region Debug

    public override void SkipMg()
    {
        LockController.Instance.Lock(this);
        foreach (var suspect in _suspectInfos)
        {
            suspect.Skip();
        }

        // Every counter is set to 3, the same values SuspectInfo.Skip shows.
        for (var i = 0; i < _stateController.lastDialogues.Count; i++)
        {
            _stateController.lastDialogues[i] = 3;
        }

        for (var i = 0; i < _stateController.correctAnswers.Count; i++)
        {
            _stateController.correctAnswers[i] = 3;
        }

        CheckWin();
    }

    public override void ResetMg()
    {
        LockController.Instance.Lock(this);
        foreach (var suspect in _suspectInfos)
        {
            suspect.ResetProgress();
            suspect.DialogueManager.gameObject.SetActive(false);
        }

        // Cancels a win still pending from CheckWin's four-second delay, so it cannot fire after
        // the reset.
        CancelInvoke(nameof(Win));
        SetDefaultState();
        SaveState();
        StartCoroutine(WaitResetDelay());
    }

    private IEnumerator WaitResetDelay()
    {
        yield return new WaitForSeconds(1f);
        LockController.Instance.UnLock(this);
    }

    #endregion

    protected override void CheckWin()
    {
        foreach (var answer in _stateController.correctAnswers)
        {
            if (answer < 1)
                return;
        }

        // Win runs after four seconds and releases the lock that SkipMg takes.
        Invoke(nameof(Win), 4f);
    }

    protected override void Win()
    {
        EndGame();
        LockController.Instance.UnLock(this);
    }
}
