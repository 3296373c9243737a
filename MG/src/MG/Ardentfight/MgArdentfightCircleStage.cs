/*
 * Spawns circles around an inner target, one every _spawnDelay seconds, and tracks progress as a
 * row of scale images. Each good circle that reaches the center lights the next scale. Spawning
 * stops once every scale is lit, and the stage then raises OnCircleStageCompleted. Every pass is
 * forwarded through OnCirclePassed with its good/bad flag so the parent stage can react;
 * StopCircles halts spawning and clears every live circle. _currentState is only changed by
 * SetState and by good passes, so a restart through StartCircles keeps the progress.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace MG.Ardentfight
{
    public class MgArdentfightCircleStage : MonoBehaviour
    {
        [SerializeField] private GameObject _innerCircle;
        [SerializeField] private float _spawnDelay;
        [SerializeField] private float _maxRadius;
        [SerializeField] private Image[] _scales;
        
        [Header("good circles in Set circles must be in begin of list")]
        [SerializeField] private MgArdentfightCircle[] _setCircles;
        [SerializeField] private int _goodCirclesPercent;
        [SerializeField] private int _goodCirclesCount;         //good/common x/y
        
        private List<MgArdentfightCircle> _currentCircles;
        /// <summary>
        /// The number of lit scales, from 0 to _scales.Length. At _scales.Length the spawn loop
        /// ends.
        /// </summary>
        private int _currentState;

        private Coroutine _spawnCoroutine;
        
        public event Action OnCircleStageCompleted;
        public event Action<bool> OnCirclePassed;


        /// <summary>
        /// Fades in the first `state` scales and fades out the rest. For example, with 5 scales,
        /// state 2 shows scales 0 and 1 and hides 2 to 4. A duration of 0 gives an instant restore.
        /// </summary>
        public void SetState(int state, float duration)
        {
            _currentState = state;

            for (int i = 0; i < _scales.Length; i++)
            {
                int alpha = i < _currentState ? 1 : 0;
                _scales[i].DOFade(alpha, duration);
            }
        }

        public void StartCircles()
        {
            _currentCircles = new List<MgArdentfightCircle>();
            _spawnCoroutine = StartCoroutine(SpawnCircles());
        }

        

        private IEnumerator SpawnCircles()
        {
            // The condition is checked after each delay, so completion is raised up to _spawnDelay
            // seconds after the last scale lights.
            while (_currentState < _scales.Length)
            {
                // The normalized random vector puts the spawn on a circle of radius _maxRadius, so
                // each circle starts the same distance from the origin.
                var randomPosition = UnityEngine.Random.insideUnitCircle.normalized * _maxRadius;
                var circle = Instantiate(_setCircles[CustomRandom()], randomPosition, Quaternion.identity, transform);
                circle.InnerCircle = _innerCircle;
                _currentCircles.Add(circle);
                circle.OnCirclePassed += CirclePassed;
                // Tapped circles drop out of the list so StopCircles does not touch destroyed
                // objects.
                circle.OnCircleRemove += (c) => { _currentCircles.Remove(c); };
                yield return new WaitForSeconds(_spawnDelay);
            }

            OnCircleStageCompleted?.Invoke();
        }

        public void StopCircles()
        {
            // DestroyThis does not raise OnCircleRemove, so each circle is also removed from the
            // list here to keep the loop ending.
            StopCoroutine(_spawnCoroutine);
            while (_currentCircles.Count > 0)
            {
                _currentCircles[0].DestroyThis();
                _currentCircles.RemoveAt(0);
            }
        }

        private void CirclePassed(MgArdentfightCircle circle, bool isGood)
        {
            _currentCircles.Remove(circle);
            
            if (isGood)
            {
                // _currentState can grow past the last index when good circles still in flight
                // arrive after the last scale is lit. This guard skips the fade for those.
                if (_currentState < _scales.Length)
                {
                    _scales[_currentState].DOFade(1, .4f);
                }
                _currentState++;
            }
            
            OnCirclePassed?.Invoke(isGood);
        }

        /// <summary>
        /// Chooses a good prefab about _goodCirclesPercent percent of the time. The int Range
        /// excludes its upper bound, so each group's end index is passed as that bound.
        /// </summary>
        private int CustomRandom()
        {
            // Range(0, 100) rolls 0 to 99. With _goodCirclesPercent 30, rolls 0 to 30 (31 of 100)
            // pick from the first _goodCirclesCount prefabs, and rolls 31 to 99 pick from the
            // rest.
            if (UnityEngine.Random.Range(0, 100) > _goodCirclesPercent)
            {
                return UnityEngine.Random.Range(_goodCirclesCount, _setCircles.Length);
            }

            return UnityEngine.Random.Range(0, _goodCirclesCount);
        }
    }
}
