/*
 * Runs a find-the-clues interactive in which each object in _objectsToClick is a clue. The saved
 * state holds one int per clue: 0 for unfound and 1 for found. Clicks go through ClickNumber,
 * which marks the clue, updates the remaining-count text, saves, and plays the clue's steps; the
 * win is checked only after those steps finish. LoadState rebuilds the count and replays the steps
 * of found clues through Executor.Load.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Interactives;

[Obsolete]
public class InteractiveFindClues : InteractiveWithState<InteractiveFindClues.State>
{
    [SerializeField] private List<GameObject> _objectsToClick;
    [SerializeField] private List<ActionStep> _wrongClickSteps;
    [SerializeField] private List<ActionStep> _wonInteractiveSteps;
    [SerializeField] private TextMeshProUGUI _objectsToFindNumberTextOjbect;

    private int _objectsLeft;

    public override List<GameObject> GetHintObject()
    {
        List<GameObject> hintObjects = new List<GameObject>();

        // Points at the first unfound clue; when all are found no hint object is returned.
        int firstUnfound = Array.IndexOf(_state.ObjectsState, 0);
        if (firstUnfound != -1)
        {
            hintObjects.Add(_objectsToClick[firstUnfound]);
        }

        return hintObjects;
    }

    protected override State GetDefaultState()
    {
        State state = new State();
        // All entries start at 0, so a fresh state has every clue unfound.
        state.ObjectsState = new int[_objectsToClick.Count];

        return state;
    }

    protected override void LoadState()
    {
        _objectsLeft = _objectsToClick.Count;

        // The count runs down from the total, and found clues are replayed from last to first.
        // With saved states [1,0,1] the counter ends at 1, and clues 2 and 0 are replayed.
        for (int i = _objectsLeft - 1; i > -1; i--)
        {
            if (_state.ObjectsState[i] == 1)
            {
                _objectsLeft--;
                Executor.Load(_objectsToClick[i].GetComponent<ActionList>().ActionSteps, null);
            }
        }

        UpdateObjectsToFindAmount();
    }

    protected override bool CheckWin()
    {
        // True when no clue is still 0; with an empty clue list this is true at once.
        return !Array.Exists(_state.ObjectsState, n => n == 0);
    }

    protected override void Win()
    {
        Executor.Execute(_wonInteractiveSteps, null, () =>
        {
            _winAction.SetActive(true);
        });
    }

    public void ClickNumber(GameObject number)
    {
        int index = _objectsToClick.IndexOf(number);

        // Any object not in the list counts as a wrong click and runs _wrongClickSteps.
        if (index != -1)
        {
            // Clicking an already found clue again does nothing.
            if (_state.ObjectsState[index] == 1)
            {
                return;
            }

            _state.ObjectsState[index] = 1;
            _objectsLeft--;
            UpdateObjectsToFindAmount();
            // State is saved before the clue's steps play, so the find is kept even if those steps
            // do not complete.
            SaveState();

            Executor.Execute(number.GetComponent<ActionList>().ActionSteps, null, () =>
            {
                if (CheckWin())
                {
                    Win();
                }
            });
        }
        else
        {
            Executor.Execute(_wrongClickSteps, null);
        }
    }

    private void UpdateObjectsToFindAmount()
    {
        _objectsToFindNumberTextOjbect.text = _objectsLeft.ToString();
    }

    public class State
    {
        public int[] ObjectsState;
    }
}
