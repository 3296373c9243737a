/*
 * Declares an obsolete single-stage manager typed on MgRidingahorseStage.State.
 */
namespace MG.Ridingahorse
{
    [System.Obsolete]
    public class MgRidingahorse : MG.Base.AMgSingleStageManager<MgRidingahorseStage.State>
    {
    }
}
