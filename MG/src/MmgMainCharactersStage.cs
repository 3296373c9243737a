/*
 * Puzzle stage where figures sit on points and the player swaps two of them by clicking one and
 * then another. The state's Positions entry for each figure is the index of the point it occupies.
 * Init places the figures at their start points and subscribes to their clicks, and UpdateState
 * reapplies a given state instantly. A swap animates both figures, exchanges their Positions
 * entries, reports the state and completes the stage once every entry matches _winPositions. Skip
 * fades out, jumps all figures to their winning points and fades back in.
 */
using DG.Tweening;
using MG.Base;
using System;
using System.Collections;
using UnityEngine;

public class MmgMainCharactersStage : AMgStageController<MmgMainCharactersStage.State>
{
    /// <summary>
    /// _figures, _startPositions and _winPositions are indexed per figure; position values are
    /// indexes into _points.
    /// </summary>
    [SerializeField] private MmgMainCharactersFigure[] _figures;
    [SerializeField] private int[] _winPositions;
    [SerializeField] private int[] _startPositions;
    [SerializeField] private Vector2[] _points;
    [SerializeField] private CanvasGroup _canvasGroup;

    [SerializeField] private AudioClip _selectAudio;
    [SerializeField] private AudioClip _unselectAudiu;
    [SerializeField] private AudioClip _swapAudio;

    public override event Action<IMgStageState> OnStateUpdate;
    public override event Action OnStageFailed = () => { };
    public override event Action OnStageCompleted;

    /// <summary>
    /// The first clicked figure of a pending swap, or null when none is selected.
    /// </summary>
    private MmgMainCharactersFigure _selectedFigure;

    public override void Init()
    {
        for (int i = 0; i < _figures.Length; i++)
        {
            // Figure i is placed at point _startPositions[i].
            _figures[i].transform.localPosition = _points[_startPositions[i]];
            _figures[i].OnFigureClick += OnFigureClick;
        }

        _state = GetDefaultState() as State;
    }

    public override IMgStageState GetDefaultState()
    {
        // The array is sized from _startPositions but filled for _figures.Length entries, so there
        // must be at least one start position per figure.
        State state = new State { Positions = new int[_startPositions.Length] };

        for (int i = 0; i < _figures.Length; i++)
        {
            state.Positions[i] = _startPositions[i];
        }

        return state;
    }

    public override void SetVisibleForReset(bool isVisible, Action onComplete = null)
    {
        _canvasGroup.DOFade(isVisible ? 1 : 0, 0.5f)
                    .OnComplete(() => onComplete?.Invoke());
    }

    public override IEnumerator Skip(bool isChained) 
    {
        LockController.Instance.Lock(this);

        Sequence sequence = DOTween.Sequence();

        sequence.Append(_canvasGroup.DOFade(0, 0.3f));

        for (int i = 0; i < _figures.Length; i++)
        {
            _state.Positions[i] = _winPositions[i];

            MmgMainCharactersFigure figure = _figures[i];
            figure.ClearSelection();
            // Zero-duration moves make the figures jump while the canvas is faded out.
            sequence.Append(figure.transform.DOLocalMove(_points[_state.Positions[i]], 0));
        }

        sequence.Append(_canvasGroup.DOFade(1, 0.3f));

        sequence.Play().OnComplete(() =>
        {
            LockController.Instance.UnLock(this);
            OnStateUpdate.Invoke(_state);
            OnStageCompleted?.Invoke();
        });

        // The coroutine yields once and ends before the sequence does, so completion is reported
        // from the sequence callback.
        yield return null;
    }

    public override void UpdateState(State state) 
    {
        _state = state;

        // Dropping the selection keeps a half-made swap from pairing with a figure placed under
        // the new state.
        _selectedFigure = null;
        for (int i = 0; i < _figures.Length; i++)
        {
            MmgMainCharactersFigure figure = _figures[i];
            figure.transform.localPosition = _points[_state.Positions[i]];
            figure.ClearSelection();
        }
    }

    public override bool CheckWin()
    {
        for (int i = 0; i < _figures.Length; i++)
        {
            if (_winPositions[i] != _state.Positions[i]) return false;
        }

        return true;
    }

    private void OnFigureClick(MmgMainCharactersFigure figure)
    {
        // There are three cases: with nothing selected the figure is selected, a second click on
        // it unselects it, and a click on another figure swaps the two.
        if (_selectedFigure == null)
        {
            AudioSystem.Instance.PlayEffectSound(_selectAudio);
            _selectedFigure = figure;
        }
        else if (_selectedFigure == figure)
        {
            AudioSystem.Instance.PlayEffectSound(_unselectAudiu);
            _selectedFigure = null;
        }
        else
        {
            AudioSystem.Instance.PlayEffectSound(_swapAudio);
            LockController.Instance.Lock(this);

            int selectIndex = Array.IndexOf(_figures, _selectedFigure);
            int clickIndex = Array.IndexOf(_figures, figure);

            // Both points are read before the animation, while Positions still holds the pre-swap
            // layout.
            Vector2 selectedPoint = _points[_state.Positions[selectIndex]];
            Vector2 clickedPoint = _points[_state.Positions[clickIndex]];

            _selectedFigure.transform.DOLocalMove(clickedPoint, 0.5f);
            figure.transform.DOLocalMove(selectedPoint, 0.5f).OnComplete(() =>
            {
                _selectedFigure.ClearSelection();
                figure.ClearSelection();
                _selectedFigure = null;

                // Example: Positions [0,1,2] with figures 0 and 2 swapped becomes [2,1,0].
                int position = _state.Positions[selectIndex];

                _state.Positions[selectIndex] = _state.Positions[clickIndex];
                _state.Positions[clickIndex] = position;

                OnStateUpdate?.Invoke(_state);

                LockController.Instance.UnLock(this);
                // The lock is released before the win check, so the stage can complete without
                // leaving it locked.
                if (CheckWin())
                {
                    OnStageCompleted?.Invoke();
                }
            });
        }
    }

    /// <summary>
    /// Positions[i] is the point index of figure i.
    /// </summary>
    public class State : IMgStageState
    {
        public int[] Positions;
    }
}
