/*
 * Keeps this character's Animator on one trigger at a time and tells the stage when it touches one
 * of a fixed set of obstacle colliders while the game runs. Init must run first, since it fills
 * the animator, trigger names and obstacle list.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MG.Oldarcade
{
	[RequireComponent(typeof(Animator))]
	public class MmgOldarcadeCharacter : MonoBehaviour
	{
		private Animator _animator;
		private MmgOldarcadeStage _stageManager;

		private string[] _triggers;
		private List<Collider2D> _obstacles;

		public void Init(MmgOldarcadeStage stageManager, List<Collider2D> obstacles)
		{
			_animator = GetComponent<Animator>();

			_triggers = new string[] {"idle", "run", "jump", "collide", "win"};

			// Copied, so later changes to the caller's list do not change which colliders count as
			// obstacles.
			_obstacles = obstacles.ToList();

			_stageManager = stageManager;
		}

		private void OnTriggerEnter2D(Collider2D col)
		{
			if (_stageManager && _stageManager.IsGameRunning)
				if (_obstacles.Contains(col))
				{
					_stageManager.OnCollision();
				}
		}

		public void SetAnimationTrigger(string newTrigger)
		{
			// Clearing every known trigger first stops an earlier, unused trigger from firing
			// after the new one.
			foreach (var trigger in _triggers) 
				_animator.ResetTrigger(trigger);
			
			_animator.SetTrigger(newTrigger);
		}
	}
}
