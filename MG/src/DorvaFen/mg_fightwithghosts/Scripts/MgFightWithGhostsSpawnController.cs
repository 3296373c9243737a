using System;
using System.Linq;
using UnityEngine;
using Utilities;

namespace DorvaFen.mg_fightwithghosts.Scripts
{
    /// <summary>
    /// Spawn balls and push it to cache
    /// </summary>
    public class MgFightWithGhostsSpawnController : MonoBehaviour
    {
        /// <summary>
        /// Ball prefab
        /// </summary>
        [SerializeField]
        private MgFightWithGhostsBall _ball;

        /// <summary>
        /// Array of ball colors
        /// </summary>
        private BallColor[] _ballColors;

        /// <summary>
        /// Ball chain
        /// </summary>
        private SimplePool<MgFightWithGhostsBall> _ballsPool;

        /// <summary>
        /// Current index for player ball color
        /// </summary>
        private int _currentPlayerBallIndex;

        /// <summary>
        /// Ball size
        /// </summary>
        public float GetBallSize => _ball.BallSize;

        public MgFightWithGhostsSpawnController()
        {
            // Read once; the enum order sets the cycle order of the player ball colours.
            _ballColors =
                (BallColor[])Enum.GetValues(typeof(BallColor));
            // Built in the constructor, so the pool factory reads the prefab field later, when Pop
            // needs a new ball.
            CreateBallPool();
        }

        /// <summary>
        ///  Return random color ball with BallType = ChainBall
        /// </summary>
        public MgFightWithGhostsBall GetBall()
        {
            var ball = _ballsPool.Pop();
            ball.transform.SetParent(transform);
            ball.SetBall(BallType.ChainBall, FindRandomColor());
            return ball;
        }

        /// <summary>
        ///  Return player ball with BallType = PlayerBall. The balls color change artificially 
        /// </summary>
        public MgFightWithGhostsBall GetPlayerBall()
        {
            // Player balls come from Instantiate, not the pool, but PushBall sends them to the
            // pool, so the pool grows with each shot.
            var ball = Instantiate(_ball, transform);
            ball.SetBall(BallType.PlayerBall, _ballColors[_currentPlayerBallIndex]);
            // The player ball is a trigger while flying; InsertPlayerBall and PushBall switch it
            // back to solid.
            ball.GetCircleCollider.isTrigger = true;
            _currentPlayerBallIndex++;

            if (_currentPlayerBallIndex == _ballColors.Length)
                _currentPlayerBallIndex = 0;

            return ball;
        }

        /// <summary>
        ///  Push balls to the pool
        /// </summary>
        public void PushBall(MgFightWithGhostsBall ball)
        {
            // Resets the trigger so a reused player ball acts like a chain ball.
            ball.GetCircleCollider.isTrigger = false;
            _ballsPool.Push(ball);
            ball.transform.SetParent(transform);
        }

        /// <summary>
        /// Create simple pool
        /// </summary>
        private void CreateBallPool()
        {
            _ballsPool = new SimplePool<MgFightWithGhostsBall>(() => Instantiate(_ball, transform));
        }

        /// <summary>
        /// Random sorting color array
        /// </summary>
        private BallColor FindRandomColor()
        {
            // Shuffles by random Guid and takes the first, giving every colour the same chance.
            return _ballColors.OrderBy(x => Guid.NewGuid()).FirstOrDefault();
        }
    }
}
