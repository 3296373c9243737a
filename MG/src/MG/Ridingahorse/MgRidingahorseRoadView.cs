/*
 * Scrolls a background and a tree layer toward an end marker with linear tweens at a given speed.
 * It updates a progress slider every frame and raises OnFinal when the scroll completes. Start
 * mirrors the marker and records the start position and full distance, which StartRide and
 * ResetRoad both rely on. ResetRoad tweens both layers back at five times the last ride speed.
 */
using DG.Tweening;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace MG.Ridingahorse
{
    public class MgRidingahorseRoadView : MonoBehaviour
    {
        [SerializeField] private Transform _endOfRide;
        [SerializeField] private Transform _background;
        [SerializeField] private Transform _trees;
        [SerializeField] private Slider _progrssBar;
        private float _fullDistance;

        private Sequence _sequence;
        private TweenParams _tParms = new TweenParams().SetEase(Ease.Linear);
        private float _startPosition;
        private float _speed;

        public event Action OnFinal;

        public void Start() {
            // Negating the position mirrors the marker through the world origin, so Start must run
            // only once.
            _endOfRide.position = -_endOfRide.position;
            _startPosition = _background.position.x;
            _fullDistance = Math.Abs(_endOfRide.position.x - _background.position.x);
        }

        public void StartRide(float speed)
        {
            _speed = speed;
            // Duration is distance over speed, e.g. 1000 units at 200 per second gives 5 seconds.
            var time = _fullDistance/ speed;
           _sequence = DOTween.Sequence();
            _sequence.Append(_background.DOMoveX(_endOfRide.position.x, time).SetAs(_tParms));
            // Trees target 1.385 times the marker's x over the same duration, so they move at a
            // different rate from the background.
            _sequence.Join(_trees.DOMoveX(_endOfRide.position.x*1.385f, time).SetAs(_tParms));
            _sequence.OnComplete(() => OnFinal());
            StartCoroutine(MoveProgressBar());
        }

        public void StopRide()
        {
            _sequence.Kill();
        }

        public void ResetRoad(Action OnComplete)
        {
            if(_startPosition == _background.position.x)
            {
                OnComplete();
                return;
            }
            // Uses _speed from the last StartRide, divided down by 5, e.g. 500 units back at speed
            // 100 takes 1 second.
            var time = (Math.Abs(_startPosition - _background.position.x) / _speed) / 5;
            _sequence = DOTween.Sequence();
            _sequence.Append(_background.DOMoveX(_startPosition, time).SetAs(_tParms));
            _sequence.Join(_trees.DOMoveX(_startPosition, time).SetAs(_tParms));
            _sequence.OnComplete(() => OnComplete());

        }

        private IEnumerator MoveProgressBar()
        {
            while (true) {
                // Progress is (full minus remaining) over full: e.g. full 1000 with 250 remaining
                // gives 0.75.
                _progrssBar.value = (_fullDistance - Math.Abs(_endOfRide.position.x - _background.position.x))/_fullDistance;
                yield return null;
            }
        }
    }
}
