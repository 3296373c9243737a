/*
 * Moves an enemy to a random x between two range transforms, plays the attack animation and spawns
 * a projectile at its position, then repeats. StartEnemy launches the loop. StopEnemy, also called
 * on destroy, returns the enemy to idle, stops its coroutines and kills tweens on the transform.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

namespace MG.Trespasser
{
    public class MgTrespasserEnemy : MonoBehaviour
    {
        [SerializeField] private float _movementTime;
        [SerializeField] private Transform _leftRangeTransform;
        [SerializeField] private Transform _rightRangeTransform;
        [SerializeField] private GameObject _setProjectile;
        [SerializeField] private Animator _setAnimator;
        
        [Header("Animation Keys")]
        [SerializeField] private string _winAnimKey;
        [SerializeField] private string _loseAnimKey;

        private IEnumerator MovementRoutine()
        {
            while (true)
            {
                _setAnimator.Play("idle");
                // The range ends are read on each pass, while y and z stay unchanged.
                var xValue = Random.Range(_leftRangeTransform.transform.position.x, _rightRangeTransform.transform.position.x);
                
                // The loop resumes only after the move ends, so one stone is thrown per move.
                yield return transform.DOMove(new Vector3(xValue, transform.position.y, transform.position.z), _movementTime)
                    .SetEase(Ease.InOutSine)
                    .WaitForCompletion();
                
                _setAnimator.Play("attack");
                    ThrowStone();
            }
        }

        private void ThrowStone()
        {
            Instantiate(_setProjectile, transform.position, Quaternion.identity);
        }

        public void StartEnemy()
        {
            StartCoroutine(MovementRoutine());
        }

        public void StopEnemy()
        {
            _setAnimator.Play("idle");
            StopAllCoroutines();
            transform.DOKill();
        }

        public void Win()
        {
            _setAnimator.Play(_loseAnimKey);
        }

        public void Lose()
        {
            _setAnimator.Play(_winAnimKey);
        }

        private void OnDestroy()
        {
            StopEnemy();
        }
    }
}
