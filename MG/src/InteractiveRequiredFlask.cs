/*
 * Runs a two-click placement interactive: the player first clicks an item, which shows its focus
 * highlight, then clicks one of the position buttons. ClickGroup ties each item to the index of
 * its correct position and to the steps played when it is placed there. The saved state lists the
 * indices of groups already placed. LoadState hides those items, blocks their positions, replays
 * their steps, and only then wires all button listeners, which OnDisable removes again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Interactives;

[Serializable]
public class ClickGroup
{
    [SerializeField] [Tooltip("The Item to set positions for.")] private Button _item;
    [SerializeField] private GameObject _itemFocus;
    /// <summary>
    /// Index into InteractiveRequiredFlask._positions, not into the click groups.
    /// </summary>
    [Tooltip("Index of correct position for item in positions array.")] [SerializeField] private int _correctPositionIndex;
    [SerializeField] private List<ActionStep> _correctClickSteps;

    public Button GetItem => _item;
    public GameObject GetItemFocus => _itemFocus;
    public int GetCorrectPositionIndex => _correctPositionIndex;
    public List<ActionStep> GetCorrectClickSteps => _correctClickSteps;
}

public class InteractiveRequiredFlask : InteractiveWithState<InteractiveRequiredFlask.State>
{
    [SerializeField] private ClickGroup[] _clickGroups;
    [SerializeField] private Button[] _positions;
    [SerializeField] private List<ActionStep> _wrongClickSteps;
    [SerializeField] private AudioClip _itemClickSound;

    /// <summary>
    /// -1 means no item is selected, and every position click is ignored in that case.
    /// </summary>
    private int _currentClickGroupIndex = -1;

    public override List<GameObject> GetHintObject()
    {
        if (_currentClickGroupIndex != -1)
        {
            List<GameObject> objs = new List<GameObject>();
            // With an item selected, the hint is the position button where that item belongs.
            objs.Add(_positions[_clickGroups[_currentClickGroupIndex].GetCorrectPositionIndex].gameObject);
            return objs;
        }
        else
        {
            List<GameObject> objs = new List<GameObject>();
            // Otherwise the hint is the first item whose group index is not yet saved. When all
            // groups are placed, FirstOrDefault yields null and the list holds a single null
            // entry.
            var objToAdd = _clickGroups
                .Where((t, i) => !_state.SetGroupsIndices.Contains(i))
                .Select(t => t.GetItem.gameObject)
                .FirstOrDefault();
            objs.Add(objToAdd);
            return objs;
        }
    }

    protected override State GetDefaultState()
    {
        State state = new State();
        state.SetGroupsIndices = new List<int>();

        foreach (var clickGroup in _clickGroups)
        {
            clickGroup.GetItem.gameObject.SetActive(true);
        }

        // Any selection left from before is cleared together with the state.
        _currentClickGroupIndex = -1;

        return state;
    }

    protected override void LoadState()
    {
        foreach (var index in _state.SetGroupsIndices)
        {
            _clickGroups[index].GetItem.gameObject.SetActive(false);

            // Turning off raycastTarget keeps an already filled position's image from receiving
            // clicks.
            _positions[_clickGroups[index].GetCorrectPositionIndex].image.raycastTarget = false;

            Executor.Load(_clickGroups[index].GetCorrectClickSteps, null);
        }

        foreach (var clickGroup in _clickGroups)
        {
            // Each lambda captures its own foreach variable, so each listener reports its own
            // button.
            clickGroup.GetItem.onClick.AddListener(() => CheckItemClick(clickGroup.GetItem));
        }

        foreach (var position in _positions)
        {
            position.onClick.AddListener(() => CheckPositionClick(position));
        }
    }

    protected override bool CheckWin()
    {
        return _state.SetGroupsIndices.Count == _clickGroups.Length;
    }

    protected override void Win()
    {
        _winAction.SetActive(true);
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        foreach (var clickGroup in _clickGroups)
        {
            // RemoveAllListeners clears the listeners added in LoadState, so enabling again does
            // not stack duplicates; listeners set in the inspector stay.
            clickGroup.GetItem.onClick.RemoveAllListeners();
        }

        foreach (var position in _positions)
        {
            position.onClick.RemoveAllListeners();
        }

        _currentClickGroupIndex = -1;
    }

    private void CheckItemClick(Button item)
    {
        StaticInstance<AudioSystem>.Instance.PlayEffectSound(_itemClickSound);

        if (_currentClickGroupIndex != -1)
        {
            ClickGroup prevItem = _clickGroups[_currentClickGroupIndex];
            // Clicking the item that is already selected keeps the selection; clicking a different
            // one moves the highlight to it.
            if (prevItem.GetItem == item) { return; }
            else
            {
                prevItem.GetItemFocus.SetActive(false);
            }
        }

        _currentClickGroupIndex = Array.FindIndex(_clickGroups, x => x.GetItem == item);
        _clickGroups[_currentClickGroupIndex].GetItemFocus.gameObject.SetActive(true);
    }

    private void CheckPositionClick(Button position)
    {
        if (_currentClickGroupIndex == -1) { return; }

        CheckChoice(position);
    }

    private void CheckChoice(Button position)
    {
        int clickedPositionIndex = Array.FindIndex(_positions, x => x == position);
        var correctGroup = _clickGroups[_currentClickGroupIndex];

        _clickGroups[_currentClickGroupIndex].GetItemFocus.SetActive(false);

        // Example: a group whose correct index is 2 succeeds only if the clicked button is
        // _positions[2].
        if (clickedPositionIndex == correctGroup.GetCorrectPositionIndex)
        {
            _state.SetGroupsIndices.Add(_currentClickGroupIndex);
            // Saved before the steps run; the win check waits until those steps finish.
            SaveState();

            Executor.Execute(correctGroup.GetCorrectClickSteps, gameObject, () =>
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

        // Right or wrong, the selection is cleared, so the player must pick an item again.
        _currentClickGroupIndex = -1;
    }

    public class State
    {
        public List<int> SetGroupsIndices;
    }
}
