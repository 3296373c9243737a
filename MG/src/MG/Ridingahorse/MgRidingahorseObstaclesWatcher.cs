/*
 * Compares rock, mosquito and fence colliders with a character collider once per frame. It raises
 * OnIntersect when their bounds overlap, and OnVisible the first time a non-rock obstacle's x
 * falls below half the screen width. StartCheckInteractions builds the obstacle list, tagging each
 * collider by its group, and starts the polling coroutine; StopCheckInteractions stops it. Start
 * sets the visibility threshold, so it must run before checking begins.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MG.Ridingahorse
{
    public class MgRidingahorseObstaclesWatcher : MonoBehaviour
    {
        [SerializeField] private Collider2D[] _rocks;
        [SerializeField] private Collider2D[] _mosquitos;
        [SerializeField] private Collider2D[] _fences;

        private float _visibleDistance;
        private Collider2D _character;
        private Coroutine _coroutine;
        private List<Obstacle> _obstacles;

        public event Action<OBSTACLESTYPE> OnIntersect;
        public event Action<OBSTACLESTYPE> OnVisible;

        public void Start() {
            // Integer division: a width of 1921 gives 960.
            _visibleDistance = Screen.width / 2;
        }

        public void StartCheckInteractions(Collider2D character)
        {
            _character = character;
            // Each group's index i is cast to OBSTACLESTYPE, so this order must match that enum's
            // values.
            var array = new Collider2D[][] { _rocks, _mosquitos, _fences };
            _obstacles = new List<Obstacle>();
            for (int i = 0; i < array.Length; i++) {
                for (int j = 0; j < array[i].Length; j++) {
                    Obstacle obstacle = new Obstacle();
                    obstacle.Type = (OBSTACLESTYPE)i;
                    obstacle.Collider = array[i][j];
                    _obstacles.Add(obstacle);
                }
            }
            _coroutine = StartCoroutine(CheckInteractions());
        }

        public void StopCheckInteractions()
        {
            StopCoroutine(_coroutine);
        }

        private IEnumerator CheckInteractions()
        {
            while (true) {
                for (int i = 0; i < _obstacles.Count; i++) {
                    var obstacle = _obstacles[i];
                    var collider = obstacle.Collider;
                    var type = obstacle.Type;
                    if(collider.bounds.Intersects(_character.bounds)) {
                        OnIntersect(type);
                        // Removing the obstacle makes OnIntersect fire once per obstacle; i--
                        // keeps the element that slides into slot i from being skipped.
                        _obstacles.Remove(obstacle);
                        i--;
                    }

                    // Rocks never raise OnVisible, and WasVisible limits the event to once per
                    // obstacle.
                    if(collider.transform.position.x < _visibleDistance && type != OBSTACLESTYPE.ROCK && !obstacle.WasVisible) {
                        obstacle.WasVisible = true;
                        OnVisible(type);
                    }
                    
                }
                yield return null;
            }
        }

        /// <summary>
        /// A class rather than a struct, so setting WasVisible through the local variable updates
        /// the element stored in the list.
        /// </summary>
        public class Obstacle
        {
            public OBSTACLESTYPE Type;
            public Collider2D Collider;
            public bool WasVisible;
        }
    }
}
