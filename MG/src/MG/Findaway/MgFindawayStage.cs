/*
 * Runs a maze: a player mark steps along a graph of waypoints by following a queued list of
 * directions. In easy mode each added direction runs at once; in hard mode the queue runs on Go.
 * ProcessCommands walks the queue, and CurrentCommand records the last step taken so a saved state
 * can be replayed. A step with no link, or a step into an obstacle, clears the queue and fades the
 * mark back to the first waypoint. Reaching the last waypoint completes the stage. Input handlers
 * are attached in BeginStage and detached in EndStage, and moves run under a LockController lock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using MG.Base;
using UnityEngine;
using Random = UnityEngine.Random;

namespace MG.Findaway
{
    public class MgFindawayStage : AMgStageController<MgFindawayStage.State>
    {
        /// <summary>
        /// Units per second toward the target; MOVE_TOLERANCE is a squared distance, so it stops
        /// within 0.1 units.
        /// </summary>
        private const float MOVE_SPEED = 200f;
        private const float MOVE_TOLERANCE = 0.01f;

        [SerializeField] private CanvasGroup _fader;
        [SerializeField] private CanvasGroup _stageCanvasGroup;

        [SerializeField] private MgFindawayWaypoint[] _waypoints;
        [SerializeField] private MgFindawayObstacle[] _obstacles;
        [SerializeField] private Direction[] _commandsToPlayOnSkip;
        [SerializeField] private CanvasGroup _playerMark;
        [SerializeField] private MgFindawayControlsView _controlsView;
        [SerializeField] private Vector2 _controlsPosition;
        [SerializeField] private AudioClip _playerMoveSfx;
        [SerializeField] private AudioClip _obstacleSfx;
        [SerializeField] private AudioClip _onCompleteSfx;

        private MgFindawayWaypoint _currentWaypoint;

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed = () => { };

        public override void Init()
        {
            _controlsView.Init();
        }

        public override IMgStageState GetDefaultState()
        {
            return new State
            {
                Obstacles = new bool[_obstacles.Length],
                Mode = _controlsView.IsEasyMode ? Mode.Easy : Mode.Hard,
                Commands = new List<Direction>(),
                CurrentCommand = -1
            };
        }

        public override void UpdateState(State state)
        {
            _state = state;

            // Replay in RestoreCommands starts from the first waypoint, so this must be set before
            // it runs.
            _currentWaypoint = _waypoints[0];
            _playerMark.transform.position = _currentWaypoint.transform.position;

            for (int i = 0; i < _obstacles.Length; i++)
            {
                _obstacles[i].SetTriggered(_state.Obstacles[i]);
            }

            RestoreCommands();
            _controlsView.SetMode(_state.Mode == Mode.Easy);
        }

        public override void BeginStage(Action onComplete)
        {
            // Places the controls at the configured x and y, keeping their depth.
            var localPos = _controlsView.transform.localPosition;
            _controlsView.transform.localPosition = new Vector3(_controlsPosition.x, _controlsPosition.y, localPos.z);

            SubscribeControls();
            _controlsView.SetVisible(true);
            _stageCanvasGroup.blocksRaycasts = true;

            base.BeginStage(onComplete);
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            // _fader is an overlay, so showing the stage fades it out (alpha 0), and hiding fades
            // it in.
            _fader.DOFade(isVisible ? 0f : 1f, 0.5f).OnComplete(() => { onComplete?.Invoke(); });
        }

        public override void EndStage(Action onComplete)
        {
            UnsubscribeControls();
            _controlsView.SetVisible(false);
            _stageCanvasGroup.blocksRaycasts = false;

            base.EndStage(onComplete);
        }

        public override bool CheckWin()
        {
            // Won only on the last entry of _waypoints, whatever path led there.
            return _currentWaypoint == _waypoints.Last();
        }

        public override IEnumerator Skip(bool isChained)
        {
            // Outside a chain, the mark first goes back to the start with an empty queue.
            if (!isChained)
            {
                ClearCommands();
                yield return ResetPlayerPosition();
            }

            // After a clear, CurrentCommand is -1, so ProcessCommands runs the scripted list from
            // its first entry.
            _state.Commands = _commandsToPlayOnSkip.ToList();
            OnStateUpdate?.Invoke(_state);

            yield return ProcessCommands();
        }

        private void ClearCommands()
        {
            _controlsView.ClearCommands();
            _state.Commands.Clear();
            _state.CurrentCommand = -1;
            OnStateUpdate?.Invoke(_state);
        }

        private void OnEasyModeToggle(bool isEasyMode)
        {
            // The lock lasts through the reset animation. ClearCommands below runs right away,
            // before that animation finishes.
            LockController.Instance.Lock(this);

            _state.Mode = isEasyMode ? Mode.Easy : Mode.Hard;
            StartCoroutine(CoroutineWithCallback(ResetPlayerPosition(), () => { LockController.Instance.UnLock(this); }));

            ClearCommands();
        }

        private void OnCommandAdd(Direction direction)
        {
            _state.Commands.Add(direction);
            OnStateUpdate?.Invoke(_state);

            // Easy mode runs each step as soon as it is added; hard mode waits for Go.
            if (_state.Mode == Mode.Easy)
            {
                OnGoProcessCommandsClick();
            }
        }

        private void OnGoProcessCommandsClick()
        {
            LockController.Instance.Lock(this);
            StartCoroutine(ProcessCommands(() => LockController.Instance.UnLock(this)));
        }

        private void RestoreCommands()
        {
            // Used when a saved sequence cannot be replayed: it discards the sequence and fades
            // the mark back to the start.
            void ResetPlayer()
            {
                ClearCommands();
                LockController.Instance.Lock(this);
                StartCoroutine(CoroutineWithCallback(ResetPlayerPosition(), () => { LockController.Instance.UnLock(this); }));
            }

            _controlsView.LoadCommands(_state.Commands);

            var position = _playerMark.transform.position;
            // Instantly replays commands 0..CurrentCommand from the first waypoint to rebuild the
            // position. CurrentCommand 2 replays three steps.
            for (int i = 0; i <= _state.CurrentCommand; i++)
            {
                var command = _state.Commands[i];
                var nextPoint = _currentWaypoint.GetNext(command);
                if (nextPoint == null)
                {
                    Debug.LogWarning("Not found next point to restore, something goes wrong!");
                    ResetPlayer();
                    break;
                }

                if (nextPoint.Obstacle != null)
                {
                    Debug.LogWarning("Restored move to obstacle step, something goes wrong!");
                    ResetPlayer();
                    break;
                }

                position = nextPoint.Waypoint.transform.position;
                _currentWaypoint = nextPoint.Waypoint;
            }

            // If replay stopped early, this is the last valid position; the reset coroutine then
            // moves the mark to the start.
            _playerMark.transform.position = position;
        }

        private IEnumerator ProcessCommands(Action onComplete = null)
        {
            // Resumes after the last completed step; with CurrentCommand -1 it starts at index 0.
            int index = _state.CurrentCommand + 1;
            while (index < _state.Commands.Count)
            {
                var command = _state.Commands[index];
                var nextPoint = _currentWaypoint.GetNext(command);

                // A direction with no link from this waypoint ends the run and sends the mark
                // home.
                if (nextPoint == null)
                {
                    StopPlayerMoveSfx();

                    ClearCommands();
                    yield return ResetPlayerPosition();
                    onComplete?.Invoke();
                    yield break;
                }

                if (nextPoint.Obstacle != null)
                {
                    // Walks halfway toward the obstacle, then always resets, even if the obstacle
                    // had already been triggered.
                    yield return MoveToObstacle(nextPoint);

                    StopPlayerMoveSfx();

                    ClearCommands();
                    yield return ResetPlayerPosition();
                    onComplete?.Invoke();
                    yield break;
                }

                // The index is recorded before the move, so a state saved mid-move replays this
                // step as done.
                _state.CurrentCommand = index;
                OnStateUpdate?.Invoke(_state);
                yield return MovePlayer(nextPoint.Waypoint.transform.position);
                _currentWaypoint = nextPoint.Waypoint;

                index++;
            }

            StopPlayerMoveSfx();

            if (CheckWin())
            {
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(_onCompleteSfx);
                OnStageCompleted?.Invoke();
            }
            else if (_state.Mode == Mode.Hard || _controlsView.IsMaxCommands)
            {
                ClearCommands();
                yield return ResetPlayerPosition();
            }

            onComplete?.Invoke();
        }

        private void StopPlayerMoveSfx()
        {
            // Finds the effect source playing the move loop; clearing its clip stops MovePlayer
            // from treating it as still playing.
            var playerSource = StaticInstance<AudioSystem>.Instance.EffectSources.Find(source => source.isPlaying &&
                                                                                                 source.clip == _playerMoveSfx);

            if (playerSource != null)
            {
                playerSource.Stop();
                playerSource.clip = null;
            }
        }

        private IEnumerator MoveToObstacle(MgFindawayStage.WaypointData nextPoint)
        {
            int obstacleIndex = Array.FindIndex(_obstacles, item => item == nextPoint.Obstacle);
            // An obstacle that has already been triggered is skipped here, so the caller goes
            // straight to the reset.
            if (!_state.Obstacles[obstacleIndex])
            {
                var playerTransform = _playerMark.transform;

                var line = nextPoint.Waypoint.transform.position - playerTransform.position;
                var projection = Vector3.Project(nextPoint.Obstacle.transform.position - playerTransform.position, line);
                // Stops halfway along the obstacle's projection onto the path. From (0,0) toward
                // (100,0) with the obstacle at (60,30), the projection is (60,0) and the target is
                // (30,0).
                var targetPosition = projection * 0.5f + playerTransform.position;

                yield return MovePlayer(targetPosition);

                if (_obstacleSfx != null)
                {
                    StaticInstance<AudioSystem>.Instance.PlayEffectSound(_obstacleSfx);
                }

                yield return nextPoint.Obstacle.TriggerEffect();

                _state.Obstacles[obstacleIndex] = true;
                OnStateUpdate?.Invoke(_state);
            }
        }

        private IEnumerator MovePlayer(Vector3 targetPosition)
        {
            // Starts the looping move sound only if it is not already playing, so back-to-back
            // steps share one loop.
            if (_playerMoveSfx != null && !StaticInstance<AudioSystem>.Instance.EffectSources.Any(source => source.isPlaying &&
                                                                                                            source.clip == _playerMoveSfx))
            {
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(_playerMoveSfx, true);
            }

            var playerTransform = _playerMark.transform;
            // Steps a frame-rate-independent distance each frame until within tolerance.
            while (Math.Abs((playerTransform.position - targetPosition).sqrMagnitude) > MOVE_TOLERANCE)
            {
                playerTransform.position = Vector3.MoveTowards(playerTransform.position, targetPosition, MOVE_SPEED * Time.deltaTime);

                yield return null;
            }
        }

        private IEnumerator ResetPlayerPosition()
        {
            // Fade out (0.25 s), jump to the first waypoint, then fade in (0.25 s): 0.5 s in all.
            _playerMark.DOFade(0f, 0.25f);
            yield return new WaitForSeconds(0.25f);

            _currentWaypoint = _waypoints[0];
            _playerMark.transform.position = _currentWaypoint.transform.position;

            _playerMark.DOFade(1f, 0.25f);
            yield return new WaitForSeconds(0.25f);
        }

        private IEnumerator CoroutineWithCallback(IEnumerator coroutine, Action onComplete)
        {
            yield return coroutine;
            onComplete();
        }

        private void SubscribeControls()
        {
            _controlsView.OnGoClick += OnGoProcessCommandsClick;
            _controlsView.OnEasyModeToggle += OnEasyModeToggle;
            _controlsView.OnCommandAdd += OnCommandAdd;
        }

        private void UnsubscribeControls()
        {
            _controlsView.OnGoClick -= OnGoProcessCommandsClick;
            _controlsView.OnEasyModeToggle -= OnEasyModeToggle;
            _controlsView.OnCommandAdd -= OnCommandAdd;
        }

        public class State : IMgStageState
        {
            public Mode Mode;
            public bool[] Obstacles;
            public List<Direction> Commands;
            /// <summary>
            /// Index of the last command carried out, -1 for none; used to replay position on
            /// restore.
            /// </summary>
            public int CurrentCommand;
        }

        public enum Mode
        {
            Easy,
            Hard
        }

        public enum Direction
        {
            Left,
            Right,
            Up,
            Down
        }

        /// <summary>
        /// One link from a waypoint: the direction it answers to, the waypoint it leads to, and an
        /// optional obstacle blocking it.
        /// </summary>
        [Serializable]
        public class WaypointData
        {
            public Direction Direction;
            public MgFindawayWaypoint Waypoint;
            public MgFindawayObstacle Obstacle;
        }
    }
}
