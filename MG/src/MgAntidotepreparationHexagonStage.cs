/*
 * Runs a hexagon-grid puzzle stage in which the player drags values between cells until every cell
 * has enough links to its neighbours. _map holds the scene cells row by row, and _hexagonState
 * holds the flat list of cell values that Load pushes into those cells. After every move,
 * UpdateConnections re-inits, resets and re-links all cells, and then CheckWin advances through
 * the configured sub-stages. Init must run before OnEnable, because OnEnable reads the state that
 * Init builds. A finished sub-stage plays its WinEvent object and rebuilds the grid only once that
 * object's OnEnableEvent reports completion.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using MG.MgHexagons;
using UnityEngine;

public class MgAntidotepreparationHexagonStage : MgAntidotepreparationStage
{
    [SerializeField] private string _mgName;
    [SerializeField] private List<HexagonStageData> _stages;
    [SerializeField] private List<Utilities.ListWrapper<HexagonElementController>> _map;
    [SerializeField] private List<ConnectionsRelation> _relations;

    /// <summary>
    /// Six {row offset, column offset} pairs lead to a cell's neighbours, and the list used depends
    /// on whether the cell's row is even or odd; {-2, 0} and {2, 0} reach the same column two rows
    /// away.
    /// </summary>
    private List<int[]> _oddOrder;
    private List<int[]> _evenOrder;

    private MgAntidotepreparationStateController _state;
    private MgHexagonStateController _hexagonState;

    private Animator _animator;
    private int[] _currentDragCoordinates;
    private bool _isSubscribed;

    public MgAntidotepreparationHexagonStage()
    {
        _stages = new List<HexagonStageData>();
        _map = new List<Utilities.ListWrapper<HexagonElementController>>();
        _relations = new List<ConnectionsRelation>();
        _oddOrder = new List<int[]>()
        {
            new int[]{-1, 0},
            new int[]{-2, 0} ,
            new int[]{-1, 1},
            new int[]{1, 0},
            new int[]{2, 0},
            new int[]{1, 1}
        };
        _evenOrder = new List<int[]>()
        {
            new int[]{-1, -1},
            new int[]{-2, 0},
            new int[]{-1, 0},
            new int[]{1, -1},
            new int[]{2, 0},
            new int[]{1, 0}
        };
        // {-1, -1} means no drag is in progress.
        _currentDragCoordinates = new int[] { -1, -1 };
    }

    public override void Init(int stageIndex, MgStageStateController state, Action saveState)
    {
        // In story mode a saved hexagon state is restored as is; otherwise a fresh one is built by
        // appending each sub-stage's start map in order, which also makes the first sub-stage's
        // map current.
        if (PlayerInfo.Instance.IsStoryMode && SaverAdapter.HasKey(_mgName + "_supportSave"))
        {
            _hexagonState = JsonConvert.DeserializeObject<MgHexagonStateController>(SaverAdapter.GetString(_mgName + "_supportSave"));
        }
        else
        {
            _hexagonState = new MgHexagonStateController();
            for (int i = 0; i < _stages.Count; i++)
            {
                _hexagonState.AddStage(_stages[i].StageMap);
            }
        }

        _index = stageIndex;
        _state = state as MgAntidotepreparationStateController;
        _saveState = saveState;

        _animator = GetComponent<Animator>();
    }

    private void OnEnable()
    {
        // Sets up the grid unless story mode has already recorded the win event as done.
        if (!PlayerInfo.Instance.IsStoryMode
            || PlayerInfo.Instance.IsStoryMode
            && !PlayerInfo.Instance.IsEventDone(_winEvent.scene.name,_winEvent.name))
        {
            InterfaceController.Instance.Panels.Mg.SetMgInfo(_mgStageInfo);
            IterateMapWith(Subscribe);
            _isSubscribed = true;

            UpdateConnections();
            Load();
            Debug.Log("show");
            IterateMapWith(ShowCells);
        }
    }

    private void OnDesable()
    {
        IterateMapWith(Unsubscribe);
        _isSubscribed = false;
    }

    public override void SetDefaultState()
    {
        _state.Clear(_index);
        _hexagonState.Clear();
        Save();
    }

    public override void Reset()
    {
        SetDefaultState();
        UpdateConnections();
    }

    public override void Skip()
    {
        // A copy of the sub-stage's win layout becomes the working map, so later moves leave the
        // stage data unchanged.
        List<int> correctValue = new List<int>(_stages[_hexagonState.CurrentStage].WinPosition);
        _hexagonState.SetValueList(correctValue);
        UpdateConnections();
        CheckWin();
    }

    protected override void CheckWin()
    {
        for (int i = 0; i < _map.Count; i++)
        {
            for (int j = 0; j < _map[i].Count; j++)
            {
                if (_map[i][j] && !_map[i][j].HasEnoughConnections())
                {
                    return;
                }
            }
        }

        // TryGoToNextStage increments CurrentStage even when no next sub-stage exists, so
        // CurrentStage - 1 is always the sub-stage just finished.
        bool hasNextStage = _hexagonState.TryGoToNextStage();
        Save();
        OnEnableEvent enableEvent = _stages[_hexagonState.CurrentStage - 1].WinEvent.GetComponent<OnEnableEvent>();

        IterateMapWith(HideCells);

        // Declared as null first so the lambda can refer to itself and detach after the first
        // completion.
        Action Handler = null;
        Handler = () => 
        {
            UpdateConnections();

            IterateMapWith(ShowCells);
            enableEvent.OnEnableEventComplete -= Handler;

            // The whole stage wins only after the last sub-stage.
            if (!hasNextStage)
            {
                Win();
            }
        };

        enableEvent.OnEnableEventComplete += Handler;
        _stages[_hexagonState.CurrentStage - 1].WinEvent.SetActive(true);
    }

    protected override void Win()
    {
        IterateMapWith(HideCells);

        OnEnableEvent enableEvent = _winEvent.GetComponent<OnEnableEvent>();

        Action Handler = null;
        Handler = () =>
        {
            base.Win();

            IterateMapWith(ShowCells);
            enableEvent.OnEnableEventComplete -= Handler;
        };

        enableEvent.OnEnableEventComplete += Handler;
        _winEvent.SetActive(true);
        // Progress is saved as soon as the win event starts, not when its completion handler runs.
        _saveState();
    }

    protected override void Save()
    {
        if (PlayerInfo.Instance.IsStoryMode)
        {
            SaverAdapter.SetString(_mgName + "_supportSave", JsonConvert.SerializeObject(_hexagonState));
            SaverAdapter.Save();
        }
    }

    public override void Load()
    {
        // k counts every slot, null cells included, so when all rows have the same length the cell
        // at (i, j) reads Map[i * row length + j].
        int k = 0;
        for (int i = 0; i < _map.Count; i++)
        {
            for (int j = 0; j < _map[i].Count; j++)
            {
                if (_map[i][j] != null)
                {
                    _map[i][j].Init(_hexagonState.Map[k], i, j);
                }
                k++;
            }
        }
    }

    public override bool IsCompleted()
    {
        // Passes only once CurrentStage is at or past the last sub-stage index, so with 3
        // sub-stages it needs CurrentStage 2 or more, and then every cell must still have enough
        // connections.
        if (_hexagonState.CurrentStage < _hexagonState.StageSizes.Count - 1)
        {
            return false;
        }
        for (int i = 0; i < _map.Count; i++)
        {
            for (int j = 0; j < _map[i].Count; j++)
            {
                if (_map[i][j] && !_map[i][j].HasEnoughConnections())
                {
                    return false;
                }
            }
        }
        return true;
    }

    private void OnStartOfTurn(int row, int column)
    {
        _currentDragCoordinates[0] = row;
        _currentDragCoordinates[1] = column;
    }

    private void OnEndOfTurn(int row, int column, int connections)
    {
        // Dropping on the cell where the drag began changes nothing; otherwise the value moves.
        // With rows of 5 slots, dragging from (1, 2) to (3, 0) writes the value to index 15 and 0
        // to index 7, since the flat index uses the first row's length.
        if (_currentDragCoordinates[0] != row || _currentDragCoordinates[1] != column)
        {
            _hexagonState.SetNewValueTo(connections, row * _map[0].Count + column);
            _hexagonState.SetNewValueTo(0, _currentDragCoordinates[0] * _map[0].Count + _currentDragCoordinates[1]);
        }

        _currentDragCoordinates[0] = -1;
        _currentDragCoordinates[1] = -1;

        UpdateConnections();
        Save();
        CheckWin();
    }

    public void UpdateConnections()
    {
        // Load runs first so each cell holds its current value before the links are cleared and
        // rebuilt.
        Load();
        IterateMapWith(ResetCells);
        IterateMapWith(AddConnection);
    }
    private void IterateMapWith(Action<HexagonElementController> method)
    {
        for (int i = 0; i < _map.Count; i++)
        {
            for (int j = 0; j < _map[i].Count; j++)
            {
                HexagonElementController target = _map[i][j];
                
                // Null or destroyed cells in the grid are skipped.
                if (target)
                {
                    method(target); 
                }
            }
        }

        // Each pass ends with Save, so in story mode the state is written after every iteration.
        Save();
    }

    private void HideCells(HexagonElementController target)
    {
        target.TransitionTo(false);
    }

    private void ShowCells(HexagonElementController target)
    {
        target.TransitionTo(true);
    }

    private void ResetCells(HexagonElementController target)
    {
        target.Reset();
    }

    private void Subscribe(HexagonElementController target)
    {
        // Cells are subscribed only while the flag is clear; OnEnable sets it after the whole
        // pass.
        if (!_isSubscribed)
        {
            target.OnStartOfTurn += OnStartOfTurn;
            target.OnEndOfTurn += OnEndOfTurn;
        }
    }

    private void Unsubscribe(HexagonElementController target)
    {
        target.OnStartOfTurn -= OnStartOfTurn;
        target.OnEndOfTurn -= OnEndOfTurn;
    }

    private void AddConnection(HexagonElementController target)
    {
        // Linking is greedy: a pair links only while both cells still lack connections, so the
        // traversal order of _map and of the offset list decides which neighbours end up linked.
        bool isEven = target.Row % 2 == 0;
        foreach (var direction in isEven ? _evenOrder : _oddOrder)
        {
            if (ExistCheck(target, direction))
            {
                HexagonElementController item = _map[target.Row + direction[0]][target.Column + direction[1]];
                if (item && target && !target.HasEnoughConnections() && item && !item.HasEnoughConnections())
                {
                    // The relation for this offset and row parity gives the side index for this
                    // cell and the opposite side for the neighbour.
                    ConnectionsRelation relation = _relations.Find(x => x.Connection[0] == direction[0] && x.Connection[1] == direction[1] && x.IsEven == isEven);
                    target.AddConnection(relation.Index);
                    item.AddConnection(relation.Revers);
                }
            }
        }
        if (!target.HasEnoughConnections())
        {
            target.ShowRemainingConnections();
        }
    }

    private bool ExistCheck(HexagonElementController target, int[] direction)
    {
        int row = target.Row + direction[0];
        int column = target.Column + direction[1];

        // Bounds use the target row's own length, so rows may differ in length here.
        if (row < 0 || column < 0 || _map.Count <= row || _map[row].Count <= column)
        {
            return false;
        }
        return true;
    }
}
