using MG.Base;

namespace MG.Criminalsymbols
{
    /// <summary>
    /// This class shows how to create managers for a single state.
    /// </summary>
    [System.Obsolete]
    public class MgCriminalsymbolsManager : AMgSingleStageManager<CriminalsymbolsController.State>
    {
    }
}
