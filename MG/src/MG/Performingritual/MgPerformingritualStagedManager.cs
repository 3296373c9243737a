/*
 * Skipping ends the current stage, jumps the saved index to the last stage, and publishes its win
 * state before calling Win.
 */
using MG.Base;

namespace MG.Performingritual
{
	public class MgPerformingritualStagedManager : MgStagedManager
	{
		public override void SkipMg()
		{
			LockController.Instance.Lock(this);
			CurrentStageController.EndStage(() =>
			{
				LockController.Instance.UnLock(this);
				Win();
			});
			_state.CurrentStageIndex = _stageControllers.Length - 1;
			(CurrentStageController as MgPerformingritualStage).SetWinState();
		}
	}
}
