/// <summary>
/// Keeps one done flag per event for every stage in a single flat array, where each stage's slice
/// starts after the sizes of the stages before it. With sizes [3, 2], event 1 of stage 1 is slot 3
/// + 1 = 4, and Clear(1) resets slots 3 and 4. CurrentState is the index of the active stage, which
/// the manager advances, and the array length is fixed at the sum of the sizes when constructed.
/// </summary>
public class MgAntidotepreparationStateController : MgStageStateController
{
    private int _currentState;
    private bool[] _events;
    private int[] _stateSizes;

    public int CurrentState { get => _currentState; set => _currentState = value; }
    public bool[] Events { get => _events; set => _events = value; }
    public int[] StateSizes { get => _stateSizes; set => _stateSizes = value; }

    public MgAntidotepreparationStateController(int[] stateSizes) 
    {
        _currentState = 0;
        _stateSizes = stateSizes;

        int stateSize = 0;
        for (int i = 0; i < stateSizes.Length; i++)
        {
            stateSize += stateSizes[i];
        }
        _events = new bool[stateSize];
    }

    public override void Clear(int indexOfStage)
    {
        int startIndex = 0;
        for (int i = 0; i < indexOfStage; i++)
        {
            startIndex += _stateSizes[i];
        }
        for (int i = startIndex; i < startIndex + _stateSizes[indexOfStage]; i++)
        {
            _events[i] = false;
        }
    }

    public void SetDone(int indexOfStage, int indexOfEvent)
    {
        int startIndex = 0;
        for (int i = 0; i < indexOfStage; i++)
        {
            startIndex += _stateSizes[i];
        }

        _events[startIndex + indexOfEvent] = true;
    }
    public bool IsDone(int indexOfStage, int indexOfEvent)
    {
        int startIndex = 0;
        for (int i = 0; i < indexOfStage; i++)
        {
            startIndex += _stateSizes[i];
        }

        return _events[startIndex + indexOfEvent];
    }
}
