/*
 * Keeps an empty type, marked obsolete, bound to the chess controller's state.
 */
using System;

namespace MG.Chessburglaryplan
{
    #region Legacy

    [Obsolete]
    public class MgChessburglaryplanManager : MG.Base.AMgSingleStageManager<ChessburglaryplanContoller.State>
    {

    }

    #endregion
}
