/*
 * Cutscene task that plays one Spine clip once on track 0. It calls onComplete after the clip's
 * end time, waiting in a coroutine run on InterfaceController. A missing Spine component or clip
 * logs a warning and completes at once, so the task chain goes on. When _isLoadable, Load and Skip
 * apply the clip through SpineUtils instead of playing it.
 */
using System;
using System.Collections;
using Spine;
using Spine.Unity;
using UnityEngine;

namespace Cutscenes
{
	[Serializable]
	public class CutsceneTaskSpineAnimation : ACutsceneTask
	{
		[SerializeField]
		private GameObject _animation;

		[SerializeField]
		private string _clipName;

		[SerializeField]
		private bool _isLoadable;

		private bool _isExecuting;
		private Coroutine _coroutine;

		public override void Execute(Action onComplete)
		{
			if (_animation.TryGetComponent(out IAnimationStateComponent animationStateComponent))
			{
				if (Utilities.SpineUtils.TryFindAnimation(animationStateComponent, _clipName, out Spine.Animation clip, _animation))
				{
					_isExecuting = true;

					var trackEntry = animationStateComponent.AnimationState.SetAnimation(0, clip, false);
					// Track time starts at AnimationStart. The wait then lasts AnimationEnd
					// seconds, which equals the clip length when AnimationStart is 0; e.g. a 2.5 s
					// clip waits 2.5 s.
					trackEntry.TrackTime = trackEntry.AnimationStart;

					// The coroutine handle is kept so Skip can stop the wait on the same
					// controller that started it.
					_coroutine = InterfaceController.Instance.StartCoroutine(WaitEndAnimationCoroutine(onComplete, trackEntry.AnimationEnd));
				}
				else
				{
					Log.Warning(Log.LogType.All, $"not found {_clipName}" + "in Spine Animation", _animation);
					if (onComplete != null)
						onComplete();
				}
			}
			else
			{
				Log.Warning(Log.LogType.All, $"not found Spine Animation", _animation);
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
			if (!Utilities.SpineUtils.SampleAnimationAtStartEnd(_animation.GetComponent<ISkeletonAnimation>(), _clipName, false))
			{
				Log.Warning(Log.LogType.All, $"not found Spine Animation", _animation);
				return;
			}
		}

		public override void Skip()
		{
			// Stopping the wait means this task does not call onComplete.
			if (_isExecuting)
				InterfaceController.Instance.StopCoroutine(_coroutine);
			if (_isLoadable)
				Load();
		}
	}
}
