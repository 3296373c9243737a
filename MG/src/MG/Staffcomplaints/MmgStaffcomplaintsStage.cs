/*
 * Runs a sliding-tile puzzle. The slot arrays hold one entry more than there are tiles, so one
 * slot is always empty. State.TileIndexes maps each slot to the tile in it, or -1 for the empty
 * slot. Init derives the default mapping and every slot's position from the tiles' layout in the
 * scene, and UpdateState moves the tiles to match a state. Clicking a tile next to the empty slot
 * slides it there under the global lock, swaps the two state entries, publishes the state and
 * checks whether each tile sits in its win slot.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using MG.Base;
using UnityEngine;

using Random = UnityEngine.Random;
using System.Linq;

namespace MG.Staffcomplaints
{
    public class MmgStaffcomplaintsStage : AMgStageController<MmgStaffcomplaintsStage.State>
    {
        [SerializeField] private int _numberOfRows;
        [SerializeField] private int _numberOfColumns;

        [SerializeField] private Transform[] _tiles;
        /// <summary>
        /// The slot left empty in the scene at start. Afterwards it tracks the current empty slot.
        /// </summary>
        [SerializeField] private int _emptySlotIndex;
        /// <summary>
        /// Entry i is the slot that tile i must occupy to win.
        /// </summary>
        [SerializeField] private int[] _winSlotIndexes;
        [SerializeField] private List<AudioClip> _tileMoveAudios;

        private CanvasGroup _tilesCanvasGroup;
        /// <summary>
        /// Local position of each slot, indexed by slot.
        /// </summary>
        private Vector2[] _slotCoordinates;
        private int[] _defaultTileIndexes;
        private List<AudioClip> _tileMoveAudiosCopy;

        private const float TILES_MOVE_FADE_DURATION = 0.4f;

        private bool _wasInit;

        public override event System.Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed = () => { };

        public override void Init()
        {
            // Init reads the current tile positions, so it runs only once. This keeps slot
            // coordinates from being rebuilt after tiles have moved.
            if (_wasInit)
            {
                return;
            }
            _wasInit = true;

            _tileMoveAudiosCopy = _tileMoveAudios.ToList();
            // The CanvasGroup comes from the first tile's parent, so fades hide only tiles under
            // that parent.
            _tilesCanvasGroup = _tiles[0].parent.GetComponent<CanvasGroup>();

            _slotCoordinates = new Vector2[_tiles.Length + 1];
            _defaultTileIndexes = new int[_tiles.Length + 1];

            // Slots before the empty one hold the tile with the same index, and later slots shift
            // down by one. For example, 4 tiles with empty slot 2 give {0, 1, -1, 2, 3}.
            for (var i = 0; i < _defaultTileIndexes.Length; i++)
            {
                if (i < _emptySlotIndex)
                {
                    _defaultTileIndexes[i] = i;
                    _slotCoordinates[i] = _tiles[i].localPosition;
                }
                else if (i > _emptySlotIndex)
                {
                    _defaultTileIndexes[i] = i - 1;
                    _slotCoordinates[i] = _tiles[i - 1].localPosition;
                }
                else
                {
                    _defaultTileIndexes[i] = -1;
                }
            }
             
            
            // Fills in the empty slot's coordinate, which the loop leaves unset because no tile
            // sits there.
            GetEmptySlotPosition(_emptySlotIndex);
        }

        public override IMgStageState GetDefaultState()
        {
            return new State()
            {
                TileIndexes = _defaultTileIndexes.ToArray()
            };
        }

        public override void UpdateState(State state)
        {
            _state = state;

            for (var i = 0; i < _state.TileIndexes.Length; i++)
            {
                var tileIndex = _state.TileIndexes[i];
                
                if (tileIndex != -1)
                {
                    _tiles[tileIndex].localPosition = _slotCoordinates[i];
                }
                else
                {
                    // The slot holding -1 becomes the empty slot, so applying a state also
                    // restores where moves can go.
                    _emptySlotIndex = i;
                }
            }
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            var targetValue = isVisible ? 1f : 0f;

            _tilesCanvasGroup.DOFade(targetValue, TILES_MOVE_FADE_DURATION).OnComplete(() =>
            {
                onComplete?.Invoke();
            });
        }

        public override bool CheckWin()
        {
            for (var i = 0; i < _winSlotIndexes.Length; i++)
            {
                // For example, _winSlotIndexes {0, 1, 3} requires tile 0 in slot 0, tile 1 in slot
                // 1 and tile 2 in slot 3.
                if (_state.TileIndexes[_winSlotIndexes[i]] != i)
                {
                    return false;
                }
            }

            return true;
        }

        public override IEnumerator Skip(bool isChained)
        {
            for (var i = 0; i < _state.TileIndexes.Length; i++)
            {
                // Inverts _winSlotIndexes: slot i gets the tile whose win slot is i, or -1 when no
                // tile has it. Continuing the example {0, 1, 3} over four slots gives {0, 1, -1,
                // 2}.
                _state.TileIndexes[i] = Array.IndexOf(_winSlotIndexes, i);
            }
            // The state is published first. The tiles are then moved while hidden and faded back
            // in.
            OnStateUpdate?.Invoke(_state);
            
            SetVisibleForReset(false, null);
            yield return new WaitForSeconds(TILES_MOVE_FADE_DURATION);
            
            UpdateState(_state);
            
            SetVisibleForReset(true, null);
            yield return new WaitForSeconds(TILES_MOVE_FADE_DURATION);

            if (CheckWin())
            {
                OnStageCompleted?.Invoke();
            }
        }

        public void OnTileClick(Transform tile)
        {
            LockController.Instance.Lock(this);
            
            // Finds the tile's index in _tiles, then the slot that holds that tile.
            var tileSlotIndex = Array.IndexOf(_state.TileIndexes, Array.IndexOf(_tiles, tile));

            if (IsNearEmptyCell(tileSlotIndex))
            {
                PlayRandomSound();
                
                // The state changes only when the slide animation completes, and the lock is held
                // until then.
                tile.DOLocalMove(_slotCoordinates[_emptySlotIndex], TILES_MOVE_FADE_DURATION).OnComplete(() =>
                {
                    (_state.TileIndexes[tileSlotIndex], _state.TileIndexes[_emptySlotIndex]) =
                        (_state.TileIndexes[_emptySlotIndex], _state.TileIndexes[tileSlotIndex]);
                    _emptySlotIndex = tileSlotIndex;
                    OnStateUpdate?.Invoke(_state);
                    
                    LockController.Instance.UnLock(this);
                    if (CheckWin())
                    {
                        OnStageCompleted?.Invoke();
                    }
                });
                
            }
            else
            {
                LockController.Instance.UnLock(this);
            }
        }

        private bool IsNearEmptyCell(int tileSlotIndex)
        {
            // Two slots are adjacent when they are a whole row apart, or one apart within the same
            // row. For example, with 3 columns, slots 2 and 3 differ by 1 but lie in rows 0 and 1,
            // so they are not adjacent.
            return Mathf.Abs(tileSlotIndex - _emptySlotIndex) == _numberOfColumns ||
                   (Mathf.Abs(tileSlotIndex - _emptySlotIndex) == 1 &&
                    tileSlotIndex / _numberOfColumns == _emptySlotIndex / _numberOfColumns);
        }

        private void GetEmptySlotPosition(int emptySlotIndex)
        {
            var horizontalStep = 0f;
            var verticalStep = 0f;
            
            // Horizontal spacing comes from the first row whose first two slots both hold tiles.
            // This needs at least two columns.
            for (var row = 0; row < _numberOfRows; row++)
            {
                var firstIndex = _defaultTileIndexes[_numberOfColumns * row];
                var secondIndex = _defaultTileIndexes[_numberOfColumns * row + 1];

                if (firstIndex != -1 && secondIndex != -1)
                {
                    horizontalStep = _tiles[secondIndex].localPosition.x - _tiles[firstIndex].localPosition.x;
                    break;
                }
            }
            
            // Vertical spacing is the top row's y minus the second row's y, taken from the first
            // column where both slots hold tiles.
            for (var column = 0; column < _numberOfColumns; column++)
            {
                var firstIndex = _defaultTileIndexes[column];
                var secondIndex = _defaultTileIndexes[column + _numberOfColumns];

                if (firstIndex != -1 && secondIndex != -1)
                {
                    verticalStep = _tiles[firstIndex].localPosition.y - _tiles[secondIndex].localPosition.y;
                    break;
                }
            }

            // Uses the slot above the empty one, or the slot below it when the empty slot is in
            // the top row.
            var topIndex = emptySlotIndex - _numberOfColumns > -1
                ? emptySlotIndex - _numberOfColumns
                : emptySlotIndex + _numberOfColumns;
            // Uses the left neighbour, or the right one when the empty slot is in the first
            // column.
            var sideIndex = emptySlotIndex % _numberOfColumns == 0 ? emptySlotIndex + 1 : emptySlotIndex - 1;
            // Offsets from the neighbour by one step. For example, in a 3x3 grid with 100-unit
            // spacing and empty slot 4, the neighbours are slots 3 and 1, giving x = x3 + 100 and
            // y = y1 - 100.
            var columnCoordinate = sideIndex > emptySlotIndex
                ? _tiles[_defaultTileIndexes[sideIndex]].localPosition.x - horizontalStep
                : _tiles[_defaultTileIndexes[sideIndex]].localPosition.x + horizontalStep;
            var rowCoordinate = topIndex > emptySlotIndex
                ? _tiles[_defaultTileIndexes[topIndex]].localPosition.y + verticalStep
                : _tiles[_defaultTileIndexes[topIndex]].localPosition.y - verticalStep;

            _slotCoordinates[emptySlotIndex] = new Vector2(columnCoordinate, rowCoordinate);
        }

        private void PlayRandomSound()
        {
            if (_tileMoveAudios.Count == 0)
            {
                return;
            }

            // Draws from the copy without replacement and refills it once it is empty, so each
            // clip plays once before any clip repeats.
            var randomIndex = Random.Range(0, _tileMoveAudiosCopy.Count);
            
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(_tileMoveAudiosCopy[randomIndex], false, 1f, 1f);
            _tileMoveAudiosCopy.RemoveAt(randomIndex);

            if (_tileMoveAudiosCopy.Count == 0)
            {
                _tileMoveAudiosCopy = _tileMoveAudios.ToList();
            }
        }

        public class State : IMgStageState
        {
            /// <summary>
            /// Indexed by slot. Each value is a tile index, or -1 for the empty slot.
            /// </summary>
            public int[] TileIndexes;
        }
    }
}
