/*
 * Runs a pair-matching stage in which the player opens one object, then a second. Matching objects
 * stay open, and a wrong pair closes both. State.ObjectsState holds 1 for each matched object and
 * 0 otherwise. CurrentOpenObjectIndex is the single open unmatched object, or -1 if none. Each
 * finished move publishes the state through OnStateUpdate, and UpdateState rebuilds the visuals
 * from a saved state in loading mode. LockController is held while animations play.
 */
using System;
using System.Collections;
using System.Linq;
using MG.Base;
using UnityEngine;

namespace MG.Lastpage
{
    public class MgLastpageStage : AMgStageController<MgLastpageStage.State>
    {
        #region Serialized Fields

        [SerializeField] private MgLastpageObject[] _objectsToClick;
        [SerializeField] private MgProgressBar _progressBar;

        [Header("Sounds")]
        [SerializeField] private AudioClip[] _clickAudios;
        [SerializeField] private AudioClip _wrongPairAudio;
        [SerializeField] private AudioClip _correctPairAudio;

        #endregion

        #region Internal

        private const float PAIR_WAIT_TIME = 0.5f;
        private const float PROGRESSBAR_MOVE_TIME = 0.2f;
        /// <summary>
        /// The State returned by GetDefaultState holds this same array rather than a copy.
        /// </summary>
        private int[] _defaultState;

        #endregion

        #region User Events

        public override event Action OnStageCompleted;
        /// <summary>
        /// Starts as an empty delegate and is not raised in this class.
        /// </summary>
        public override event Action OnStageFailed = () => { };

        #endregion

        #region Stage Methods

        public override event Action<IMgStageState> OnStateUpdate;

        public override void Init()
        {
            if (_progressBar != null)
            {
                // The maximum is the object count, not the pair count, because progress counts
                // matched objects: 6 objects make 3 pairs, and each match adds 2.
                _progressBar.Init(_objectsToClick.Length, PROGRESSBAR_MOVE_TIME);
            }

            foreach (var obj in _objectsToClick)
            {
                obj.Init();
            }
        }

        public override IMgStageState GetDefaultState()
        {
            _defaultState = new int[_objectsToClick.Length];
            // -1 means no object is currently open.
            return new State() {ObjectsState = _defaultState, CurrentOpenObjectIndex = -1};
        }

        public override void UpdateState(MgLastpageStage.State state)
        {
            _state = state;

            if (_progressBar != null)
            {
                _progressBar.SetProgress(_state.ObjectsState.Count(x => x == 1), false, null);
            }

            // Matched objects replay their pair-found steps and closed objects reset. The open
            // object is skipped here and reopened after the loop, so it isn't reset first.
            for (int i = 0; i < _objectsToClick.Length; i++)
            {
                if (_state.ObjectsState[i] == 1)
                {
                    _objectsToClick[i].OnPairFound(null, true);
                }
                else if (_state.CurrentOpenObjectIndex != i)
                {
                    _objectsToClick[i].Reset(null, true);
                }
            }

            if (_state.CurrentOpenObjectIndex != -1)
            {
                _objectsToClick[_state.CurrentOpenObjectIndex].OnClick(null, true);
            }
        }

        /// <summary>
        /// When hiding, only objects that are matched or currently open are reset. Just the first
        /// of these plays the click sound and carries onComplete, and if none qualify, onComplete
        /// fires immediately. The state itself is not changed here.
        /// </summary>
        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            if (isVisible)
            {
                onComplete?.Invoke();
                return;
            }

            bool isFirstReset = false;

            for (int i = 0; i < _objectsToClick.Length; i++)
            {
                if (_state.ObjectsState[i] != 1 && _state.CurrentOpenObjectIndex != i)
                {
                    continue;
                }

                if (!isFirstReset)
                {
                    isFirstReset = true;
                    PlayClickSound();
                    _objectsToClick[i].Reset(() => onComplete?.Invoke());
                }
                else
                {
                    _objectsToClick[i].Reset();
                }
            }

            if (!isFirstReset)
            {
                onComplete?.Invoke();
            }
        }

        public override bool CheckWin()
        {
            int closedCount = _state.ObjectsState.Count(o => o == 0);
            // An open but unmatched object still counts as closed. For example, 5 objects with 4
            // matched give closedCount 1 and an odd length, so the stage is won, because one
            // object can never have a partner.
            return closedCount == 0 || (closedCount == 1 && _state.ObjectsState.Length % 2 == 1);
        }

        /// <summary>
        /// Marks every object matched and publishes the state before any animation, then opens them
        /// all. It waits for object 0's click steps, pauses 0.5 s and plays every pair-found
        /// animation. Only object 0's callbacks are awaited.
        /// </summary>
        public override IEnumerator Skip(bool isChained)
        {
            _state.CurrentOpenObjectIndex = -1;
            for (int i = 0; i < _state.ObjectsState.Length; i++)
            {
                _state.ObjectsState[i] = 1;
            }
            OnStateUpdate?.Invoke(_state);

            bool isReadyForTheNextStep = false;

            PlayClickSound();
            for (int i = 1; i < _objectsToClick.Length; i++)
            {
                _objectsToClick[i].OnClick();
            }
            _objectsToClick[0].OnClick(() => isReadyForTheNextStep = true);

            yield return new WaitUntil(() => isReadyForTheNextStep);
            yield return new WaitForSeconds(PAIR_WAIT_TIME);

            isReadyForTheNextStep = false;

            StaticInstance<AudioSystem>.Instance.PlayEffectSound(_correctPairAudio, false, 1f, 1f);
            for (int i = 1; i < _objectsToClick.Length; i++)
            {
                _objectsToClick[i].OnPairFound();
            }
            _objectsToClick[0].OnPairFound(() => isReadyForTheNextStep = true);

            yield return new WaitUntil(() => isReadyForTheNextStep);

            // Always true at this point, since every entry was set to 1 above.
            if (CheckWin())
            {
                OnStageCompleted?.Invoke();
            }
        }

        #endregion

        /// <summary>
        /// The lock is taken first and released by the callback of whichever branch runs. There are
        /// three cases: nothing is open yet, the open object is clicked again, or a second object
        /// is clicked.
        /// </summary>
        public void OnObjectClick(MgLastpageObject clickedObj)
        {
            LockController.Instance.Lock(this);
            PlayClickSound();

            if (_state.CurrentOpenObjectIndex == -1)
            {
                _state.CurrentOpenObjectIndex = Array.IndexOf(_objectsToClick, clickedObj);
                clickedObj.OnClick(() =>
                {
                    OnStateUpdate?.Invoke(_state);
                    LockController.Instance.UnLock(this);
                });
                return;
            }

            // Clicking the already open object closes it with its wrong-pair steps and leaves
            // ObjectsState unchanged.
            if (clickedObj == _objectsToClick[_state.CurrentOpenObjectIndex])
            {
                _state.CurrentOpenObjectIndex = -1;
                clickedObj.OnWrongPairFound(() =>
                {
                    OnStateUpdate?.Invoke(_state);
                    LockController.Instance.UnLock(this);
                });
                return;
            }

            // The lock taken above is released inside OpenPair's callbacks.
            StartCoroutine(OpenPair(clickedObj));
        }

        private IEnumerator OpenPair(MgLastpageObject clickedObj)
        {
            bool isReadyForTheNextStep = false;
            clickedObj.OnClick(() => isReadyForTheNextStep = true);

            yield return new WaitUntil(() => isReadyForTheNextStep);

            LockController.Instance.Lock(this);
            // This pause keeps both objects visible before the outcome plays.
            yield return new WaitForSeconds(PAIR_WAIT_TIME);

            // CurrentOpenObjectIndex still points at the first-opened object, because only the
            // completion callbacks clear it.
            var openedObj = _objectsToClick[_state.CurrentOpenObjectIndex];

            if (openedObj.IsCorrectPair(clickedObj))
            {
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(_correctPairAudio, false, 1f, 1f);
                openedObj.OnPairFound();
                clickedObj.OnPairFound(() =>
                {
                    // The state is written only after the clicked object's pair steps finish. It
                    // marks both indices, clears the open index and publishes. The progress bar
                    // then animates, for example from 2 to 4.
                    _state.ObjectsState[_state.CurrentOpenObjectIndex] = 1;
                    _state.ObjectsState[Array.IndexOf(_objectsToClick, clickedObj)] = 1;
                    _state.CurrentOpenObjectIndex = -1;
                    OnStateUpdate?.Invoke(_state);

                    if (_progressBar != null)
                    {
                        _progressBar.SetProgress(_state.ObjectsState.Count(x => x == 1), true, null);
                    }

                    LockController.Instance.UnLock(this);

                    if (CheckWin())
                    {
                        OnStageCompleted?.Invoke();
                    }
                });
            }
            else
            {
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(_wrongPairAudio, false, 1f, 1f);
                openedObj.OnWrongPairFound();
                clickedObj.OnWrongPairFound(() =>
                {
                    // After a wrong pair only the open index is cleared, and ObjectsState stays as
                    // it was.
                    _state.CurrentOpenObjectIndex = -1;
                    OnStateUpdate?.Invoke(_state);
                    LockController.Instance.UnLock(this);
                });
            }
        }

        private void PlayClickSound()
        {
            if (_clickAudios == null || _clickAudios.Length == 0)
            {
                return;
            }

            // The int overload of Random.Range excludes its upper bound, so any clip index from 0
            // to Length-1 can be chosen.
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(_clickAudios[UnityEngine.Random.Range(0, _clickAudios.Length)], false, 1f, 1f);
        }

        /// <summary>
        /// A snapshot of the stage's progress, published through OnStateUpdate and restored by
        /// UpdateState.
        /// </summary>
        public class State : IMgStageState
        {
            public int[] ObjectsState;
            public int CurrentOpenObjectIndex;
        }
    }
}
