/*
 * Runs a trace-the-symbol stage. The player clicks points in a set order. Each correct click marks
 * the point passed and fades in the stroke leading to it, and a click on any other point raises
 * OnStageFailed. Init subscribes to every point, UpdateState rebuilds points, strokes and the
 * expected point from the saved State, and OnPointClick advances it. Starting from the last point
 * flips both ordered arrays through ReverseSymbol, so the symbol can be traced from either end.
 * The flip is stored in State so that a restore or a reset can undo it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using MG.Base;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace MG.Fight
{
    public class MmgFightStage : AMgStageController<MmgFightStage.State>
    {
        public class State : IMgStageState
        {
            /// <summary>
            /// Number of points already passed in the current direction; it also indexes the next
            /// point to click.
            /// </summary>
            public int NextPointId;
            public bool IsSymbolReversed;
        }

        [SerializeField] private CanvasGroup _canvasGroup;
        [SerializeField] private PointController[] _allPoints;
        [SerializeField] private PointController[] _pointsInOrderToClick;
        /// <summary>
        /// Stroke k is shown once point k+1 is passed, so it joins points k and k+1. ReverseSymbol
        /// reverses this array together with _pointsInOrderToClick.
        /// </summary>
        [SerializeField] private GameObject[] _strokesInOrderToAppear;
        [SerializeField] private List<ActionStep> _onSymbolFail;
        [SerializeField] private AudioClip[] _onClickSound;

        private PointController _nextPoint;
        private int _nextPointId;

        private bool _isWon;

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed;

        public override void Init()
        {
            foreach (var item in _allPoints)
            {
                item.OnClicked += OnPointClick;
            }
        }

        public override IMgStageState GetDefaultState()
        {
            return new State() { NextPointId = 0, IsSymbolReversed = false };
        }


        public override void UpdateState(State state)
        {
            _state = state;

            if (_state.IsSymbolReversed)
            {
                // The flag is cleared first because ReverseSymbol toggles it. A saved reversed
                // state therefore flips the arrays once and ends with the flag true again.
                _state.IsSymbolReversed = false;
                ReverseSymbol();
            }

            // Example with 4 points and NextPointId 2: points 0 and 1 are passed, stroke 0 is
            // shown (i = 1 < 2), strokes 1 and 2 are hidden, and point 2 becomes the next point.
            for (int i = 0; i < _pointsInOrderToClick.Length; i++)
            {
                if (i != 0)
                {
                    _strokesInOrderToAppear[i - 1].SetActive(i < _state.NextPointId);
                }

                if (i < _state.NextPointId)
                {
                    _pointsInOrderToClick[i].SetPassed();
                }
                else
                {
                    _pointsInOrderToClick[i].ResetPoint();
                }
            }

            _nextPointId = _state.NextPointId;
            _nextPoint = _pointsInOrderToClick[_nextPointId];
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            if (!isVisible)
            {
                // A reversed symbol is flipped back before hiding. The _onSymbolFail steps then
                // run, and only after they finish does the canvas fade out over 0.5 seconds and
                // onComplete fire.
                if (_state.IsSymbolReversed)
                {
                    ReverseSymbol();
                }

                Executor.Execute(_onSymbolFail, gameObject, () =>
                {
                    _canvasGroup.DOFade(isVisible ? 1f : 0f, 0.5f).OnComplete(() =>
                    {
                        onComplete?.Invoke();
                    });
                });

            }
            else
            {
                _canvasGroup.DOFade(isVisible ? 1f : 0f, 0.5f).OnComplete(() =>
                {
                    onComplete?.Invoke();
                });
            }
        }

        public override bool CheckWin()
        {
            return _isWon;
        }

        public override IEnumerator Skip(bool isChained)
        {
            // Input stays locked while every stroke fades in at once through joined tweens. The
            // points themselves are not marked passed.
            LockController.Instance.Lock(this);

            yield return null;

            var sequence = DOTween.Sequence();

            for (int i = 0; i < _strokesInOrderToAppear.Length; i++)
            {
                var image = _strokesInOrderToAppear[i].GetComponent<Image>();
                image.color = new Color(1, 1, 1, 0);
                _strokesInOrderToAppear[i].SetActive(true);
                sequence.Join(image.DOFade(1, 0.2f));
            }

            yield return sequence.WaitForCompletion();

            LockController.Instance.UnLock(this);

            _isWon = true;

            OnStageCompleted?.Invoke();
        }

        /// <summary>
        /// Reverses the point and stroke orders in place, so the old last point becomes the first
        /// to click. Calling it twice restores the original order.
        /// </summary>
        private void ReverseSymbol()
        {
            Array.Reverse(_pointsInOrderToClick);
            Array.Reverse(_strokesInOrderToAppear);
            _nextPoint = _pointsInOrderToClick.First();
            _state.IsSymbolReversed = !_state.IsSymbolReversed;

            OnStateUpdate?.Invoke(_state);
        }

        private void OnPointClick(PointController justClicked)
        {
            if (_onClickSound != null && _onClickSound.Length > 0)
            {
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(_onClickSound[Random.Range(0, _onClickSound.Length)]);
            }

            if (_nextPoint == null)
            {
                _nextPoint = _pointsInOrderToClick.First();
            }
            // _nextPoint equals the first point only while nothing is passed. Clicking the last
            // point then flips the symbol, which makes the clicked point the expected one, so the
            // match below succeeds.
            if (_nextPoint == _pointsInOrderToClick.First() && justClicked == _pointsInOrderToClick.Last())
            {
                ReverseSymbol();
            }

            if (justClicked == _nextPoint)
            {
                _state.NextPointId++;
                OnStateUpdate?.Invoke(_state);
                justClicked.SetPassed(0.2f);


                if (_nextPoint != _pointsInOrderToClick.First())
                {
                    // Strokes appear in order, so the first hidden stroke is the one ending at the
                    // clicked point.
                    GameObject needToShowGO = _strokesInOrderToAppear.First(go => !go.activeSelf);
                    needToShowGO.GetComponent<Image>().color = new Color(1, 1, 1, 0);

                    needToShowGO.SetActive(true);
                    needToShowGO.GetComponent<Image>().DOFade(1, 0.2f);
                }

                if (justClicked == _pointsInOrderToClick.Last())
                {
                    _isWon = true;
                    OnStageCompleted();
                }
                else
                {
                    // The next expected point is the first one in order that is not yet passed.
                    _nextPoint = _pointsInOrderToClick.First(p => p.IsPassed == false);
                }
            }
            else
            {
                OnStageFailed?.Invoke();
            }
        }
    }
}
