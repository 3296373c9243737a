/*
 * Moves an indicator back and forth between its start and a target until stopped, then tweens it
 * home. Callers judge a press by how close the indicator is to its parent's origin.
 */
using DG.Tweening;
using UnityEngine;

namespace MG.FightWithRaccoon
{
    public class MgFightWithRaccoonArrow : MonoBehaviour
    {
        [SerializeField] private Transform _target;

        private Vector2 _initialPosition;
        private Tween _moveTween;
        
        /// <summary>
        /// Measures local position against the parent's origin: at 15 units from it, a limit of 20
        /// counts as in the zone.
        /// </summary>
        public bool IsInZone(float maxCorrectZoneDistance)
        {
            return Vector3.Distance(transform.localPosition, Vector2.zero) < maxCorrectZoneDistance;
        }
        
        private void Awake()
        {
            // Stored as a world position, because both DOMove calls below work in world space.
            _initialPosition = transform.position;
        }

        public void StartMovement(float tweenTime)
        {
            // Loops -1 means endless: linear from start to target and back, until StopMovement
            // kills it.
            _moveTween = transform.DOMove(_target.position, tweenTime)
                                  .SetEase(Ease.Linear)
                                  .SetLoops(-1, LoopType.Yoyo);
        }

        public void StopMovement(float tweenTime)
        {
            _moveTween.Kill();
            ReturnToInitialPosition(tweenTime);
        }

        private void ReturnToInitialPosition(float tweenTime)
        {
            transform.DOMove(_initialPosition, tweenTime);
        }
    }
}
