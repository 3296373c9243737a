/*
 * Tracks the permutation knots for the escape trap manager, and every tap saves each knot's point.
 * Once all knots sit on their selected points, the knots are locked, the stage sprites fade and
 * the manager moves on. LoadStage rebuilds the positions from that saved map.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

///<summary>
/// This script manages the Knot Permutation either to set or get their correct places
///</summary>

public class KnotPermutationStage : EscapeTrapStage
{
    [SerializeField]
    private List<KnotPermutation> _stageKnots;
    [SerializeField]
    private List<SpriteRenderer> _stageSprites;
    [SerializeField]
    private List<PossibleKnotPaths> _stagePaths;
    public void CheckComplete()
    {
        for (int i = 0; i < _stageKnots.Count; i++)
        {
            // FindIndex gives -1 when a knot's point is not in _stagePaths, and LoadStage later
            // skips that entry.
            _escapeTrapManager.SetStageState(i, _stagePaths.FindIndex(a => a == _stageKnots[i].CurrentPathPoint));
        }

        foreach (var item in _stageKnots)
        {
            if (item.SelectedPath != item.CurrentPathPoint)
            {
                return;
            }
        }

        foreach (var item in _stageKnots)
        {
            item.StagePassed = true;
        }

        StartCoroutine(CompleteStageRoutine());
    }
    public override void ResetStage()
    {
        base.ResetStage();

        foreach (var item in _stageKnots)
        {
            item.ResetToInitial();
        }
    }

    public override void LoadStage(Dictionary<int, int> setStageState)
    {
        foreach (var path in _stagePaths)
        {
            // Clearing every occupant first rebuilds occupancy only from the saved entries.
            path.SetKnot = null;
        }

        foreach (var item in setStageState)
        {
            // Keys index _stageKnots and values index _stagePaths, matching what CheckComplete
            // saves; a -1 value has no listed point and is skipped.
            if (item.Value < 0)
            {
                continue;
            }
            _stageKnots[item.Key].SetPath(_stagePaths[item.Value], false);
        }
    }

    private IEnumerator CompleteStageRoutine()
    {
        // The waits allow one second for the last move and one for the fade before the next stage
        // starts.
        yield return new WaitForSeconds(1f);

        foreach (var item in _stageSprites)
        {
            item.DOFade(0, 1f);
        }

        yield return new WaitForSeconds(1f);

        _escapeTrapManager.MoveToNextStage();
    }
}
