/*
 * Runs a sliding-tiles puzzle: clicking an arrow shifts a whole row or column by one slot, and the
 * tile pushed off one end wraps around to the other. Slots are numbered row by row, and
 * State.TileIndexes maps each slot to the _tiles index of the tile in it. Init records each tile's
 * starting position as its slot's coordinate, so slot i holding tile i is the solved layout. A
 * move tweens the line plus a copy of the wrapping tile entering from outside and rotates the
 * state. OnAfterMove then swaps the copy in for the original, reports the state and checks for a
 * win.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using MG.Base;
using UnityEngine;

namespace MG.Debunkerspast
{
    public class MmgDebunkerspastStage : AMgStageController<MmgDebunkerspastStage.State>
    {
        private const float TILES_MOVE_DURATION = 0.4f;

        [SerializeField] private int _numberOfRows;
        [SerializeField] private int _numberOfColumns;
        [SerializeField] private Transform[] _tiles;
        
        [SerializeField] private AudioClip[] _onArrowClickSounds;

        /// <summary>
        /// Slot spacing from Init: x is the step from slot 0 to slot 1, and y is the step from slot
        /// 0 to slot _numberOfColumns, one row below. Moves shift by these values times the arrow
        /// direction.
        /// </summary>
        private float _xDistance;
        private float _yDistance;
        /// <summary>
        /// Set by CreateNewTile and read by OnAfterMove, which destroys this tile and stores the
        /// copy in its place. The lock taken in OnArrowClick is released only after that swap.
        /// </summary>
        private int _tileToCopyIndex;

        private CanvasGroup _tilesCanvasGroup;
        
        private Vector2[] _slotCoordinates;

        private int[] _defaultTileIndexes;

        public class State : IMgStageState
        {
            /// <summary>
            /// Indexed by slot (row * columns + column); each value is an index into _tiles.
            /// </summary>
            public int[] TileIndexes;
        }

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed = () => {};

        public override void Init()
        {
            _tilesCanvasGroup = _tiles[0].parent.GetComponent<CanvasGroup>();
            
            _slotCoordinates = new Vector2[_tiles.Length];
            for (int i = 0; i < _slotCoordinates.Length; i++)
            {
                _slotCoordinates[i] = _tiles[i].localPosition;
            }

            // Needs at least two tiles and a second row, since slot _numberOfColumns is the first
            // slot of row 1.
            _xDistance = _slotCoordinates[1].x - _slotCoordinates[0].x;
            _yDistance = _slotCoordinates[0].y - _slotCoordinates[_numberOfColumns].y;
        }

        private void GenerateRandomDefaultState()
        {
            _defaultTileIndexes = new int[_tiles.Length];
            for (int i = 0; i < _defaultTileIndexes.Length; i++)
            {
                _defaultTileIndexes[i] = i;
            }

            // Scrambles the solved order with seven random row or column shifts, using the same
            // rotation a player move applies.
            for (int i = 0; i < 7; i++)
            {
                ARROWTYPE arrowType = _arrowTypes[UnityEngine.Random.Range(0, _arrowTypes.Length)];
                int rowOrColIndex = arrowType == ARROWTYPE.ROW ? UnityEngine.Random.Range(0, _numberOfRows) : UnityEngine.Random.Range(0, _numberOfColumns);
                List<int> slotIndexes = GetSlotIndexes(arrowType, rowOrColIndex);
                
                // _directions and _arrowTypes are declared at the end of the class but set by
                // field initializers, so they are ready before this runs.
                CalculateNewTileIndexesForSlots(_defaultTileIndexes, arrowType, _directions[UnityEngine.Random.Range(0, _directions.Length)], slotIndexes);
            }
        }

        public override IMgStageState GetDefaultState()
        {
            GenerateRandomDefaultState();
            
            // ToArray returns a copy, so moves made on the state leave _defaultTileIndexes
            // unchanged.
            return new State
            {
                TileIndexes = _defaultTileIndexes.ToArray()
            };
        }

        public override void UpdateState(State state)
        {
            _state = state;
            
            for (int i = 0; i < _state.TileIndexes.Length; i++)
            {
                // Puts tile TileIndexes[i] at slot i's coordinate; for example, {2, 0, 1, ...}
                // puts tile 2 in slot 0.
                _tiles[_state.TileIndexes[i]].localPosition = _slotCoordinates[i];
            }
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete = null)
        {
            float alpha = isVisible ? 1 : 0f;

            _tilesCanvasGroup.DOFade(alpha, TILES_MOVE_DURATION).OnComplete(() => { onComplete?.Invoke();});
        }

        public override bool CheckWin()
        {
            for (int i = 0; i < _state.TileIndexes.Length; i++)
            {
                if (_state.TileIndexes[i] != i)
                {
                    return false;
                }
            }
            
            return true;
        }

        public override IEnumerator Skip(bool isChained)
        {
            // Resets to the solved mapping. The tiles then fade out, snap into place while hidden
            // and fade back in.
            for (int i = 0; i < _state.TileIndexes.Length; i++)
            {
                _state.TileIndexes[i] = i;
            }
            OnStateUpdate?.Invoke(_state);
            SetVisibleForReset(false);
            yield return new WaitForSeconds(TILES_MOVE_DURATION);

            UpdateState(_state);
            
            SetVisibleForReset(true);
            yield return new WaitForSeconds(TILES_MOVE_DURATION);
            
            if (CheckWin())
            {
                OnStageCompleted?.Invoke();
            }
        }

        public void OnArrowClick(MmgDebunkerspastArrow arrow)
        {
            LockController.Instance.Lock(this);
            
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(_onArrowClickSounds[UnityEngine.Random.Range(0, _onArrowClickSounds.Length)]);
            
            List<int> tilesToMove = new List<int>();
            // Row arrows move along x and column arrows along y, with the sign taken from the
            // arrow direction.
            float shiftDistance = arrow.Type == ARROWTYPE.ROW
                ? _xDistance * arrow.Direction
                : _yDistance * arrow.Direction;
            
            List<int> slotIndexes = GetSlotIndexes(arrow.Type, arrow.RowOrColumnIndex);
            
            // Tiles are collected in slot order, so tilesToMove[0] sits in the first slot of the
            // line.
            for (int i = 0; i < slotIndexes.Count; i++)
            {
                tilesToMove.Add(_state.TileIndexes[slotIndexes[i]]);
            }

            // The copy is made before any tween starts, so it is positioned from the tiles'
            // current positions.
            GameObject newTile = CreateNewTile(arrow, tilesToMove);

            for (int i = 0; i < tilesToMove.Count; i++)
            {
                
                if (arrow.Type == ARROWTYPE.ROW)
                {
                    var tile = _tiles[tilesToMove[i]];
                    tile.DOLocalMoveX(tile.localPosition.x + shiftDistance, TILES_MOVE_DURATION);
                }
                else
                {
                    var tile = _tiles[tilesToMove[i]];
                    tile.DOLocalMoveY(tile.localPosition.y + shiftDistance, TILES_MOVE_DURATION);
                }
            }

            // The state is rotated as soon as the tweens start; the transforms catch up over
            // TILES_MOVE_DURATION.
            CalculateNewTileIndexesForSlots(_state.TileIndexes, arrow.Type, arrow.Direction, slotIndexes);
            
            if (arrow.Type == ARROWTYPE.ROW) 
                newTile.transform.DOLocalMoveX(newTile.transform.localPosition.x + shiftDistance,
                    TILES_MOVE_DURATION).OnComplete(() => { OnAfterMove(newTile); });
            else
                newTile.transform.DOLocalMoveY(newTile.transform.localPosition.y + shiftDistance,
                    TILES_MOVE_DURATION).OnComplete(() => { OnAfterMove(newTile); });
        }

        private List<int> GetSlotIndexes(ARROWTYPE arrowType, int rowOrColumnIndex)
        {
            List<int> slotIndexes = new List<int>();
            
            if (arrowType == ARROWTYPE.ROW)
            {
                // Slots run row by row. With 3 rows and 4 columns, row 1 gives slots 4, 5, 6, 7,
                // and column 2 gives slots 2, 6, 10.
                for (int i = 0; i < _numberOfColumns; i++)
                {
                    slotIndexes.Add(_numberOfColumns * rowOrColumnIndex + i);
                }
            }
            else
            {
                for (int i = 0; i < _numberOfRows; i++)
                {
                    slotIndexes.Add(rowOrColumnIndex + i * _numberOfColumns);
                }
            }

            return slotIndexes;
        }

        private void CalculateNewTileIndexesForSlots(int[] state, ARROWTYPE arrowType, int arrowDirection, List<int> slotIndexes)
        {
            // Row direction 1 and column direction -1 rotate toward higher slot numbers: slots
            // holding a, b, c, d end up holding d, a, b, c. The opposite pairs give b, c, d, a.
            // Any other direction value leaves the state unchanged.
            if ((arrowType == ARROWTYPE.ROW && arrowDirection == 1) || (arrowType == ARROWTYPE.COLUMN && arrowDirection == -1))
            {
                int lastIndex = state[slotIndexes[slotIndexes.Count - 1]];

                for (int i = slotIndexes.Count - 1; i > 0; i--)
                {
                    state[slotIndexes[i]] = state[slotIndexes[i - 1]];
                }

                state[slotIndexes[0]] = lastIndex;
                return;
            }

            if ((arrowType == ARROWTYPE.ROW && arrowDirection == -1) || (arrowType == ARROWTYPE.COLUMN && arrowDirection == 1))
            {
                int firstIndex = state[slotIndexes[0]];

                for (int i = 0; i < slotIndexes.Count - 1; i++)
                {
                    state[slotIndexes[i]] = state[slotIndexes[i + 1]];
                }

                state[slotIndexes[slotIndexes.Count - 1]] = firstIndex;
            }
        }

        private void OnAfterMove(GameObject newTile)
        {
            // The original wrapped tile is destroyed and its _tiles entry reused for the copy, so
            // the indexes held in the state stay valid.
            Destroy(_tiles[_tileToCopyIndex].gameObject);
            _tiles[_tileToCopyIndex] = newTile.transform;
            
            OnStateUpdate?.Invoke(_state);
            LockController.Instance.UnLock(this);

            if (CheckWin())
            {
                OnStageCompleted?.Invoke();
            }
        }

        private GameObject CreateNewTile(MmgDebunkerspastArrow arrow, List<int> tilesToMove)
        {
            Transform tileToCopy;
            Vector2 newTilePosition;
            
            
            // In this case the last tile of the line wraps, so its copy starts one spacing before
            // the first tile. For example, a first tile at x 0 with spacing 100 puts the copy at
            // -100, and the +100 shift brings it to 0. Otherwise the first tile wraps, and its
            // copy starts one spacing past the last tile.
            if (arrow.Type == ARROWTYPE.ROW && arrow.Direction == 1 || 
                arrow.Type == ARROWTYPE.COLUMN && arrow.Direction == -1)
            {
                _tileToCopyIndex = tilesToMove[tilesToMove.Count - 1];
                tileToCopy = _tiles[_tileToCopyIndex];

                float x = arrow.Type == ARROWTYPE.ROW
                    ? _tiles[tilesToMove[0]].localPosition.x - _xDistance
                    : _tiles[tilesToMove[0]].localPosition.x;
                float y = arrow.Type == ARROWTYPE.ROW
                    ? _tiles[tilesToMove[0]].localPosition.y
                    : _tiles[tilesToMove[0]].localPosition.y + _yDistance;

                newTilePosition = new Vector2(x, y);
            }
            else
            {
                _tileToCopyIndex = tilesToMove[0];
                tileToCopy = _tiles[_tileToCopyIndex];

                float x = arrow.Type == ARROWTYPE.ROW
                    ? _tiles[tilesToMove[tilesToMove.Count - 1]].localPosition.x + _xDistance
                    : _tiles[tilesToMove[0]].localPosition.x;
                float y = arrow.Type == ARROWTYPE.ROW
                    ? _tiles[tilesToMove[tilesToMove.Count - 1]].localPosition.y
                    : _tiles[tilesToMove[tilesToMove.Count - 1]].localPosition.y - _yDistance;

                newTilePosition = new Vector2(x, y);
            }

            var newTile = Instantiate(tileToCopy.gameObject, tileToCopy.parent);
            // Keeps the original name instead of the "(Clone)" suffix Instantiate adds.
            newTile.name = tileToCopy.gameObject.name;
            newTile.transform.localPosition = newTilePosition;

            return newTile;
        }

        /// <summary>
        /// Pools for the scrambler's random picks: a shift of -1 or 1, and a row or a column line.
        /// </summary>
        private int[] _directions = new []{-1, 1};
        private ARROWTYPE[] _arrowTypes = new [] {ARROWTYPE.ROW, ARROWTYPE.COLUMN};
    }
}
