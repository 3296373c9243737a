/*
 * A stage completed by guiding three knots along their paths. Each knot's progress is saved
 * through the manager, PassStage counts finished knots, and ResetStage re-enables every knot and
 * its segments.
 */
using System.Collections.Generic;
using UnityEngine;

public class UnwindStage : EscapeTrapStage
{
    [SerializeField] private List<KnotMovement> _passedKnots;

    private int _passedCount;
    
    public void SetUnwind(int subStage, int state)
    {
        // Forwards a knot's progress to the manager, which stores it and saves.
        _escapeTrapManager.SetStageState(subStage, state);
    }
    
    public void PassStage()
    {
      _passedCount++;
      
      // Three knots complete the stage; the count is cleared by ResetStage.
      if (_passedCount < 3) return;
      
      AudioSystem.Instance.PlayEnvironmentSound(_winStage);
      SetComplete();
    }

    public override void ResetStage()
    {
        base.ResetStage();
        _passedCount = 0;
        
        // Knots disabled on completion are re-enabled before their segments and positions are
        // reset.
        foreach (var knot in _passedKnots)
        {
            knot.gameObject.SetActive(true);
            knot.ResetPathsAndSegments();
        }
    }

    public override void LoadStage(Dictionary<int, int> setStageState)
    {
        foreach (var pair in setStageState)
        {
            // Keys are knot indices and values their saved progress; {1: 2} puts knot 1 on its
            // segment 2 with segments 0 to 2 hidden.
            _passedKnots[pair.Key].SetComplete(pair.Value);
        }
    }
}
