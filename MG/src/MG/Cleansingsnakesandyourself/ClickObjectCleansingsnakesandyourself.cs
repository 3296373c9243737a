/*
 * Handles one clickable object in a stage: a pointer press plays the object's completion steps and
 * then reports the object as done to its stage. Init must link the stage before the first click.
 * LoadCompleteSteps lets the stage apply the completion steps when it restores a saved or skipped
 * state.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using System;

namespace MG.Cleansingsnakesandyourself
{
	public class ClickObjectCleansingsnakesandyourself : MonoBehaviour, IPointerDownHandler
	{
		#region Serialize Fields
		[SerializeField]
		private List<ActionStep> _completeSteps;
		[SerializeField]
		private List<ClickObjectCleansingsnakesandyourself> _blockClickObjects;
		#endregion

		#region Fields
		private MmgCleansingsnakesandyourselfStage _mmgCleansingsnakesandyourselfStage;
		private bool _isExecutingCompleteSteps;
		#endregion

		#region Properties
		public List<ClickObjectCleansingsnakesandyourself> BlockClickObjects => _blockClickObjects;
        #endregion

        #region Methods
		public void Init(MmgCleansingsnakesandyourselfStage mmgCleansingsnakesandyourselfStage)
		{
			_mmgCleansingsnakesandyourselfStage = mmgCleansingsnakesandyourselfStage;
		}

        public void OnPointerDown(PointerEventData eventData)
		{
			// Presses that arrive while the completion steps are still running are ignored, so a
			// single object reports done only once per run.
			if (_isExecutingCompleteSteps)
			{
				return;
			}
			_isExecutingCompleteSteps = true;
			ExecuteCompleteSteps(() =>
			{
				_isExecutingCompleteSteps = false;
				_mmgCleansingsnakesandyourselfStage.SetClickEventDone(this);
			});
		}

		public void ExecuteCompleteSteps(Action functionEnd)
		{
			Executor.Execute(_completeSteps, gameObject, functionEnd);
		}

		/// <summary>
		/// The steps are passed with a null target, while ExecuteCompleteSteps passes this object.
		/// </summary>
		public void LoadCompleteSteps()
		{
			Executor.Load(_completeSteps, null);
		}
    }
    #endregion
}
