/*
 * Runs the Runaway stage: the character walks from tree to tree along waypoint paths while enemies
 * patrol, and reaching the last tree wins. Trees are nodes and each TreeRelation is an edge
 * between two tree indices, with waypoints ordered from the first id to the second and reversed
 * for the opposite direction. A click on a neighbouring tree locks input, tweens the character
 * along the path, leaves alternating footprints and polls enemy distances; OnAnimationEnd then
 * commits the move or, after enemy contact, snaps the character back. The shared _isAnimating flag
 * links these parts: clearing it stops the tween chain and marks the move as failed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using MG.Base;
using UnityEngine;
using UnityEngine.UI;

namespace MG.Runaway
{
    public class MgRunawayStage : AMgStageController<MgRunawayStage.State>
    {
        public class State : IMgStageState
        {
            /// <summary>
            /// Index into _trees of the tree the character stands at.
            /// </summary>
            public int CurrentTree;
        }

        [SerializeField] private MgRunawayTree[] _trees;

        [Serializable]
        private class TreeRelation
        {
            /// <summary>
            /// The two tree indices this path joins; Waypoints lead from TreeIds[0] toward
            /// TreeIds[1].
            /// </summary>
            public int[] TreeIds = new int[2];
            public Transform[] Waypoints;
        }

        [SerializeField] private TreeRelation[] _relations;

        [SerializeField] private Transform _character;
        /// <summary>
        /// Movement speed in world units per second; each tween's duration is the segment length
        /// divided by this times the speed-up factor.
        /// </summary>
        [SerializeField] private int _characterSpeed;

        [SerializeField] private MgRunawayEnemy[] _enemies;
        [SerializeField] private float _dangerousDistance;
        [SerializeField] private Image[] _steps = new Image[2];

        [SerializeField] private CanvasGroup _canvasGroup;

        [SerializeField] private AudioClip _clickSound;
        [SerializeField] private AudioClip _stepsSound;
        [SerializeField] private AudioClip _failSound;
        [SerializeField] private AudioClip _enterToTreeSound;
        

        private Coroutine _checkIntersectionsCoroutine;
        private Coroutine _stepsCoroutine;

        private bool _isAnimating;
        /// <summary>
        /// Direction of the segment being walked, used by GoSteps to orient and offset footprints.
        /// </summary>
        private Vector2 _currentVector;

        private bool _isCurrentStepLeft = true;
        private List<Image> _spawnedSteps = new List<Image>();

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed = () => { };

        public override IMgStageState GetDefaultState()
        {
            return new State()
            {
                CurrentTree = 0
            };
        }

        public override void UpdateState(State state)
        {
            _state = state;

            SetInput(_state.CurrentTree);

            // Highlights only the current tree and places the character on it by copying the
            // tree's local position.
            for (int i = 0; i < _trees.Length; i++)
            {
                var tree = _trees[i];
                if (state.CurrentTree == i)
                {
                    tree.SetActive(true);
                    _character.localPosition = tree.transform.localPosition;
                }
                else
                {
                    tree.SetActive(false);
                }
            }
        }

        public override void Init()
        {
            foreach (var tree in _trees)
            {
                tree.OnClick += OnTreeClick;
            }
        }

        public override bool CheckWin()
        {
            // Winning means standing on the tree with the highest index.
            return _state.CurrentTree == _trees.Length - 1;
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete = null)
        {
            _canvasGroup.DOFade((isVisible ? 1 : 0), 0.5f).OnComplete(() =>
            {
                onComplete?.Invoke();
            });
        }

        public override IEnumerator Skip(bool isChained)
        {
            // Skip locks input, stops and hides the enemies and starts no intersection check, so
            // enemies do not interrupt the automatic walk.
            LockController.Instance.Lock(this);

            foreach (var enemy in _enemies)
            {
                enemy.Stop();
                enemy.GetComponent<CanvasGroup>().DOFade(0, 0.2f);
            }

            _stepsCoroutine = StartCoroutine(GoSteps(0.1f));

            while (!CheckWin())
            {
                Transform[] waypointsOfCurrentTreeToNext = new Transform[0];
                int nextId = 0;

                int maxValue = 0;
                // Picks the neighbour with the largest forward jump from the current tree.
                // Example: at tree 0 with relations {0,1}, {3,0} and {0,2}, the jumps are 1, 3 and
                // 2, so tree 3 is chosen and the {3,0} waypoints are reversed.
                foreach (var tr in _relations)
                {
                    if (tr.TreeIds[0] == _state.CurrentTree && tr.TreeIds[1] > tr.TreeIds[0] &&
                        tr.TreeIds[1] - tr.TreeIds[0] > maxValue)
                    {
                        nextId = tr.TreeIds[1];
                        waypointsOfCurrentTreeToNext = tr.Waypoints;
                        maxValue = tr.TreeIds[1] - tr.TreeIds[0];
                    }

                    if (tr.TreeIds[1] == _state.CurrentTree && tr.TreeIds[0] > tr.TreeIds[1] &&
                        tr.TreeIds[0] - tr.TreeIds[1] > maxValue)
                    {
                        nextId = tr.TreeIds[0];
                        waypointsOfCurrentTreeToNext = new Transform[tr.Waypoints.Length];

                        Array.Copy(tr.Waypoints, waypointsOfCurrentTreeToNext, tr.Waypoints.Length);
                        Array.Reverse(waypointsOfCurrentTreeToNext);
                        maxValue = tr.TreeIds[0] - tr.TreeIds[1];
                    }
                }

                // The flag must be true before CharacterMoveTo, which otherwise completes at once;
                // the move runs at double speed and the loop waits until its callback commits the
                // next tree.
                _isAnimating = true;
                CharacterMoveTo(waypointsOfCurrentTreeToNext, 0, () =>
                {
                    _state.CurrentTree = nextId;
                    _isAnimating = false;
                }, 2f);
                
                yield return new WaitWhile(() => _isAnimating);
            }

            // _stepsCoroutine holds the latest link of the GoSteps chain, so stopping it ends the
            // footprints.
            if (_stepsCoroutine != null)
                StopCoroutine(_stepsCoroutine);

            LockController.Instance.UnLock(this);
            OnStageCompleted?.Invoke();
        }

        private void OnTreeClick(MgRunawayTree tree)
        {
            if (_clickSound != null)
            {
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(_clickSound);
            }

            // Fades the current tree's highlight before walking; OnAnimationEnd highlights
            // whichever tree the character ends at.
            _trees[_state.CurrentTree].SetActive(false);
            AnimCharacter(Array.IndexOf(_trees, tree));
        }

        private void AnimCharacter(int id)
        {
            LockController.Instance.Lock(this);

            Transform[] waypoints = new Transform[0];
            // Uses the first relation joining the two trees, reversing its waypoints when it is
            // stored from the clicked tree toward the current one.
            for (int i = 0; i < _relations.Length; i++)
            {
                var tr = _relations[i];
                if (_state.CurrentTree == tr.TreeIds[0] && id == tr.TreeIds[1])
                {
                    waypoints = tr.Waypoints;
                    break;
                }

                if (_state.CurrentTree == tr.TreeIds[1] && id == tr.TreeIds[0])
                {
                    waypoints = new Transform[tr.Waypoints.Length];

                    Array.Copy(tr.Waypoints, waypoints, tr.Waypoints.Length);
                    Array.Reverse(waypoints);
                    break;
                }
            }

            if (waypoints.Length > 0)
            {
                // Starts the enemy check, a looping step sound, the movement and the footprints
                // together; OnAnimationEnd stops the sound and both coroutines.
                _isAnimating = true;
                _checkIntersectionsCoroutine = StartCoroutine(CheckIntersections());

                if (_stepsSound != null)
                {
                    StaticInstance<AudioSystem>.Instance.PlayEffectSound(_stepsSound, true);
                }
                CharacterMoveTo(waypoints, 0, () => { OnAnimationEnd(id); });
                _stepsCoroutine = StartCoroutine(GoSteps());
            }
            else
            {
                Debug.LogWarning("relation to this tree not exist");
            }
        }


        /// <summary>
        /// Tweens linearly to waypoints[id], then calls itself for the next index and invokes
        /// OnComplete after the last one. Example: a 300-unit segment at speed 100 with speedup 2
        /// takes 1.5 seconds. If _isAnimating is cleared mid-segment, OnUpdate invokes OnComplete
        /// and kills the tween, so the chain stops where the character stands.
        /// </summary>
        private void CharacterMoveTo(Transform[] waypoints, int id, Action OnComplete, float speedup = 1f)
        {
            if (!_isAnimating)
            {
                OnComplete?.Invoke();
                return;
            }

            Tween tween = null;
            Transform nextWisPoints = waypoints[id];
            _currentVector = nextWisPoints.position - _character.position;
            tween = _character.DOMove(nextWisPoints.position, _currentVector.magnitude / (_characterSpeed * speedup)).SetAs(
                new TweenParams()
                    .SetEase(Ease.Linear)).OnUpdate(() =>
            {
                if (!_isAnimating)
                {
                    OnComplete?.Invoke();
                    tween.Kill();
                }
            }).OnComplete(() =>
            {
                if (id + 1 < waypoints.Length)
                {
                    CharacterMoveTo(waypoints, id + 1, OnComplete, speedup);
                }
                else
                {
                    OnComplete?.Invoke();
                }
            });
        }

        private IEnumerator GoSteps(float timeBetween = 0.2f)
        {
            yield return new WaitForSeconds(timeBetween);
            // Each footprint sits 10 units to one side of the walking direction, alternating sides
            // and images, and is rotated so its up axis points along the movement.
            Vector3 offset = _isCurrentStepLeft
                ? (Vector2.Perpendicular(_currentVector).normalized * 10)
                : -(Vector2.Perpendicular(_currentVector).normalized * 10);
            Vector3 position = _character.position + offset;
            Quaternion rotation = Quaternion.FromToRotation(Vector3.up, _currentVector);
            var step = Instantiate(_steps[_isCurrentStepLeft ? 0 : 1], position, rotation, transform);

            // Fades in, fades out, then destroys itself, so each spawned footprint is removed
            // after its fade-out.
            step.DOFade(1, 0.4f).OnComplete(() => { step.DOFade(0, 0.4f).OnComplete(() => { Destroy(step.gameObject); }); });

            _isCurrentStepLeft = !_isCurrentStepLeft;
            // Restarts itself and stores the new handle, so stopping _stepsCoroutine stops the
            // running link.
            _stepsCoroutine = StartCoroutine(GoSteps(0.2f));
        }

        private IEnumerator CheckIntersections()
        {
            // Checked once per frame while moving; the first enemy closer than _dangerousDistance
            // plays the fail sound and clears _isAnimating, which halts the tween and marks the
            // move as failed.
            while (_isAnimating)
            {
                for (int i = 0; i < _enemies.Length; i++)
                {
                    if (Vector2.Distance(_character.position, _enemies[i].transform.position) < _dangerousDistance)
                    {
                        Debug.Log("intersection");
                        if (_failSound != null)
                        {
                            StaticInstance<AudioSystem>.Instance.PlayEffectSound(_failSound);
                        }
                        _isAnimating = false;
                        yield break;
                    }
                }

                yield return null;
            }
        }

        private void OnAnimationEnd(int id)
        {
            Debug.Log("end");
            LockController.Instance.UnLock(this);
            // _isAnimating still being true means the walk finished without enemy contact, so only
            // then is the new tree committed, announced and checked for a win.
            if (_isAnimating)
            {
                _isAnimating = false;
                _state.CurrentTree = id;
                OnStateUpdate?.Invoke(_state);
                
                if (_enterToTreeSound != null)
                {
                    StaticInstance<AudioSystem>.Instance.PlayEffectSound(_enterToTreeSound);
                }

                if (CheckWin())
                {
                    OnStageCompleted?.Invoke();
                }
            }

            if (_stepsCoroutine != null)
                StopCoroutine(_stepsCoroutine);

            if (_checkIntersectionsCoroutine != null)
                StopCoroutine(_checkIntersectionsCoroutine);

            if (_stepsSound != null)
            {
                StaticInstance<AudioSystem>.Instance.StopEffect(_stepsSound);
            }

            // Snaps to the current tree, which is the new tree after success or the starting tree
            // after enemy contact.
            _character.position = _trees[_state.CurrentTree].transform.position;
            _trees[_state.CurrentTree].SetActive(true);

            SetInput(_state.CurrentTree);
        }

        /// <summary>
        /// Only trees joined to tree id by a relation receive raycasts, so only neighbours can be
        /// clicked. Example: with relations {0,1} and {1,3}, standing on tree 1 enables trees 0 and
        /// 3.
        /// </summary>
        private void SetInput(int id)
        {
            foreach (var tree in _trees)
            {
                tree.GetComponent<Image>().raycastTarget = false;
            }

            for (int i = 0; i < _relations.Length; i++)
            {
                var tr = _relations[i];
                if (tr.TreeIds[0] == id)
                {
                    _trees[tr.TreeIds[1]].GetComponent<Image>().raycastTarget = true;
                }
                else if (tr.TreeIds[1] == id)
                {
                    _trees[tr.TreeIds[0]].GetComponent<Image>().raycastTarget = true;
                }
            }
        }
    }
}
