/*
 * Shows the evidence panel while the game loads and hides it on preclose and on win. On load, each
 * evidence stage listed before the current one is shown in its solved layout; the loop stops at
 * the current stage, or covers the whole list if it is absent.
 */
using MG.Base;
using UnityEngine;

namespace MG.Evidence
{
    public class MmgEvidenceManager : MgStagedManager
    {
        [SerializeField]
        private CanvasGroup _panelCanvasGroup;
        protected override void OnPreclose()
        {
            base.OnPreclose();
            _panelCanvasGroup.gameObject.SetActive(false);
        }

        protected override void LoadGame()
        {
            base.LoadGame();
            _panelCanvasGroup.gameObject.SetActive(true);
            foreach (AMgStageControllerBase stageController in _stageControllers)
            {
                if (stageController == CurrentStageController)
                {
                    break;
                }

                if (stageController is MmgEvidenceStage controller)
                {
                    controller.LoadInLastState();
                }
            }
        }

        protected override void Win()
        {
            base.Win();
            _panelCanvasGroup.gameObject.SetActive(false);
        }
        
    }
}
