/*
 * Runs one fish-maze puzzle stage. The player turns the whole maze or single obstacles with
 * buttons, and gravity moves the fish; the stage is won once the fish has picked up the
 * collectible and then touched the exit. Init wires the fish, obstacles and buttons back to this
 * stage, which receives their clicks and collision reports, updates its State and raises
 * OnStateUpdate. Each rotation takes a LockController lock that is released after the motion ends
 * and SaveState has run. UpdateState applies a saved State to the transforms.
 */
using System;
using System.Collections;
using DG.Tweening;
using MG.Base;
using UnityEngine;

namespace MG.Fishmaze
{
    public class MmgFishmazeStage : AMgStageController<MmgFishmazeStage.State>
    {
        /// <summary>
        /// Seconds per maze quarter turn, also used for the reset tween.
        /// </summary>
        private const float MAZE_ROTATION_TIME = 1f;

        private ZoneControllerBase _parentZone;

        [SerializeField]
        private Transform _maze;
        [SerializeField]
        private MmgFishmazeFishController _fish;
        [SerializeField]
        private MmgFishmazeObstaclesController[] _obstacles;
        /// <summary>
        /// Start angles are read by obstacle index, so there must be at least as many entries as in
        /// _obstacles.
        /// </summary>
        [SerializeField]
        private int[] _startObstaclesAngles;
        [SerializeField]
        private Collider2D _exit;
        [SerializeField]
        private Collider2D _collectible;
        [SerializeField]
        private Vector2 _startPlayerPosition;
        [SerializeField]
        private Vector2 _winPlayerPosition;
        [SerializeField]
        private Vector2 _startCollectiblePosition;
        [SerializeField, Header("Rotation Buttons")]
        private MmgFishmazeButton[] _obstaclesButtons;
        [SerializeField]
        private MmgFishmazeButton _mazeButtonUp;
        [SerializeField]
        private MmgFishmazeButton _mazeButtonDown;

        [SerializeField, Header("Sounds")]
        private AudioClip _fishStartsMovingSound;
        [SerializeField]
        private AudioClip _fishStopsSound;
        [SerializeField]
        private AudioClip _goalCollectSound;
        [SerializeField]
        private AudioClip _mazeRotationLeftSound;
        [SerializeField]
        private AudioClip _mazeRotationRightSound;
        [SerializeField]
        private AudioClip[] _obstaclesRotationSounds;

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed = () => { };

        /// <summary>
        /// Freezes the fish while the parent zone closes so it does not fall; OnOpen lets it move
        /// again.
        /// </summary>
        private void OnPreclose()
        {
            _fish.ChangeMovability(false);
        }

        private void OnOpen()
        {
            _fish.ChangeMovability(true);
        }

        public override void Init()
        {
            // Inactive parents are included in the search. If no zone is found, UpdateState frees
            // the fish directly instead.
            _parentZone = GetComponentInParent<ZoneControllerBase>(true);
            if (_parentZone != null)
            {
                _parentZone.OnPreClose.AddListener(OnPreclose);
                _parentZone.OnOpen.AddListener(OnOpen);
            }

            _fish.Init(this, _exit, _collectible, _fishStartsMovingSound, _fishStopsSound);
            foreach (var obs in _obstacles)
                obs.Init(this);
            // Maze buttons pass their direction, 1 or -1, as the id. Obstacle buttons pass their
            // array index, which RotateObstacles uses to pick the obstacle, so the two arrays must
            // line up.
            _mazeButtonUp.Init(this, "maze", 1);
            _mazeButtonDown.Init(this, "maze", -1);
            for (int i = 0; i < _obstaclesButtons.Length; i++)
                _obstaclesButtons[i].Init(this, "obstacle", i);
        }

        protected void OnDestroy()
        {
            if (_parentZone != null)
            {
                _parentZone.OnPreClose.RemoveListener(OnPreclose);
                _parentZone.OnOpen.RemoveListener(OnOpen);
            }
        }

        public override IMgStageState GetDefaultState()
        {
            // The default state has nothing collected, the maze at 0, the fish and collectible at
            // their start positions, and the obstacles at their configured start angles.
            var state = new State
            {
                PlayerPosition = new[] { _startPlayerPosition.x, _startPlayerPosition.y },
                MazeAngle = 0,
                CollectiblePosition = new[] { _startCollectiblePosition.x, _startCollectiblePosition.y },

                ObstaclesAngles = new int[_obstacles.Length]
            };

            for (int i = 0; i < _obstacles.Length; i++)
                state.ObstaclesAngles[i] = _startObstaclesAngles[i];

            return state;
        }

        public override void UpdateState(State state)
        {
            _state = state;

            // The fish position is local, while the maze and obstacle angles are set as world
            // Euler angles.
            _fish.transform.localPosition = new Vector2(_state.PlayerPosition[0], _state.PlayerPosition[1]);
            _maze.eulerAngles = new Vector3(0, 0, _state.MazeAngle);

            for (var i = 0; i < _obstacles.Length; i++)
                _obstacles[i].transform.eulerAngles = new Vector3(0, 0, _state.ObstaclesAngles[i]);
            // Re-parents the collectible onto the fish, or back to its start position, to match
            // HasCollected.
            _fish.SetCollectible(_state.HasCollected, _startCollectiblePosition);
            // The buttons stay off when the loaded state is already won.
            SetButtonsRaycast(!CheckWin());

            if (_parentZone == null)
                OnOpen();
        }

        public override IEnumerator Skip(bool isChained)
        {
            // Skip forces a won state at the win position, publishes and applies it, and waits one
            // frame before the completion check.
            _state.HasCollected = true;
            _state.ReachedExit = true;
            _state.PlayerPosition = new[] { _winPlayerPosition.x, _winPlayerPosition.y };
            OnStateUpdate?.Invoke(_state);
            UpdateState(_state);
            yield return null;
            if (CheckWin())
            {
                SetButtonsRaycast(false);
                OnStageCompleted?.Invoke();
            }
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete = null)
        {
            if (!isVisible)
            {
                // Hiding starts the reset animation, and onComplete runs only when it ends;
                // showing completes at once.
                StartCoroutine(Reset(onComplete));
            }
            else
            {
                if (onComplete != null)
                    onComplete();
            }
        }

        private IEnumerator Reset(Action onComplete)
        {
            // The fish is hidden so the turning maze and obstacles cannot move it during the
            // reset.
            _fish.gameObject.SetActive(false);

            if (_maze.eulerAngles.z != 0)
            {
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(_mazeRotationLeftSound);
                var tween = _maze.DOLocalRotate(Vector3.zero, MAZE_ROTATION_TIME).SetUpdate(UpdateType.Fixed).SetEase(Ease.Linear);
                yield return tween.WaitForCompletion();
            }

            for (int i = 0; i < _obstacles.Length; i++)
            {
                if (_obstacles[i].Rb2D.rotation != _startObstaclesAngles[i])
                {
                    PlayObstaclesRotationSound();
                    _obstacles[i].Reset(_startObstaclesAngles[i]);
                }
                // Waits for each obstacle until its body angle equals the start angle exactly; the
                // obstacle's arrival snaps its rotation to the integer target, which ends the
                // wait.
                yield return new WaitWhile(() => _obstacles[i].Rb2D.rotation != _startObstaclesAngles[i]);
            }
            _fish.gameObject.SetActive(true);
            onComplete?.Invoke();
        }

        public void OnButtonClick(string type, int id)
        {
            // Dispatches on the type string given in Init; any other type is ignored.
            if (type == "maze")
            {
                RotateTheMaze(id);
            }
            else if (type == "obstacle")
            {
                RotateObstacles(id);
            }
        }

        public override bool CheckWin()
        {
            return _state.HasCollected && _state.ReachedExit;
        }

        public void ExitReachedWithCollectible()
        {
            // Stores where the fish touched the exit, then completes the stage if the collectible
            // is held too.
            _state.PlayerPosition = new[] { _fish.transform.localPosition.x, _fish.transform.localPosition.y };
            _state.ReachedExit = true;
            OnStateUpdate?.Invoke(_state);
            if (CheckWin())
            {
                SetButtonsRaycast(false);
                OnStageCompleted?.Invoke();
            }
        }

        private void SetButtonsRaycast(bool newValue)
        {
            _mazeButtonUp.SetRaycast(newValue);
            _mazeButtonDown.SetRaycast(newValue);
            for (int i = 0; i < _obstaclesButtons.Length; i++)
                _obstaclesButtons[i].SetRaycast((newValue));
        }

        public void SetGoalCollected()
        {
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(_goalCollectSound);
            _state.HasCollected = true;
            _state.PlayerPosition = new[] { _fish.transform.localPosition.x, _fish.transform.localPosition.y };
            OnStateUpdate?.Invoke(_state);
        }

        public bool IsGoalCollected()
        {
            return _state.HasCollected;
        }

        private void RotateTheMaze(int direction)
        {
            LockController.Instance.Lock(this);
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(direction == 1 ? _mazeRotationLeftSound : _mazeRotationRightSound);
            // The target is the current Z angle plus or minus 90; for example, 270 with direction
            // 1 tweens to 360.
            var rotateBy = _maze.eulerAngles.z + 90 * direction;
            _maze.DOLocalRotate(new Vector3(0, 0, rotateBy), MAZE_ROTATION_TIME).SetUpdate(UpdateType.Fixed).SetEase(Ease.Linear).OnComplete(() =>
            {
                // The lock is held for the whole tween so no other rotation can start; it is
                // released only after the new angles are saved.
                SaveState();
                LockController.Instance.UnLock(this);
            });
        }

        private void RotateObstacles(int obstacleIndex)
        {
            LockController.Instance.Lock(this);
            PlayObstaclesRotationSound();
            // Obstacles always turn with direction -1, one quarter turn; the obstacle's
            // FixedUpdate releases the lock.
            _obstacles[obstacleIndex].Rotate(-1, false);
        }

        private void PlayObstaclesRotationSound()
        {
            // Picks a random clip; with no clips, nothing plays.
            if (_obstaclesRotationSounds.Length > 0 )
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(_obstaclesRotationSounds[UnityEngine.Random.Range(0, _obstaclesRotationSounds.Length)]);
        }

        public void SaveState()
        {
            _state.PlayerPosition = new[] { _fish.transform.localPosition.x, _fish.transform.localPosition.y };
            // The maze angle is rounded to an int, while obstacle angles are truncated by the
            // cast.
            _state.MazeAngle = Mathf.RoundToInt(_maze.eulerAngles.z);
            for (int i = 0; i < _obstacles.Length; i++)
            {
                _state.ObstaclesAngles[i] = (int)_obstacles[i].Rb2D.rotation;
            }
            OnStateUpdate?.Invoke(_state);
        }

        /// <summary>
        /// Progress saved and restored by the stage: flags for the goal and the exit, integer
        /// angles, and positions as float pairs.
        /// </summary>
        public class State : IMgStageState
        {
            public bool HasCollected;
            public bool ReachedExit;
            public int[] ObstaclesAngles;
            public int MazeAngle;
            public float[] PlayerPosition;
            public float[] CollectiblePosition;
        }
    }
}
