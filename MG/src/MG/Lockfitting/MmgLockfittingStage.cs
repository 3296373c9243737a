/*
 * Implements a lock-fitting puzzle. Each group of bulbs under _bulbsParents acts as a dial whose
 * value is the number of lit bulbs, raised and lowered by the right and left buttons. A try-open
 * sets IsLockerTryingToOpen and runs TryOpen, which plays step lists through Executor: the shared
 * check steps, then win steps for each group matching _winState, while non-matching groups have
 * their lit bulbs turned red. CheckWin needs both the try-open flag and every count equal to
 * _winState. After a failed try, fail steps run, lit bulbs are cleared back to green sprites and
 * all counts return to zero. Init must run before any state is applied, since every bulb access
 * goes through the arrays it builds.
 */
using MG.Base;
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace MG.Lockfitting
{
    /// <summary>
    /// Wraps a step list so that one list per bulb group can be serialized as an element of another
    /// list.
    /// </summary>
    [Serializable]
    public class StepsList
    {
        public List<ActionStep> Steps;
    }

    public class MmgLockfittingStage : AMgStageController<MmgLockfittingStage.State>
    {
        private const float BULB_FADE_DURATION = 0.3f;

        [SerializeField] private Transform[] _bulbsParents;
        [SerializeField] private Sprite _greenBulbSprite;
        [SerializeField] private Sprite _redBulbSprite;
        [SerializeField] private List<ActionStep> _checkWinSteps;
        [SerializeField] private List<ActionStep> _failCheckWinSteps;
        [SerializeField] private float _checkwinWaitTime;
        /// <summary>
        /// Indexed by bulb group; both lists need an entry for every group that TryOpen or
        /// LoadWinState reaches.
        /// </summary>
        [SerializeField] private List<StepsList> _winStepsForEachPart;
        [SerializeField] private List<StepsList> _failStepsForEachPart;
        /// <summary>
        /// Target lit-bulb count per group, compared index by index with ClicksCount.
        /// </summary>
        [SerializeField] private int[] _winState;

        [Space]
        [SerializeField] private AudioClip _arrowRightAudio;
        [SerializeField] private AudioClip _arrowLeftAudio;
        [SerializeField] private AudioClip _springMoveAudio;

        private int[] _defaultState;
        private Image[][] _bulbImages;

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed = () => { };

        public override void Init()
        {
            // Builds one row per group from its children in hierarchy order, so child j is lit
            // whenever the group's count exceeds j.
            _bulbImages = new Image[_bulbsParents.Length][];
            for (int i = 0; i < _bulbImages.Length; i++)
            {
                _bulbImages[i] = new Image[_bulbsParents[i].childCount];
                for (int j = 0; j < _bulbImages[i].Length; j++)
                {
                    _bulbImages[i][j] = _bulbsParents[i].GetChild(j).GetComponent<Image>();
                }
            }
        }

        public override IMgStageState GetDefaultState()
        {
            _defaultState = new int[_bulbsParents.Length];
            return new State()
            {
                ClicksCount = _defaultState,
                IsLockerTryingToOpen = false
            };
        }

        public override void UpdateState(State state)
        {
            _state = state;
            SetBulbsState();
            // A restored state that is already won is shown directly in its finished form, by
            // loading rather than executing the check steps and the per-group win steps.
            if (CheckWin())
            {
                LoadWinState();
            }
        }

        private void SetBulbsState()
        {
            for (int i = 0; i < _bulbImages.Length; i++)
            {
                int j = 0;
                // j carries over between the two loops, so the first ClicksCount[i] bulbs are
                // shown and the rest hidden. A group of 5 with count 2 lights bulbs 0 and 1 and
                // hides bulbs 2 to 4.
                for (; j < _state.ClicksCount[i]; j++)
                {
                    _bulbImages[i][j].color = new Color(1, 1, 1, 1);
                }

                for (; j < _bulbImages[i].Length; j++)
                {
                    _bulbImages[i][j].color = new Color(1, 1, 1, 0);
                }
            }
        }

        private void LoadWinState()
        {
            Executor.Load(_checkWinSteps);
            for (int i = 0; i < _state.ClicksCount.Length; i++)
            {
                Executor.Load(_winStepsForEachPart[i].Steps);
            }
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            if (isVisible == false)
            {
                for (int i = 0; i < _bulbImages.Length; i++)
                {
                    for (int j = 0; j < _bulbImages[i].Length - 1; j++)
                    {
                        _bulbImages[i][j].DOFade(0, BULB_FADE_DURATION);
                    }
                }

                // onComplete is tied to the tween of the last group's last bulb; the fades all
                // share BULB_FADE_DURATION.
                _bulbImages[_bulbImages.Length - 1][_bulbImages[_bulbImages.Length - 1].Length - 1].DOFade(0, BULB_FADE_DURATION).OnComplete(() =>
                {
                    onComplete?.Invoke();
                });
            }
            else
            {
                onComplete?.Invoke();
            }
        }

        public override bool CheckWin()
        {
            // Matching counts do not win until a try-open has set the flag.
            if (!_state.IsLockerTryingToOpen)
            {
                return false;
            }

            for (int i = 0; i < _state.ClicksCount.Length; i++)
            {
                if (_state.ClicksCount[i] != _winState[i])
                {
                    return false;
                }
            }

            return true;
        }

        public override IEnumerator Skip(bool isChained)
        {
            for (int i = 0; i < _state.ClicksCount.Length; i++)
            {
                _state.ClicksCount[i] = _winState[i];
            }

            // The flag is set so that the CheckWin calls inside TryOpen see a win.
            _state.IsLockerTryingToOpen = true;
            OnStateUpdate?.Invoke(_state);
            SetBulbsState();
            yield return StartCoroutine(TryOpen());
        }

        public void OnLeftButtonClick(int index)
        {
            LockController.Instance.Lock(this);
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(_arrowLeftAudio);
            // At zero, the click only plays its sound and releases the lock.
            if (_state.ClicksCount[index] == 0)
            {
                LockController.Instance.UnLock(this);
                return;
            }
            _state.ClicksCount[index]--;
            // After the decrement, the count indexes the bulb that was lit last: count 3 becomes
            // 2, and bulb 2 fades out.
            _bulbImages[index][_state.ClicksCount[index]].DOFade(0, BULB_FADE_DURATION).OnComplete(() =>
            {
                OnStateUpdate?.Invoke(_state);
                LockController.Instance.UnLock(this);
            });
        }

        public void OnRightButtonClick(int index)
        {
            LockController.Instance.Lock(this);
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(_arrowRightAudio);
            // A full group ignores the click. Otherwise the bulb at the old count is lit: count 2
            // becomes 3, and bulb 2 fades in.
            if (_state.ClicksCount[index] == _bulbImages[index].Length)
            {
                LockController.Instance.UnLock(this);
                return;
            }
            _state.ClicksCount[index]++;
            _bulbImages[index][_state.ClicksCount[index] - 1].DOFade(1, BULB_FADE_DURATION).OnComplete(() =>
            {
                OnStateUpdate?.Invoke(_state);
                LockController.Instance.UnLock(this);
            });
        }

        public void OnTryOpenClick()
        {
            LockController.Instance.Lock(this);
            _state.IsLockerTryingToOpen = true;
            StartCoroutine(TryOpen());
        }

        private IEnumerator TryOpen()
        {
            // The spring sound plays only when the counts already open the lock.
            if (CheckWin())
            {
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(_springMoveAudio);
            }
            yield return Executor.Execute(_checkWinSteps);
            LockController.Instance.Lock(this);
            for (int i = 0; i < _state.ClicksCount.Length; i++)
            {
                // Matching groups play their own win steps in order; other groups have their lit
                // bulbs turned red.
                if (_state.ClicksCount[i] == _winState[i])
                {
                    yield return Executor.Execute(_winStepsForEachPart[i].Steps);
                    LockController.Instance.Lock(this);
                }
                else
                {
                    for (int j = 0; j < _state.ClicksCount[i]; j++)
                    {
                        _bulbImages[i][j].sprite = _redBulbSprite;
                    }
                }
            }
            LockController.Instance.Lock(this);
            yield return new WaitForSeconds(_checkwinWaitTime);
            // On success, the lock is released, the stage completes and the failure path is
            // skipped.
            if (CheckWin())
            {
                LockController.Instance.UnLock(this);
                OnStageCompleted?.Invoke();
                yield break;
            }
            yield return Executor.Execute(_failCheckWinSteps);
            LockController.Instance.Lock(this);
            for (int i = 0; i < _state.ClicksCount.Length; i++)
            {
                // Matching groups play their failure steps. Every group's lit bulbs are then
                // hidden and given the green sprite back, undoing the red marking.
                if (_state.ClicksCount[i] == _winState[i])
                {
                    yield return Executor.Execute(_failStepsForEachPart[i].Steps);
                    LockController.Instance.Lock(this);
                }
                for (int j = 0; j < _state.ClicksCount[i]; j++)
                {
                    _bulbImages[i][j].color = new Color(1, 1, 1, 0);
                    _bulbImages[i][j].sprite = _greenBulbSprite;
                }
            }
            LockController.Instance.Lock(this);
            // A fresh zero array clears all counts. Clearing the flag means the next check needs
            // another try-open click.
            _state.ClicksCount = new int[_bulbsParents.Length];
            _state.IsLockerTryingToOpen = false;
            OnStateUpdate?.Invoke(_state);
            LockController.Instance.UnLock(this);
        }

        public class State : IMgStageState
        {
            public int[] ClicksCount;
            public bool IsLockerTryingToOpen;
        }
    }
}
