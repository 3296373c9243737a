/*
 * Runs a sliding-figurine grid puzzle: a figurine slides in a chosen direction until the next cell
 * is null or the grid ends, and the stage is won once every figurine reports it is in its win
 * position. The map is a row-major grid read as _map[y][x], and a figurine marks its cell occupied
 * by swapping the map entry with its own slot in _occupiedСells. After a swap the slot holds the
 * real cell and the map entry holds whatever the slot held before, which is null after a fresh
 * Init. Every move, restore and skip first swaps the figurine out of its cell, changes coordinates
 * and then swaps it back in, so the map and the slots stay paired. Figurine positions are mirrored
 * into State.FigurineCoordinates and published through OnStateUpdate after each change.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using MG.Base;
using DG.Tweening;
using Utilities;

namespace MG.Criminalsymbols
{
    [AddComponentMenu("MG/Criminalsymbols")]
    public class CriminalsymbolsController : AMgStageController<CriminalsymbolsController.State>
    {
        /// <summary>
        /// Figurine order is meaningful: index i owns _occupiedСells[i] and coordinate pair i in
        /// the state.
        /// </summary>
        [SerializeField] private FigurineController[] _figurines;

        /// <summary>
        /// Outer list is rows (y), inner list is columns (x); a null entry blocks sliding and hides
        /// that direction.
        /// </summary>
        [SerializeField] private List<ListWrapper<GameObject>> _map;
        private int _rows;
        private int _columns;

        private FigurineController _selectedFigurine;

        /// <summary>
        /// Parallel to _figurines: while a figurine is placed, its slot holds the map cell it
        /// covers.
        /// </summary>
        [SerializeField] private GameObject[] _occupiedСells;

        [SerializeField] private AudioClip _figurineSlideSound;

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed = () =>
        {
        };
        public override void Init()
        {
            _occupiedСells = new GameObject[_figurines.Length];
            _rows = _map.Count;
            // Column count is taken from row 0 only, so every row is assumed to have that many
            // entries.
            _columns = _map[0].Count;
            for (int i = 0; i < _figurines.Length; i++)
            {
                _figurines[i].Init();
                // Selection shows direction buttons; a chosen direction comes back through
                // MoveObject and acts on the last selected figurine.
                _figurines[i].SelectObject += SelectFigurine;
                _figurines[i].MoveObject += MoveFigurine;
            }

            _state = GetDefaultState() as State;
        }

        public override IMgStageState GetDefaultState()
        {
            // Coordinates are stored flat as x at 2i and y at 2i+1, so three figurines give an
            // array of length 6.
            var state = new State()
            {
                FigurineCoordinates = new int[_figurines.Length * 2]
            };
            for (int i = 0; i < _figurines.Length; i++)
            {
                state.FigurineCoordinates[i * 2] = _figurines[i].StartX;
                state.FigurineCoordinates[i * 2 + 1] = _figurines[i].StartY;
            }
            return state;
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            // Input is only switched back on when showing; hiding leaves input as it was.
            if (isVisible)
            {
                for (int i = 0; i < _figurines.Length; i++)
                {
                    _figurines[i].SetInput(true);
                }
            }
            for (int i = 0; i < _figurines.Length; i++)
            {
                // Only the last figurine receives onComplete, so the caller's callback is raised
                // once rather than once per figurine.
                _figurines[i].SetVisible(isVisible, i == _figurines.Length - 1 ? onComplete : null);
            }
        }

        public override bool CheckWin()
        {
            foreach (var figurine in _figurines)
            {
                if (!figurine.IsInWinPosition())
                {
                    return false;
                }
            }
            return true;
        }

        public override IEnumerator Skip(bool isChained)
        {
            // Swaps every placed figurine out of the map first, so the map holds real cells while
            // win positions are applied.
            for (int i = 0; i < _occupiedСells.Length; i++)
            {
                if (_occupiedСells[i] != null)
                {
                    GameObject cell = _map[_figurines[i].Y][_figurines[i].X];
                    _map[_figurines[i].Y][_figurines[i].X] = _occupiedСells[i];
                    _occupiedСells[i] = cell;
                }
            }
            for (int i = 0; i < _figurines.Length - 1; i++)
            {
                _figurines[i].SetVisible(false, _figurines[i].SetWinPositions);
            }
            int last = _figurines.Length - 1;
            // Everything after the hides runs in the last figurine's hide callback, so state,
            // repositioning and the win check happen after that figurine has been hidden and
            // moved.
            _figurines[last].SetVisible(false, () =>
            {
                _figurines[last].SetWinPositions();
                for (int i = 0; i < _figurines.Length; i++)
                {
                    // Only figurines that count for the win are moved to their win cell below.
                    if (!_figurines[i].IsImportantForWin)
                        continue;
                    _state.FigurineCoordinates[i * 2] = _figurines[i].X;
                    _state.FigurineCoordinates[i * 2 + 1] = _figurines[i].Y;
                }
                OnStateUpdate?.Invoke(this._state);
                for (int i = 0; i < _figurines.Length; i++)
                {
                    if (_figurines[i].IsImportantForWin)
                    {
                        // Snaps straight to the cell position with no tween.
                        _figurines[i].transform.position = _map[_figurines[i].Y][_figurines[i].X].transform.position;
                    }
                    _figurines[i].SetVisible(true);
                }
                if (CheckWin())
                {
                    Win();
                }
            });
            yield return null;
        }

        /// <summary>
        /// Restores a saved layout: old occupancy is undone, then each figurine is placed and
        /// swapped into its new cell in index order.
        /// </summary>
        public override void UpdateState(State state)
        {
            for (int i = 0; i < _occupiedСells.Length; i++)
            {
                if (_occupiedСells[i] != null)
                {
                    GameObject cell = _map[_figurines[i].Y][_figurines[i].X];
                    _map[_figurines[i].Y][_figurines[i].X] = _occupiedСells[i];
                    _occupiedСells[i] = cell;
                }
            }
            // The state object is kept by reference, so later moves write their coordinates
            // straight into it.
            this._state = state;
            for (int i = 0; i < _figurines.Length; i++)
            {
                int x = this._state.FigurineCoordinates[i * 2];
                int y = this._state.FigurineCoordinates[i * 2 + 1];
                _figurines[i].X = x;
                _figurines[i].Y = y;
                // Coordinates are not range-checked here; values outside the grid throw on this
                // indexing.
                _figurines[i].transform.position = _map[y][x].transform.position;
                GameObject cell = _map[y][x];
                _map[y][x] = _occupiedСells[i];
                _occupiedСells[i] = cell;
            }
        }

        /// <summary>
        /// Switches off input on all figurines before announcing completion.
        /// </summary>
        private void Win()
        {
            for (int i = 0; i < _figurines.Length; i++)
            {
                _figurines[i].SetInput(false);
            }
            OnStageCompleted?.Invoke();
        }

        private void SelectFigurine(FigurineController figurine)
        {
            // Hides the previously selected figurine's buttons so only one set is shown at a time.
            if (_selectedFigurine)
            {
                _selectedFigurine.HideDirections();
            }
            _selectedFigurine = figurine;
            _selectedFigurine.ShowAvalibleDirection(GetAvalibleDirection(_selectedFigurine));
        }

        private void MoveFigurine(Direction direction)
        {
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(_figurineSlideSound);
            LockController.Instance.Lock(this);
            int destination = 0;
            // The index links the figurine to its slot in _occupiedСells and its coordinate pair
            // in the state.
            int index = Array.FindIndex(_figurines, x => x == _selectedFigurine);
            GameObject startCell = _map[_selectedFigurine.Y][_selectedFigurine.X];
            // Frees the start cell before scanning, so a later scan does not treat the figurine's
            // own cell as blocked.
            _map[_selectedFigurine.Y][_selectedFigurine.X] = _occupiedСells[index];
            _occupiedСells[index] = startCell;

            if (direction == Direction.UP)
            {
                destination = _selectedFigurine.Y - 1;
                // Starts one step up and keeps going while the next cell up exists and is
                // non-null; for example from Y=4 with rows 3, 2 and 1 open and row 0 null it stops
                // at 1. The first step is not checked here, since only directions with an open
                // neighbour are offered.
                while (destination > 0 && _map[destination - 1][_selectedFigurine.X] != null)
                {
                    destination--;
                }
                // The lock is released when the one-second tween ends, while the logical Y changes
                // at once below.
                _selectedFigurine.transform.DOMove(_map[destination][_selectedFigurine.X].transform.position, 1f, true).OnComplete(() =>
                {
                    LockController.Instance.UnLock(this);
                });
                _selectedFigurine.Y = destination;
            }
            else if (direction == Direction.DOWN)
            {
                destination = _selectedFigurine.Y + 1;
                while (destination + 1 < _rows && _map[destination + 1][_selectedFigurine.X] != null)
                {
                    destination++;
                }
                _selectedFigurine.transform.DOMove(_map[destination][_selectedFigurine.X].transform.position, 1f, true).OnComplete(() =>
                {
                    LockController.Instance.UnLock(this);
                });
                _selectedFigurine.Y = destination;
            }
            else if (direction == Direction.LEFT)
            {
                destination = _selectedFigurine.X - 1;
                while (destination > 0 && _map[_selectedFigurine.Y][destination - 1] != null)
                {
                    destination--;
                }
                _selectedFigurine.transform.DOMove(_map[_selectedFigurine.Y][destination].transform.position, 1f, true).OnComplete(() =>
                {
                    LockController.Instance.UnLock(this);
                });
                _selectedFigurine.X = destination;
            }
            else if (direction == Direction.RIGHT)
            {
                destination = _selectedFigurine.X + 1;
                while (destination + 1 < _columns && _map[_selectedFigurine.Y][destination + 1] != null)
                {
                    destination++;
                }
                _selectedFigurine.transform.DOMove(_map[_selectedFigurine.Y][destination].transform.position, 1f, true).OnComplete(() =>
                {
                    LockController.Instance.UnLock(this);
                });
                _selectedFigurine.X = destination;
            }
            // Occupies the destination cell so other figurines stop before it.
            GameObject endCell = _map[_selectedFigurine.Y][_selectedFigurine.X];
            _map[_selectedFigurine.Y][_selectedFigurine.X] = _occupiedСells[index];
            _occupiedСells[index] = endCell;

            // Directions are recomputed from the new cell, so the figurine stays selected after
            // moving.
            _selectedFigurine.ShowAvalibleDirection(GetAvalibleDirection(_selectedFigurine));
            _state.FigurineCoordinates[index * 2] = _selectedFigurine.X;
            _state.FigurineCoordinates[index * 2 + 1] = _selectedFigurine.Y;

            this.OnStateUpdate?.Invoke(this._state);
            if (CheckWin())
            {
                Win();
            }
        }

        private List<Direction> GetAvalibleDirection(FigurineController figurine)
        {
            var directions = new List<Direction>();
            // Coordinates outside the grid log a warning and return null instead of a list.
            if (figurine.Y < 0 || figurine.Y >= _rows || figurine.X < 0 || figurine.X >= _columns)
            {
                Debug.LogWarning("Figurine coordinates corapted.");
                return null;
            }

            // A direction is offered only when the adjacent cell exists and is non-null.
            if (figurine.Y > 0 && _map[figurine.Y - 1][figurine.X] != null)
            {
                directions.Add(Direction.UP);
            }

            if (figurine.Y + 1 < _rows && _map[figurine.Y + 1][figurine.X] != null)
            {
                directions.Add(Direction.DOWN);
            }

            if (figurine.X > 0 && _map[figurine.Y][figurine.X - 1] != null)
            {
                directions.Add(Direction.LEFT);
            }

            if (figurine.X + 1 < _columns && _map[figurine.Y][figurine.X + 1] != null)
            {
                directions.Add(Direction.RIGHT);
            }

            return directions;
        }

        public class State : IMgStageState
        {
            public int[] FigurineCoordinates;
        }
    }
}
