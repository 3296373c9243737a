/*
 * Drives a chain of pooled balls along the current turn's path and resolves hits from the player's
 * shot balls. FixedUpdate runs modes chosen by flags: normal movement with spawning at the path
 * start, insert movement that pushes the front of the chain ahead while the shot ball tweens into
 * its slot, and removal movement that pulls the balls behind a destroyed run forward until the gap
 * closes. Hits arrive through the static MgFightWithGhostsBall.OnCollision event hooked in Init.
 * The boosted modes hold the LockController lock and block shooting until normal movement resumes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DorvaFen.mg_fightwithghosts.Scripts
{
    /// <summary>
    /// Control all ball moves around table path
    /// </summary>
    public class MgFightWithGhostsGameController : MonoBehaviour
    {
        /// <summary>
        /// Time to walk the distance of one vector
        /// </summary>
        [SerializeField]
        private float _timeMoveToIndexPath = 1f;

        /// <summary>
        /// Table size gap between balls
        /// </summary>
        [SerializeField]
        private float _gapBetweenBallsSize = 5f;

        /// <summary>
        /// Increase speed when players ball insert into ball chain
        /// </summary>
        [SerializeField]
        private float _boostSpeedForInsert = 5f;

        /// <summary>
        /// Increase speed when player's ball destroy some balls in chain
        /// </summary>
        [SerializeField]
        private float _boostSpeedForRemove = 3f;

        /// <summary>
        /// Path between checkpoints
        /// </summary>
        [SerializeField]
        private PathController _pathController;

        /// <summary>
        /// Ball spawn
        /// </summary>
        [SerializeField]
        private MgFightWithGhostsSpawnController _spawnController;

        /// <summary>
        /// Controller for handling player ball shots
        /// </summary>
        [SerializeField]
        private MgFightWithGhostsBallShootingController _shootingController;

        /// <summary>
        /// Destroy particle for ball
        /// </summary>
        [SerializeField]
        private ParticleSystem _explosionParticle;

        /// <summary>
        /// Lunch when point creates and event Ball.OnBallHit
        /// </summary>
        public event Action<bool> OnBallHit;

        /// <summary>
        /// Lunch when ball arrive end of path and event Ball.OnPathEnd
        /// </summary>
        public event Action OnPathEnd;

        /// <summary>
        /// Current turn
        /// </summary>
        private int _currentTurn;

        /// <summary>
        /// All balls in chain
        /// </summary>
        private List<MgFightWithGhostsBall> _balls;

        /// <summary>
        /// Path for current turn
        /// </summary>
        private List<Vector3> _currentPath;

        /// <summary>
        /// The distance between the moving balls
        /// </summary>
        private float _distanceBetweenBalls;

        /// <summary>
        /// Move the ball normally
        /// </summary>
        private bool _normalMove;

        /// <summary>
        /// Move player ball after collision
        /// </summary>
        private bool _collisionMove;

        /// <summary>
        /// Move balls after destroy balls
        /// </summary>
        private bool _ballsRemovedMove;

        /// <summary>
        /// Is paused
        /// </summary>
        private bool _IsPaused;

        /// <summary>
        /// Time taken to walk the path to the memory point
        /// </summary>
        private float _timeCollisionMove;

        /// <summary>
        /// Minimum count for destroy balls in chain
        /// </summary>
        private int _minimumBallsCountToDestroy;

        /// <summary>
        /// Chain ball index
        /// </summary>
        private int _chainBallIndex;

        /// <summary>
        /// First ball for remove
        /// </summary>
        private MgFightWithGhostsBall _firstWaitingBall;

        /// <summary>
        ///  Set current turn
        /// </summary>
        public void SetCurrentTurn(int currentTurn)
        {
            // Read only by StartNewPath, so it must be set before Init or StartNewTurn to choose
            // that turn's path.
            _currentTurn = currentTurn;
        }

        /// <summary>
        /// Set pause state
        /// </summary>
        public void SetPauseState(bool state)
        {
            // While paused, FixedUpdate keeps shooting blocked and moves nothing, whatever
            // movement flag is set.
            _IsPaused = state;
        }

        /// <summary>
        /// Initialize fields
        /// </summary>
        public void Init()
        {
            // The event is static, so the handler stays attached until OnDestroy removes it.
            MgFightWithGhostsBall.OnCollision += CheckCollisionBalls;

            StartNewPath();
        }

        /// <summary>
        /// Start new path to walk
        /// </summary>
        public void RestartPath()
        {
            // Keeps the current path and spacing, so the chain starts over on the same route;
            // _balls must already exist, so Init has to run first.
            foreach (var t in _balls)
                _spawnController.PushBall(t);

            _balls = new List<MgFightWithGhostsBall>();
            _firstWaitingBall = null;
            _IsPaused = false;
            _normalMove = true;
            _collisionMove = false;
            _ballsRemovedMove = false;
            LockController.Instance.UnLock(this);
        }

        /// <summary>
        /// Start new path to walk
        /// </summary>
        public void StartNewTurn()
        {
            // Unlike RestartPath, the path is reloaded here for _currentTurn.
            foreach (var t in _balls)
                _spawnController.PushBall(t);

            StartNewPath();
        }

        /// <summary>
        /// Generate new balls on path and set new points
        /// </summary>
        private void StartNewPath()
        {
            _currentPath = new List<Vector3>(_pathController.GetPathToIndex(_currentTurn));
            _balls = new List<MgFightWithGhostsBall>();
            // Centre-to-centre spacing: with a ball size of 10 and a gap of 5 it is 15, so a new
            // ball appears once the last one is 15 units from the path start.
            _distanceBetweenBalls = _spawnController.GetBallSize + _gapBetweenBallsSize;

            _firstWaitingBall = null;
            _IsPaused = false;
            _collisionMove = false;
            _ballsRemovedMove = false;
            _normalMove = true;
            LockController.Instance.UnLock(this);
        }

        private void FixedUpdate()
        {
            if (_IsPaused)
            {
                _shootingController.SetShootingState(true);
                return;
            }

            if (_normalMove)
            {
                // Shooting is re-allowed on every normal step, undoing the block set by pause or
                // the boosted modes.
                _shootingController.SetShootingState(false);

                for (int i = 0; i < _balls.Count; i++)
                {
                    // Index 0 is the oldest, front-most ball, so breaking at a ball that reached
                    // the end also halts every ball behind it.
                    if (IsPathEnd(_balls[i]))
                        break;

                    MoveBallAlongPath(_balls[i], 1f);
                }

                CreateNewBalls();
            }

            // Insert mode: only balls from the front up to the hit ball advance, at the insert
            // boost, opening room behind the hit ball; no new balls spawn.
            if (_collisionMove)
            {
                LockController.Instance.Lock(this);
                _shootingController.SetShootingState(true);

                for (int i = 0; i < _balls.Count; i++)
                {
                    if (i > _chainBallIndex || IsPathEnd(_balls[i]))
                        break;

                    MoveBallAlongPath(_balls[i], _boostSpeedForInsert);
                }
            }

            if (_ballsRemovedMove)
            {
                LockController.Instance.Lock(this);
                _shootingController.SetShootingState(true);

                // No ball was marked as waiting, as when the removed run reached the front of the
                // chain, so there is no gap to close.
                if (_firstWaitingBall == null)
                {
                    _normalMove = true;
                    _ballsRemovedMove = false;
                    LockController.Instance.UnLock(this);
                    return;
                }

                // The removed run was at the tail; a ball spawned at the path start is then pulled
                // forward in later steps.
                if (_balls.Count - 1 < _firstWaitingBall.Index + 1)
                {
                    CreateNewBalls();
                    return;
                }

                // The gap counts as closed once the ball right behind the waiting ball is within
                // one spacing, measured in a straight line rather than along the path.
                if (Vector3.Distance(_balls[_firstWaitingBall.Index + 1].transform.position,
                    _firstWaitingBall.transform.position) <= _distanceBetweenBalls)
                {
                    _normalMove = true;
                    _ballsRemovedMove = false;
                    _firstWaitingBall = null;
                    LockController.Instance.UnLock(this);
                    return;
                }

                // Only balls behind the waiting ball move, at the removal boost; the waiting ball
                // and those ahead hold still until the chain rejoins.
                for (int i = 0; i < _balls.Count; i++)
                    if (i > _firstWaitingBall.Index)
                        MoveBallAlongPath(_balls[i], _boostSpeedForRemove);

                CreateNewBalls();
            }
        }

        private void OnDestroy()
        {
            MgFightWithGhostsBall.OnCollision -= CheckCollisionBalls;
        }

        /// <summary>
        /// Move ball along path
        /// </summary>
        private void MoveBallAlongPath(MgFightWithGhostsBall ball, float speed)
        {
            // A segment is done when DeltaMove reaches _timeMoveToIndexPath times its length, so a
            // ball covers speed / _timeMoveToIndexPath units per second whatever the segment
            // length: with a time of 1 and speed 5, a 30-unit segment takes 6 s. IndexPath + 1
            // must be a valid point.
            var dist = Vector3.Distance(_currentPath[ball.IndexPath], _currentPath[ball.IndexPath + 1]);
            ball.DeltaMove += Time.fixedDeltaTime * speed;

            ball.transform.position =
                Vector3.Lerp(_currentPath[ball.IndexPath], _currentPath[ball.IndexPath + 1],
                    ball.DeltaMove / (_timeMoveToIndexPath * dist));

            if (ball.DeltaMove >= _timeMoveToIndexPath * dist)
            {
                ball.DeltaMove = 0;
                ball.IndexPath++;
            }
        }

        /// <summary>
        /// Creates new ball if there is enough space on the path
        /// </summary>
        private void CreateNewBalls()
        {
            // Spawns when the chain is empty or the newest ball has moved at least one spacing, in
            // a straight line, from the path start.
            if (_balls.Count == 0 ||
                Vector3.Distance(_balls[_balls.Count - 1].transform.position, _currentPath[0]) >= _distanceBetweenBalls)
                CreateNewBall();
        }

        private void UpdateBallsIndexes()
        {
            // Index must match list position, since collision handling and the chain search read
            // neighbours by it; rerun after each rebuild.
            for (int i = 0; i < _balls.Count; i++)
                _balls[i].Index = i;
        }

        private bool IsPathEnd(MgFightWithGhostsBall ball)
        {
            // Fires each time it is asked about a ball parked on the last point, so OnPathEnd
            // repeats every normal step while the front ball stays there.
            if (ball.IndexPath == _currentPath.Count - 1)
            {
                OnPathEnd?.Invoke();
                return true;
            }

            return false;
        }

        private void CreateNewBall()
        {
            var ball = _spawnController.GetBall();
            ball.transform.position = _currentPath[0];
            _balls.Add(ball);

            ball.Index = _balls.Count - 1;
        }

        /// <summary>
        /// A match needs the same colour and at least one same-coloured neighbour. Example: chain
        /// Blue, Green, Green, Yellow and a Green shot hitting index 1: the front search stops at
        /// Blue and marks it waiting, the back search takes index 2 and stops at Yellow, so three
        /// balls go and Yellow closes up to Blue.
        /// </summary>
        private void CheckCollisionBalls(MgFightWithGhostsBall chainBall, MgFightWithGhostsBall playerBall)
        {
            var connectedBalls = new List<MgFightWithGhostsBall>();

            if (chainBall.GetColor == playerBall.GetColor)
                connectedBalls = GetConnectedBalls(chainBall.Index);

            if (connectedBalls.Count >= 1)
            {
                RemoveConnectedBalls(chainBall, playerBall, connectedBalls);
                return;
            }

            _firstWaitingBall = null;
            InsertPlayerBall(chainBall, playerBall);
        }

        private void RemoveConnectedBalls(MgFightWithGhostsBall chainBall, MgFightWithGhostsBall playerBall,
            List<MgFightWithGhostsBall> connectedBalls)
        {
            // Removal mode stops spawning and normal movement until the gap closes.
            _ballsRemovedMove = true;
            _normalMove = false;

            ExplodeBall(playerBall);
            _spawnController.PushBall(playerBall);

            ExplodeBall(chainBall);
            _spawnController.PushBall(chainBall);

            foreach (var ball in connectedBalls)
            {
                ExplodeBall(ball);
                _spawnController.PushBall(ball);
            }

            // The shot ball was never in the chain list, so only the hit ball and its run are
            // filtered out.
            var newBalls = new List<MgFightWithGhostsBall>();

            foreach (var ball in _balls)
                if (ball != chainBall && !connectedBalls.Contains(ball))
                    newBalls.Add(ball);

            _balls = new List<MgFightWithGhostsBall>(newBalls);
            UpdateBallsIndexes();

            OnBallHit?.Invoke(true);
        }

        private void InsertPlayerBall(MgFightWithGhostsBall chainBall, MgFightWithGhostsBall playerBall)
        {
            _normalMove = false;
            _collisionMove = true;
            // Used both to limit which balls advance in insert mode and as the slot after which
            // the shot is placed.
            _chainBallIndex = chainBall.Index;

            // The shot takes over the hit ball's segment and progress so it continues along the
            // path from there, and its collider stops being a trigger like chain balls.
            playerBall.IndexPath = chainBall.IndexPath;
            playerBall.DeltaMove = chainBall.DeltaMove;
            playerBall.GetCircleCollider.isTrigger = false;

            // The chain list changes only when the tween ends. Its duration moves the front balls
            // exactly one spacing: with time 1, spacing 15 and boost 5 it lasts 3 s at 5 units per
            // second.
            _shootingController.MoveCurrentBallToPosition(() =>
            {
                _collisionMove = false;
                _normalMove = true;
                LockController.Instance.UnLock(this);

                var newBalls = new List<MgFightWithGhostsBall>();

                for (int i = 0; i < _balls.Count; i++)
                {
                    newBalls.Add(_balls[i]);
                    // The shot goes directly behind the hit ball.
                    if (i == _chainBallIndex)
                        newBalls.Add(playerBall);
                }

                _balls = new List<MgFightWithGhostsBall>(newBalls);

                UpdateBallsIndexes();

                OnBallHit?.Invoke(false);

                playerBall.transform.rotation = Quaternion.identity;
            }, chainBall.transform.position,
                (_timeMoveToIndexPath * _distanceBetweenBalls / _boostSpeedForInsert));
        }

        /// <summary>
        /// Get connected balls of it is the same color
        /// </summary>
        private List<MgFightWithGhostsBall> GetConnectedBalls(int index)
        {
            // Gathers the same-coloured run on both sides of index, not including the ball at
            // index; the front walk also sets _firstWaitingBall as a side effect.
            var connectedBalls = new List<MgFightWithGhostsBall>();
            var connectedFrontBalls = new List<MgFightWithGhostsBall>();
            var connectedBackBalls = new List<MgFightWithGhostsBall>();
            var checkedIndices = new List<int>();

            GetFrontBallsInChain(index, connectedFrontBalls, _balls[index], checkedIndices);
            connectedBalls.AddRange(connectedFrontBalls);

            checkedIndices.Clear();

            GetBackBallsInChain(index, connectedBackBalls, _balls[index], checkedIndices);
            connectedBalls.AddRange(connectedBackBalls);

            checkedIndices.Clear();

            return connectedBalls;
        }

        /// <summary>
        /// Get front balls in chain depending on color
        /// </summary>
        private void GetFrontBallsInChain(int index, List<MgFightWithGhostsBall> connectedFrontBalls,
            MgFightWithGhostsBall currentBall, List<int> checkedIndices)
        {
            // Index 0 has nothing in front, so a run reaching the front leaves _firstWaitingBall
            // unchanged.
            if (index <= 0)
                return;

            checkedIndices.Add(index);
            var frontBall = _balls[index - 1];

            if (frontBall.GetColor != currentBall.GetColor || checkedIndices.Contains(index - 1))
            {
                // The first different ball ahead becomes the one the rear of the chain closes up
                // to after a removal.
                _firstWaitingBall = frontBall;
                return;
            }

            connectedFrontBalls.Add(frontBall);
            GetFrontBallsInChain(index - 1, connectedFrontBalls, frontBall, checkedIndices);
        }

        /// <summary>
        /// Get back balls in chain depending on color
        /// </summary>
        private void GetBackBallsInChain(int index, List<MgFightWithGhostsBall> connectedBackBalls,
            MgFightWithGhostsBall currentBall, List<int> checkedIndices)
        {
            if (index >= _balls.Count - 1)
                return;

            checkedIndices.Add(index);
            var backBall = _balls[index + 1];

            if (backBall.GetColor != currentBall.GetColor || checkedIndices.Contains(index + 1))
                return;

            connectedBackBalls.Add(backBall);
            GetBackBallsInChain(index + 1, connectedBackBalls, backBall, checkedIndices);
        }

        private void ExplodeBall(MgFightWithGhostsBall ball)
        {
            // The effect is optional; each instance is parented to this controller and is not
            // destroyed here.
            if (_explosionParticle == null)
                return;

            var particle = Instantiate(_explosionParticle, transform);
            particle.transform.position = ball.transform.position;
        }
    }
}
