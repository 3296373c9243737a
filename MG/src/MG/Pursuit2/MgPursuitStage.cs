/*
 * Runs a turn-based chase on a grid: the player clicks a revealed tile, the character walks there
 * cell by cell, item pick-ups and event animations resolve, and then every enemy that has seen the
 * character moves. Init builds [X][Y] lookups of tiles and tile types and hands the type map to
 * the calculator, which serves both path-finding and visibility. State holds what is needed to
 * restore the board, and UpdateState rebuilds the scene from it. A click holds LockController
 * until the enemy turn ends; landing on type 2 or meeting an enemy fails the stage.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MG.Base;
using UnityEngine;
using UnityEngine.UI;
using RangeAttribute = UnityEngine.RangeAttribute;
using System;
using DG.Tweening;

namespace MG.Pursuit2
{
    public class MgPursuitStage : AMgStageController<MgPursuitStage.State>
    {
        /// <summary>
        /// IsEventDone and IsItemGetted line up with _events by index, IsEnemyActive and
        /// EnemiesPosition with _enemies; an enemy position of (-1, -1) marks one removed by
        /// OnFall.
        /// </summary>
        public class State : IMgStageState
        {
            public bool[] IsEventDone;
            public Position CharacterPosition;
            public Position[] EnemiesPosition;
            public bool[] IsEnemyActive;
            public bool[] IsItemGetted;
        }

        /// <summary>
        /// An event is a two-step pickup: stepping on an ItemIds cell collects the item, and
        /// stepping on a UseAreaIds cell while holding it marks the event done and plays Animation.
        /// </summary>
        [Serializable]
        public class MgEvent
        {
            /// <summary>
            /// With IsLocking set, the lock and block cells apply once the event is done; without
            /// it they apply until the event is done.
            /// </summary>
            public bool IsLocking;

            /// <summary>
            /// ThreeCellsLockIds lose click input and BlockIds become type 1 in the map handed to
            /// enemies, whenever SetTilesInput finds the event in its applying state.
            /// </summary>
            public Position[] ThreeCellsLockIds;
            public Position[] ItemIds;
            public Position[] UseAreaIds;
            public Position[] BlockIds;

            public CanvasGroup ItemOnMap;
            public CanvasGroup ItemOnInterface;

            public Animator Animator;
            public string Animation;

            public AudioClip Audio;
        }

        [SerializeField]
        private MgPursuitBoard _board;
        [SerializeField]
        private MgPursuitTilesCalculator _calculator;
        [SerializeField]
        private MgPursuitMapController _mapController;
        [SerializeField]
        private MgPursuitEnemy[] _enemies;
        [SerializeField]
        private CanvasGroup _character;
        [SerializeField]
        private MgEvent[] _events;
        [SerializeField]
        private CanvasGroup _enemyTurnCanvas;
        [SerializeField]
        private Position _winPosition;
        [SerializeField]
        private Position _defaultPosition;
        [SerializeField]
        private float _timeOfMoveOneCell = 0.4f;
        [SerializeField]
        private float _timeOfEnemyMoveOneCell = 0.2f;
        [SerializeField]
        private AudioClip _clickAudio;
        [SerializeField]
        private AudioClip _failAudio;

        private MgPursuitTile[] _tiles;

        private List<Position> _visiblePositions;
        /// <summary>
        /// Indexed [X][Y], the same order as Position and the calculator's map.
        /// </summary>
        private MgPursuitTile[][] _tilesMap;
        /// <summary>
        /// Tile types from the board, shared by reference with the calculator and only written in
        /// Init; SetTilesInput edits a copy instead.
        /// </summary>
        private int[][] _defaultMap;
        /// <summary>
        /// Set when the scene is hidden for a reset so the next UpdateState fades the character
        /// back in; UpdateState clears it at the end.
        /// </summary>
        private bool _isReseting;

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed;

        public override void Init()
        {
            _tiles = _board.Tiles.ToArray();
            _tilesMap = new MgPursuitTile[_board.ColumnsCount][];
            Array.Fill(_tilesMap, new MgPursuitTile[_board.RowsCount]);
            for (int i = 0; i < _tilesMap.Length; i++)
            {
                _tilesMap[i] = new MgPursuitTile[_board.RowsCount];
            }
            _defaultMap = new int[_board.ColumnsCount][];
            for (int i = 0; i < _defaultMap.Length; i++)
            {
                _defaultMap[i] = new int[_board.RowsCount];
            }
            // Each tile fills the cell named by its own X and Y, so tile coordinates must fall
            // inside the column and row counts.
            for (int i = 0; i < _tiles.Length; i++)
            {
                var tile = _tiles[i];
                _defaultMap[tile.X][tile.Y] = tile.Type;
                _tilesMap[tile.X][tile.Y] = tile;

                if (tile is MgPursuitActiveTile)
                {
                    (tile as MgPursuitActiveTile).OnClick += OnClick;
                }
            }
            for (int i = 0; i < _enemies.Length; i++)
            {
                _enemies[i].OnFall += OnFall;
            }
            // The calculator keeps this same array, so its path-finding and visibility see board
            // types but not event blocks.
            _calculator.Init(_defaultMap, _board);
        }

        public override IMgStageState GetDefaultState()
        {
            Position[] enemies = new Position[_enemies.Length];
            int enemyCount = 0;
            // The n-th type 3 tile in board order becomes enemy n's start; IsEnemyActive starts
            // all false, so enemies stay idle until CheckEnemies sees them.
            foreach (var tile in _board.Tiles)
            {
                if (tile.Type == 3)
                {
                    enemies[enemyCount] = new Position(tile.X, tile.Y);
                    enemyCount++;
                }
            }

            State newState = new State()
            {
                IsEventDone = new bool[_events.Length],
                IsItemGetted = new bool[_events.Length],
                IsEnemyActive = new bool[_enemies.Length],
                CharacterPosition = _defaultPosition,
                EnemiesPosition = enemies
            };
            Array.Fill(newState.IsEventDone, false);
            return newState;
        }

        public override void UpdateState(State state)
        {
            _state = state;
            //restore character and enemies positions
            _character.transform.position = _tilesMap[_state.CharacterPosition.X][_state.CharacterPosition.Y].transform.position;
            _mapController.UpdateMap(_character.transform, 0);
            for (int i = 0; i < _state.EnemiesPosition.Length; i++)
            {
                // An X of -1 marks an enemy that fell, and this loop skips it.
                if (_state.EnemiesPosition[i].X != -1)
                {
                    _enemies[i].Init(_state.EnemiesPosition[i], _tilesMap, _calculator);
                }
            }

            //restore events
            for (int i = 0; i < _events.Length; i++)
            {
                var item = _events[i];
                float onInterfaceAlpha = 0;
                float onMapAlpha = 0;
                // Item held but unused shows on the interface; item not yet taken shows on the
                // map; a done event leaves both alphas at 0.
                if (_state.IsItemGetted[i] && !_state.IsEventDone[i])
                {
                    onInterfaceAlpha = 1;
                    onMapAlpha = 0;
                }
                if (!_state.IsItemGetted[i] && !_state.IsEventDone[i])
                {
                    onInterfaceAlpha = 0;
                    onMapAlpha = 1;
                }
                if (_state.IsEventDone[i])
                {
                    //play deffault animation
                    var animator = item.Animator;
                    var animation = item.Animation;
                    if (animator != null)
                    {
                        // Jumps the event animation to its last frame (normalized time 1), and
                        // Update(0) applies that pose at once, so a restored finished event looks
                        // complete without replaying.
                        if (Array.Find(animator.runtimeAnimatorController.animationClips, c => c.name == animation))
                        {
                            animator.Play(animation, 0, 1);
                            animator.Update(0);
                        }
                        else
                        {
                            Log.Warning(Log.LogType.TechDesign, $"Animation clip {animation} not found!", animator.gameObject);
                        }
                    }
                }
                else
                {
                    //reset animlator
                    if (item.Animator != null) item.Animator.Rebind();
                }
                if (item.ItemOnInterface != null) item.ItemOnInterface.alpha = onInterfaceAlpha;
                if (item.ItemOnMap != null) item.ItemOnMap.alpha = onMapAlpha;
            }
            for (int i = 0; i < _state.EnemiesPosition.Length; i++)
            {
                _enemies[i].Init(_state.EnemiesPosition[i], _tilesMap, _calculator);
            }

            // SetTiles must run before SetTilesInput: the first enables input on every visible
            // active tile, and the second then disables locked cells and the character's own cell.
            // CheckEnemies reads the visible list that SetTiles just built.
            float loadTime = 0;
            // After a reset, input is locked while the hidden character fades back in over 0.6 s
            // (0.4 × 1.5), and tiles reveal with a 0.4 s fade instead of instantly.
            if (_isReseting)
            {
                LockController.Instance.Lock(this);
                loadTime = 0.4f;
                _character.DOFade(1, loadTime * 1.5f).OnComplete(() =>
                {
                    LockController.Instance.UnLock(this);
                });
            }
            //set valid tiles
            SetTiles(_state.CharacterPosition, loadTime);

            //set inputs
            SetTilesInput(_state.CharacterPosition);

            //check enemies can see player
            CheckEnemies();
            _isReseting = false;
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            float time = 0.4f;
            // Hiding starts a reset: the character fades out in 0.1 s, every revealed tile fogs
            // over 0.4 s, the map scrolls to the default start, and onComplete fires after the
            // same 0.4 s.
            if (isVisible == false)
            {
                _isReseting = true;
                _character.DOFade(0, 0.1f);
                for (int i = 0; i < _tiles.Length; i++)
                {
                    var tile = _tiles[i];
                    if (tile.IsVisible)
                    {
                        tile.SetVisible(false, time);
                    }
                }
                _mapController.UpdateMap(_tilesMap[_defaultPosition.X][_defaultPosition.Y].transform, time);
                StartCoroutine(WaitCoroutine(time, onComplete));

            }
            else
            {
                // Showing reactivates every enemy at full alpha, including ones that fell, and
                // calls onComplete at once.
                for (int i = 0; i < _enemies.Length; i++)
                {
                    _enemies[i].gameObject.SetActive(true);
                    _enemies[i].gameObject.GetComponent<CanvasGroup>().alpha = 1;
                }
                onComplete?.Invoke();
            }
        }

        public override bool CheckWin()
        {
            return (_state.CharacterPosition.X == _winPosition.X && _state.CharacterPosition.Y == _winPosition.Y);
        }

        /// <summary>
        /// Puts the character on the win cell and runs a full hide, restore and show cycle, polling
        /// each frame until the show callback clears isAnimating; the stage then completes if
        /// CheckWin agrees.
        /// </summary>
        public override IEnumerator Skip(bool isChained)
        {
            _state.CharacterPosition = _winPosition;
            bool isAnimating = true;
            _mapController.UpdateMap(_tilesMap[_winPosition.X][_winPosition.Y].transform, 0.4f);
            SetVisibleForReset(false, () =>
            {
                UpdateState(_state);
                SetVisibleForReset(true, () =>
                {
                    isAnimating = false;
                });
            });
            while(isAnimating)
            {
                yield return null;
            }
            if (CheckWin())
            {
                OnStateUpdate?.Invoke(_state);
                OnStageCompleted?.Invoke();
            }
        }

        void SetTiles(Position position, float time = 0.4f)
        {
            // Visibility is a 4-step search from the position, so cells up to three steps away are
            // revealed, including type 1 cells, which are shown but not searched past.
            _visiblePositions = _calculator.GetVisibleTiles(position);
            for (int i = 0; i < _tiles.Length; i++)
            {
                var tile = _tiles[i];
                bool isVisible = _visiblePositions.Exists(x => x.X == tile.X && x.Y == tile.Y);
                if (tile is MgPursuitActiveTile)
                {
                    (tile as MgPursuitActiveTile).SetActive(isVisible);
                }
                // Skips only tiles that stay hidden during a timed update, so fog already in place
                // is not faded again; visible tiles are always refreshed, and time 0 sets every
                // tile.
                if (time == 0 || tile.IsVisible != isVisible || isVisible)
                {
                    tile.SetVisible(isVisible, time);
                }
            }
        }

        void SetTilesInput(Position currentPosition)
        {
            // Enemies get a copy of the type map so event blocks never reach _defaultMap.
            int[][] copyMap = new int[_board.ColumnsCount][];
            for (int i = 0; i < copyMap.Length; i++)
            {
                copyMap[i] = new int[_board.RowsCount];
                _defaultMap[i].CopyTo(copyMap[i], 0);
            }

            for (int i = 0; i < _events.Length; i++)
            {
                var item = _events[i];
                // True exactly when IsEventDone equals IsLocking.
                if ((_state.IsEventDone[i] && item.IsLocking) || (!_state.IsEventDone[i] && !item.IsLocking))
                {
                    for (int j = 0; j < item.ThreeCellsLockIds.Length; j++)
                    {
                        var position = item.ThreeCellsLockIds[j];
                        var tile = _tilesMap[position.X][position.Y];
                        if (tile is MgPursuitActiveTile)
                        {
                            (tile as MgPursuitActiveTile).SetActive(false);
                        }
                    }
                    for (int j = 0; j < item.BlockIds.Length; j++)
                    {
                        var position = item.BlockIds[j];
                        copyMap[position.X][position.Y] = 1;
                    }
                }
            }
            (_tilesMap[currentPosition.X][currentPosition.Y] as MgPursuitActiveTile).SetActive(false);

            // Each enemy receives the same copy, with event blocks written as 1.
            for (int i = 0; i < _enemies.Length; i++)
            {
                _enemies[i].UpdatUnavalibleTiles(copyMap);
            }
        }

        void CheckEnemies()
        {
            // Marks any enemy standing on a visible cell as active. It only sets flags, so a seen
            // enemy stays active until OnFall clears it or a new state is restored.
            for (int i = 0; i < _visiblePositions.Count; i++)
            {
                Position position = _visiblePositions[i];
                for (int j = 0; j < _state.EnemiesPosition.Length; j++)
                {
                    if (position.Equals(_state.EnemiesPosition[j]))
                    {
                        _state.IsEnemyActive[j] = true;
                    }
                }
            }
        }

        IEnumerator OnMoveEnd(Position newPosition)
        {
            _mapController.UpdateMap(_tilesMap[newPosition.X][newPosition.Y].transform, _timeOfEnemyMoveOneCell * 2);

            _state.CharacterPosition = newPosition;
            // Landing on a type 2 tile fails the stage before events or enemies run; the player
            // search lets a route end on such a tile but not pass through it.
            if (_defaultMap[newPosition.X][newPosition.Y] == 2)
            {
                if (_failAudio)
                {
                    AudioSystem.Instance.PlayEffectSound(_failAudio);
                }
                OnStageFailed?.Invoke();
                yield break;
            }

            //process events
            float delayTime = 0;
            // An item and its use area can resolve in the same step, since IsItemGetted is set
            // before the use-area check.
            for (int i = 0; i < _events.Length; i++)
            {
                var item = _events[i];
                bool isGetted = false;
                bool isActivated = false;
                for (int j = 0; j < item.ItemIds.Length; j++)
                {
                    if (item.ItemIds[j].Equals(newPosition) && !_state.IsItemGetted[i])
                    {
                        isGetted = true;
                        _state.IsItemGetted[i] = true;
                    }
                }
                for (int j = 0; j < item.UseAreaIds.Length; j++)
                {
                    if (item.UseAreaIds[j].Equals(newPosition) && _state.IsItemGetted[i] && !_state.IsEventDone[i])
                    {
                        isActivated = true;
                        _state.IsEventDone[i] = true;
                    }
                }
                // delayTime keeps whichever wait was assigned last across all events: a clip
                // length, or 0.2 s when an icon fades.
                if (isActivated)
                {
                    //play animation
                    var animator = item.Animator;
                    var animation = item.Animation;
                    if (animator != null)
                    {
                        var clip = Array.Find(animator.runtimeAnimatorController.animationClips, c => c.name == animation);
                        if (clip)
                        {
                            delayTime = clip.length;
                            animator.Play(animation, 0, 0);
                        }
                        else
                        {
                            Log.Warning(Log.LogType.TechDesign, $"Animation clip {animation} not found!", animator.gameObject);
                        }
                    }
                    //hiden item on interface
                    if (item.ItemOnInterface != null)
                    {
                        delayTime = 0.2f;
                        item.ItemOnInterface.DOFade(0, 0.2f);
                    }
                }
                else if (isGetted)
                {
                    if (item.ItemOnMap != null)
                    {
                        delayTime = 0.2f;
                        item.ItemOnMap.DOFade(0, 0.2f);
                    }
                    if (item.ItemOnInterface != null)
                    {
                        delayTime = 0.2f;
                        item.ItemOnInterface.DOFade(1, 0.2f);
                    }
                }
            }
            // The wait lets the event animation or icon fade play before enemies move.
            yield return new WaitForSeconds(delayTime);

            //check enemies can see player
            CheckEnemies();

            //set inputs
            SetTilesInput(newPosition);

            // CheckEnemies above used the visible list from MoveCharacter's last step, which is
            // the destination cell.
            bool isCatched = false;
            //enemy turn
            if (_state.IsEnemyActive.Contains(true))
            {
                // Every active enemy moves toward the new position in the same turn, and all their
                // moves share one wait of twice the per-cell enemy time; the character is caught
                // if any enemy ends on its cell.
                for (int i = 0; i < _state.IsEnemyActive.Length; i++)
                {
                    //show window
                    ShowTurnWindow(true);
                    if (_state.IsEnemyActive[i])
                    {
                        _state.EnemiesPosition[i] = _enemies[i].Move(_timeOfEnemyMoveOneCell * 2, newPosition);
                        if (_state.EnemiesPosition[i].Equals(_state.CharacterPosition))
                        {
                            isCatched = true;
                        }
                    }
                }
                yield return new WaitForSeconds(_timeOfEnemyMoveOneCell * 2);
            }

            ShowTurnWindow(false);
            // Only the non-caught branch releases the lock from OnClick and reports the state
            // before checking for a win.
            if (isCatched)
            {
                if (_failAudio)
                {
                    AudioSystem.Instance.PlayEffectSound(_failAudio);
                }
                OnStageFailed?.Invoke();
            }
            else
            {
                LockController.Instance.UnLock(this);
                OnStateUpdate?.Invoke(_state);
                if (CheckWin())
                {
                    OnStageCompleted?.Invoke();
                }
            }
        }

        void ShowTurnWindow(bool isVisible)
        {
            if (_enemyTurnCanvas != null)
            {
                _enemyTurnCanvas.DOFade(isVisible ? 1 : 0, 0.1f);
            }
        }

        void OnClick(MgPursuitActiveTile tile)
        {
            if (_clickAudio)
            {
                AudioSystem.Instance.PlayEffectSound(_clickAudio);
            }
            Position newPosition = new Position(tile.X, tile.Y);
            //build way
            List<Position> position = new List<Position>();
            position.Add(_state.CharacterPosition);
            List<Position> startPosition = position;
            // A 5-step player search from the current cell returns the routes where its branches
            // stopped; the first one containing the target carries the route the search took to
            // reach it.
            var way = _calculator.GetWayBFS(startPosition, 5, isPlayer: true);
            var path = way.Find(x => x.Contains(newPosition));
            //remove wrong tils in way
            while(!path[path.Count - 1].Equals(newPosition))
            {
                // Cells past the target are trimmed and then the start is dropped, so route
                // [start, A, target, B] becomes [A, target].
                path.RemoveAt(path.Count - 1);
            }
            path.RemoveAt(0);
            // The lock is held until the enemy turn ends in OnMoveEnd.
            LockController.Instance.Lock(this);
            //move player and wait move complit
            StartCoroutine(MoveCharacter(path, () =>
            {
                StartCoroutine(OnMoveEnd(newPosition));
            }));
        }

        /// <summary>
        /// Walks one cell per call: it reveals tiles around the next cell first, tweens there over
        /// _timeOfMoveOneCell, then starts itself for the next index. With the default 0.4 s, a
        /// 2-cell route takes two tweens, 0.8 s, before onComplete runs OnMoveEnd.
        /// </summary>
        private IEnumerator MoveCharacter(List<Position> way, Action onComplete, int iteration = 0)
        {
            if (iteration >= way.Count)
            {
                onComplete?.Invoke();
                yield break;
            }

            MgPursuitTile nextPosition = _tilesMap[way[iteration].X][way[iteration].Y];

            SetTiles(way[iteration]);

            _character.transform.DOMove(nextPosition.transform.position, _timeOfMoveOneCell).SetEase(Ease.Linear).OnComplete(() =>
            {
                bool isCatched = false;
                for (int i = 0; i < _state.EnemiesPosition.Length; i++)
                {
                    // Walking into a cell an enemy occupies fails the stage at once and stops the
                    // walk.
                    if (way[iteration].Equals(_state.EnemiesPosition[i]))
                    {
                        isCatched = true;
                        break;
                    }
                }
                if (isCatched)
                {
                    OnStageFailed?.Invoke();
                    return;
                }
                StartCoroutine(MoveCharacter(way, onComplete, iteration + 1));
            });

            yield return null;
        }

        /// <summary>
        /// The index is this enemy's slot in _enemies; (-1, -1) makes UpdateState's first restore
        /// loop skip it.
        /// </summary>
        void OnFall(MgPursuitEnemy enemy)
        {
            int index = Array.IndexOf(_enemies, enemy);
            _state.IsEnemyActive[index] = false;
            _state.EnemiesPosition[index] = new Position(-1, -1);
            OnStateUpdate?.Invoke(_state);
        }

        private IEnumerator WaitCoroutine(float time, Action onComplete)
        {
            yield return new WaitForSeconds(time);

            onComplete?.Invoke();
        }
    }
}
