/*
 * Tags a scene object with an obstacle type and lets the stage switch its collider and optional
 * unlock animation on or off together.
 */
using System;
using UnityEngine;

namespace MG.PastTwo
{
    public class Obstacle : MonoBehaviour
    {
        [SerializeField] private ObstacleType _type;

        private Collider2D _collider;
        private UnlockAnimatorComponent _animator;

        public ObstacleType Type => _type;

        private void Awake()
        {
            _collider = GetComponent<Collider2D>();
            _animator = GetComponent<UnlockAnimatorComponent>();
        }

        /// <summary>
        /// Relies on Awake having run; missing components are skipped.
        /// </summary>
        public void SetInteractable(bool state)
        {
            if (_collider != null) _collider.enabled = state;
            if (_animator != null) _animator.PlayAnimate(state);
        }
    }
}
