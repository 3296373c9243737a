/*
 * Runs a bridge puzzle in which stones sit in fixed slots and clicking a stone swaps the two
 * stones found in the slots that its current slot maps to. Init records each stone's scene
 * position as slot i, so stone i belongs in slot i, and the stage is won when every stone is home.
 * A click locks input, fades out home overlays, animates both stones along curved paths and swaps
 * their state entries at once. After the second animation it reports state, unlocks and checks for
 * a win. A shuffled start layout is cached so default-state requests repeat it until a reset
 * reshuffles.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using MG.Base;
using UnityEngine;
using UnityEngine.UI;

namespace MG.Bridgecrossing
{
    public class MgBridgecrossingStage : AMgStageController<MgBridgecrossingStage.State>
    {
        public class State : IMgStageState
        {
            /// <summary>
            /// Indexed by stone; each value is the slot that stone currently occupies, and the
            /// array is a permutation of slot indexes.
            /// </summary>
            public int[] StonesPositions;
        }

        [Serializable]
        public class StonesSwapIndexes
        {
            /// <summary>
            /// Two slot indexes, not stone indexes: OnStoneClick finds which stones currently
            /// occupy these slots and swaps them.
            /// </summary>
            public int[] SwapIndexes = new int[2];
        }

        public override event Action OnStageFailed = () => { };

        /// <summary>
        /// Indexed by the slot of the clicked stone, so the table needs one entry per slot.
        /// </summary>
        [SerializeField] [Tooltip("Indexes of stones to be swapped for each clicked stone, starting from the nearest")]
        private StonesSwapIndexes[] _swapIndexes;

        [Tooltip("Stones in win order, starting from the nearest")] [SerializeField]
        private MgBridgecrossingStone[] _stones;

        /// <summary>
        /// Vertical offset, per slot of distance, of the midpoint each swapping stone curves
        /// through; _xDelta does the same horizontally, and the two stones take opposite sides.
        /// </summary>
        [SerializeField] private float _yDelta;
        [SerializeField] [Header("Swap animation values")] private float _scaleDelta = 0.35f;
        [SerializeField] private float _xDelta = 50f;
        [SerializeField] private float _swapDuration = 0.6f;

        /// <summary>
        /// For example, with a 0.6 s base and a 0.3 s step, swapping slots 1 and 4 (distance 3)
        /// takes 0.6 + 3 × 0.3 = 1.5 s.
        /// </summary>
        [Tooltip("Time that will be added for each stone in between")] [SerializeField]
        private float _swapStepDuration = 0.3f;

        [SerializeField] private AudioClip _onClickAudio;

        /// <summary>
        /// Slot positions, where slot i is the starting local position of stone i.
        /// </summary>
        private Vector2[] _coordinates;
        /// <summary>
        /// When true, GetDefaultPositionsState returns a copy of _lastDefaultState instead of
        /// reshuffling.
        /// </summary>
        private bool _keepPreviousDefaultSTate = false;
        private int[] _lastDefaultState;

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;

        public override void Init()
        {
            _coordinates = new Vector2[_stones.Length];
            for (int i = 0; i < _stones.Length; i++)
            {
                _stones[i].Id = i;
                _coordinates[i] = _stones[i].transform.localPosition;
            }

            // The flag is still false here, so the first default state is a fresh shuffle; setting
            // it afterwards makes later default-state requests return that same layout.
            UpdateState(GetDefaultState() as State);
            _keepPreviousDefaultSTate = true;
        }

        public override IMgStageState GetDefaultState()
        {
            var state = new State();
            state.StonesPositions = GetDefaultPositionsState();
            return state;
        }

        /// <summary>
        /// Builds a random permutation that, for two or more stones, leaves no stone in its own
        /// slot: each stone draws from the unused slots other than its own. Only the last stone can
        /// be left with just its own slot. It then swaps with a random earlier stone, and both end
        /// up displaced: Random.Range with int bounds excludes the upper bound, so the pick is
        /// among indexes 0 to Length - 2. For three stones, stone 0 draws 2 from {1,2}, stone 1
        /// gets 0 and stone 2 gets 1, giving [2,0,1].
        /// </summary>
        private int[] GetDefaultPositionsState()
        {
            if (_keepPreviousDefaultSTate)
            {
                return _lastDefaultState.ToArray();
            }
            
            int[] result = new int[_stones.Length];
            for (int i = 0; i < _stones.Length; i++)
            {
                result[i] = i;
            }

            var possibleVariants = result.ToList();
            for (int i = 0; i < _stones.Length; i++)
            {
                var possibleVariantsForStone = possibleVariants.ToList();
                // result[i] is still i here, because earlier iterations only assign lower indexes,
                // so this removes the stone's own slot.
                possibleVariantsForStone.Remove(result[i]);
                if (possibleVariantsForStone.Count == 0)
                {
                    var randomElementIndex = UnityEngine.Random.Range(0, result.Length - 1);
                    (result[randomElementIndex], result[i]) = (result[i], result[randomElementIndex]);
                }
                else
                {
                    result[i] = possibleVariantsForStone[UnityEngine.Random.Range(0, possibleVariantsForStone.Count)];
                    possibleVariants.Remove(result[i]);
                }
            }
            // A copy is cached so later in-place changes to the returned array, such as Skip's, do
            // not alter the stored layout.
            _lastDefaultState = result.ToArray();
            return result;
        }

        /// <summary>
        /// Snaps each stone to its slot and shows its overlay, without animation, only when it is
        /// in its own slot.
        /// </summary>
        public override void UpdateState(State state)
        {
            _state = state;
            for (int i = 0; i < _stones.Length; i++)
            {
                _stones[i].transform.localPosition = _coordinates[_state.StonesPositions[i]];
                _stones[i].SwitchAdd(_state.StonesPositions[i] == i, false);
            }
        }

        /// <summary>
        /// Hiding generates a new layout and animates the stones to it while fading out the
        /// overlays of stones currently home; _state is not changed here. The flag is then set so
        /// the next default-state request returns exactly this layout. Showing clears the flag so a
        /// later request reshuffles.
        /// </summary>
        public override void SetVisibleForReset(bool isVisible, Action onComplete = null)
        {
            if (!isVisible)
            {
                _keepPreviousDefaultSTate = false;
                var positions = GetDefaultPositionsState();
                _keepPreviousDefaultSTate = true;
                for (int i = 1; i < _stones.Length; i++)
                {
                    CheckAndSwitchStoneAdds(true, i);
                    _stones[i].transform.DOLocalMove(_coordinates[positions[i]], _swapDuration);
                }

                // Stone 0 is handled last so the caller's callback hangs on a single move; all the
                // moves share the same duration.
                CheckAndSwitchStoneAdds(true, 0);
                _stones[0].transform.DOLocalMove(_coordinates[positions[0]], _swapDuration).OnComplete(() =>
                {
                    onComplete?.Invoke();
                });
                return;
            }
            _keepPreviousDefaultSTate = false;
            onComplete?.Invoke();
        }

        public override bool CheckWin()
        {
            for (int i = 0; i < _stones.Length; i++)
            {
                if (_state.StonesPositions[i] != i)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Puts every stone in its own slot by rewriting the state array in place, reports it,
        /// animates the moves and waits out the move duration, then fades in every overlay. Stone
        /// 0's fade sets the flag the coroutine waits on, and because every stone is now home, that
        /// callback is reached.
        /// </summary>
        public override IEnumerator Skip(bool isChained)
        {
            for (int i = 0; i < _state.StonesPositions.Length; i++)
            {
                _state.StonesPositions[i] = i;
            }

            OnStateUpdate?.Invoke(_state);
            for (int i = 0; i < _stones.Length; i++)
            {
                _stones[i].transform.DOLocalMove(_coordinates[_state.StonesPositions[i]], _swapDuration);
            }
            yield return new WaitForSeconds(_swapDuration);
            bool isSkipFinished = false;
            for (int i = 1; i < _stones.Length; i++)
            {
                CheckAndSwitchStoneAdds(false, i);
            }
            CheckAndSwitchStoneAdds(false, 0, () =>
            {
                isSkipFinished = true;
            });
            yield return new WaitWhile(() => isSkipFinished == false);
            if (CheckWin())
            {
                OnStageCompleted?.Invoke();
            }
        }

        /// <summary>
        /// Looks up the clicked stone's slot in _swapIndexes to get two slots, then finds the
        /// stones occupying them.
        /// </summary>
        public void OnStoneClick(MgBridgecrossingStone clickedStone)
        {
            LockController.Instance.Lock(this);
            int _stone1 = _swapIndexes[_state.StonesPositions[clickedStone.Id]].SwapIndexes[0];
            int _stone2 = _swapIndexes[_state.StonesPositions[clickedStone.Id]].SwapIndexes[1];

            // IndexOf maps a slot back to the stone occupying it; stone and slot indexes only
            // coincide for stones that are home.
            int _stone1Index = Array.IndexOf(_state.StonesPositions, _stone1);
            int _stone2Index = Array.IndexOf(_state.StonesPositions, _stone2);

            // Slot distance scales both the duration and the curve's sideways offset.
            int _diff = Math.Abs(_stone2 - _stone1);
            float swapDuration = _swapDuration + (_diff * _swapStepDuration);

            var stone1Transform = _stones[_stone1Index].transform;
            var stone2Transform = _stones[_stone2Index].transform;
            var middlePosition = Vector3.Lerp(stone1Transform.localPosition, stone2Transform.localPosition, 0.5f);
            // The first stone bows out to the +x/+y side of the midpoint on its way to the
            // second's position, and the second bows the opposite way toward the first's, so they
            // pass on opposite sides.
            var killerWaypoints = new Vector3[]
            {
                new Vector3(middlePosition.x + _xDelta * _diff, middlePosition.y + _yDelta * _diff, 0),
                stone2Transform.localPosition
            };
            var unluckyWaypoints = new Vector3[]
            {
                new Vector3(middlePosition.x - _xDelta * _diff, middlePosition.y - _yDelta * _diff, 0),
                stone1Transform.localPosition
            };

            // Called before the state swap, so they fade out the overlay of either stone that is
            // currently home.
            CheckAndSwitchStoneAdds(true, _stone1Index);
            CheckAndSwitchStoneAdds(true, _stone2Index);

            StaticInstance<AudioSystem>.Instance.PlayEffectSound(_onClickAudio);
            // Only the second stone's animation triggers AfterSwapOperations; both animations
            // share swapDuration.
            AnimateSwap(stone1Transform, _stone1Index, killerWaypoints, swapDuration, _scaleDelta / 2,
                null);
            // The state entries are swapped right after the tweens start, so the completion
            // callbacks already see the new positions and show overlays for stones that arrived
            // home.
            AnimateSwap(stone2Transform, _stone2Index, unluckyWaypoints, swapDuration, _scaleDelta,
                AfterSwapOperations);

            (_state.StonesPositions[_stone1Index], _state.StonesPositions[_stone2Index]) =
                (_state.StonesPositions[_stone2Index], _state.StonesPositions[_stone1Index]);
        }

        /// <summary>
        /// Raises the stone to the top of its siblings so it draws above the others, pulses its
        /// scale up by scaleDelta and back over the two halves of the move, and moves it along a 2D
        /// Catmull-Rom path. On arrival it shows the overlay if the state now has the stone home,
        /// then calls onComplete.
        /// </summary>
        private void AnimateSwap(Transform stone, int stoneIndex, Vector3[] waypoints, float swapDuration,
            float scaleDelta, Action onComplete = null)
        {
            stone.SetAsLastSibling();
            stone.DOScale(new Vector3(1 + scaleDelta, 1 + scaleDelta, 1 + scaleDelta), swapDuration / 2)
                .OnComplete(() => { stone.DOScale(new Vector3(1, 1, 1), swapDuration / 2); });
            stone.DOLocalPath(waypoints, swapDuration, PathType.CatmullRom, PathMode.TopDown2D, 5)
                .SetEase(Ease.Linear)
                .OnComplete(() =>
                {
                    CheckAndSwitchStoneAdds(false, stoneIndex);
                    onComplete?.Invoke();
                });
        }

        /// <summary>
        /// Reports state and releases the lock taken in OnStoneClick before checking for a win.
        /// </summary>
        private void AfterSwapOperations()
        {
            OnStateUpdate?.Invoke(_state);
            LockController.Instance.UnLock(this);
            if (CheckWin())
            {
                OnStageCompleted?.Invoke();
            }
        }

        /// <summary>
        /// Acts only when the stone is in its own slot in the current state: before a swap it fades
        /// the overlay out, and after one it fades it in. onComplete is called only in that case.
        /// </summary>
        private void CheckAndSwitchStoneAdds(bool isCheckBeforeSwap, int stoneIndex, Action onComplete = null)
        {
            if (_state.StonesPositions[stoneIndex] == _stones[stoneIndex].Id)
            {
                _stones[stoneIndex].SwitchAdd(isCheckBeforeSwap == false, true, onComplete);
            }
        }
    }
}
