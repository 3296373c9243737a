/*
 * Drives a rotating-disk puzzle in which an arrow points at one bulb. Each arrow click turns the
 * disk, then toggles the bulb it lands on. State holds the pointed index and a 0/1 value per bulb.
 * UpdateState paints those values as image alpha and sets the disk angle from the index, while
 * OnArrowClick animates the same change and then reports it through OnStateUpdate. The stage is
 * won once no bulb is at 0. Skip lights every bulb, and a reset fades the bulbs back to their
 * defaults and the disk back to zero rotation.
 */
using System;
using System.Collections;
using DG.Tweening;
using MG.Base;
using UnityEngine;
using UnityEngine.UI;

namespace MG.LightBulbs
{
    public class MmgLightBulbsStage : AMgStageController<MmgLightBulbsStage.State>
    {
        private const float TWEEN_DURATION = 0.5f;

        [SerializeField] private Transform _disk;
        [SerializeField] private float _angleStep;
        [SerializeField] private bool _doBulbsRotateWithDisk;
        [SerializeField] private Image[] _bulbs;
        [SerializeField] private int[] _bulbsDefaultValues;

        [Space]
        [SerializeField] private AudioClip _bulbTurnsOnAudio;
        [SerializeField] private AudioClip _onArrowClickAudio;

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed = () => { };
        
        public override void Init()
        {
            
        }

        public override IMgStageState GetDefaultState()
        {
            State state = new State()
            {
                BulbArrowPointsTo = 0,
                BulbsState = new int[_bulbs.Length],
            };
            // _bulbsDefaultValues needs at least as many entries as _bulbs. The values are copied
            // into a new array, so later toggles leave the serialized defaults untouched.
            for (int i = 0; i < state.BulbsState.Length; i++)
            {
                state.BulbsState[i] = _bulbsDefaultValues[i];
            }
            return state;
        }

        public override void UpdateState(State state)
        {
            _state = state;
            for (int i = 0; i < _bulbs.Length; i++)
            {
                // The 0/1 bulb value doubles as alpha: 1 shows the bulb fully and 0 hides it.
                _bulbs[i].color = new Color(1, 1, 1, _state.BulbsState[i]);
            }
            // When the bulbs ride on the disk, the index runs opposite to the rotation, so the
            // angle's sign is flipped. For example, with _angleStep 45 and index 2 the disk sits
            // at -90 degrees.
            int sign = _doBulbsRotateWithDisk ? -1 : 1;
            _disk.eulerAngles = new Vector3(0, 0, _angleStep * _state.BulbArrowPointsTo * sign);
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete = null)
        {
            if (isVisible == false)
            {
                // When the bulbs and index already match the defaults there is nothing to animate,
                // so the callback runs at once.
                if (DiskAndBillbsAreInDefaultPosition())
                {
                    onComplete?.Invoke();
                    return;
                }

                for (int i = 0; i < _bulbs.Length; i++)
                {
                    _bulbs[i].DOFade(_bulbsDefaultValues[i], TWEEN_DURATION);
                }
                // Only the disk tween triggers onComplete; the bulb fades run for the same
                // TWEEN_DURATION.
                _disk.DORotate(Vector3.zero, TWEEN_DURATION).OnComplete(() =>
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
            // Won when no entry equals 0, that is, when every bulb is lit.
            return !Array.Exists(_state.BulbsState, i => i == 0);
        }

        public override IEnumerator Skip(bool isChained)
        {
            // The state is set and reported before the fades, so the reported state is already won
            // while the bulbs are still animating.
            for (int i = 0; i < _state.BulbsState.Length; i++)
            {
                _state.BulbsState[i] = 1;
            }
            OnStateUpdate?.Invoke(_state);
            for (int i = 0; i < _bulbs.Length; i++)
            {
                _bulbs[i].DOFade(1, TWEEN_DURATION);
            }

            yield return new WaitForSeconds(TWEEN_DURATION);

            if (CheckWin())
            {
                OnStageCompleted?.Invoke();
            }
        }

        public void OnArrowClick(int bulbsToSkip)
        {
            LockController.Instance.Lock(this);
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(_onArrowClickAudio);
            // The lock blocks further clicks until the bulb fade ends. The index and the bulb
            // change only after the disk tween completes.
            _disk.DORotate(new Vector3(0, 0, _disk.eulerAngles.z + _angleStep * bulbsToSkip), TWEEN_DURATION).OnComplete(() =>
            {
                _state.BulbArrowPointsTo = _doBulbsRotateWithDisk ? _state.BulbArrowPointsTo - bulbsToSkip : _state.BulbArrowPointsTo + bulbsToSkip;
                // Wraps the index once in either direction. With 6 bulbs, 5 + 2 = 7 becomes 1, and
                // 0 - 1 = -1 becomes 6 + (-1) = 5.
                if (_state.BulbArrowPointsTo >= _bulbs.Length)
                {
                    _state.BulbArrowPointsTo -= _bulbs.Length;
                }
                else if (_state.BulbArrowPointsTo < 0)
                {
                    _state.BulbArrowPointsTo = _bulbs.Length + _state.BulbArrowPointsTo;
                }
                // Toggles the pointed bulb; the turn-on sound plays only when it goes from 0 to 1.
                int newValue = _state.BulbsState[_state.BulbArrowPointsTo] == 1 ? 0 : 1;
                _state.BulbsState[_state.BulbArrowPointsTo] = newValue;
                if (newValue == 1)
                {
                    StaticInstance<AudioSystem>.Instance.PlayEffectSound(_bulbTurnsOnAudio);
                }
                _bulbs[_state.BulbArrowPointsTo].DOFade(newValue, TWEEN_DURATION).OnComplete(() =>
                {
                    // The state is reported and the lock released before the win check, so
                    // completion follows the final fade.
                    OnStateUpdate?.Invoke(_state);
                    LockController.Instance.UnLock(this);
                    if (CheckWin())
                    {
                        OnStageCompleted?.Invoke();
                    }
                });
            });
        }

        private bool DiskAndBillbsAreInDefaultPosition()
        {
            for (int i = 0; i < _state.BulbsState.Length; i++)
            {
                if (_state.BulbsState[i] != _bulbsDefaultValues[i])
                {
                    return false;
                }
            }
            // Matching bulb values are not enough; the arrow index must also be back at 0.
            return _state.BulbArrowPointsTo == 0;
        }

        public class State : IMgStageState
        {
            public int BulbArrowPointsTo;
            public int[] BulbsState;
        }
    }
}
