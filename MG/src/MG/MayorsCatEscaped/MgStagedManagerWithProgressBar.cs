/*
 * Keeps a progress bar in step with the staged manager. After loading, the bar is filled up to the
 * current stage index. Each stage change then fills one more item, and a win fills the item for
 * the last stage.
 */
using UnityEngine;

namespace MG.MayorsCatEscaped
{
    public class MgStagedManagerWithProgressBar : Base.MgStagedManager
    {
        [SerializeField]
        private ProgressBarForMgStagedManager _progressBar;

        protected override void GoToNextStage()
        {
            base.GoToNextStage();
            _progressBar.UpdateProgress(_state.CurrentStageIndex);
        }

        protected override void LoadGame()
        {
            base.LoadGame();
            _progressBar.Init(_state.CurrentStageIndex, _stageControllers.Length);
        }

        protected override void Win()
        {
            base.Win();
            _progressBar.UpdateProgress(_stageControllers.Length);
        }
    }
}
