/*
 * Runs a puzzle in which knots are dragged until no rope line crosses another. Knot positions live
 * in a serialized state object, which is saved under _mgName in story mode and restored on start.
 * Each knot put-down calls SetKnotsPositions, which saves and checks for a win. HasIntersections
 * tests every ordered pair of lines and colors each one red or green, and a clear board plays the
 * win animation before EndGame.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MgMysteriousSystemsManager : MgManager
{
    [SerializeField]
    private List<MysteriousLineLogic> _setLines;
    [SerializeField]
    private List<MysteriousKnot> _setKnots;
    [SerializeField]
    private List<LineRenderer> _visualLines;
    [SerializeField]
    private SpriteRenderer _connectionKnot;
    [SerializeField]
    private Material _ropeGreenMaterial;
    [SerializeField]
    private Material _ropeRedMaterial;
    [SerializeField]
    private float _knotPositionTolerance = 0.2f;

    private MgMysteriousSystemsController _stateController;
    public bool KnotTaken { get; set; }

    void Start()
    {
        StartGame();

        _stateController = new();

        // A save is used only in story mode. Otherwise default positions come from the scene, and
        // SaveState does nothing outside story mode.
        if (PlayerInfo.Instance.IsStoryMode && SaverAdapter.HasKey(_mgName))
            _stateController = Newtonsoft.Json.JsonConvert.DeserializeObject<MgMysteriousSystemsController>(SaverAdapter.GetString(_mgName, ""));
        else
        {
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(CommonSounds.start_mmg);

            SetDefaultState();
            SaveState();
        }

        LoadGame();
        // The check is delayed 0.6 seconds, so line renderers are read only after frames have
        // passed since LoadGame moved the knots.
        Invoke("CheckWin", 0.6f);
    }

    protected override void SaveState()
    {
        if (PlayerInfo.Instance.IsStoryMode)
        {
            SaverAdapter.SetString(_mgName, Newtonsoft.Json.JsonConvert.SerializeObject(_stateController));
            SaverAdapter.Save();
        }
    }

    protected override void SetDefaultState()
    {
        // Every slot starts at its knot's placement in the scene.
        _stateController.setPieces = new List<System.Numerics.Vector3>();

        for (int i = 0; i < _setKnots.Count; i++)
        {
            var position = _setKnots[i].transform.position;
            _stateController.setPieces.Add(new System.Numerics.Vector3(position.x, position.y, position.z));
        }
    }

    protected override void LoadGame()
    {
        // Entries map to knots by index, so the saved list must follow the order of _setKnots and
        // must not be longer than it.
        for (int i = 0; i < _stateController.setPieces.Count; i++)
        {
            System.Numerics.Vector3 vector3 = _stateController.setPieces[i];
            _setKnots[i].transform.position = new UnityEngine.Vector3(vector3.X, vector3.Y, vector3.Z);
        }
    }

    public override void SkipMg()
    {
        StartCoroutine(SkipRoutine());
    }

    IEnumerator SkipRoutine()
    {
        LockController.Instance.Lock(this);

        foreach (var knot in _setKnots)
        {
            knot.MoveToCorrectPoint();
        }

        // Waits one frame after starting the 0.5 second tweens, then plays the win animation with
        // the controller still locked.
        yield return null;

        WinAnimation();
    }

    public override void ResetMg()
    {
        StartCoroutine(ResetRoutine());
    }

    IEnumerator ResetRoutine()
    {
        LockController.Instance.Lock(this);

        foreach (var knot in _setKnots)
        {
            knot.MoveToInitialPoint();
        }

        // The 0.6 second wait outlasts the knots' 0.5 second return tweens, so lines are recolored
        // at their final positions before unlocking.
        yield return new WaitForSeconds(0.6f);

        HasIntersections();
        LockController.Instance.UnLock(this);
    }

    protected override void CheckWin()
    {
        if (HasIntersections())
        {
            return;
        }

        WinAnimation();
    }

    void WinAnimation()
    {
        foreach (var line in _setLines)
        {
            line.SetRenderer.material = _ropeGreenMaterial;
            StartCoroutine(WinAnimationRoutine(line));
        }

        StartCoroutine(WinEndRoutine());
    }

    IEnumerator WinAnimationRoutine(MysteriousLineLogic line)
    {
        yield return new WaitForSeconds(1f);
        // Stops the line's own per-frame update so it no longer overwrites the positions animated
        // below.
        line.StopMovement = true;

        float T = 0f;

        Vector3 lineStart = line.SetRenderer.GetPosition(0);
        Vector3 lineEnd = line.SetRenderer.GetPosition(1);

        // T grows by twice the frame time, so the start point slides to just short of the end in
        // about half a second, shrinking the rope.
        while (T < 0.99f)
        {
            Vector3 position = Vector3.Lerp(lineStart, lineEnd, T);
            line.SetRenderer.SetPosition(0, position);

            T += Time.deltaTime * 2f;
            yield return null;
        }
    }

    IEnumerator WinEndRoutine()
    {
        yield return new WaitForSeconds(1f);

        // Knots, visual lines, rope lines and the connection knot each fade over one second,
        // started one frame apart, and Win follows a second later.
        foreach (var knot in _setKnots)
        {
            knot.KnotRenderer.DOFade(0, 1);
            yield return null;
        }

        foreach (var line in _visualLines)
        {
            line.material.DOFade(0, 1);
            yield return null;
        }

        foreach (var line in _setLines)
        {
            line.SetRenderer.material.DOFade(0, 1);
            yield return null;
        }

        _connectionKnot.DOFade(0, 1);

        yield return new WaitForSeconds(1f);

        Win();
    }

    protected override void Win()
    {
        EndGame();
    }

    bool HasIntersections()
    {
        bool hasIntersections = false;

        foreach (var line in _setLines)
        {
            bool lineIsIntersect = false;

            foreach (var secondLine in _setLines)
            {
                // Each pair is checked from both sides, so both lines of a crossing turn red.
                if (line == secondLine)
                    continue;

                Vector3 start = line.SetRenderer.GetPosition(0);
                Vector3 end = line.SetRenderer.GetPosition(1);         

                Vector3 otherStart = secondLine.SetRenderer.GetPosition(0);
                Vector3 otherEnd = secondLine.SetRenderer.GetPosition(1);

                if (LineIntersection(start, end, otherStart, otherEnd, _knotPositionTolerance, out _))
                {
                    hasIntersections = true;
                    lineIsIntersect = true;
                }
            }

            line.SetRenderer.material = lineIsIntersect ? _ropeRedMaterial : _ropeGreenMaterial;
        }

        return hasIntersections;
    }

    /// <summary>
    /// Works in the XY plane on two segments written as p0 + s·d. s1 and s2 are the positions of
    /// the crossing along each segment. A crossing counts only when both values lie in 0..1 and the
    /// crossing is at least tolerance away from all four endpoints, so lines meeting at a shared
    /// knot do not count. Example: (0,0)-(2,2) and (0,2)-(2,0) give denominator -8, s1 = s2 = 0.5
    /// and a crossing at (1,1), about 1.41 from each endpoint.
    /// </summary>
    static bool LineIntersection(Vector2 l0p0, Vector2 l0p1, Vector2 l1p0, Vector2 l1p1, float tolerance, out Vector2 intersection)
    {
        intersection = Vector2.zero;

        // Get the segments' parameters.
        float dx01 = l0p1.x - l0p0.x;
        float dy01 = l0p1.y - l0p0.y;
        float dx23 = l1p1.x - l1p0.x;
        float dy23 = l1p1.y - l1p0.y;

        // Solve for intersection.
        float denomenator = dx01 * dy23 - dy01 * dx23;
        // A zero denominator also covers collinear segments, which are never reported as crossing.
        if (denomenator == 0)
            return false; // Parallel 

        float s1 = ((l1p0.x - l0p0.x) * dy23 - (l1p0.y - l0p0.y) * dx23) / denomenator;
        float s2 = ((l1p0.x - l0p0.x) * dy01 - (l1p0.y - l0p0.y) * dx01) / denomenator;

        // See if the intersection lies on the segments. 
        if (s1 < 0 || s1 > 1f || s2 < 0 || s2 > 1f)
            return false; // No intersection

        intersection = new Vector2(l0p0.x + s1 * dx01, l0p0.y + s1 * dy01);

        if (Vector2.Distance(intersection, l0p0) < tolerance ||
            Vector2.Distance(intersection, l0p1) < tolerance ||
            Vector2.Distance(intersection, l1p0) < tolerance ||
            Vector2.Distance(intersection, l1p1) < tolerance)
            return false;

        return true;
    }

    public void SetKnotsPositions()
    {
        for (int i = 0; i < _setKnots.Count; i++)
        {
            var position = _setKnots[i].transform.position;
            // Entries are overwritten in place, so the list must already hold one entry per knot
            // from SetDefaultState or a load.
            _stateController.setPieces[i] = new System.Numerics.Vector3(position.x, position.y, position.z);
        }

        SaveState();
        CheckWin();
    }
}
