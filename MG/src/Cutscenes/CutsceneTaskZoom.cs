using System;
using DG.Tweening;
using UnityEngine;

namespace Cutscenes
{
	[Serializable]
	public class CutsceneTaskZoom : ACutsceneTask
	{
		[SerializeField]
		private Vector3 position;

		[SerializeField]
		private float _duration;

		private Sequence _sequence;
		private bool _isExecuting;

		public override void Execute(Action onComplete)
		{
			_isExecuting = true;
			CameraMove(onComplete);
		}

		/// <summary>
		/// With no camera this returns without calling onComplete, so a cutscene waiting on this
		/// task does not continue.
		/// </summary>
		private void CameraMove(Action onComplete)
		{
			Camera mainCamera = StaticInstance<CameraController>.Instance.Camera;

			if (mainCamera == null)
			{
				Debug.LogWarning("Main Camera Missing: There is no camera in the scene or no camera is set as main.");
				return;
			}

			_sequence = DOTween.Sequence();
			// position.z is read as the target orthographic size.
			_sequence.Append(mainCamera.DOOrthoSize(position.z, _duration).SetEase(Ease.InOutSine));

			// The move target is a copy that keeps the camera depth, so the serialized size is kept.
			Vector3 target = position;
			target.z = mainCamera.transform.position.z;
			_sequence.Join(mainCamera.transform.DOMove(target, _duration).SetEase(Ease.InOutSine));

			_sequence.OnComplete(() =>
			{
				_isExecuting = false;
				onComplete?.Invoke();
			});
		}

		public override void Load()
		{
			
		}

		public override void Skip()
		{
			if (!_isExecuting)
				return;
			_sequence.Kill();
		}
	}
}
