/*
 * Routes the mini-game skip to the current stage's SpecialSkip and does nothing when the current
 * stage is neither stage type.
 */
using MG.Base;

namespace DorvaFen.mg_constancesstory.Scripts
{
    public class MgConstancesStoryStagedManager : MgStagedManager
    {
        public override void SkipMg()
        {
            if (CurrentStageController is MgConstancesStoryFirstStage stage1)
                stage1?.SpecialSkip();
            else
                (CurrentStageController as MgConstancesStorySecondStage)?.SpecialSkip();
        }
    }
}
