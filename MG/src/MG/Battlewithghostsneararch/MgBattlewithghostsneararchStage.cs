/*
 * Drives the ghost battle stage as a sequence of laps, keeping the current lap index and a found
 * flag for each item of that lap in State. Init configures every lap with alternating spin
 * directions, and UpdateState rebuilds the scene from a saved state. Laps call SetItemFound and
 * ResetLap back, and the resulting changes are published through OnStateUpdate. Finishing the last
 * lap raises OnStageCompleted.
 */
using DG.Tweening;
using MG.Base;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MG.Battlewithghostsneararch
{
    public class MgBattlewithghostsneararchStage : AMgStageController<MgBattlewithghostsneararchStage.State>
    {
        private const float TWEEN_DURATION = 0.4f;

        [Tooltip("Time in seconds for a lap to rotate 360.")]
        [SerializeField] private float _fullCircleTime = 20.0f;
        [Tooltip("Possible gap (in degrees) between a pair of correct tiles.")]
        [SerializeField] private float _possibleGap = 10.0f;

        [SerializeField] private MgBattlewithghostsneararchLap[] _laps;

        [SerializeField] private AudioClip _correctClickAudio;
        [SerializeField] private AudioClip _wrongClickAudio;

        private CanvasGroup _canvasGroup;

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed = () => { };

        public override void Init()
        {
            _canvasGroup = GetComponent<CanvasGroup>();

            // Direction flips per lap, so three laps get 1, -1, 1 and neighbouring laps spin
            // opposite ways.
            int rotationDirection = 1;
            foreach (MgBattlewithghostsneararchLap lap in _laps)
            {
                lap.Init(_fullCircleTime, _possibleGap, TWEEN_DURATION, rotationDirection, this, 
                    _correctClickAudio, _wrongClickAudio);
                rotationDirection *= -1;
            }
        }

        public override IMgStageState GetDefaultState()
        {
            State state = new State
            {
                CurrentLapIndex = 0
            };

            // Needs Init to have run, since a lap's Items list is created there; the zeroed array
            // means nothing has been found.
            state.CurrentLapItems = new int[_laps[state.CurrentLapIndex].Items.Count];
            
            return state;
        }

        public override void UpdateState(State state)
        {
            _state = state;

            for (int i = 0; i < _laps.Length; i++)
            {
                // Earlier laps show as finished, the current one plays without a fade, and later
                // ones stay hidden.
                if (i < _state.CurrentLapIndex)
                { 
                    _laps[i].LoadLapAsFinished();
                }
                else if (i == _state.CurrentLapIndex)
                { 
                    _laps[i].StartPlayingLap(_state.CurrentLapItems, false);
                }
                else
                {
                    _laps[i].gameObject.SetActive(false);
                }
            }
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete = null)
        {
            if (!isVisible)
            {
                // Rotation stops before the fade; once the fade ends, every lap up to the current
                // one gets its bar cleared and its reset steps loaded.
                _laps[_state.CurrentLapIndex].StopRotation();
                _canvasGroup.DOFade(0f, TWEEN_DURATION).OnComplete(() =>
                {
                    for (int i = 0; i <= _state.CurrentLapIndex; i++)
                    {
                        _laps[i].ResetProgressBar();
                        _laps[i].LoadResetSteps();
                    }
                    onComplete?.Invoke();
                });
            }
            else
            {
                _canvasGroup.DOFade(1f, TWEEN_DURATION).OnComplete(() =>
                {
                    onComplete?.Invoke();
                });
            }
        }

        public override bool CheckWin()
        {
            // The index runs one past the last lap only after every lap is done, e.g. 3 with three
            // laps.
            return _state.CurrentLapIndex == _laps.Length;
        }

        public override IEnumerator Skip(bool isChained)
        {
            int currentLap = _state.CurrentLapIndex;

            // The saved state is first written as already won: a full array sized to the last lap
            // and an index equal to the lap count.
            _state.CurrentLapItems = new int[_laps[_laps.Length - 1].Items.Count];
            for (int i = 0; i < _state.CurrentLapItems.Length; i++)
            {
                _state.CurrentLapItems[i] = 1;
            }

            _state.CurrentLapIndex = _laps.Length;

            OnStateUpdate?.Invoke(_state);

            _laps[currentLap].StopRotation();

            bool readyForTheNextStep = false;
            // The win steps of each lap from the current one on play one after another; the
            // coroutine yields a frame at a time until each callback sets the flag.
            for (int i = currentLap; i < _state.CurrentLapIndex; i++)
            {
                readyForTheNextStep = false;
                _laps[i].PlayWinSteps(() =>
                {
                    readyForTheNextStep = true;
                });

                while (!readyForTheNextStep)
                {
                    yield return null;
                }
            }

            if (CheckWin())
            {
                OnStageCompleted?.Invoke();
            }
        }

        public void SetItemFound(int itemIndex)
        {
            _state.CurrentLapItems[itemIndex] = 1;

            // When no zero is left, the lap's win steps run and SetNextLap follows from their
            // callback; only the partial case publishes state here.
            if (!Array.Exists(_state.CurrentLapItems, i => i == 0))
            {
                _laps[_state.CurrentLapIndex].StopRotation();
                _laps[_state.CurrentLapIndex].PlayWinSteps(SetNextLap);
            }
            else
            {
                OnStateUpdate?.Invoke(_state);
            }
        }

        public void ResetLap()
        {
            // State is cleared and published before the lap's visuals are reset from the same
            // array.
            _state.CurrentLapItems = new int[_laps[_state.CurrentLapIndex].Items.Count];
            OnStateUpdate?.Invoke(_state);
            _laps[_state.CurrentLapIndex].UpdateState(_state.CurrentLapItems);
        }
        
        private void SetNextLap()
        {
            _state.CurrentLapIndex++;

            OnStateUpdate?.Invoke(_state);

            if (CheckWin())
            {
                OnStageCompleted?.Invoke();
                return;
            }
            
            // State is published twice: once with the raised index, then with a fresh zeroed array
            // sized for the new lap, which starts with a fade-in.
            _state.CurrentLapItems = new int[_laps[_state.CurrentLapIndex].Items.Count];
            OnStateUpdate?.Invoke(_state);
            _laps[_state.CurrentLapIndex].StartPlayingLap(_state.CurrentLapItems, true);
        }

        public class State : IMgStageState
        {
            public int[] CurrentLapItems;
            public int CurrentLapIndex;
        }
    }
}
