using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Sirenix.OdinInspector;
///<summary>
/// This script manages stage one of the Brick.
/// Firstly, the Knot Elements need to be moved from the initial drop point to other drop points.
/// Secondly, the Knot Drop Points should each have a matching line by matching colours, there should be no intersecting lines
///</summary>

public class KnotOrderStage : EscapeTrapStage
{
    /// <summary>
    /// Crossings within this distance of any endpoint are ignored, since lines sharing a drop point
    /// meet at their ends.
    /// </summary>
    [SerializeField]
    private float _knotPositionTolerance = 0.2f;
    [SerializeField]
    private GameObject _knotBackground;
    [SerializeField]
    private List<KnotElement> _knotElements;
    [SerializeField]
    private List<EscapeDropPoint> _dropPoints;
    [SerializeField]
    private List<LineRenderer> _setLines;
    /// <summary>
    /// Shared by all knots of the stage so only one can be dragged at a time.
    /// </summary>
    public bool KnotTaken { get; set; }
    protected override void Start()
    {
        _knotBackground.SetActive(false);
        base.Start();
    }

    public void CheckCorrectDropPoints()
    {
        for (int i = 0; i < _knotElements.Count; i++)
        {
            // Saves knot index to drop point index, -1 when the knot has no listed point.
            _escapeTrapManager.SetStageState(i, _dropPoints.FindIndex(a => a == _knotElements[i].SetDropPoint));
        }

        bool isIntersecting = false;

        // Every ordered pair is tested, so each pair is checked twice; the loop does not stop on
        // the first crossing.
        foreach (var lineA in _setLines)
        {
            foreach (var lineB in _setLines)
            {
                if (lineA == lineB)
                {
                    continue;
                }

                var p1 = lineA.GetPosition(0);
                var p2 = lineA.GetPosition(1);
                var p3 = lineB.GetPosition(0);
                var p4 = lineB.GetPosition(1);

                // Only the first two positions of each line are used; the z values are dropped by
                // the Vector2 parameters.
                if (LineIntersection(p1, p2, p3, p4, _knotPositionTolerance, out var intersection))
                {
                    isIntersecting = true;
                }
            }
        }

        if (isIntersecting)
            return;

        _escapeTrapManager.MoveToNextStage();
    }

    private static bool LineIntersection(Vector2 l0p0, Vector2 l0p1, Vector2 l1p0, Vector2 l1p1, float tolerance, out Vector2 intersection)
    {
        intersection = Vector2.zero;

        // Cross product of the two direction vectors; zero means parallel or collinear, counted as
        // no crossing even if they overlap.
        float det = (l0p1.x - l0p0.x) * (l1p1.y - l1p0.y) - (l0p1.y - l0p0.y) * (l1p1.x - l1p0.x);

        if (det == 0)
        {
            return false; //lines are parallel
        }

        // lambda and gamma are the positions along each segment, 0 at the start and 1 at the end.
        // Example: (0,0)-(2,2) against (0,2)-(2,0) gives det = 8, lambda = gamma = 0.5, crossing
        // at (1,1).
        float lambda = ((l1p0.x - l0p0.x) * (l1p1.y - l1p0.y) - (l1p0.y - l0p0.y) * (l1p1.x - l1p0.x)) / det;
        float gamma = ((l1p0.x - l0p0.x) * (l0p1.y - l0p0.y) - (l1p0.y - l0p0.y) * (l0p1.x - l0p0.x)) / det;

        // Check if intersection occurs within line segments
        if (lambda < 0.0f || lambda > 1.0f || gamma < 0.0f || gamma > 1.0f)
        {
            // intersection does not occur within both line segments
            return false;
        }

        // Calculate intersection point
        intersection = new Vector2(l0p0.x + lambda * (l0p1.x - l0p0.x), l0p0.y + lambda * (l0p1.y - l0p0.y));

        // Check if intersection point is within tolerance distance of line endpoints
        if (Vector2.Distance(intersection, l0p0) < tolerance ||
            Vector2.Distance(intersection, l0p1) < tolerance ||
            Vector2.Distance(intersection, l1p0) < tolerance ||
            Vector2.Distance(intersection, l1p1) < tolerance)
        {
            // A crossing near an endpoint is treated as a shared end, not a true cross.
            return false;
        }

        // Otherwise, intersection occurs within both line segments
        return true;
    }

    public override void SetComplete()
    {
        StartCoroutine(CompleteStageRoutine());
    }

    public override void ResetStage()
    {
        foreach (var knot in _knotElements)
        {
            knot.MoveToInitialPoint();
        }
    }

    /// <summary>
    /// Snaps each saved knot to its saved point without animation; a -1 index is skipped.
    /// </summary>
    public override void LoadStage(Dictionary<int, int> setStageState)
    {
        foreach (var state in setStageState)
        {
            if (state.Value < 0)
                continue;

            var knot = _knotElements[state.Key];
            var dropPoint = _dropPoints[state.Value];

            knot.MoveToPoint(dropPoint, false);
        }
    }

    private IEnumerator CompleteStageRoutine()
    {
        // White with zero alpha, the fade target for the lines.
        Color setFadeColor = new Color(1f, 1f, 1f, 0f);
        foreach (var item in _knotElements)
        {
            item.MoveToCorrectPoint();
            // Yielding a frame per knot staggers the moves and fades.
            yield return null;
        }
        yield return new WaitForSeconds(1f);

        foreach (var item in _setLines)
        {
            item.DOColor(new Color2(Color.white, Color.white), new Color2(setFadeColor, setFadeColor), 1f);
            yield return null;
        }

        foreach (var item in stageChangeSprites)
        {
            item.DOFade(0f, 1f);            
            yield return null;
        }

        foreach (var item in _knotElements)
        {
            // Knots are hidden only after lines and sprites have started fading.
            item.gameObject.SetActive(false);
            yield return null;
        }

        yield return new WaitForSeconds(1f);

        _escapeTrapManager.MoveToNextStage();
    }
}
