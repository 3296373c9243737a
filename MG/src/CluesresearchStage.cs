/*
 * Runs one stage of a gathering puzzle in which trash objects sit on grid points, and clicking a
 * point pulls the nearest trashes in its row and column onto it. ClickPoint starts one movement
 * coroutine per trash. The last of those to finish calls OnCoroutinesEnd, which records the new
 * point ids, saves through MgCluesresearch and re-evaluates which points are clickable. Once every
 * trash shares one point, the trashes slide away and the traces become clickable one at a time,
 * and clicking the last trace advances the stage. A shared coroutine counter holds
 * LockController's lock while anything animates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using Random = UnityEngine.Random;

public class CluesresearchStage : MonoBehaviour
{
    [SerializeField] private MgCluesresearch _cluesresearch;
    [SerializeField] private TraceInMg[] _traces;
    [SerializeField] private PointInMg[] _points;
    [SerializeField] private GameObject[] _trashes;
    /// <summary>
    /// Starting point id for each trash, indexed like _trashes. Ids have two digits: the tens digit
    /// is the row and the ones digit is the column, both counted from 1.
    /// </summary>
    [SerializeField] private int[] _defaultTrashPoints;
    /// <summary>
    /// When set, traces are clicked automatically, 0.25 s apart, as soon as the trashes are
    /// gathered.
    /// </summary>
    [SerializeField] private bool _autoClickTraces;

    [SerializeField] private AudioClip[] _setLeavesAudio;
    [SerializeField] private AudioClip _leavesOutAudio;
    [SerializeField] private AudioClip _nextStageAudio;
    [SerializeField] private AudioClip[] _traceClicksAudio;

    /// <summary>
    /// When MgCluesresearch passes this in, its arrays are the same ones held in that class's
    /// StateController, so writing into them edits the data that SaveState serializes.
    /// </summary>
    private StageState _state;
    private int _countOfRunningCoroutines;

    /// <summary>
    /// Counts running animation coroutines. The setter takes LockController's lock on a nonzero
    /// value when none is held, and releases it when the count returns to 0.
    /// </summary>
    private int CountOfRunningCoroutines
    {
        get => _countOfRunningCoroutines;
        set
        {
            _countOfRunningCoroutines = value;
            if (_countOfRunningCoroutines != 0 && LockController.Instance.IsLocked == false)
            {
                LockController.Instance.Lock(this);
            }
            else if (_countOfRunningCoroutines == 0)
            {
                LockController.Instance.UnLock(this);
            }
        }
    }

    /// <summary>
    /// ToArray copies the serialized defaults so play never edits them, and traces start all false.
    /// </summary>
    public (int[], bool[]) GetDefaultState()
    {
        return (_defaultTrashPoints.ToArray(), new bool[_traces.Length]);
    }

    /// <summary>
    /// Applies a loaded state. If it is already solved, traces are enabled and trashes are parked
    /// at local x 3000 without reparenting; otherwise each trash is reparented onto its point. The
    /// counter is zeroed directly, bypassing the setter, so no lock change happens here.
    /// </summary>
    public void SetState(StageState state)
    {
        _state = state;
        _countOfRunningCoroutines = 0;
        if (PointsWinCheck())
        {
            SetTraces(true);
            if (_autoClickTraces)
            {
                StartCoroutine(AutoClickTracesCoroutine());
            }

            for (int i = 0; i < _state.State.Length; i++)
            {
                _trashes[i].transform.localPosition = new Vector3(3000, 0, 0);
            }
        }
        else
        {
            SetTraces(false);
            for (int i = 0; i < _state.State.Length; i++)
            {
                GameObject trash = _trashes[i];
                int pointId = _state.State[i];
                // Maps a two-digit id to an index in _points, assuming five points per row in
                // row-major order: id 23 gives (2 - 1) * 5 + 3 - 1 = 7.
                GameObject point = _points[(pointId / 10 - 1) * 5 + pointId % 10 - 1].gameObject;

                trash.transform.SetParent(point.transform);
                trash.transform.localPosition = new Vector3(0, 0, 0);
            }
        }

        SetActivePoints();
    }

    /// <summary>
    /// Solved means every trash holds the same point id. State must have at least one element,
    /// because State[0] is read unconditionally.
    /// </summary>
    private bool PointsWinCheck()
    {
        bool isWin = true;
        int firstId = _state.State[0];
        for (int i = 1; i < _state.State.Length; i++)
        {
            if (_state.State[i] != firstId)
            {
                isWin = false;
                break;
            }
        }

        return isWin;
    }

    /// <summary>
    /// Splits the id into row (tens) and column (ones), so id 34 is row 3, column 4. If no trash is
    /// nearby, no movement starts and OnCoroutinesEnd is never called.
    /// </summary>
    public void ClickPoint(int id, PointInMg point)
    {
        int[] indexes = { id / 10, id % 10 };
        List<int> indexesOfNearby = GetNearbyTrashes(indexes);
        if (_setLeavesAudio != null && _setLeavesAudio.Length > 0)
        {
            AudioClip audio = _setLeavesAudio[Random.Range(0, _setLeavesAudio.Length)];
            AudioSystem.Instance.PlayEffectSound(audio, false);
        }

        // Each move's callback decrements this shared counter, so only the last move to finish
        // calls OnCoroutinesEnd, after all trashes are in place.
        int counter = indexesOfNearby.Count;
        foreach (int i in indexesOfNearby)
        {
            GameObject trash = _trashes[i];
            MoveObjToPoint(point, trash, () =>
            {
                trash.transform.SetParent(point.transform);
                trash.transform.localPosition = new Vector3(0, 0, 0);

                if (--counter == 0)
                {
                    OnCoroutinesEnd(id, indexesOfNearby);
                }
            });
        }
    }

    /// <summary>
    /// Runs once per click, after all moves. It records the clicked id for each moved trash and
    /// saves. On a win it shows the traces and sends every trash 768 units down; otherwise it
    /// releases the lock.
    /// </summary>
    private void OnCoroutinesEnd(int id, List<int> indexesOfNearby)
    {
        foreach (int i in indexesOfNearby)
        {
            _state.State[i] = id;
        }

        _cluesresearch.SetState(_state);

        SetActivePoints();
        if (PointsWinCheck())
        {
            SetTraces(true);
            if (_autoClickTraces)
            {
                StartCoroutine(AutoClickTracesCoroutine());
            }

            foreach (GameObject trash in _trashes)
            {
                StartCoroutine(MoveObjOutFromSceneCoroutine(trash));
            }
        }
        else
        {
            LockController.Instance.UnLock(this);
        }
    }

    /// <summary>
    /// Slides a trash 768 units down over 0.7 s with DOTween and waits the same time, so the
    /// counter, and with it the lock, covers the whole tween.
    /// </summary>
    private IEnumerator MoveObjOutFromSceneCoroutine(GameObject trash)
    {
        CountOfRunningCoroutines += 1;
        AudioSystem.Instance.PlayEffectSound(_leavesOutAudio, false);

        Vector3 destination = trash.transform.position - new Vector3(0, 768, 0);
        trash.transform.DOMove(destination, 0.7f);
        yield return new WaitForSeconds(0.7f);

        CountOfRunningCoroutines -= 1;
    }

    private void MoveObjToPoint(PointInMg point, GameObject trash, Action onComplete)
    {
        StartCoroutine(MoveObjToPointCoroutine(point, trash, onComplete));
    }

    /// <summary>
    /// Speed is twice the start distance per second, so every move takes about 0.5 s whatever its
    /// length. The counter drops before onComplete runs, so the lock may be released and then
    /// retaken by coroutines that the callback starts.
    /// </summary>
    private IEnumerator MoveObjToPointCoroutine(PointInMg point, GameObject trash, Action onComplete)
    {
        CountOfRunningCoroutines += 1;

        Vector3 start = trash.transform.position;
        Vector3 destination = point.transform.position;
        float distance = Vector2.Distance(start, destination);
        while (trash.transform.position != destination)
        {
            trash.transform.position =
                Vector2.MoveTowards(trash.transform.position, destination, distance * 2 * Time.deltaTime);
            yield return null;
        }

        // Snaps to the exact target once MoveTowards reaches it.
        trash.transform.position = destination;

        CountOfRunningCoroutines -= 1;
        onComplete();
    }

    /// <summary>
    /// A point is clickable only when at least two trashes are nearby, none sits on the point
    /// itself, and the nearby trashes are not all on one point id.
    /// </summary>
    private void SetActivePoints()
    {
        foreach (PointInMg point in _points)
        {
            // Row and column come from the point's object name, not from its _id.
            int[] indexes = GetIndexes(point.gameObject);
            bool activate = true;
            bool hasDiff = false;

            List<int> nearbyTrash = GetNearbyTrashes(indexes);
            if (nearbyTrash.Count <= 1 || GetAfillatedTrashes(indexes).Count > 0)
            {
                activate = false;
            }
            else if (nearbyTrash.Count > 1)
            {
                int firstId = _state.State[nearbyTrash[0]];
                for (int i = 1; i < nearbyTrash.Count; i++)
                {
                    if (_state.State[nearbyTrash[i]] != firstId)
                    {
                        hasDiff = true;
                    }
                }
            }

            point.SetClickable(activate && hasDiff);
        }
    }

    /// <summary>
    /// Returns indexes into _state.State for trashes sharing the row or the column of indexes. On
    /// each of four sides it keeps only those at the smallest distance, and keeps ties, so a pile
    /// on one point moves together.
    /// </summary>
    private List<int> GetNearbyTrashes(int[] indexes)
    {
        List<int> result = new List<int>();
        List<int> resultsIds = new List<int>();
        for (int i = 0; i < _state.State.Length; i++)
        {
            int id = _state.State[i];
            if (id / 10 == indexes[0])
            {
                result.Add(i);
                resultsIds.Add(id);
            }
            else if (id % 10 == indexes[1])
            {
                result.Add(i);
                resultsIds.Add(id);
            }
        }

        // Each limit tracks the smallest distance seen so far on one side. 10 exceeds any
        // single-digit gap, so the first candidate on a side always fits.
        int maxSkippedUp = 10;
        int maxSkippedDown = 10;
        int maxSkippedLeft = 10;
        int maxSkippedRight = 10;
        // Two reverse passes: the first finds each side's minimum but may keep farther entries
        // visited before a closer one, and the second drops those. Example: clicking 23 with
        // trashes at 21, 22, 25, 43 and 13 keeps 22, 25, 43 and 13 and drops 21, because 22 is
        // closer on the same side.
        for (int j = 0; j < 2; j++)
        {
            for (int i = result.Count - 1; i >= 0; i--)
            {
                int id = resultsIds[i];
                if (id / 10 == indexes[0])
                {
                    // Same row with a smaller column is measured against the Right limit; equal or
                    // larger columns use the Left limit.
                    if (id % 10 < indexes[1])
                    {
                        if (Mathf.Abs(indexes[1] - id % 10) > maxSkippedRight)
                        {
                            result.RemoveAt(i);
                            resultsIds.RemoveAt(i);
                        }
                        else
                        {
                            maxSkippedRight = Mathf.Abs(indexes[1] - id % 10);
                        }
                    }
                    else
                    {
                        if (Mathf.Abs(indexes[1] - id % 10) > maxSkippedLeft)
                        {
                            result.RemoveAt(i);
                            resultsIds.RemoveAt(i);
                        }
                        else
                        {
                            maxSkippedLeft = Mathf.Abs(indexes[1] - id % 10);
                        }
                    }
                }
                else if (id % 10 == indexes[1])
                {
                    // Same column with a smaller row uses the Down limit; equal or larger rows use
                    // the Up limit.
                    if (id / 10 < indexes[0])
                    {
                        if (Mathf.Abs(indexes[0] - id / 10) > maxSkippedDown)
                        {
                            result.RemoveAt(i);
                            resultsIds.RemoveAt(i);
                        }
                        else
                        {
                            maxSkippedDown = Mathf.Abs(indexes[0] - id / 10);
                        }
                    }
                    else
                    {
                        if (Mathf.Abs(indexes[0] - id / 10) > maxSkippedUp)
                        {
                            result.RemoveAt(i);
                            resultsIds.RemoveAt(i);
                        }
                        else
                        {
                            maxSkippedUp = Mathf.Abs(indexes[0] - id / 10);
                        }
                    }
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Returns the trashes lying exactly on the given row and column.
    /// </summary>
    private List<GameObject> GetAfillatedTrashes(int[] indexes)
    {
        List<GameObject> result = new List<GameObject>();
        for (int i = 0; i < _state.State.Length; i++)
        {
            int id = _state.State[i];
            if (id / 10 == indexes[0] && id % 10 == indexes[1])
            {
                result.Add(_trashes[i]);
            }
        }

        return result;
    }

    /// <summary>
    /// Clicks each unfound trace in order, 0.25 s apart, holding the lock throughout. Clicking the
    /// final trace advances the stage.
    /// </summary>
    private IEnumerator AutoClickTracesCoroutine()
    {
        CountOfRunningCoroutines += 1;
        for (int i = 0; i < _traces.Length; i++)
        {
            if (!_state.Traces[i])
            {
                ClickTrace(_traces[i]);
                yield return new WaitForSeconds(0.25f);
            }
        }

        CountOfRunningCoroutines -= 1;
    }

    /// <summary>
    /// Found traces show their marker and stay unclickable. With activate true, only the first
    /// unfound trace is enabled and the loop stops, leaving later colliders as they were. With
    /// false, every unfound trace is disabled.
    /// </summary>
    private void SetTraces(bool activate)
    {
        for (int i = 0; i < _traces.Length; i++)
        {
            TraceInMg trace = _traces[i];
            bool hasTrace = _state.Traces[i];
            trace.SetAddVisible(hasTrace);
            if (hasTrace)
            {
                trace.SetClickable(false);
                continue;
            }

            trace.SetClickable(activate);
            if (activate)
            {
                break;
            }
        }
    }

    /// <summary>
    /// Marks the trace found and saves. Finding the last entry of _traces plays the next-stage
    /// sound and calls ChangeStage; otherwise the next trace becomes clickable, which keeps traces
    /// in order.
    /// </summary>
    public void ClickTrace(TraceInMg trace)
    {
        if (_traceClicksAudio != null && _traceClicksAudio.Length > 0)
        {
            AudioClip audio = _traceClicksAudio[Random.Range(0, _traceClicksAudio.Length)];
            AudioSystem.Instance.PlayEffectSound(audio, false);
        }

        trace.SetAddVisible(true);
        trace.SetClickable(false);
        int index = Array.IndexOf(_traces, trace);
        _state.Traces[index] = true;

        _cluesresearch.SetState(_state);

        if (index + 1 >= _traces.Length)
        {
            AudioSystem.Instance.PlayEffectSound(_nextStageAudio, false);
            _cluesresearch.ChangeStage();
            return;
        }

        _traces[index + 1].SetClickable(true);
    }

    /// <summary>
    /// Expects names like prefix_row_column. Parts 1 and 2 are parsed as ints, and a name without
    /// them throws.
    /// </summary>
    private int[] GetIndexes(GameObject obj)
    {
        string[] indexes = obj.name.Split("_");
        return new int[2] { int.Parse(indexes[1]), int.Parse(indexes[2]) };
    }

    /// <summary>
    /// State[i] is the point id of trash i; Traces[i] is whether trace i has been found.
    /// </summary>
    public class StageState
    {
        public int[] State;
        public bool[] Traces;
    }
}
