using MG.Base;

namespace MG.Directray
{
    /// <summary>
    /// Kept only so existing references still resolve.
    /// </summary>
    [System.Obsolete]
    public class MmgDirectrayManager : AMgSingleStageManager<MmgDirectray.State>
    {
        
    }
}
