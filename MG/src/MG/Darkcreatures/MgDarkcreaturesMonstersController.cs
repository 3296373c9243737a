/*
 * Spawns monsters at this object's position at a fixed interval, each aimed at a random end point.
 * Every frame it destroys any monster whose collider overlaps the draggable's box while its
 * distance from this object lies inside a band. Passes and kills are reported through two events.
 * StartMonsters must be called first, because it creates the list and stores the collider that
 * both coroutines use. ReturnMonsters and StopMonsters end both coroutines: ReturnMonsters sends
 * the monsters back and calls its callback once every listed monster is gone, while StopMonsters
 * fades them out at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MG.Darkcreatures
{
    public class MgDarkcreaturesMonstersController : MonoBehaviour
    {
        [SerializeField] private MgDarkcreaturesMonster[] _monsterPrefabs;
        [SerializeField] private Transform[] _endPositions;
        [SerializeField] private float _spawnDelay;
        [SerializeField] private float _speedOfMonsters;
        /// <summary>
        /// Both limits are measured from this object's position and compared strictly.
        /// </summary>
        [SerializeField] private float _minDistanceToDestroyable;
        [SerializeField] private float _maxDistanceToDestroyable;
        [SerializeField] private ParticleSystem _explosionParticle;
        [SerializeField] private AudioClip _onKillMonsterSound;

        private BoxCollider2D _dragable;
        /// <summary>
        /// Holds the monsters still in play; a monster leaves the list when it passes or is
        /// destroyed.
        /// </summary>
        private List<MgDarkcreaturesMonster> _currentMonsters;
        public event Action OnMonsterPassed;
        public event Action OnMonsterDestroy;
        private Coroutine _spawnCoroutine;
        private Coroutine _checkIntersectionsCoroutine;

        public void StartMonsters(BoxCollider2D dragable)
        {
            _dragable = dragable;
            // Each call starts a fresh list, so monsters from an earlier list are no longer
            // checked.
            _currentMonsters = new List<MgDarkcreaturesMonster>();

            _spawnCoroutine = StartCoroutine(SpawnMonsters());
            _checkIntersectionsCoroutine = StartCoroutine(CheckInteractions());
        }

        private IEnumerator SpawnMonsters()
        {
            while (true)
            {
                Vector2 startPos = transform.position;
                Vector2 endPos = _endPositions[UnityEngine.Random.Range(0, _endPositions.Length)].position;

                // Each monster is created as a child of this object at its position; EndPosition
                // and Speed are assigned before its Start reads them.
                MgDarkcreaturesMonster monster = Instantiate(_monsterPrefabs[UnityEngine.Random.Range(0, _monsterPrefabs.Length)], startPos, Quaternion.identity, transform);
                monster.EndPosition = endPos;
                monster.Speed = _speedOfMonsters;
                _currentMonsters.Add(monster);
                monster.OnMonsterPassed += MonsterPass;

                yield return new WaitForSeconds(_spawnDelay);
            }
        }

        private IEnumerator CheckInteractions()
        {
            while (true)
            {
                // The list can shrink inside this loop. For example, after removing index 2 of 5,
                // the item that was at index 3 moves to 2, and i-- makes the loop check index 2
                // again instead of skipping that item.
                for (int i = 0; i < _currentMonsters.Count; i++)
                {
                    var monster = _currentMonsters[i];
                    var monsterCollider = monster.GetComponent<BoxCollider2D>();

                    var distance = (monster.transform.position - transform.position).magnitude;

                    // All three checks must hold. For example, with limits of 100 and 400, an
                    // overlapping monster at distance 250 is destroyed, but one at 450 is not.
                    if (monsterCollider.bounds.Intersects(_dragable.bounds) && distance < _maxDistanceToDestroyable && distance > _minDistanceToDestroyable)
                    {
                        MonsterDestroy(monster);
                        i--;
                    }
                }

                yield return null;
            }
        }

        private void MonsterPass(MgDarkcreaturesMonster monster)
        {
            // The monster is removed before the event fires, so handlers see the list without it.
            _currentMonsters.Remove(monster);
            OnMonsterPassed?.Invoke();
        }

        private void MonsterDestroy(MgDarkcreaturesMonster monster)
        {
            if (_explosionParticle != null)
            {
                // The explosion is parented to this object and then moved to the monster's world
                // position.
                Instantiate(_explosionParticle, transform).transform.position = monster.transform.position;
            }

            if (_onKillMonsterSound != null)
            {
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(_onKillMonsterSound, false, 1, 1);
            }

            // The monster is removed from the list right away, even though its fade takes 0.2
            // seconds more.
            _currentMonsters.Remove(monster);
            monster.DestroyThis();
            OnMonsterDestroy?.Invoke();
        }

        public void ReturnMonsters(Action OnComplete)
        {
            if (_spawnCoroutine != null)
            {
                StopCoroutine(_spawnCoroutine);
            }
            if (_checkIntersectionsCoroutine != null)
            {
                StopCoroutine(_checkIntersectionsCoroutine);
            }
            // Returning monsters stay in the list; each one destroys itself when its return tween
            // ends.
            foreach (var monster in _currentMonsters)
            {
                monster.ReturnMonster();
            }
            StartCoroutine(CheckAllMonstersDestroyed(OnComplete));
        }


        private IEnumerator CheckAllMonstersDestroyed(Action OnComplete)
        {
            // Unity's overloaded != treats destroyed objects as null, so this waits until every
            // listed monster has been destroyed; an empty list passes at once.
            while (!IsAllDestroyed())
            {
                yield return null;
            }
            for (int i = 0; i < _currentMonsters.Count; i++)
            {
                _currentMonsters.RemoveAt(0);
            }
            OnComplete?.Invoke();
        }

        private bool IsAllDestroyed()
        {
            bool result = true;
            foreach (var monster in _currentMonsters)
            {
                if (monster != null)
                {
                    result = false;
                }
            }
            return result;
        }

        public void StopMonsters()
        {
            if (_spawnCoroutine != null)
            {
                StopCoroutine(_spawnCoroutine);
            }
            if (_checkIntersectionsCoroutine != null)
            {
                StopCoroutine(_checkIntersectionsCoroutine);
            }
            // The step does i-- and then i++, so i stays 0 and each pass handles and removes the
            // head until the list is empty.
            for (int i = 0; i < _currentMonsters.Count; i--, i++)
            {
                // The null check skips entries whose objects have already been destroyed.
                if (_currentMonsters[i] != null)
                    _currentMonsters[i].DestroyThis();
                _currentMonsters.RemoveAt(0);
            }
        }
    }

}
