/*
 * Runs a tile-swap puzzle in which State.Tiles[i] holds the slot that tile i occupies, and a tile
 * is correct when it sits in slot i. Clicking two tiles swaps them with an animation, then updates
 * the state and correct flags, optionally hides solved tiles and runs the win check. A lever flips
 * between two image layers, runs its step list and switches which slots are blocked from input.
 * UpdateState rebuilds all of this from a State and relies on Init having recorded slot positions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using MG.Base;
using UnityEngine;
using UnityEngine.UI;
using Utilities;

namespace MG.Videochronicle
{
    public class MgVideochronicleStage : AMgStageController<MgVideochronicleStage.State>
    {
        public override event Action<IMgStageState> OnStateUpdate;

        public override event Action OnStageCompleted;
        public override event Action OnStageFailed = () => { };
        
        [SerializeField] private bool _swapImagesMode = true;
        [SerializeField] private bool _hideCorrectTiles = true;
        [SerializeField] private CanvasGroup _canvasGroup;
        [SerializeField] private MgVideochronicleItem[] _tiles;
        [SerializeField] private Transform _gridRoot;
        [SerializeField] private Transform _swapRoot;
        [SerializeField] private Image[] _firstLayer;
        [SerializeField] private Image[] _secondLayer;
        [SerializeField] private PointerEventsHandler _lever;
        [SerializeField] private int[] _blockSpotsOnFirstLayer;
        [SerializeField] private int[] _blockSpotsOnSecondLayer;
        [SerializeField] private List<ActionStep> _stageCompleteSteps;
        [SerializeField] private AudioClip _tileFirstClickSfx;
        [SerializeField] private AudioClip _tileSecondClickSfx;
        [SerializeField] private List<ActionStep> _onLeverDown;
        [SerializeField] private List<ActionStep> _onLeverUp;

        /// <summary>
        /// These are captured from the scene layout in Init; slot k is where tile k sits when
        /// solved.
        /// </summary>
        private Vector3[] _defaultPositions;
        private MgVideochronicleItem _firstSelected;
        /// <summary>
        /// Each entry mirrors Tiles[i] == i and is kept in step by UpdateState and
        /// CheckTileCorrectPosition.
        /// </summary>
        private bool[] _correctTiles;

        public override void Init()
        {
            _defaultPositions = new Vector3[_tiles.Length];
            _correctTiles = new bool[_tiles.Length];
            _lever.OnMouseClick += ChangeLayer;
            
            for (var i = 0; i < _tiles.Length; i++)
            {
                var tile = _tiles[i];
                tile.OnMouseClick += OnTileClick;
                _defaultPositions[i] = tile.transform.localPosition;
            }
        }

        public override IMgStageState GetDefaultState()
        {
            var state = new State();
            
            state.Tiles = new int[_tiles.Length];
            state.IsFirstLayer = true;
            
            for (var i = 0; i < _tiles.Length; i++)
            {
                // Each tile's configured Index is its starting slot, so the scramble comes from
                // scene data, and each Index must be a valid slot since it indexes
                // _defaultPositions.
                state.Tiles[i] = _tiles[i].Index;
            }

            return state;
        }

        public override void UpdateState(State state)
        {
            _state = state;
            Executor.Load(_state.IsFirstLayer ? _onLeverUp : _onLeverDown);
            _firstSelected = null;

            if (_swapImagesMode)
            {
                foreach (var image in _firstLayer)
                {
                    // A zero-duration fade sets the alpha immediately.
                    image.DOFade(_state.IsFirstLayer ? 1 : 0, 0);
                }
                
                foreach (var image in _secondLayer)
                {
                    image.DOFade(_state.IsFirstLayer ? 0 : 1, 0);
                }
            }
            
            for (var i = 0; i < _tiles.Length; i++)
            {
                var tile = _tiles[i];
                var arrayIndex = _state.Tiles[i];
                // For example, Tiles[3] == 7 places tile 3 at slot 7 as unsolved, while Tiles[3]
                // == 3 marks it solved and, with hiding on, invisible and unclickable.
                var isCorrect = i == arrayIndex;
                tile.transform.localPosition = _defaultPositions[arrayIndex];
                
                if (_hideCorrectTiles)
                {
                    tile.SetVisible(!isCorrect, false);
                    tile.SetInteractive(!isCorrect);
                }
                
                tile.SetSelected(false, false);
                _correctTiles[i] = isCorrect;
            }
            
            SetInput();
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            _canvasGroup
                .DOFade(isVisible ? 1 : 0, 0.5f)
                .OnComplete(() => { onComplete?.Invoke(); });
        }

        public override bool CheckWin()
        {
            // This is true when no flag is false, which includes the case of zero tiles.
            return !Array.Exists(_correctTiles, x => !x);
        }

        public override IEnumerator Skip(bool isChained)
        {
            if (!isChained)
            {
                SetVisibleForReset(false, null);

                yield return new WaitForSeconds(0.5f);
            }

            // The identity layout makes every tile correct, so UpdateState places and, with hiding
            // on, hides them all, and CheckWin below passes.
            for (var i = 0; i < _tiles.Length; i++)
            {
                _state.Tiles[i] = i;
            }

            OnStateUpdate?.Invoke(_state);

            UpdateState(_state);

            SetVisibleForReset(true, null);

            yield return new WaitForSeconds(1);

            if (!CheckWin())
            {
                yield break;
            }

            Executor.Execute(_stageCompleteSteps, null, OnStageCompleted);
        }

        private void OnTileClick(PointerEventsHandler obj)
        {
            if (_firstSelected == null)
            {
                AudioSystem.Instance.PlayEffectSound(_tileFirstClickSfx);

                _firstSelected = obj as MgVideochronicleItem;
                _firstSelected.SetSelected(true);

                return;
            }

            // The first tile is deselected on every second click, so clicking the same tile again
            // just cancels the selection.
            _firstSelected.SetSelected(false);
            var secondSelected = obj as MgVideochronicleItem;

            if (_firstSelected == secondSelected)
            {
                _firstSelected = null;
                return;
            }
            
            SwapTiles(_firstSelected, secondSelected, () =>
            {
                if (!CheckWin())
                {
                    return;
                }

                Executor.Execute(_stageCompleteSteps, null, OnStageCompleted);
            });
            
            // Selection clears as soon as the swap starts, but the state changes only when the
            // animation ends.
            _firstSelected = null;
        }

        private void SwapTiles(MgVideochronicleItem itemA, MgVideochronicleItem itemB, Action onComplete)
        {
            AudioSystem.Instance.PlayEffectSound(_tileSecondClickSfx);
            
            LockController.Instance.Lock(this);

            // Positions in _tiles are the indices into State.Tiles and _correctTiles.
            var itemAArrayIndex = Array.IndexOf(_tiles, itemA);
            var itemBArrayIndex = Array.IndexOf(_tiles, itemB);

            // Both tiles move under _swapRoot for the animation, keeping their world positions,
            // and return to _gridRoot afterwards.
            itemA.transform.SetParent(_swapRoot, true);
            itemB.transform.SetParent(_swapRoot, true);
            
            var sequence = CommonAnimations.GetSwapItemsSequence(itemA.transform, itemB.transform, 0.5f);
            sequence.OnComplete(() =>
            {
                // For example, if tile 2 sat in slot 5 and tile 5 in slot 2, this swap makes both
                // correct.
                var tempValue = _state.Tiles[itemAArrayIndex];
                _state.Tiles[itemAArrayIndex] = _state.Tiles[itemBArrayIndex];
                _state.Tiles[itemBArrayIndex] = tempValue;
                OnStateUpdate?.Invoke(_state);
                
                itemA.transform.SetParent(_gridRoot, true);
                itemB.transform.SetParent(_gridRoot, true);
                // Both tiles are re-checked before onComplete, so the caller's CheckWin sees the
                // new flags.
                CheckTileCorrectPosition(itemA, itemAArrayIndex);
                CheckTileCorrectPosition(itemB, itemBArrayIndex);
                onComplete?.Invoke();
                
                LockController.Instance.UnLock(this);
            });
            
            sequence.Play();
        }

        private void CheckTileCorrectPosition(MgVideochronicleItem item, int arrayIndex)
        {
            // A tile that moved off its slot loses its flag here but is not made visible again.
            if (_state.Tiles[arrayIndex] != arrayIndex)
            {
                _correctTiles[arrayIndex] = false;
                return;
            }

            if (_hideCorrectTiles)
            {
                item.SetVisible(false);
                item.SetInteractive(false);
            }
            
            _correctTiles[arrayIndex] = true;
        }

        private void ChangeLayer(PointerEventsHandler obj)
        {
            if (_firstSelected != null)
            {
                _firstSelected.SetSelected(false, true);
                _firstSelected = null;
            }

            // The layer flips before the lever steps start, and OnStateUpdate is raised only when
            // they finish.
            _state.IsFirstLayer = !_state.IsFirstLayer;

            LockController.Instance.Lock(this);
            
            Executor.Execute(_state.IsFirstLayer ? _onLeverUp : _onLeverDown, gameObject,
                () =>
                {
                    LockController.Instance.UnLock(this);
                    OnStateUpdate?.Invoke(_state);
                });

            // These 0.2 s fades run alongside the lever steps, not after them.
            if (_swapImagesMode)
            {
                foreach (var image in _firstLayer)
                {
                    image.DOFade(_state.IsFirstLayer ? 1 : 0, 0.2f);
                }
                
                foreach (var image in _secondLayer)
                {
                    image.DOFade(_state.IsFirstLayer ? 0 : 1, 0.2f);
                }
            }

            SetInput();
        }

        private void SetInput()
        {
            // Block spots are slot numbers, so with slot 3 blocked, whichever tile has Tiles[i] ==
            // 3 is disabled. A null or empty list returns early and leaves every tile's
            // interactivity as it was.
            var blockSpots = _state.IsFirstLayer ? _blockSpotsOnFirstLayer : _blockSpotsOnSecondLayer;

            if (blockSpots == null || blockSpots.Length == 0)
            {
                return;
            }

            for (var i = 0; i < _state.Tiles.Length; i++)
            {
                // A tile is disabled when the slot it now sits in is blocked, or when it is
                // hidden as correct.
                _tiles[i].SetInteractive(!(_hideCorrectTiles && _correctTiles[i]) &&
                                         !Array.Exists(blockSpots, x => x == _state.Tiles[i]));
            }
        }

        public class State : IMgStageState
        {
            public int[] Tiles;
            /// <summary>
            /// This selects the image layer and block list in use, and it is true in the default
            /// state.
            /// </summary>
            public bool IsFirstLayer;
        }
    }
}
