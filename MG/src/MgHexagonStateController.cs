/*
 * Stores hexagon puzzle values: StartPositions concatenates every sub-stage's start map,
 * StageSizes records the length of each, and Map is the working copy for the current sub-stage.
 * AddStage creates Map from the first sub-stage once that stage is added. Clear and
 * TryGoToNextStage refill Map from the slice of StartPositions that starts after the sizes of
 * earlier sub-stages, so with sizes [4, 6], sub-stage 1 is the 6 values from index 4. When no
 * sub-stage is left, TryGoToNextStage returns false, leaving CurrentStage equal to the sub-stage
 * count and Map unchanged.
 */
using System.Collections.Generic;

public class MgHexagonStateController
{
    private List<int> _startPositions = new List<int>();
    private List<int> _map;
    private List<int> _stageSizes = new List<int>();
    private int _currentStage;
    private bool _isComplete;


    public List<int> StartPositions { get => _startPositions; set => _startPositions = value; }
    public List<int> Map { get => _map; set => _map = value; }
    public int CurrentStage { get => _currentStage; set => _currentStage = value; }
    public List<int> StageSizes { get => _stageSizes; set => _stageSizes = value; }
    public bool IsComplete { get => _isComplete; set => _isComplete = value; }
    public MgHexagonStateController() { }

    public void AddStage(List<int> stage)
    {
        _startPositions.AddRange(stage);
        _stageSizes.Add(stage.Count);
        if (_startPositions.Count == _stageSizes[0])
        {
            _map = new List<int>(_startPositions);
        }
    }

    public void SetValueList(List<int> state)
    {
        // Map becomes the given list itself, not a copy.
        _map = state;
    }
    public void SetNewValueTo(int value, int index)
    {
        _map[index] = value;
    }
    public void Clear()
    {
        _map.Clear();
        int startIndex = 0;
        for (int i = 0; i < _currentStage; i++)
        {
            startIndex += _stageSizes[i];
        }
        _map.AddRange(_startPositions.GetRange(startIndex, _stageSizes[_currentStage]));
    }
    public bool TryGoToNextStage()
    {
        _isComplete = true;

        _currentStage++;

        if (_currentStage < _stageSizes.Count)
        {
            _map.Clear();
            int startIndex = 0;
            for (int i = 0; i < _currentStage; i++)
            {
                startIndex += _stageSizes[i];
            }
            _map.AddRange(_startPositions.GetRange(startIndex, _stageSizes[_currentStage]));

            return true;
        }
        return false;
    }

}
