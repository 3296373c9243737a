/*
 * Moves an object in a straight line from a start to an end local position at constant speed and
 * destroys it on arrival. A caller can also fade it out and destroy it early. Start places the
 * object, derives the speed and starts the Falling coroutine. RemoveCircle stops that coroutine
 * before fading, so the arrival path no longer runs once removal has begun.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MG.Settingtrap
{
    public class MgSettingtrapFallingObject : MonoBehaviour
    {
        [SerializeField]
        private Vector2 _startPosition;
        [SerializeField]
        private Vector2 _endPosition;
        [SerializeField]
        private float _duration;
        [SerializeField]
        private float _distanceFromStartToBecomeRemovable;

        private Coroutine _fallingCoroutine;

        private float _speed;

        private void Start()
        {
            transform.localPosition = _startPosition;
            // The speed is chosen so the trip takes _duration seconds: a 300-unit path with a 2 s
            // duration gives 150 units per second.
            _speed = Vector2.Distance(_startPosition, _endPosition) / _duration;
            _fallingCoroutine = StartCoroutine(Falling());
        }

        private IEnumerator Falling()
        {
            while(!DragDropHelpMethods.AreVectorsEqual(transform.localPosition, _endPosition))
            {
                // MoveTowards clamps each step at the end point, so the last frame lands on it
                // rather than past it.
                transform.localPosition = Vector2.MoveTowards(transform.localPosition, _endPosition, _speed * Time.deltaTime);
                yield return null;
            }
            Destroy(gameObject);
            _fallingCoroutine = null;
        }

        public void RemoveCircle(float fadeDuration)
        {
            if (_fallingCoroutine != null)
            {
                StopCoroutine(_fallingCoroutine);
                _fallingCoroutine = null;
            }
            // Needs a CanvasGroup on the same object; the tween drives its alpha to zero and then
            // destroys the object.
            var canvasGroup = GetComponent<CanvasGroup>();
            canvasGroup.DOFade(0, fadeDuration).OnComplete(() =>
            {
                Destroy(gameObject);
            });
        }

        public bool IsReadyToRemove()
        {
            // Measured from the start point, so the object becomes removable once it has travelled
            // at least the configured distance.
            return Vector2.Distance(_startPosition, transform.localPosition) >= _distanceFromStartToBecomeRemovable;
        }
    }
}
