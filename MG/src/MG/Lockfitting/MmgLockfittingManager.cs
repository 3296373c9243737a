/*
 * Marked obsolete; a single-stage manager typed on the lock-fitting state with no members of its
 * own.
 */
using MG.Base;

namespace MG.Lockfitting
{
    [System.Obsolete]
    public class MmgLockfittingManager : AMgSingleStageManager<MmgLockfittingStage.State>
    {
    }
}
