/*
 * Runs a sliding-figurine grid puzzle. The figurine slides in a chosen direction until it meets a
 * gap, a special cell or a junction, and an optional counter limits how many slides are allowed.
 * EscapeController reads the grid as _mapp[y][x] and subscribes MoveFigurine to the figurine's
 * move event. After each slide tween, UnlockAndCheck saves the position into the shared State and
 * chooses between trap failure, out-of-moves failure, a win, or carrying on. State.FigurineInfo
 * holds X, Y, facing and remaining moves, and two parallel lists record the special cells that
 * were passed.
 */
using System;
using System.Collections.Generic;
using MG.Base;
using UnityEngine;
using DG.Tweening;
using MG.Criminalsymbols;
namespace MG.Escape
{
    /// <summary>
    /// Counts down the remaining slides on a text label; nothing stops it at zero, and only
    /// EscapeController's check for exactly zero ends the stage.
    /// </summary>
    public class Counter : MonoBehaviour
    {
        /// <summary>
        /// Count that Init and GetDefaultState start from.
        /// </summary>
        [SerializeField] private int _start;
        /// <summary>
        /// Must match the name of a clip in the Animator's controller, because PlayAnimation reads
        /// that clip's length to know when the animation is over.
        /// </summary>
        [SerializeField] private string _loseAnimationName;
        [SerializeField] private TMPro.TextMeshPro _text;

        private int _current;
        private Animator _animator;

        public int Start
        {
            get { return _start; }
            set { _start = value; }
        }
        public int Current
        {
            get { return _current; }
            set { _current = value; }
        }

        /// <summary>
        /// Caches the Animator, which may be absent, and resets the count to _start; PlayAnimation
        /// falls back to an immediate callback when the cached Animator is null.
        /// </summary>
        public void Init()
        {
            _animator = GetComponent<Animator>();
            SetCurrent(_start);
        }
        /// <summary>
        /// Lowers the count by one and redraws the label, so 1 becomes 0 and a further call gives
        /// -1.
        /// </summary>
        public void Decrement()
        {
            _current--;
            _text.text = _current.ToString();
        }
        public void SetCurrent(int num)
        {
            _current = num;
            _text.text = _current.ToString();
        }

        /// <summary>
        /// Plays the lose clip from its start on layer 0 and calls onComplete after the clip's
        /// length in seconds, so a 1.5 s clip delays the callback by 1.5 s; without an Animator the
        /// callback runs at once.
        /// </summary>
        public void PlayAnimation(Action onComplete)
        {
            if (_animator != null)
            {
                // The Animator is switched on only for this clip and is switched off again in
                // DoAfterTime.
                _animator.enabled = true;

                var animationClip = Array.Find(_animator.runtimeAnimatorController.animationClips, x => x.name == _loseAnimationName);
                var animationLength = animationClip.length;

                _animator.Play(_loseAnimationName, 0, 0f);

                StartCoroutine(DoAfterTime(animationLength, onComplete));
            }
            else
            {
                onComplete?.Invoke();
            }
        }

        /// <summary>
        /// Waits for the clip's length, then disables the Animator before handing control back
        /// through onComplete.
        /// </summary>
        private System.Collections.IEnumerator DoAfterTime(float time, Action onComplete)
        {
            yield return new WaitForSeconds(time);
            _animator.enabled = false;
            onComplete?.Invoke();
        }
    }

    public class EscapeController : AMgStageController<EscapeController.State>
    {
        [SerializeField] private FigurineController _player;
        /// <summary>
        /// Grid of cells indexed as _mapp[row][column], that is [y][x]; a null entry is a gap the
        /// figurine can't enter or slide across.
        /// </summary>
        [SerializeField] private List<Utilities.ListWrapper<EventCell>> _mapp;
        /// <summary>
        /// Steps run by Executor before OnStageFailed is raised, for both trap and out-of-moves
        /// failures.
        /// </summary>
        [SerializeField] private List<ActionStep> _onFailSteps;
        /// <summary>
        /// Optional; when null there is no move limit and FigurineInfo[3] keeps its default of 0.
        /// </summary>
        [SerializeField] private Counter _counter;

        /// <summary>
        /// _rows comes from the outer list and _columns from the first row only, so every row is
        /// expected to have the same length.
        /// </summary>
        private int _rows;
        private int _columns;

        [SerializeField]
        private AudioClip _figurineSlideSound;

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed;

        /// <summary>
        /// Sizes the grid, prepares the figurine and counter, and hooks MoveFigurine to the
        /// figurine's move request, so every slide runs through this controller.
        /// </summary>
        public override void Init()
        {
            _rows = _mapp.Count;
            _columns = _mapp[0].Count;
            _player.Init();
            if(_counter != null)
            {
                _counter.Init();
            }
            _player.MoveObject += MoveFigurine;
            _player.ShowAvalibleDirection(GetAvalibleDirection(_player.X, _player.Y));
        }

        public override IMgStageState GetDefaultState()
        {
            State state = new State();

            // FigurineInfo layout: [0] X, [1] Y, [2] facing as an int Direction, [3] remaining
            // moves (0 when there is no counter).
            state.FigurineInfo = new int[4];
            state.FigurineInfo[0] = _player.StartX;
            state.FigurineInfo[1] = _player.StartY;
            state.FigurineInfo[2] = (int)_player.StartDirection;
            if (_counter != null)
            {
                state.FigurineInfo[3] = _counter.Start;
            }
            state.InteractedTrapX = new List<int>();
            state.InteractedTrapY = new List<int>();
            // Special cells already passed are carried over from the current state, so a reset
            // keeps them marked as interacted.
            if (_state != null && _state.InteractedTrapX.Count > 0)
            {
                state.InteractedTrapX.AddRange(_state.InteractedTrapX);
                state.InteractedTrapY.AddRange(_state.InteractedTrapY);
            }
            return state;
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            // Input follows visibility, so the figurine can't be moved while it is hidden during a
            // reset.
            _player.SetInput(isVisible);
            _player.SetVisible(isVisible, onComplete);
            if (isVisible)
            {
                _player.ShowAvalibleDirection(GetAvalibleDirection(_player.X, _player.Y));
            }
        }

        public override bool CheckWin()
        {
            return _player.IsInWinPosition();
        }

        /// <summary>
        /// Hides the figurine, places it on the winning cell in the hide callback, and lets
        /// UnlockAndCheck store the position and raise completion; the coroutine itself ends after
        /// one frame and does not wait for that callback.
        /// </summary>
        public override System.Collections.IEnumerator Skip(bool isChained)
        {
            _player.SetVisible(false, () =>
            {
                _player.SetWinPositions();
                // Snaps to the cell at the figurine's current X/Y without a tween.
                _player.transform.position = _mapp[_player.Y][_player.X].transform.position;
                _player.SetInput(false);
                _player.SetVisible(true, null);
                UnlockAndCheck();
            });
            yield return null;
        }

        /// <summary>
        /// Restores a saved state by snapping the figurine to its cell, marking passed special
        /// cells again and restoring the count. UnlockAndCheck then re-evaluates the restored
        /// position, so a state on a trap or with zero moves left goes straight into the failure
        /// sequence.
        /// </summary>
        public override void UpdateState(State state)
        {
            _state = state;
            int x = _state.FigurineInfo[0];
            int y = _state.FigurineInfo[1];
            _player.SetRotation((Direction)_state.FigurineInfo[2]);
            _player.X = x;
            _player.Y = y;
            _player.transform.position = _mapp[y][x].transform.position;
            // InteractedTrapX and InteractedTrapY are parallel lists: entry i of each forms one
            // (x, y) pair.
            for (int i = 0; i < _state.InteractedTrapX.Count; i++)
            {
                _mapp[_state.InteractedTrapY[i]][_state.InteractedTrapX[i]].SetInteracted();
            }
            if (_counter != null)
            {
                _counter.SetCurrent(_state.FigurineInfo[3]);
            }
            UnlockAndCheck();
            _player.ShowAvalibleDirection(GetAvalibleDirection(x, y));
            
        }

        private void Win()
        {
            _player.HideDirections();
            OnStageCompleted?.Invoke();
        }

        /// <summary>
        /// Lists the neighbours that hold a cell, in the order UP, DOWN, LEFT, RIGHT, where UP
        /// means row y-1. At (0,0) in a full 3x3 grid the result is DOWN and RIGHT. Returns null
        /// when the coordinates fail the range check.
        /// </summary>
        private List<Direction> GetAvalibleDirection(int x, int y)
        {
            List<Direction> resalt = new List<Direction>();
            if (y < 0 || y > _rows || x < 0 || x > _columns)
            {
                Debug.LogWarning("Figurine coordinates corapted.");
                return null;
            }
            if (y > 0)
            {
                if (_mapp[y - 1][x] != null)
                {
                    resalt.Add(Direction.UP);
                }
            }
            if (y + 1 < _rows)
            {
                if (_mapp[y + 1][x] != null)
                {
                    resalt.Add(Direction.DOWN);
                }
            }
            if (x > 0)
            {
                if (_mapp[y][x - 1] != null)
                {
                    resalt.Add(Direction.LEFT);
                }
            }
            if (x + 1 < _columns)
            {
                if (_mapp[y][x + 1] != null)
                {
                    resalt.Add(Direction.RIGHT);
                }
            }
            return resalt;
        }

        /// <summary>
        /// The figure slides until the next cell is missing, a special cell is passed, or a side
        /// opening appears. The logical X/Y is set at once, while the tween finishes a second
        /// later. The loop variable coordinate holds the row for up and down, else the column.
        /// </summary>
        private void MoveFigurine(Direction direction)
        {
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(_figurineSlideSound, false);

            // The lock is held for the whole slide and is released by UnlockAndCheck once the
            // tween ends, or by the failure callbacks.
            LockController.Instance.Lock(this);
            var coordinate = 0;
            _player.TurnTo(direction);
            _state.FigurineInfo[2] = (int)direction;
            // The counter is lowered before the slide, so every move costs one whether it ends on
            // a trap, the exit or a plain cell.
            if (_counter != null)
            {
                _counter.Decrement();
                _state.FigurineInfo[3] = _counter.Current;
            }
            if (direction == Direction.UP)
            {
                // The first step to Y-1 is taken without a null check, so the chosen direction
                // needs a neighbouring cell. Each pass tests the cell at coordinate before moving
                // on: from Y=5, with rows 4 to 1 empty and no side openings and row 0 null, the
                // loop stops at row 1.
                coordinate = _player.Y - 1;
                while (coordinate > 0 && _mapp[coordinate - 1][_player.X] != null && CheckToStop(_player.X, coordinate, Direction.UP, Direction.DOWN))
                {
                    coordinate--;
                }
                // With snapping set to true, DOMove rounds positions to whole units; the tween
                // takes 1 s, and UnlockAndCheck runs only when it completes.
                _player.transform.DOMove(_mapp[coordinate][_player.X].transform.position, 1f, true).OnComplete(() =>
                {
                    UnlockAndCheck();
                });
                // Y is updated before the tween has moved the figurine, so the direction arrows
                // below already use the target cell.
                _player.Y = coordinate;
            }
            else if (direction == Direction.DOWN)
            {
                // Mirror of the UP case: keeps advancing while a row exists below and holds a
                // cell.
                coordinate = _player.Y + 1;
                while (coordinate + 1 < _rows && _mapp[coordinate + 1][_player.X] != null && CheckToStop(_player.X, coordinate, Direction.DOWN, Direction.UP))
                {
                    coordinate++;
                }
                _player.transform.DOMove(_mapp[coordinate][_player.X].transform.position, 1f, true).OnComplete(() =>
                {
                    UnlockAndCheck();
                });
                _player.Y = coordinate;
            }
            else if (direction == Direction.LEFT)
            {
                // Mirror of the UP case along the row, moving toward column 0.
                coordinate = _player.X - 1;
                while (coordinate > 0 && _mapp[_player.Y][coordinate - 1] != null && CheckToStop(coordinate, _player.Y, Direction.LEFT, Direction.RIGHT))
                {
                    coordinate--;
                }
                _player.transform.DOMove(_mapp[_player.Y][coordinate].transform.position, 1f, true).OnComplete(() =>
                {
                    UnlockAndCheck();
                });
                _player.X = coordinate;
            }
            else if (direction == Direction.RIGHT)
            {
                // Mirror of the LEFT case, moving toward the last column.
                coordinate = _player.X + 1;
                while (coordinate + 1 < _columns && _mapp[_player.Y][coordinate + 1] != null && CheckToStop(coordinate, _player.Y, Direction.RIGHT, Direction.LEFT))
                {
                    coordinate++;
                }

                _player.transform.DOMove(_mapp[_player.Y][coordinate].transform.position, 1f, true).OnComplete(() =>
                {
                    UnlockAndCheck();
                });
                _player.X = coordinate;
            }
            // Arrows are shown from the new logical position while the tween is still running.
            _player.ShowAvalibleDirection(GetAvalibleDirection(_player.X, _player.Y));
        }

        /// <summary>
        /// Runs after each slide, restore and skip: it stores the position, broadcasts the state,
        /// then checks trap, out-of-moves and win in that order. Because the counter check comes
        /// before CheckWin, reaching the exit on the last move (count 1 to 0) ends in failure, not
        /// a win.
        /// </summary>
        private void UnlockAndCheck()
        {
            // Input stays locked through the checks; the failure branches release it only after
            // their sequence has finished.
            LockController.Instance.Lock(this);
            StaticInstance<AudioSystem>.Instance.StopEffect(_figurineSlideSound);

            _state.FigurineInfo[0] = _player.X;
            _state.FigurineInfo[1] = _player.Y;
            OnStateUpdate?.Invoke(_state);
            // A trap hides the figurine, plays the cell's animation, runs _onFailSteps, then
            // raises OnStageFailed and unlocks; the early return skips the win check.
            if (_mapp[_player.Y][_player.X].Type == CellType.trap)
            {
                _player.SetVisible(false, null);
                _mapp[_player.Y][_player.X].PlayAnimation(() =>
                {

                    Executor.Execute(_onFailSteps, null, () =>
                    {
                        OnStageFailed?.Invoke();
                        LockController.Instance.UnLock(this);
                    });
                });
                return;
            }
            // Only exactly zero triggers this; the slide was already counted in MoveFigurine.
            if (_counter != null && _counter.Current == 0)
            {
                _counter.PlayAnimation(() =>
                {

                    Executor.Execute(_onFailSteps, null, () =>
                    {
                        OnStageFailed?.Invoke();
                        LockController.Instance.UnLock(this);
                    });
                });
                return;
            }
            if (CheckWin())
            {
                Win();
            }

            LockController.Instance.UnLock(this);
        }
        /// <summary>
        /// Returns true to keep sliding through this cell. Any non-empty cell is recorded as
        /// interacted and stops the slide. A plain cell stops it only when a side path opens,
        /// meaning any direction other than forward or back.
        /// </summary>
        private bool CheckToStop(int x, int y, Direction forword, Direction back)
        {
            if (_mapp[y][x].Type != CellType.empty)
            {
                // The special cell is recorded as a coordinate pair, so UpdateState can mark it
                // interacted again later.
                _state.InteractedTrapX.Add(x);
                _state.InteractedTrapY.Add(y);
                return false;
            }
            List<Direction> directions = this.GetAvalibleDirection(x, y);
            // Forward and back are removed because they lie on the slide axis. An empty cell with
            // UP and DOWN neighbours on an UP slide leaves an empty list and the slide goes on; an
            // extra LEFT neighbour stops it there.
            directions.RemoveAll((Direction a) => { return a == forword || a == back; });
            return directions.Count == 0;
        }

        /// <summary>
        /// Saved form of the stage; OnStateUpdate broadcasts it after each slide, and UpdateState
        /// takes it back to restore the stage.
        /// </summary>
        public class State : IMgStageState
        {
            public int[] FigurineInfo;
            public List<int> InteractedTrapX;
            public List<int> InteractedTrapY;
        }
    }
}
