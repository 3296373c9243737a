/*
 * Represents a ball image with a trigger collider that keeps path-progress values in public fields
 * and chooses its sprite from a type and a color. SetBall reinitialises a ball. When a ball that
 * is still a player ball enters this ball's trigger, that ball is switched to a chain ball and the
 * pair is announced through a static event shared by every instance.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace DorvaFen.mg_fightwithghosts.Scripts
{
    public class MgFightWithGhostsBall : MonoBehaviour
    {
        public int Index;
        public float DeltaMove;
        public int IndexPath;
        public int BallSize;

        /// <summary>
        /// Because the event is static, one subscriber hears collisions from all balls. The first
        /// argument is the ball whose trigger fired and the second is the former player ball.
        /// </summary>
        public static event Action<MgFightWithGhostsBall, MgFightWithGhostsBall> OnCollision;
        [SerializeField]
        private CircleCollider2D _circleCollider;
        [SerializeField]
        private Image _ball;
        [SerializeField]
        private Sprite _greenImage;
        [SerializeField]
        private Sprite _blueImage;
        [SerializeField]
        private Sprite _yellowImage;
        [SerializeField]
        private Sprite _greenArrowImage;
        [SerializeField]
        private Sprite _blueArrowImage;
        [SerializeField]
        private Sprite _yellowArrowImage;
        
        private BallColor _ballColor;
        public BallType _ballType;

        public BallColor GetColor => _ballColor;
        public BallType GetBallType => _ballType;
        public CircleCollider2D GetCircleCollider => _circleCollider;

        /// <summary>
        /// SetBallImage reads the stored type and color, so it has to run after both are assigned,
        /// as it does here.
        /// </summary>
        public void SetBall(BallType ballType, BallColor ballColor)
        {
            Index = 0;
            DeltaMove = 0;
            IndexPath = 0;
            _ballColor = ballColor;
            _ballType = ballType;
            transform.rotation = Quaternion.identity;
            SetBallImage();
        }

        public void SetBallImage()
        {
            // Player balls use the plain sprites and every other type uses the arrow sprites. A
            // color outside the three cases leaves the current sprite unchanged.
            if (_ballType == BallType.PlayerBall)
            {
                switch (_ballColor)
                {
                    case BallColor.Blue:
                        _ball.sprite = _blueImage;
                        break;
                    case BallColor.Green:
                        _ball.sprite = _greenImage;
                        break;
                    case BallColor.Yellow:
                        _ball.sprite = _yellowImage;
                        break;
                    default:
                        break;
                }
            }
            else
            {
                switch (_ballColor)
                {
                    case BallColor.Blue:
                        _ball.sprite = _blueArrowImage;
                        break;
                    case BallColor.Green:
                        _ball.sprite = _greenArrowImage;
                        break;
                    case BallColor.Yellow:
                        _ball.sprite = _yellowArrowImage;
                        break;
                    default:
                        break;
                }
            }
        }
        
        private void OnTriggerEnter2D(Collider2D col)
        {
            if (col.gameObject.TryGetComponent(out MgFightWithGhostsBall ball))
            {
                // Switching the type before the event fires means later contacts with that ball
                // fail this check until its type is set back, so each player ball is reported
                // once. Its sprite is not refreshed here, because SetBallImage is not called.
                if (ball.GetBallType == BallType.PlayerBall)
                {
                    ball._ballType = BallType.ChainBall;
                    OnCollision?.Invoke(this, ball);
                }
            }
        }
    }
}
