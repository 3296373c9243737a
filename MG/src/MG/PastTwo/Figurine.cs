/*
 * Drives a Spine-animated 2D figure that walks sideways at a fixed speed and drifts vertically on
 * every physics step. It switches between walk and fall animations by comparing its position with
 * the one from the previous step. Trigger contacts with Obstacle components flip its direction,
 * start or stop an upward wind push, or pass loot, death and win obstacles to the OnTrigger
 * subscriber. Init must run first, because it fetches the Rigidbody2D and seeds the vertical speed
 * and last position. The figure starts paused until SetPause(false).
 */
using System;
using UnityEngine;

namespace MG.PastTwo
{
	public class Figurine : MonoBehaviour
	{
		private bool _isOnPause = true;
		[SerializeField]
		private Direction _direction;
		private Gravitation _gravitation;

		public Direction Direction 
		{
			get
			{
				return _direction;
			}
			set
			{
				_direction = value;
			}
		}
		[SerializeField]
		private PlayerState _state;

		[SerializeField]
		private int _walkSpeed;
		[SerializeField]
		private int _gravity;
		[SerializeField]
		private int _windPower;

		public PlyerAnimationsNames _animation;

		private Rigidbody2D _body;

		public Action<Obstacle> OnTrigger;
		private Vector3 _previosPosition;
		private Spine.Animation _walk;
		private Spine.Animation _fall;
		private Spine.Animation _win;
		private Spine.Animation _death;
		private int _currentGravity;

		public void Init()
		{
            _body = GetComponent<Rigidbody2D>();
			_currentGravity = -_gravity;
			_previosPosition = transform.position;
		}

		/// <summary>
		/// Pausing freezes the body completely; unpausing keeps only rotation frozen.
		/// </summary>
		public void SetPause(bool state)
        {
			_isOnPause = state;
			_body.constraints = state ? RigidbodyConstraints2D.FreezeAll : RigidbodyConstraints2D.FreezeRotation;
        }

        private void OnDisable()
        {
			StaticInstance<AudioSystem>.Instance.StopAllEffects();
        }

        private void FixedUpdate()
		{
			if (_body && !_isOnPause)
			{
				// A step counts as falling when x moved and the truncated y changed, so 2.9 to 3.1
				// is a fall but 2.1 to 2.9 is not. An x change with the same truncated y is
				// walking. The animation is set only when the state actually changes.
				if (_previosPosition.x != transform.position.x && (int)_previosPosition.y != (int)transform.position.y)
				{
					if(_state != PlayerState.fall)
                    {
						_state = PlayerState.fall;
						if (_fall == null)
						{
							_fall = _animation.animator.state.Data.SkeletonData.FindAnimation(_animation.fall);
						}
						_animation.animator.AnimationState.SetAnimation(0, _fall, true);
					}
				}
				else if (_previosPosition.x != transform.position.x && (int)_previosPosition.y == (int)transform.position.y && _state != PlayerState.walk)
				{
					_state = PlayerState.walk;
					if (_walk == null)
					{
						_walk = _animation.animator.state.Data.SkeletonData.FindAnimation(_animation.walk);
					}
					_animation.animator.AnimationState.SetAnimation(0, _walk, true);
				}
				_previosPosition = transform.position;

				// Vertical speed accumulates by _windPower on each fixed step, upward inside wind
				// and downward otherwise, then is clamped to [-_gravity, _gravity]. For example,
				// with _gravity 10 and _windPower 3, starting at -10 inside wind gives -7, -4, -1,
				// 2, 5, 8, 10.
				_currentGravity = _gravitation == Gravitation.up ? _currentGravity += _windPower : _currentGravity -= _windPower;
				_currentGravity = _currentGravity > _gravity ? _gravity : _currentGravity;
				_currentGravity = _currentGravity < -_gravity ? -_gravity : _currentGravity;

				// Facing right turns the figure 180 degrees about Y and moves it at negative x
				// speed.
				transform.eulerAngles = new Vector3(0, _direction == Direction.right ? 180 : 0, 0);
				_body.velocity = new Vector2(_direction == Direction.right ? -_walkSpeed : _walkSpeed, _currentGravity);
			}
		}

        private void OnTriggerEnter2D(Collider2D other)
        {
			if (!_isOnPause)
			{
				var obs = other.gameObject.GetComponent<Obstacle>();
				if (obs.Type == ObstacleType.turn)
				{
					_direction = _direction == Direction.left ? Direction.right : Direction.left;
				}
				else if (obs.Type == ObstacleType.wind)
				{
					_gravitation = Gravitation.up;
				}
				else if (obs.Type == ObstacleType.loot)
				{
					OnTrigger?.Invoke(obs);
				}
				else if (obs.Type == ObstacleType.deathTrigger)
				{
					_state = PlayerState.death;
					if (_death == null)
					{
						_death = _animation.animator.state.Data.SkeletonData.FindAnimation(_animation.death);
					}
					_animation.animator.AnimationState.SetAnimation(0, _death, true);
					OnTrigger?.Invoke(obs);
				}
				else if (obs.Type == ObstacleType.winTrigger)
				{
					_state = PlayerState.win;
					if (_win == null)
					{
						_win = _animation.animator.state.Data.SkeletonData.FindAnimation(_animation.win);
					}
					OnTrigger?.Invoke(obs);
				}
			}
		}

		private void OnTriggerExit2D(Collider2D other)
		{
			var obs = other.gameObject.GetComponent<Obstacle>();
			if (obs.Type == ObstacleType.wind)
			{
				_gravitation = Gravitation.down;
				// Leaving wind resets vertical speed to zero, so the descent restarts from rest
				// and grows by _windPower per step.
				_currentGravity = 0;
			}
		}

		public void SetVisible(bool state, Action onComplete = null)
		{
			// The callback runs immediately; visibility itself is not changed.
			onComplete?.Invoke();
		}
	}
}
