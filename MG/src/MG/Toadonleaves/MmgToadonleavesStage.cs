/*
 * Runs a grid puzzle in which a character hops between tiles and each tile is removed once left.
 * Init indexes the board's tiles by column and row, records the Begin and End cells, and stores
 * the local position of every cell. The state is a column-by-row map of tile types, with -1 for
 * gone, plus the character's cell. A click animates the move under the LockController lock, clears
 * the departed cell, and recomputes which tiles are reachable. When none are reachable, the stage
 * completes if CheckWin passes and fails otherwise.
 */
using System;
using DG.Tweening;
using MG.Base;
using UnityEngine;
using Utilities;

namespace MG.Toadonleaves
{
    [RequireComponent(typeof(CanvasGroup))]
    public class MmgToadonleavesStage : AMgStageController<MmgToadonleavesStage.State>
    {
        public class State : IMgStageState
        {
            /// <summary>
            /// Indexed [column][row]; each entry is a tile Type or -1 for a cell with no tile or
            /// one already left.
            /// </summary>
            public int[][] Map;
            /// <summary>
            /// Column, then row, of the character's cell.
            /// </summary>
            public int[] Position;
        }
        
        [SerializeField]
        private MmgToadonleavesBoard _board;
        [SerializeField] 
        private CanvasGroup _character;
        [SerializeField]
        private AudioClip _clickAudio;
        [SerializeField]
        private AudioClip _failAudio;
        [SerializeField]
        private Animator _characterAnimator;
        [SerializeField]
        private string _moveAnimation;
        [SerializeField]
        private float _animTime = 0.5f;
        
        /// <summary>
        /// Tiles by [column][row], with null where the board has no tile.
        /// </summary>
        private MmgToadonleavesTile[][] _tiles;
        private CanvasGroup _canvasGroup;
        private int[] _defaultPosition;
        private int[] _winPosition;
        /// <summary>
        /// The tile the character stands on; it is shrunk by the move animation and hidden after
        /// the character leaves it.
        /// </summary>
        private MmgToadonleavesTile _lastTile;
        /// <summary>
        /// The target for each cell: the pivot's local position plus (column, -row) times the board
        /// offset. Column 3, row 2 with an offset of 100 gives pivot + (300, -200, 0).
        /// </summary>
        private Vector3[][] _transformPositions;
        private MmgToadonleavesTile[] _tilesArray;
        /// <summary>
        /// The map value for a cell with no tile or a tile already left.
        /// </summary>
        private int _emptyValue = -1;
        
        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed;

        public override void Init()
        {
            _canvasGroup = GetComponent<CanvasGroup>();
            _tilesArray = _board.Tiles.ToArray();
            _tiles = new MmgToadonleavesTile[_board.ColumnsCount][];
            
            for (var i = 0; i < _tiles.Length; i++)
            {
                _tiles[i] = new MmgToadonleavesTile[_board.RowsCount];
                Array.Fill(_tiles[i], null);
            }

            foreach (var tile in _tilesArray)
            {
                _tiles[tile.X][tile.Y] = tile;
                
                // If more than one tile has the Begin type, the last one in the list sets the
                // start; End behaves the same way.
                if (tile.Type == (int)TileType.Begin)
                {
                    _defaultPosition = new[] { tile.X, tile.Y };
                    _lastTile = tile;
                }

                if (tile.Type == (int) TileType.End)
                {
                    _winPosition = new[] { tile.X, tile.Y };
                }
                
                tile.OnClick += t => OnClickTile(t);
            }

            _transformPositions = new Vector3[_board.ColumnsCount][];
            
            for (var i = 0; i < _transformPositions.Length; i++)
            {
                _transformPositions[i] = new Vector3[_board.RowsCount];

                for (var j = 0; j < _transformPositions[i].Length; j++)
                {
                    _transformPositions[i][j] = _board.Pivot.transform.localPosition + new Vector3(i, -j, 0) *
                        _board.Offset;
                }
            }
        }

        public override void BeginStage(Action onComplete)
        {
            base.BeginStage(onComplete);
        }

        /// <summary>
        /// Builds a fresh map from the board's tiles, with -1 where no tile exists, and starts at
        /// Begin. Position is the same array instance as _defaultPosition, not a copy.
        /// </summary>
        public override IMgStageState GetDefaultState()
        {
            var map = new int[_board.ColumnsCount][];
            
            for (var i = 0; i < _board.ColumnsCount; i++)
            {
                map[i] = new int[_board.RowsCount];
                Array.Fill(map[i], _emptyValue);
            }
                
            for (var i = 0; i < _board.Tiles.Count; i++)
            {
                var tile = _board.Tiles[i];
                map[tile.X][tile.Y] = tile.Type; 
            }

            return new State
            {
                Map = map,
                Position = _defaultPosition
            };
        }

        /// <summary>
        /// Puts every tile back at its cell position and shows it only where the map is not -1. It
        /// then places the character on the state's tile and recomputes reachability; it does not
        /// change the tiles' scale.
        /// </summary>
        public override void UpdateState(State state)
        {
            _state = state;
            var map = _state.Map;
            
            for (var i = 0; i < map.Length; i++)
            {
                for (var j = 0; j < map[i].Length; j++)
                {
                    var value = map[i][j];

                    if (_tiles[i][j] != null)
                    {
                        _tiles[i][j].transform.localPosition = _transformPositions[i][j];
                        
                        if (value == _emptyValue)
                        {
                            _tiles[i][j].gameObject.SetActive(false);
                        }

                        else
                        {
                            _tiles[i][j].gameObject.SetActive(true);
                        }
                    }
                }
            }

            // Position[0] is the column and Position[1] the row, matching _tiles.
            _lastTile = _tiles[_state.Position[0]][_state.Position[1]];
            _character.transform.localPosition = _lastTile.transform.localPosition;
            
            UpdateTiles();
        }

        /// <summary>
        /// Scales all tiles and the character together. Showing scales them to 1 over one second
        /// with an elastic ease; hiding scales them to 0 over 0.4 seconds with an ease-out.
        /// onComplete is called when the joined sequence ends.
        /// </summary>
        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            var sequence = DOTween.Sequence();

            float floatValue = isVisible ? 1 : 0;
            var vectorValue = new Vector3(floatValue, floatValue, floatValue);

            var tween = isVisible ? 1f : 0.4f;
            var animationParams = new TweenParams().SetEase(Ease.OutQuad);

            if (isVisible)
            {
                animationParams = new TweenParams().SetEase(Ease.OutElastic);
            }
            
            for (var i = 0; i < _tilesArray.Length; i++)
            {
                sequence.Join(_tilesArray[i].transform.DOScale(vectorValue, tween).SetAs(animationParams));
            }

            sequence.Join(_character.transform.DOScale(vectorValue, tween).SetAs(animationParams));
            sequence.OnComplete(() => onComplete?.Invoke());
        }

        /// <summary>
        /// Requires the character on the End cell and no cell still holding type 0 (Default); cells
        /// of other types do not block the win. The break leaves only the inner loop, which does
        /// not change the result.
        /// </summary>
        public override bool CheckWin()
        {
            if (_state.Position[0] != _winPosition[0] ||
                _state.Position[1] != _winPosition[1])
            {
                return false;
            }
            
            var emptyMapTiles = true;

            for (var i = 0; i < _state.Map.Length; i++)
            {
                for (var j = 0; j < _state.Map[i].Length; j++)
                {
                    if (_state.Map[i][j] == 0)
                    {
                        emptyMapTiles = false;
                        break;
                    }
                }
            }

            return emptyMapTiles;
        }

        /// <summary>
        /// Animates the character straight to the End cell. On completion it puts Position there
        /// and marks every cell -1. The loop waits frame by frame for that, then the state is
        /// published before completion is raised.
        /// </summary>
        public override System.Collections.IEnumerator Skip(bool isChained)
        {
            var isAnimating = true;
            
            AnimateMove(_winPosition, _state.Position, () =>
            {
                _state.Position = _winPosition;
                
                for (var i = 0; i < _state.Map.Length; i++)
                {
                    Array.Fill(_state.Map[i], _emptyValue);
                }

                isAnimating = false;
            });

            while (isAnimating)
            {
                yield return null;
            }
            
            OnStateUpdate?.Invoke(_state);
            OnStageCompleted?.Invoke();
        }

        /// <summary>
        /// Only tiles that UpdateTiles left clickable receive clicks, because the others have
        /// blocksRaycasts turned off. The positions are copied into new arrays so the callback
        /// clears the cell that was current at click time.
        /// </summary>
        private void OnClickTile(MmgToadonleavesTile tile)
        {
            if (_clickAudio != null)
            {
                AudioSystem.Instance.PlayEffectSound(_clickAudio);
            }
            
            var newPosition = new[] { tile.X, tile.Y };
            var oldPosition = new[] { _state.Position[0], _state.Position[1] };
            
            LockController.Instance.Lock(this);
            
            AnimateMove(newPosition, oldPosition, () =>
            {
                // Hides the tile just left and marks its cell -1 so it can no longer be reached.
                _lastTile.gameObject.SetActive(false);

                _state.Map[oldPosition[0]][oldPosition[1]] = _emptyValue;
                _state.Position = newPosition;
                _lastTile = tile;

                // A move that leaves no tile in reach ends the stage. Either way, the state is
                // published and the lock released afterwards.
                if (UpdateTiles() == 0)
                {
                    if (CheckWin())
                    {
                        OnStageCompleted?.Invoke();
                    }
                    
                    else
                    {
                        Fail();
                    }
                }
                
                OnStateUpdate?.Invoke(_state);
                
                LockController.Instance.UnLock(this);
            });
        }

        /// <summary>
        /// Takes the duration from the named clip on the character's Animator when it is found, and
        /// otherwise uses _animTime. The character turns over 0.3 seconds, then the departed tile
        /// shrinks while the character moves to the target cell over that duration.
        /// </summary>
        private void AnimateMove(int[] newPosition, int[] oldPosition, Action onComplete)
        {
            var time = _animTime;
            
            if (_characterAnimator != null)
            {
                var clip = Array.Find(_characterAnimator.runtimeAnimatorController.animationClips,
                    c => c.name == _moveAnimation);
                
                if (clip)
                {
                    time = clip.length;
                    _characterAnimator.Play(_moveAnimation, 0, 0);
                }
                
                else
                {
                    Log.Warning(Log.LogType.TechDesign, $"Animation clip {_moveAnimation} not found!", _characterAnimator.gameObject);
                }
            }
            
            // A column change gives -90 degrees for a larger column or 90 otherwise; a row change
            // gives 180 for a larger row or 0 otherwise. If both change, the row rule wins because
            // it is applied last.
            var rotate = new Vector3(0, 0, 0);

            if (newPosition[0] != oldPosition[0])
            {
                rotate.z = newPosition[0] > oldPosition[0]
                    ? -90
                    : 90;
            }
            
            if (newPosition[1] != oldPosition[1])
            {
                rotate.z = newPosition[1] > oldPosition[1] 
                    ? 180
                    : 0;
            }

            var sequence = DOTween.Sequence();

            sequence.Append(_character.transform.DORotate(rotate, 0.3f));
            sequence.Append(_lastTile.transform.DOScale(new Vector3(0, 0, 0), time));
            sequence.Join(_character.transform.DOLocalMove(
                _transformPositions[newPosition[0]][newPosition[1]], time));
            
            sequence.OnComplete(() => onComplete?.Invoke());
        }

        /// <summary>
        /// Counts and enables the tiles the character can jump to: present tiles in the same column
        /// or row at distance 1 or 2, excluding its own cell. Every other present tile has its
        /// highlight faded out and stops receiving clicks, and -1 cells are left alone. With the
        /// character at (2, 2), tiles at (2, 0), (2, 4), (0, 2) and (4, 2) count, but (3, 3) does
        /// not.
        /// </summary>
        private int UpdateTiles()
        {
            var s = 0;
            var map = _state.Map;
            
            for (var i = 0; i < map.Length; i++)
            {
                for (var j = 0; j < map[i].Length; j++)
                {
                    var tile = _tiles[i][j];

                    if (tile != null)
                    {
                        if (map[i][j] != _emptyValue)
                        {
                            var x = _state.Position[0];
                            var y = _state.Position[1];

                            if (
                                (i == x &&
                                 Math.Abs(j - y) <= 2)
                                 || 
                                (j == y && Math.Abs(i - x) <= 2)
                                )
                            {
                                if ((i == x && j == y) == false)
                                {
                                    s++;
                                    
                                    tile.SetActiveImage(true);
                                    
                                    tile.GetComponent<CanvasGroup>().blocksRaycasts = true;
                                    
                                    continue;
                                }
                            }
                            
                            tile.SetActiveImage(false);
                            tile.GetComponent<CanvasGroup>().blocksRaycasts = false;
                        }
                    }
                }
            }

            return s;
        }
        
        private void Fail()
        {
            if (_failAudio != null)
            {
                AudioSystem.Instance.PlayEffectSound(_failAudio);
            }
            
            OnStageFailed?.Invoke();
        }

        /// <summary>
        /// The numbers stored in tile Type and in the map: 0 Default, 1 End, 2 Begin.
        /// </summary>
        public enum TileType
        {
            Default = 0,
            End,
            Begin
        }
    }
}
