/*
 * Cutscene task that waits _duration seconds of scaled time in a coroutine on InterfaceController,
 * then calls onComplete; Load does nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Cutscenes
{
	[Serializable]
	public class CutsceneTaskWaitForSeconds : ACutsceneTask
	{
		[SerializeField]
		private float _duration;

		private bool _isExecuting;
		private Coroutine _coroutine;

		public override void Execute(Action onComplete)
		{
			_isExecuting = true;
			_coroutine = InterfaceController.Instance.StartCoroutine(WaitCoroutine(onComplete));
		}

		private IEnumerator WaitCoroutine(Action onComplete)
		{
			yield return new WaitForSeconds(_duration);
			_isExecuting = false;
			onComplete?.Invoke();
		}

		public override void Load()
		{
			// not supported
		}

		public override void Skip()
		{
			if (!_isExecuting)
				return;
			// Stopping the coroutine means onComplete is not called for this task.
			InterfaceController.Instance.StopCoroutine(_coroutine);
		}
	}
}
