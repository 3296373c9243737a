/*
 * Moves a UI object back and forth along a list of scene points with DOTween, at constant speed,
 * pausing at the path ends. Start places it on the first point and tweens toward the second. Each
 * finished tween starts a wait coroutine, which picks the next index from _direction and starts
 * the next tween. Stop kills whichever of the two is pending, so _waitcoroutine and _moveTween
 * always refer to the current step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using MG.Base;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace MG.Runaway
{
    [RequireComponent(typeof(CanvasGroup))]
    public class MgRunawayEnemy : MonoBehaviour
    {
        [SerializeField] private Transform[] _points;
        [SerializeField] private int _speed = 500;
        [SerializeField] private bool _isWayLooped;
        [SerializeField] private float _delayInEnd = 2;
        
        private bool _direction = true;
        
        private Coroutine _waitcoroutine;
        private Tween _moveTween;
        private TweenParams _tParms = new TweenParams().SetEase(Ease.Linear);

        public void Start()
        {
            transform.position = _points[0].position;
            MoveToPoint(1);;
        }

        public void Stop()
        {
            if(_waitcoroutine != null) StopCoroutine(_waitcoroutine);
            _moveTween.Kill();
        }

        private void MoveToPoint(int pointId)
        {
            if (pointId >= _points.Length)
            {
                pointId = 0;
            }
            
            Vector2 destination = _points[pointId].position;
            // Duration is distance over speed, so _speed is in world units per second: a 1000-unit
            // leg at 500 takes 2 s.
            var time = Vector2.Distance(transform.position, destination) / _speed;
            _moveTween = transform.DOMove(destination, time).SetAs(_tParms)
                .OnComplete(()  => _waitcoroutine = StartCoroutine(WaitCoroutine(pointId)));
        }

        private IEnumerator WaitCoroutine(int pointId)
        {
            // At either end index a non-looped way waits _delayInEnd seconds and then reverses. A
            // looped way keeps moving forward, and MoveToPoint wraps an index past the last point
            // back to 0.
            if (pointId == 0 || pointId == _points.Length - 1)
            {
                if (!_isWayLooped)
                {
                    yield return new WaitForSeconds(_delayInEnd);
                    _direction = !_direction;
                }
            }

            MoveToPoint(_direction ? pointId + 1 : pointId - 1);
            yield return null;

        }
    }
}
