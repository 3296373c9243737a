using MG.Base;

namespace MG {
    // ReSharper disable once InconsistentNaming
    [System.Obsolete]
    public class MmgEvilPumpkinsManager : AMgSingleStageManager<MmgEvilPumpkinsStageController.State> { }
}
