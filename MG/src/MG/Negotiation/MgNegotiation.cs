/*
 * Obsolete single-stage manager typed on MgNegotiationStage state, adding no members.
 */
namespace MG.Negotiation
{
    [System.Obsolete]
    public class MgNegotiation : MG.Base.AMgSingleStageManager<MgNegotiationStage.State>
    {
    }
}
