/*
 * Runs a rotation puzzle stage in which each piece turns in 120-degree steps through positions 0,
 * 1 and 2, and the stage is solved once every piece is back at position 0. Init and UpdateState
 * copy stored positions onto the pieces, while SelectPuzzle and RotatePuzzle are the player's
 * input. After each turn the new position is written into _state, OnStateUpdate is raised and
 * CheckWin is tested. A solved stage plays a short reveal sequence and then raises
 * OnStageCompleted. The input lock is held during every turn and during the reveal.
 */
using System;
using System.Collections;
using System.Linq;
using DG.Tweening;
using MG.Base;
using UnityEngine;
using UnityEngine.UI;

public class MgPursuitStage : AMgStageController<MgPursuitStage.State>
{
    /// <summary>
    /// Indexed in parallel with _startRotations and State.Puzzles, so puzzle i takes its start
    /// position and saved position from index i.
    /// </summary>
    [SerializeField] private MgPursuitPuzzle[] _puzzles;
    [SerializeField] private int[] _startRotations;
    [SerializeField] private CanvasGroup _canvasGroup;
    [SerializeField] private Image _progressBarCell;
    [SerializeField] private Image _path;
    [SerializeField] private GameObject _puzzleField;
    [SerializeField] private CanvasGroup _fader;
    /// <summary>
    /// The piece that RotatePuzzle turns, or null when nothing is selected.
    /// </summary>
    private MgPursuitPuzzle _selectedPuzzle;

    public class State : IMgStageState
    {
        /// <summary>
        /// One position per piece, each in the range 0 to 2, where 0 is the solved orientation.
        /// </summary>
        public int[] Puzzles;
    }

    public override event Action<IMgStageState> OnStateUpdate;
    public override event Action OnStageCompleted;
    public override event Action OnStageFailed = () => { };

    public override void Init()
    {
        // Each start position becomes an angle of -120 degrees per step, applied instantly with a
        // zero-length tween. For example, 2 becomes -240.
        for (int i = 0; i < _startRotations.Length; i++)
        {
            _puzzles[i].curPos = _startRotations[i];
            _puzzles[i].curAngle = _puzzles[i].curPos * -120;
            _puzzles[i].transform.DORotate(new Vector3(0, 0, _puzzles[i].curAngle), 0);
        }
        _state = GetDefaultState() as State;
    }

    public override void BeginStage(Action onComplete)
    {
        _puzzleField.SetActive(true);
        _fader.DOFade(0f, 0.3f);
        _canvasGroup.blocksRaycasts = true;
        // The base class is only told that the stage has begun once the 0.5-second fade-in has
        // finished.
        _canvasGroup.DOFade(1f, 0.5f).OnComplete(() => base.BeginStage(onComplete));
    }

    public override void EndStage(Action onComplete)
    {
        _fader.DOFade(1f, 0.3f);
        _canvasGroup.blocksRaycasts = false;
        // The puzzle field is hidden only after the fade-out, so it stays visible while it fades.
        _canvasGroup.DOFade(0f, 0.5f).OnComplete(() =>
        {
            _puzzleField.SetActive(false);
            base.EndStage(onComplete);
        });
    }

    public override IMgStageState GetDefaultState()
    {
        State state = new()
        {
            Puzzles = new int[_startRotations.Length]
        };
        // The default state is the configured start rotations, which is the same layout Init
        // applies.
        for (int i = 0; i < _puzzles.Length; i++)
        {
            state.Puzzles[i] = _startRotations[i];
        }

        return state;
    }

    public override void SetVisibleForReset(bool isVisible, Action onComplete)
    {
        _fader.DOFade(isVisible ? 0f : 1f, 0.3f);
        _canvasGroup.DOFade(isVisible ? 1f : 0f, 0.5f).OnComplete(() => onComplete?.Invoke());
    }

    public override IEnumerator Skip(bool isChained)
    {
        Sequence sq = DOTween.Sequence();
        // Every piece is set to the solved position at once, but the sequence animates them one
        // after another, each spinning to -360 (the same orientation as 0) in 0.3 seconds.
        for (int i = 0; i < _puzzles.Length; i++)
        {
            _puzzles[i].curPos = 0;
            _puzzles[i].curAngle = 0;
            _state.Puzzles[i] = 0;
            sq.Append(_puzzles[i].transform.DORotate(new Vector3(0, 0, -360), .3f));
        }

        // The reveal animation starts only after every piece has finished spinning.
        sq.OnComplete(PlayWinAnim);
        sq.Play();

        yield return null;
    }

    public override void UpdateState(State state)
    {
        _state = state;
        for (int i = 0; i < _puzzles.Length; i++)
        {
            _puzzles[i].curPos = _state.Puzzles[i];
            _puzzles[i].curAngle = _puzzles[i].curPos * -120;
            // The angle is rebuilt from the position, so a saved state restores the exact
            // orientation of each piece.
            _puzzles[i].transform.DOLocalRotate(new Vector3(0, 0, _puzzles[i].curAngle), 0);
        }
    }

    public override bool CheckWin()
    {
        // Returns true when no entry is non-zero, which also covers an empty array.
        int[] arr = _state.Puzzles.Where(e => e != 0).ToArray();
        if (arr.Length != 0)
        {
            return false;
        }

        return true;
    }

    public void SelectPuzzle(int idx)
    {
        MgPursuitPuzzle puzzle = _puzzles[idx];
        // Choosing the piece that is already selected clears the selection. Choosing another piece
        // moves the highlight to it.
        if (puzzle == _selectedPuzzle)
        {
            _selectedPuzzle = null;
            puzzle.SelectPuzzle(false);
            return;
        }

        _selectedPuzzle?.SelectPuzzle(false);
        puzzle.SelectPuzzle(true);
        _selectedPuzzle = puzzle;
    }

    public void RotatePuzzle()
    {
        if (_selectedPuzzle == null) return;

        // The step counter and angle change before the tween starts. For example, from position 2
        // at -240 the piece goes to 3 at -360, and it is folded back to 0 and 0 once the tween
        // ends.
        _selectedPuzzle.curPos++;
        _selectedPuzzle.curAngle -= 120;
        // Input stays locked until the tween's callback unlocks it, so a second turn cannot start
        // while this one is still moving.
        LockController.Instance.Lock(this);
        _selectedPuzzle.transform
            .DOLocalRotate(
                new Vector3(0, 0, _selectedPuzzle.curAngle),
                0.3f).OnComplete(() =>
            {
                // Resetting the angle to 0 after a full turn keeps curAngle in the range 0 to -240
                // instead of growing without limit.
                if (_selectedPuzzle.curPos > 2)
                {
                    _selectedPuzzle.curPos = 0;
                    _selectedPuzzle.curAngle = 0;
                }

                // The slot in the state is found by the piece's position in _puzzles.
                int index = Array.IndexOf(_puzzles, _selectedPuzzle);
                _state.Puzzles[index] = _selectedPuzzle.curPos;
                LockController.Instance.UnLock(this);
                OnStateUpdate?.Invoke(_state);
                if (CheckWin())
                {
                    PlayWinAnim();
                }
            });
    }

    private void PlayWinAnim()
    {
        // Fades the path to full alpha, then the progress bar cell, then waits 0.5 seconds. Only
        // after that is input unlocked and completion raised.
        LockController.Instance.Lock(this);
        Sequence sq = DOTween.Sequence();
        sq.Append(_path.DOColor(
            new Color(_path.color.r, _path.color.g, _path.color.b, 1),
            0.5f));
        sq.Append(_progressBarCell.DOColor(
            new Color(_progressBarCell.color.r,
                _progressBarCell.color.g,
                _progressBarCell.color.b,
                1),
            0.5f));
        sq.AppendInterval(0.5f).OnComplete(() =>
        {
            LockController.Instance.UnLock(this);
            OnStageCompleted?.Invoke();
        });
        sq.Play();
    }
}
