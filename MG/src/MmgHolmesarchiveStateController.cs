/*
 * Serialisable progress for the archive puzzle: the active paper's index and the ids of pieces
 * placed on it.
 */
using System.Collections.Generic;

public class MmgHolmesarchiveStateController 
{
    private int _currentLevel;
    private List<int> _state;
    public int CurrentLevel { get => _currentLevel; set => _currentLevel = value; }
    public List<int> State { get => _state; set => _state = value; }
}
