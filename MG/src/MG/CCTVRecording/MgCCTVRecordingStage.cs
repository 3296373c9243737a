/*
 * Runs a tile-swapping puzzle in which each tile must return to its home slot, and the stage is
 * won when every tile is home. State.Tiles[i] holds the slot whose saved position tile i occupies.
 * UpdateState lays out every tile from it and recounts the tiles already home, while each swap
 * changes it incrementally. Clicking two different tiles animates a swap, writes the exchanged
 * slots into the state, reports it through OnStateUpdate and runs the completion steps once every
 * tile is home. Init must run before UpdateState, because it records the home positions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using MG.Base;
using UnityEngine;
using UnityEngine.UI;

namespace MG.CCTVRecording
{
    public class MgCCTVRecordingStage : AMgStageController<MgCCTVRecordingStage.State>
    {
        public class State : IMgStageState
        {
            /// <summary>
            /// For each tile, by its index in _tiles, the slot it currently sits in; a value equal
            /// to the index means the tile is home.
            /// </summary>
            public int[] Tiles;
        }

        [SerializeField] private CanvasGroup _canvasGroup;
        [SerializeField] private MgCCTVRecordingItem[] _tiles;
        /// <summary>
        /// Start slot for each tile, read per index of _tiles, so it must hold at least as many
        /// entries as there are tiles.
        /// </summary>
        [SerializeField] private int[] _tilesDefaultIndexes;
        [SerializeField] private Transform _gridRoot;
        [SerializeField] private Transform _swapRoot;
        [SerializeField] private List<ActionStep> _stageCompleteSteps;
        [SerializeField] private bool _hideCorrectTiles = true;
        
        [SerializeField] private AudioClip _tileFirstClickSfx;
        [SerializeField] private AudioClip _tileSecondClickSfx;

        /// <summary>
        /// Local positions of the tiles as laid out when Init runs; slot k is at
        /// _defaultPositions[k].
        /// </summary>
        private Vector3[] _defaultPositions;
        private MgCCTVRecordingItem _firstSelected;

        /// <summary>
        /// Tiles currently home; rebuilt from zero in UpdateState and raised by
        /// CheckTileCorrectPosition after each swap.
        /// </summary>
        private int _correctTiles;

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed = () => { };

        public override void Init()
        {
            _defaultPositions = new Vector3[_tiles.Length];
            for (var i = 0; i < _tiles.Length; i++)
            {
                var item = _tiles[i];
                item.OnMouseClick += OnTileClick;
                _defaultPositions[i] = item.transform.localPosition;
            }
        }

        public override IMgStageState GetDefaultState()
        {
            var state = new State()
            {
                Tiles = new int[_tiles.Length],
            };

            for (var i = 0; i < _tiles.Length; i++)
            {
                state.Tiles[i] = _tilesDefaultIndexes[i];
            }

            return state;
        }

        public override void UpdateState(State state)
        {
            _state = state;

            _correctTiles = 0;
            _firstSelected = null;

            for (var i = 0; i < _tiles.Length; i++)
            {
                var item = _tiles[i];
                var arrayIndex = _state.Tiles[i];
                // Example: Tiles = {1, 0, 2} puts tile 0 at slot 1's position and tile 1 at slot
                // 0's, while tile 2 is home, so the count ends at 1.
                var isInDefaultPosition = i == arrayIndex;

                item.transform.localPosition = _defaultPositions[arrayIndex];

                if (_hideCorrectTiles)
                {
                    item.SetVisible(!isInDefaultPosition, false);
                }
                else
                {
                    item.SetInteractive(!isInDefaultPosition);
                }

                // Clears any highlight instantly, killing a running fade, so the new layout starts
                // with nothing selected, matching _firstSelected above.
                item.SetSelected(false, false);

                if (isInDefaultPosition)
                {
                    _correctTiles++;
                }
            }
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            _canvasGroup.DOFade(isVisible ? 1 : 0, 0.5f).OnComplete(() => { onComplete?.Invoke(); });
        }

        public override bool CheckWin()
        {
            return _correctTiles == _tiles.Length;
        }

        public override IEnumerator Skip(bool isChained)
        {
            // When chained the fade-out is skipped; otherwise the wait matches the 0.5 s fade
            // before the tiles jump.
            if (!isChained)
            {
                SetVisibleForReset(false, null);
                yield return new WaitForSeconds(0.5f);
            }
            
            // Puts every tile home, so UpdateState counts all of them and CheckWin holds.
            for (var i = 0; i < _tiles.Length; i++)
            {
                _state.Tiles[i] = i;
            }

            OnStateUpdate?.Invoke(_state);
            UpdateState(_state);

            SetVisibleForReset(true, null);
            yield return new WaitForSeconds(1f);
            
            if (CheckWin())
            {
                Executor.Execute(_stageCompleteSteps, onComplete: OnStageCompleted);
            }
        }

        private void OnTileClick(PointerEventsHandler obj)
        {
            if (_firstSelected == null)
            {
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(_tileFirstClickSfx);
                
                _firstSelected = obj as MgCCTVRecordingItem;
                _firstSelected.SetSelected(true);
                return;
            }

            _firstSelected.SetSelected(false);
            var secondSelected = obj as MgCCTVRecordingItem;

            // Clicking the selected tile again only deselects it.
            if (_firstSelected == secondSelected)
            {
                _firstSelected = null;
                return;
            }

            SwapTiles(_firstSelected, secondSelected, () =>
            {
                if (CheckWin())
                {
                    Executor.Execute(_stageCompleteSteps, onComplete: OnStageCompleted);
                }
            });

            // Cleared while the swap is still animating; the swap itself holds a LockController
            // lock until its animation completes.
            _firstSelected = null;
        }

        private void SwapTiles(MgCCTVRecordingItem itemA, MgCCTVRecordingItem itemB, Action onComplete)
        {
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(_tileSecondClickSfx);
            LockController.Instance.Lock(this);
            
            var itemAArrayIndex = Array.IndexOf(_tiles, itemA);
            var itemBArrayIndex = Array.IndexOf(_tiles, itemB);

            // Both tiles move under _swapRoot for the animation, keeping their world positions,
            // and return to _gridRoot when it ends.
            itemA.transform.SetParent(_swapRoot, true);
            itemB.transform.SetParent(_swapRoot, true);

            var sequence = Utilities.CommonAnimations.GetSwapItemsSequence(itemA.transform, itemB.transform, 0.5f);
            sequence.OnComplete(() => {
                // Tile A now sits where B was and vice versa, so their slot values are exchanged:
                // with Tiles = {1, 0, 2}, swapping tiles 0 and 1 gives {0, 1, 2}.
                var tempArrayIndex = _state.Tiles[itemAArrayIndex];
                _state.Tiles[itemAArrayIndex] = _state.Tiles[itemBArrayIndex];
                _state.Tiles[itemBArrayIndex] = tempArrayIndex;
                OnStateUpdate?.Invoke(_state);

                itemA.transform.SetParent(_gridRoot, true);
                itemB.transform.SetParent(_gridRoot, true);

                // Both swapped tiles are rechecked; in the example each is home, the count rises
                // by 2 to 3, and the onComplete win check succeeds.
                CheckTileCorrectPosition(itemA, itemAArrayIndex);
                CheckTileCorrectPosition(itemB, itemBArrayIndex);
                onComplete?.Invoke();
                LockController.Instance.UnLock(this);
            });
            sequence.Play();
        }

        private void CheckTileCorrectPosition(MgCCTVRecordingItem item, int arrayIndex)
        {
            if (_state.Tiles[arrayIndex] != arrayIndex)
            {
                return;
            }

            if (_hideCorrectTiles)
            {
                item.SetVisible(false);
            }
            else
            {
                item.SetInteractive(false);
            }

            _correctTiles++;
        }
    }
}
