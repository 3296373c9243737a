/*
 * Runs a puzzle in which clicking a hexagon moves it once from its start to its center position,
 * with one state flag per hexagon. The stage is won when the moved hexagons are exactly those
 * listed in _winHexagons. Each click sets the flag at once, then after the move reports state and
 * checks for a win; clicks are not locked, so several moves can run together.
 */
using System;
using System.Collections;
using System.Linq;
using DG.Tweening;
using MG.Base;
using UnityEngine;
using Utilities;

namespace MG.Sandstormghosts
{
    public class MgBreakWitchsProtectionStage : AMgStageController<MgBreakWitchsProtectionStage.State>
    {
        public class State : IMgStageState
        {
            public bool[] HexagonsState;
        }

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed;

        private const float MOVE_TIME = 0.5f;

        [SerializeField] private MgBreakWitchsProtectionHexagon[] _hexagons;
        /// <summary>
        /// Indexes into _hexagons of the hexagons that must reach the center, and no others.
        /// </summary>
        [SerializeField] private int[] _winHexagons;
        [SerializeField] private AudioClip[] _hexClickSfx;

        private CanvasGroup _canvasGroup;

        public override void Init()
        {
            _canvasGroup = GetComponent<CanvasGroup>();
            foreach (var hexagon in _hexagons)
            {
                hexagon.Init();
                hexagon.OnHexClick += OnHexClick;
            }
        }

        public override IMgStageState GetDefaultState()
        {
            State state = new State();
            state.HexagonsState = new bool[_hexagons.Length];
            return state;
        }

        public override void UpdateState(State state)
        {
            _state = state;
            for (int i = 0; i < _state.HexagonsState.Length; i++)
            {
                _hexagons[i].SetUsed(_state.HexagonsState[i]);
                if (_state.HexagonsState[i])
                {
                    // A zero-duration tween snaps the hexagon into place.
                    _hexagons[i].transform.DOLocalMove(_hexagons[i].CenterPos, 0);
                }
                else
                {
                    _hexagons[i].transform.DOLocalMove(_hexagons[i].StartPos, 0);
                }
            }
        }

        /// <summary>
        /// Fades the whole stage in or out; onComplete must not be null, because its Invoke method
        /// is bound when the tween is set up.
        /// </summary>
        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            _canvasGroup.DOFade(isVisible ? 1 : 0, MOVE_TIME).OnComplete(onComplete.Invoke);
        }

        /// <summary>
        /// Fails on any hexagon whose flag disagrees with its membership in _winHexagons. With
        /// _winHexagons {1, 3}, flags [F, T, F, T] win, while [T, T, F, T] fail because hexagon 0
        /// moved.
        /// </summary>
        public override bool CheckWin()
        {
            for (int i = 0; i < _state.HexagonsState.Length; i++)
            {
                var isCenterHex = _winHexagons.Contains(i);
                var isWinHexCenter = _state.HexagonsState[i];
                if ((isCenterHex == false && isWinHexCenter == true) ||
                    (isCenterHex == true && isWinHexCenter == false))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Clears all flags and returns every hexagon to its start, then after 0.3 s moves the win
        /// hexagons to the center one after another. Flags and raycast blocking are set
        /// immediately, and the state report and win check wait for the sequence, but the coroutine
        /// itself ends after one frame.
        /// </summary>
        public override IEnumerator Skip(bool isChained)
        {
            _state.HexagonsState = new bool[_hexagons.Length];
            
            foreach (var hexagon in _hexagons)
            {
                hexagon.SetUsed(false);
                hexagon.transform.DOLocalMove(hexagon.StartPos, 0.25f);
            }

            var seq = DOTween.Sequence();
            seq.AppendInterval(0.3f);
            foreach (var index in _winHexagons)
            {
                var hexagon = _hexagons[index];
                _state.HexagonsState[index] = true;
                hexagon.SetUsed(true);
                seq.Append(hexagon.transform.DOLocalMove(hexagon.CenterPos, 0.25f));
            }

            seq.Play().OnComplete(() =>
            {
                OnStateUpdate?.Invoke(_state);
                if (CheckWin())
                {
                    OnStageCompleted?.Invoke();
                }
            });
            yield return null;
        }

        public void OnHexClick(MgBreakWitchsProtectionHexagon hex)
        {
            if (_hexClickSfx != null && _hexClickSfx.Length > 0)
            {
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(_hexClickSfx.GetRandomElement());
            }

            // The flag is set at click time, while the hexagon's raycast is turned off only when
            // its move finishes.
            var index = Array.IndexOf(_hexagons, hex);
            _state.HexagonsState[index] = true;
            hex.transform.DOLocalMove(hex.CenterPos, MOVE_TIME).OnComplete(() =>
            {
                hex.SetUsed(true);
                OnStateUpdate?.Invoke(_state);
                if (CheckWin())
                {
                    OnStageCompleted?.Invoke();
                }
            });
        }
    }
}
