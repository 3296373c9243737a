/*
 * Cutscene task that plays a named Animator clip from its start. It calls onComplete after the
 * clip's length, waiting in a coroutine on InterfaceController. An inactive animator, or a clip
 * missing from the controller, logs a warning and completes at once. Load jumps the clip to its
 * end when loadable. Skip stops the wait and either loads that end pose or rebinds the animator.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Cutscenes
{
	[Serializable]
	public class CutsceneTaskUnityAnimation : ACutsceneTask
	{
		[SerializeField]
		private Animator _animator;

		[SerializeField]
		private string _clipName;

		[SerializeField]
		private bool _isLoadable;

		private bool _isExecuting;
		private bool _isBeginnedExecute;

		private AnimationClip _clip;
		private Coroutine _coroutine;

		public override void Execute(Action onComplete)
		{
			if (!_animator.gameObject.activeInHierarchy)
			{
				Log.Warning(Log.LogType.TechDesign, "Animator gameobject is inactive in cutscene task", _animator.gameObject);
				if (onComplete != null)
					onComplete();
				return;
			}

			AnimationClip[] clips = _animator.runtimeAnimatorController.animationClips;

			// The lookup matches clip names exactly. Play then uses the same string as a state
			// name, so the state must share the clip's name.
			_clip = Array.Find(clips, c => c.name == _clipName);
			if (_clip)
			{
				_isExecuting = true;
				_isBeginnedExecute = true;

				// The wait uses the clip length in scaled time; e.g. a 2 s clip waits 2 s whatever
				// the Animator's speed.
				float clipDuration = _clip.length;
				_animator.Play(_clipName, 0, 0f);

				_coroutine = InterfaceController.Instance.StartCoroutine(WaitEndAnimationCoroutine(onComplete, clipDuration));
			}
			else
			{
				Log.Warning(Log.LogType.TechDesign, $"Animation clip {_clipName} not found!", _animator.gameObject);
				if (onComplete != null)
					onComplete();
			}
		}

		private IEnumerator WaitEndAnimationCoroutine(Action onComplete, float animationLength)
		{
			yield return new WaitForSeconds(animationLength);
			_isExecuting = false;
			onComplete?.Invoke();
		}

		public override void Load()
		{
			if (!_isLoadable)
				return;

			AnimationClip[] clips = _animator.runtimeAnimatorController.animationClips;

			_clip = Array.Find(clips, c => c.name == _clipName);
			if (_clip)
			{
				// Layer -1 plays the first state with that name, and normalized time 1 jumps to
				// the clip's end. Update(0) applies that pose immediately.
				_animator.Play(_clipName, -1, 1f);
				_animator.Update(0f);
			}
			else
				Log.Warning(Log.LogType.TechDesign, $"Animation clip {_clipName} not found!", _animator.gameObject);
		}

		public override void Skip()
		{
			// Nothing happens unless Execute has started the clip. A task that is not loadable is
			// reset with Rebind, which returns the animator to its default bound values.
			if (!_isBeginnedExecute)
				return;
			if (_isExecuting)
				InterfaceController.Instance.StopCoroutine(_coroutine);
			if (_isLoadable)
				Load();
			else
				_animator.Rebind();
		}
	}
}
